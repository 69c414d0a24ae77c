/*
 * Required filter check for the analysis list: background subtraction, wavenumber normalization
 * and spectrum shift, plus the base smoothing rule.
 */
using WelnoRio.Analysis.FilterSet;
using System.Collections.Generic;

namespace WelnoRio.Spectra
{
    public class RequiredSpectralAnalysisFilterCheck : RequiredFilterCheck
    {
        protected static new string m_strAggregateExceptionMessage = "RequiredSpectralAnalysisFilterCheck.CheckFormat";

        /// <summary>
        /// Inside this class, the unqualified names resolve to its own list and message, and the
        /// three-argument call reaches the protected base check.
        /// </summary>
        public static new void CheckFormat(SpectralFilterSet sfs) => CheckFormat(sfs, GetRequiredFiltersList(), m_strAggregateExceptionMessage);

        public static new List<SpectralFilter> GetRequiredFiltersList()
        {
            return new List<SpectralFilter>{

                new BackgroundSubtractionFilter(),
                new NormalizeWavenumbersSpectralFilter(),
                new ShiftSpectrumSpectralFilter()

            };
        }
    }
}
