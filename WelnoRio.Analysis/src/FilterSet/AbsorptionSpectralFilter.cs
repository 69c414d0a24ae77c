/*
 * Turns a sequence holding sample and reference spectra into a single spectrum of fractional
 * signal loss. It deep-copies the sample spectrum to keep its metadata, empties its data and
 * background, and then fills them point by point. The result replaces every spectrum in a deep
 * copy of the input.
 */
using WelnoRio.DataStructures;
using System;
using System.Linq;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This filter converts the sample and reference signals of an long pathlength measurement (eg, intestinal, buccal, etc)
    /// into an absorption spectra.
    /// </summary>
    [Serializable]
    public class AbsorptionSpectralFilter : SpectralFilter
    {
        public AbsorptionSpectralFilter() : base() { }
        public AbsorptionSpectralFilter(WelnoRio.Base.Sequence seq) : base()
        {
            input = seq;
        }

        protected override bool Execute()
        {
            output = input.DeepCopy();

            WelnoRio.Base.Spectrum absSpectrum = input.m_spectraData[WelnoRio.Base.UvVisSequence.Sample].DeepCopy();
            absSpectrum.m_sData.Clear();
            absSpectrum.m_sBkg.Clear();

            for (int i = 0; i < input.m_spectraData[WelnoRio.Base.UvVisSequence.Sample].m_sData.Count; i++)
            {
                // The reference is floored at 1.0, so a tiny or zero reference never blows up the
                // ratio. For example, sample 250 against reference 1000 gives 0.75, and sample 0.2
                // against reference 0.4 (floored to 1.0) gives 0.8.
                double refval = Math.Max(input.m_spectraData[WelnoRio.Base.UvVisSequence.Reference].m_sData[i], 1.0);
                double sampval = input.m_spectraData[WelnoRio.Base.UvVisSequence.Sample].m_sData[i];
                double abs = refval <= 0.0 ? 0.0 : 1.0 - (sampval / refval);
                absSpectrum.m_sData.Add(abs);
                absSpectrum.m_sBkg.Add(0.0);
            }
            output.m_spectraData.Clear();
            output.m_spectraData.Add(absSpectrum);
            return true;
        }
    }
}
