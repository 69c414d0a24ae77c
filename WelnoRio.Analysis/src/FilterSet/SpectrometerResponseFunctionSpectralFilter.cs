/*
 * Corrects every spectrum for instrument response. Each sample is multiplied by the ratio of an
 * absolute reference to a current reference at the same wavenumber. Execute needs the input and
 * the absolute reference. A run parameter holding XML can replace the current reference, and when
 * there is no current reference, no correction is applied and success is returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [XmlInclude(typeof(SpectrometerDifferenceFunctionSpectralFilter))]
    [Serializable]
    public class SpectrometerResponseFunctionSpectralFilter : SpectralFilter
    {
        protected CompressedSpectrum m_csAbsoluteReference;
        protected CompressedSpectrum m_csCurrentReference;
        /// <summary>
        /// This is the key looked up in Parameters to find a replacement current reference. It is
        /// empty by default.
        /// </summary>
        protected string m_strRelativeReferenceSpectrumName = string.Empty;

        public CompressedSpectrum AbsoluteReferenceSpectrum
        {
            get { return m_csAbsoluteReference; }
            set { m_csAbsoluteReference = value; }
        }

        public CompressedSpectrum CurrentReferenceSpectrum
        {
            get { return m_csCurrentReference; }
            set { m_csCurrentReference = value; }
        }

        public string Parameter_In_RelativeReferenceSpectrumName
        {
            get { return m_strRelativeReferenceSpectrumName; }
            set { m_strRelativeReferenceSpectrumName = value; }
        }

        public SpectrometerResponseFunctionSpectralFilter()
        {
            input = null;
        }

        public SpectrometerResponseFunctionSpectralFilter(Sequence seq, CompressedSpectrum csRelative)
        {
            input = seq.DeepCopy();
            m_csCurrentReference = csRelative;
        }

        protected override bool Execute()
        {
            if (input == null || m_csAbsoluteReference == null)
            {
                return false;
            }

            string test = Parameters[m_strRelativeReferenceSpectrumName];
            // A non-null value is parsed as XML and replaces the configured current reference, for
            // this run and for later ones.
            if (test != null)
                m_csCurrentReference = CompressedSpectrum.FromXml(test);

            if (m_csCurrentReference == null)
            {
                return true;
            }

            Sequence absRef = m_csAbsoluteReference.GetSequence();
            Sequence targRef = m_csCurrentReference.GetSequence();
            List<double> correction = new List<double>();
            foreach (double d in input.m_nWavenumbers)
            {
                double absValue = absRef[d, -1];
                double refValue = targRef[d, -1];
                // Ratio example: absolute 50 and current 25 give a factor of 2. A current value of
                // 0 gives a factor of 0, which zeroes that sample instead of dividing.
                correction.Add(refValue == 0 ? 0 : absValue / refValue);
            }

            int nWavenumberCount = input.m_nWavenumbers.Count;
            // The loop sizes come from input but the writes go to output, so output needs at least
            // as many spectra as input and at least as many samples per spectrum as the input
            // axis.
            for (int i = 0; i < input.m_spectraData.Count; i++)     // for each spectrum
            {
                for (int j = 0; j < nWavenumberCount; j++)   // for each wavenumber
                {
                    output.m_spectraData[i].m_sData[j] *= correction[j];
                }
            }
            return true;
        }
    }
}
