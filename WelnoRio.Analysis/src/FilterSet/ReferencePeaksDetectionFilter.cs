/*
 * Checks that the output sequence shows a peak at each configured reference wavenumber. Execute
 * sets the validity flag false when any listed position fails a local-maximum test, and returns
 * that flag. CheckFormat rejects a null or empty list. ToPrintableString lists the peaks with one
 * decimal in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class ReferencePeaksDetectionFilter : SpectralQualityFilter, ICheckFormat
    {

        public List<double> ReferencePeaks { get; set; } = new List<double>();

        public ReferencePeaksDetectionFilter()
        {
            m_strErrorString = "Poor reference signal";
        }


        public ReferencePeaksDetectionFilter(string str)
        {
            m_strErrorString = str;
        }

        protected override bool Execute()
        {
            m_bValid = true;
            // Every peak is tested even after a failure, so the flag is false if any one fails. An
            // empty list leaves it true.
            foreach (double referencePeak in ReferencePeaks)
            {
                // The cast to float and back to double reduces the position to float precision.
                float peak_wn = (float)referencePeak;
                if (!IsItAPeak(output, peak_wn))
                {
                    m_bValid = false;
                }
            }
            return m_bValid;
        }



        /// <summary>
        /// A point counts as a peak when it is more than 10 percent above both neighbours 10
        /// wavenumbers away. With neighbours 100 and 120, h must exceed 132. With negative
        /// neighbours the 1.1 factor makes the test looser: for a neighbour of -100, h only has to
        /// exceed -110.
        /// </summary>
        private bool IsItAPeak(Sequence s, double wn)
        {
            double h, h_down, h_up;
            h = s[wn, -1];
            h_down = s[wn - 10, -1];
            h_up = s[wn + 10, -1];

            if ((h > h_down * 1.1) && (h > h_up * 1.1))
            {
                return true;
            }
            return false;
        }

        private bool PeakHeightTest(Sequence s, double wn, double wn_base, double diff)
        {
            double h, h_base;
            h = s[wn, -1];
            h_base = s[wn_base, -1];
            if (h - h_base > diff)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return "ReferencePeaksDetectionFilter";
        }

        public override string ToPrintableString()
        {
            var temp =
                ReferencePeaks.ConvertAll(
                    d => d.ToString("0.0", CultureInfo.InvariantCulture));
            string referencePeaks = string.Join(",", temp);
            return ToString() + ": " + referencePeaks;
        }

        public override void CheckFormat()
        {
            if (ReferencePeaks == null)
            {
                throw new CheckFormatException("No reference peaks section defined");
            }
            if (ReferencePeaks.Count == 0)
            {
                throw new CheckFormatException("The reference peaks list is empty (check for <double></double>");
            }
        }

        public override SpectralFilter FixFormat()
        {
            throw new NotImplementedException("ReferencePeaksDetectionFilter");
        }
    }
}
