/*
 * Required filter check for signal quality: reference peak detection and minimum signal quality
 * must both appear, plus the smoothing rule from the base check.
 */
using WelnoRio.Analysis.FilterSet;
using System.Collections.Generic;

namespace WelnoRio.Spectra
{
    public class RequiredSpectralQualityFilterCheck : RequiredFilterCheck
    {
        protected static new string m_strAggregateExceptionMessage = "RequiredSpectralQualityFilterCheck.CheckFormat";

        /// <summary>
        /// Uses this class's own list and message.
        /// </summary>
        public static new void CheckFormat(SpectralFilterSet sfs) => CheckFormat(sfs, GetRequiredFiltersList(), m_strAggregateExceptionMessage);

        public static new List<SpectralFilter> GetRequiredFiltersList()
        {
            return new List<SpectralFilter>{

                new ReferencePeaksDetectionFilter(), 
                new MinimumSignalQualityFilter()
            };
        }
    }
}
