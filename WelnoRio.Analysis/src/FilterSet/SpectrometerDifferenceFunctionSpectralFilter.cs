using System;
using System.Xml.Serialization;

using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class SpectrometerDifferenceFunctionSpectralFilter
        : SpectrometerResponseFunctionSpectralFilter
    {
        public SpectrometerDifferenceFunctionSpectralFilter()
        {
            input = null;
        }

        /// <summary>
        /// Subtracts the absolute minus current reference difference, both sampled at each input
        /// wavenumber.
        /// </summary>
        protected override bool Execute()
        {
            if (input == null || m_csAbsoluteReference == null)
            {
                return false;
            }

            Sequence absRef = m_csAbsoluteReference.GetSequence();
            // Unlike the base class, no run-parameter lookup is made for the current reference; as
            // there, no current reference means nothing to correct.
            if (m_csCurrentReference == null)
            {
                return true;
            }
            Sequence targRef = m_csCurrentReference.GetSequence();

            int nCount = input.m_nWavenumbers.Count;

            for (int i = 0; i < input.m_spectraData.Count; i++)     // for each spectrum
            {
                for (int j = 0; j < nCount; j++)          // for each wavenumber
                {
                    output.m_spectraData[i].m_sData[j] -= absRef[input.m_nWavenumbers[j], -1] - targRef[input.m_nWavenumbers[j], -1];
                }
            }
            return true;
        }
    }
}
