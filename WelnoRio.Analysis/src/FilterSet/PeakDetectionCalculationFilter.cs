using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.Analysis.FilterSet
{

    /// <summary>
    /// This filter performs peak detection on the input sequence using the second derivative method
    /// </summary>
    [Serializable]
    public class PeakDetectionCalculationFilter : CalculationFilter
    {
        public List<int> m_peakIndices = new List<int>();

        public PeakDetectionCalculationFilter() : base() { }

        public PeakDetectionCalculationFilter(Sequence seq) : base()
        {
            input = seq.DeepCopy();
        }

        protected override bool Execute()
        {
            //find the second derivative of the spectra
            SpectralFilterSet filters = new SpectralFilterSet(input.DeepCopy());
            // Smooths and takes the second derivative, where a negative dip marks a peak.
            filters.Add(new SavitskyGolayFilter(2, 4, 11));
            filters.Process(null);

            //skipping the first fifty points, identify the max peak
            int maxStartIdx = 50;
            int maxEndIdx = filters.output.m_spectraData[0].m_sData.Count;
            // The first 50 points are skipped when finding the maximum. This needs more than 50
            // points.
            double dblMaxValue = input.m_spectraData[0].m_sData.GetRange(maxStartIdx, maxEndIdx - maxStartIdx).Max();
            int idxMax = input.m_spectraData[0].m_sData.FindIndex(d => d == dblMaxValue);

            //find the stp threshold numerically
            double threshold = (DataAnalysis.StandardDeviation(filters.output.m_spectraData[0].m_sData.GetRange(maxEndIdx - maxStartIdx, maxStartIdx)) * -10.0f
                + filters.output[idxMax] / 50.0f) / 2.0f;

            //Preload the result with 0 values
            output.m_spectraData.Last().m_sData.Clear(); //second derivative
            // Output is a mask: the raw value where the derivative is at or below the threshold,
            // and 0 elsewhere.
            for (int i = 0; i < maxEndIdx; i++) //Indexes of peaks cross the threshold in output and store threshold values in the output
                if (filters.output.m_spectraData[0].m_sData[i] <= threshold)
                {
                    m_peakIndices.Add(i);
                    output.m_spectraData.Last().m_sData.Add(input.m_spectraData[0].m_sData[i]); //Store threshold values
                }
                else
                    output.m_spectraData.Last().m_sData.Add(0.0);

            //Cluster peak indexes
            List<List<int>> groupedIndices = new List<List<int>>() { new List<int>() };
            int peakIndicesSize = m_peakIndices.Count - 1;
            // Groups consecutive indices into runs. Isolated indices end up in empty groups that
            // are removed below.
            for (int i = 0; i < peakIndicesSize; i++) //mark off contiguous chunks of peaks to choose from
                if (m_peakIndices[i] == m_peakIndices[i + 1] - 1)
                {
                    groupedIndices.Last().Add(m_peakIndices[i]);
                }
                else
                {
                    if (i > 0 && m_peakIndices[i - 1] == m_peakIndices[i] - 1)
                    {
                        groupedIndices.Last().Add(m_peakIndices[i]);
                    }
                    groupedIndices.Add(new List<int>());
                }

            // Fewer than two crossings leave nothing to append here.
            if (peakIndicesSize >= 1 && m_peakIndices[peakIndicesSize - 1] == m_peakIndices[peakIndicesSize] - 1)
            {
                groupedIndices.Last().Add(m_peakIndices[peakIndicesSize]);
            }
            groupedIndices.RemoveAll(row => row.Count == 0);

            //Zero out the list of tossed peaks
            m_peakIndices.Clear();

            //Find the single max peaks
            List<double> peakHeights = new List<double>();
            for (int i = 0; i < groupedIndices.Count; i++)
            {
                double maxPeakValue = 0.0;
                int maxPeakIndex = 0;
                for (int j = 0; j < groupedIndices[i].Count; j++)
                {
                    double peak = output.m_spectraData.Last().m_sData[groupedIndices[i][j]];
                    // Only positive raw values can be chosen. Otherwise index 0 is recorded.
                    if (peak > maxPeakValue)
                    {
                        maxPeakValue = peak;
                        maxPeakIndex = groupedIndices[i][j];
                    }
                }
                m_peakIndices.Add(maxPeakIndex); //record found peaks in the filter
                peakHeights.Add(maxPeakValue);
            }

            return true;
        }
    }
}
