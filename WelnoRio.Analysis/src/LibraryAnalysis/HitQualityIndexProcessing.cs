using System;
using System.Collections.Generic;
using System.Linq;
using WelnoRio.Base;
using WelnoRio.Helpers;
using WelnoRio.Analysis.FilterSet;

namespace WelnoRio.Analysis.LibraryAnalysis
{
    /// <summary>
    /// Computes the partial HQI by varying one wavenumber between start and end and computing
    /// the HQI between sets one and two.  If seq2 is the standard set, you compute seq1 with the
    /// data deleted for the specified wavenumber.  The numer of elements returned is the end-start value.
    /// </summary>
    public static class HitQualityIndexProcessing
    {
        /// <summary>
        /// Compute the Hit Quality Index, varying the contribution from each element
        /// between start and end wavenumbers.  Compute the HQI by substituting data from Sequence2
        /// in Sequence1.  Return the resulting vales as percentages.
        /// </summary>
        /// <param name="seq1">Arbitrary set</param>
        /// <param name="seq2">Standard set</param>
        /// <returns>List of partial HQI values</returns>
        public static List<double> HqiPercentages(Sequence seq1,
            Sequence seq2,
            int start,
            int end,
            SpectralFilterSet sfs)
        {
            var magnitudes = new List<double>();
            // A null result means empty input; a null sequence is not caught here.
            if (seq1?.Count == 0 || seq2?.Count == 0)
                return null;

            var sf1 = ObjectCopier.Clone(sfs) ?? new SpectralFilterSet();
            var sf2 = ObjectCopier.Clone(sfs) ?? new SpectralFilterSet();

            // SF for Sequence 1
            sf1.input = seq1;
            sf1.Add(new NormalizeWavenumbersSpectralFilter(start, end));
            sf1.Process();

            // SF for Sequence2
            sf2.input = seq2;
            sf2.Add(new NormalizeWavenumbersSpectralFilter(start, end));
            sf2.Process();

            Spectrum s1 = sf1.output.m_spectraData[0];
            Spectrum s2 = sf2.output.m_spectraData[0];
            // Baseline score of the unmodified pair that every substituted score is compared
            // against.
            var hqi = HitQualityIndex.HQI(s1, s2);

            int difference = end - start;
            // Index i runs over filtered points 0..end-start-1, so the filtered spectrum must hold
            // at least end-start points.
            for (int i = 0; i < difference; i++)
            {
                double value = sf1.output.m_spectraData[0].m_sData[i];
                // Substitutes one point of the standard into spectrum 1, scores it, then restores
                // the point before the next step, so only one point differs at any time.
                sf1.output.m_spectraData[0].m_sData[i] = sf2.output.m_spectraData[0].m_sData[i];
                double hqi2 = HitQualityIndex.HQI(sf1.output.m_spectraData[0], s2);
                // Relative change from the baseline; 0.95 against 0.90 gives about 0.056.
                double magnitude = Math.Abs((hqi2 / hqi) - 1);
                magnitudes.Add(magnitude);
                sf1.output.m_spectraData[0].m_sData[i] = value;
            }

            Rescale(magnitudes);
            return magnitudes;
        }

        private static void Rescale(List<double> percentages)
        {
            int n = percentages.Count;
            // Reference ceiling sqrt(n/(n-1))-1; for n=4 it is about 0.155. With n=1 the division
            // by zero gives infinity, and an empty list makes Min throw.
            var maxPctValue = Math.Sqrt(n / (n - 1.0)) - 1.0;
            var min = percentages.Min();

            // If the ceiling equals the minimum the division would be by zero, so the values are
            // left unscaled.
            if (!maxPctValue.Equals(min))
            {
                for (int i = 0; i < percentages.Count; i++)
                {
                    // Maps the minimum to 0 and the ceiling to 1; values outside that band are
                    // clamped below.
                    percentages[i] = (percentages[i] - min) / (maxPctValue - min);

                    if (percentages[i] < 0)
                        percentages[i] = 0;

                    if (percentages[i] > 1)
                        percentages[i] = 1;
                }
            }
        }
    }
}
