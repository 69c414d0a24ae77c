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
        /// Subtracts the absolute minus current reference difference; indexing uses the integer j
        /// as the wavenumber key, not the input wavenumber.
        /// </summary>
        protected override bool Execute()
        {
            if (input == null || m_csAbsoluteReference == null)
            {
                return false;
            }

            Sequence absRef = m_csAbsoluteReference.GetSequence();
            // Unlike the base class, no run-parameter lookup or null check is made for the current
            // reference.
            Sequence targRef = m_csCurrentReference.GetSequence();

            int nCount = input.m_nWavenumbers.Count;

            for (int i = 0; i < input.m_spectraData.Count; i++)     // for each spectrum
            {
                for (int j = 0; j < nCount; j++)          // for each wavenumber
                {
                    output.m_spectraData[i].m_sData[j] -= absRef[j, -1] - targRef[j, -1];
                }
            }
            return true;
        }
    }
}
