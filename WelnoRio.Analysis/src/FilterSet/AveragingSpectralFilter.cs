using System;
using System.Linq;
using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Replaces the spectra by one spectrum, their point-by-point mean (data and background); it
    /// keeps the first spectrum's timestamp and settings.
    /// </summary>
    [Serializable]
    public class AveragingSpectralFilter : SpectralFilter
    {
        public AveragingSpectralFilter()
        {
            input = null;
        }

        protected override bool Execute()
        {
            if (input.Count == 0)
                return false;

            var average = input.m_spectraData[0].DeepCopy();
            average.m_sData = Enumerable.Range(0, average.m_sData.Count).Select(i => input.m_spectraData.Average(s => s.m_sData[i])).ToList();
            average.m_sBkg = Enumerable.Range(0, average.m_sBkg.Count).Select(i => input.m_spectraData.Average(s => s.m_sBkg[i])).ToList();

            output.m_spectraData.Clear();
            output.m_spectraData.Add(average);
            return true;
        }
    }
}
