/*
 * Required filter check for the union of the analysis and quality lists, five filters in all, plus
 * the base smoothing rule.
 */
using WelnoRio.Analysis.FilterSet;
using System.Collections.Generic;

namespace WelnoRio.Spectra
{
    public class RequiredSpectralFiltersCheck : RequiredFilterCheck
    {
        protected static new string m_strAggregateExceptionMessage = "RequiredSpectralFiltersCheck.CheckFormat";

        public static new void CheckFormat(SpectralFilterSet sfs) => CheckFormat(sfs, GetRequiredFiltersList(), m_strAggregateExceptionMessage);

        public static new List<SpectralFilter> GetRequiredFiltersList()
        {
            // Builds fresh instances on each call and keeps the sublists' order: analysis filters
            // first, then quality filters.
            List<SpectralFilter> list = new List<SpectralFilter>();
            list.AddRange(RequiredSpectralAnalysisFilterCheck.GetRequiredFiltersList());
            list.AddRange(RequiredSpectralQualityFilterCheck.GetRequiredFiltersList());
            return list;
        }
    }
}
