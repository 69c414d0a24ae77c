using System;
using WelnoRio.Base;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis.LibraryAnalysis
{
    /// <summary>
    /// Compares vectors of data using the Hit Quality Index
    /// </summary>
    public class HitQualityIndex
    {
        /// <summary>
        /// Returns the Hit Quality Index (HQI)
        /// </summary>
        /// <param name="s1">Spectrum 1</param>
        /// <param name="s2">Spectrum 2</param>
        /// <returns>HQI</returns>
        public static double HQI(Spectrum s1, Spectrum s2)
        {
            // Unequal point counts cannot be paired element by element, so NaN is returned instead
            // of a score.
            if (s1.m_sData.Count != s2.m_sData.Count)
                return double.NaN;

            double dotProduct = s1 * s2;
            double aLengthSquared = s1 * s1;
            double bLengthSquared = s2 * s2;

            // The squared cosine of the angle between the two vectors: 1 for proportional spectra,
            // 0 for orthogonal ones. Scaling either spectrum leaves it unchanged; a zero spectrum
            // gives 0/0, which is NaN.
            return (dotProduct * dotProduct) / (aLengthSquared * bLengthSquared);
        }

        /// <summary>
        /// Returns the Hit Quality Index (HQI)
        /// </summary>
        /// <param name="seq1">Sequence 1 (must have 1 element)</param>
        /// <param name="seq2">Sequence 2 (must have 1 element)</param>
        /// <returns>HQI</returns>
        public static double HQI(Sequence seq1, Sequence seq2)
        {
            // Only the first spectrum of each sequence is used; an empty one yields NaN.
            if (seq1.Count == 0 || seq2.Count == 0)
                return double.NaN;

            var a = seq1.m_spectraData[0].DeepCopy();
            // Both copies come from seq1, so b only serves as a container with seq1's layout;
            // every value in it is overwritten below.
            var b = seq1.m_spectraData[0].DeepCopy();

            for (int i = 0; i < a.m_sData.Count; i++)
            {
                double wavenumber = seq1.m_nWavenumbers[i];
                // Seq2 is sampled at seq1's wavenumbers so both vectors line up point for point.
                b.m_sData[i] = seq2[wavenumber];
            }

            return HQI(a, b);
        }

        /// <summary>
        /// Returns the Hit Quality Index (HQI) between two sequences with 1 spectrum each.
        /// Sequences are processed using the default filter set and normalized between
        /// start and end.
        /// </summary>
        /// <param name="seq1">Sequence 1 (must have 1 element)</param>
        /// <param name="seq2">Sequence 2 (must have 1 element)</param>
        /// <returns>HQI</returns>
        public static double HQI(Sequence seq1,
            Sequence seq2,
            int start,
            int end,
            SpectralFilterSet sfs = null,
            bool bDisplay = false)
        {
            // Empty input scores 0.0 here, unlike the NaN of the overloads above; a null sequence
            // does not stop here.
            if (seq1?.Count == 0 || seq2?.Count == 0)
                return 0.0;

            // Each sequence gets its own clone so that adding the normalization filter never
            // alters the caller's filter set or the other chain.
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
            return HQI(s1, s2);
        }
    }
}
