using System;
using System.Collections.Generic;
using System.Linq;
using WelnoRio.Base;
using WelnoRio.Analysis.FilterSet;

namespace WelnoRio.Analysis.LibraryAnalysis
{
    /// <summary>
    /// Computes the Hit Quality Index (HQI) for a sequence and a library of spectra to allow to find the best match.
    /// </summary>
    public class LibraryMatching
    {
        /// <summary>
        /// Name of the library
        /// </summary>
        public string Name => Library.Name;
        /// <summary>
        /// Count of compared spectra
        /// </summary>
        public int Count => MatchingSpectra.Count;
        /// <summary>
        /// List of compressed matching spectra
        /// </summary>
        public List<CompressedSpectrum> MatchingSpectra = new List<CompressedSpectrum>();
        /// <summary>
        /// Library against which all spectra are compared
        /// </summary>
        protected Library Library;
        /// <summary>
        /// LibraryMatching constructor
        /// </summary>
        /// <param name="lib">Library to use for spectral comparison</param>
        public LibraryMatching(Library lib)
        {
            Library = lib;
        }

        /// <summary>
        /// Comparison algorithm for list ordering
        /// </summary>
        /// <param name="cs1">Spectrum 1</param>
        /// <param name="cs2">Spectrum 2</param>
        /// <returns>Comparison metric</returns>
        protected static int CompareHqis(CompressedSpectrum cs1, CompressedSpectrum cs2)
        {
            // Entries without an HQI attribute count as equal to anything, so their position in
            // the sorted list is not defined.
            if (!cs1.Attributes.ContainsKey("HQI") || !cs2.Attributes.ContainsKey("HQI"))
                return 0;

            var hqi1 = Convert.ToDouble(cs1.Attributes["HQI"]);
            var hqi2 = Convert.ToDouble(cs2.Attributes["HQI"]);
            // Reversed sign sorts highest HQI first.
            return hqi2.CompareTo(hqi1);
        }
        /// <summary>
        /// Matches the passed spectrum against the library of spectra
        /// </summary>
        /// <param name="seq">Spectrum to match against library</param>
        public void Match(Sequence seq)
        {
            double dblHqi = 0;
            MatchingSpectra.Clear();

            // The first and last wavenumbers of the measurement set the range for both the
            // measurement and every library entry, so all vectors cover the same span.
            var leftExtent = (int)seq.m_nWavenumbers.First();
            var rightExtent = (int)seq.m_nWavenumbers.Last();

            var sf1 = new SpectralFilterSet(seq);
            sf1.Add(new NormalizeWavenumbersSpectralFilter(leftExtent, rightExtent));
            // The same filters must be applied to both sides, or the HQI compares differently
            // processed data.
            sf1.Add(new SavitskyGolayFilter(1, 2, 15));
            sf1.Process();

            for (int i = 0; i < Library.Count; i++) // For each library item
            {
                // A new filter set per entry keeps one entry's processing from carrying over into
                // the next.
                var sf2 = new SpectralFilterSet(Library.Take(i));
                sf2.Add(new NormalizeWavenumbersSpectralFilter(leftExtent, rightExtent));
                sf2.Add(new SavitskyGolayFilter(1, 2, 15));
                sf2.Process();

                dblHqi = HitQualityIndex.HQI(sf1.output.m_spectraData[0], sf2.output.m_spectraData[0]);

                sf2.output.m_strTarget = Library[i];
                var cs = new CompressedSpectrum(sf2.output, 0);
                // Stored as a four-decimal string; CompareHqis parses it back, so ties below that
                // precision compare equal.
                cs.Attributes.Add("HQI", dblHqi.ToString("0.0000"));
                MatchingSpectra.Add(cs);
            }
            MatchingSpectra.Sort(CompareHqis);
        }

        /// <summary>
        /// Finds the maximum spectrum in the library and its HQI.
        /// </summary>
        /// <param name="seq">Spectrum to match against library</param>
        /// <param name="max">Resulting HQI</param>
        /// <returns>Library database index with the maximum HQI metric</returns>
        public int Max(Sequence seq, out double max)
        {
            // Unlike Match, no smoothing filter is applied here, so scores can differ from those
            // in MatchingSpectra.
            double dblHqi = 0;
            max = 0.0;
            int index = 0;

            var sf1 = new NormalizeWavenumbersSpectralFilter((int)seq.m_nWavenumbers.First(),
                (int)seq.m_nWavenumbers.Last());
            sf1.input = seq;
            sf1.Process();

            for (int i = 0; i < Library.Count; i++) // For each library item
            {
                var sf = new NormalizeWavenumbersSpectralFilter((int)seq.m_nWavenumbers.First(),
                    (int)seq.m_nWavenumbers.Last());
                sf.input = Library.Take(i);
                sf.Process();

                dblHqi = HitQualityIndex.HQI(sf1.output.m_spectraData[0], sf.output.m_spectraData[0]);
                // Strict comparison keeps the first of equal maxima; NaN scores are never picked.
                // If nothing exceeds 0, index 0 is returned with max 0.
                if (max < dblHqi)
                {
                    max = dblHqi;
                    index = i;
                }
            }
            return index;
        }
    }
}
