/*
 * Subtracts one fixed spectrum from every spectrum of the sequence. The reference comes from the
 * constructor or the write-only Subtraction property, each of which unpacks a CompressedSpectrum.
 * Execute fails when no reference is set or when its length differs from the first input spectrum.
 * Otherwise it rebuilds the output list as each input spectrum minus the reference.
 */
using System;
using System.ComponentModel;
using System.Linq;

using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SpectrumSubtractionFilter : SubtractionFilter
    {
        /// <summary>
        /// Spectra subtraction parameter
        /// </summary>
        private Spectrum m_spectraSub;

        /// <summary>
        /// Public Spectrum Setter
        /// </summary>
        public CompressedSpectrum Subtraction
        {
            set { m_spectraSub = value.GetSpectrum(); }
        }

        public SpectrumSubtractionFilter()
        {
        }

        public SpectrumSubtractionFilter(CompressedSpectrum spectrum)
        {
            m_spectraSub = spectrum.GetSpectrum();
        }

        protected override bool Execute()
        {

            if (m_spectraSub == null)
            {
                return false;
            }

            // we are only subtracting if the number of samples are the same
            if (m_spectraSub.m_sData.Count() != input.m_spectraData.First().m_sData.Count())
            {
                return false;
            }

            // Only the first input spectrum's length is compared. Output is cleared only after
            // both checks pass, so a failed run leaves output as it was.
            output.m_spectraData.Clear();
            for (int i = 0; i < input.m_spectraData.Count; i++)
            {
                output.m_spectraData.Add(input.m_spectraData[i] - m_spectraSub);
            }
            return true;
        }

    }
}
