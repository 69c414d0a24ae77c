using System;
using System.Linq;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This quality filter is intended to be used after preconditions have been met and results
    /// in a usuable sequence. This filter specifies that the highest signal point must be at least
    /// greater than a predefined amount
    /// </summary>
    [Serializable]
    public class MinimumSignalQualityFilter : SpectralQualityFilter
    {
        public double Level { get; set; } = 64000.0;
        public double StartWavenumber { get; set; } = double.NaN;
        public double EndWavenumber { get; set; } = double.NaN;

        public MinimumSignalQualityFilter() : base()
        {
            m_strErrorString = "Low Signal";
        }

        /// <summary>
        /// This constructor leaves the default error string unset.
        /// </summary>
        public MinimumSignalQualityFilter(int min) : base()
        {
            Level = min;
        }

        protected override bool Execute()
        {
            //start optimistically
            m_bValid = true;

            // An empty sequence fails while m_bValid stays true.
            if (output.m_spectraData.Count == 0)
                return false;

            if (!double.IsNaN(StartWavenumber) && !double.IsNaN(EndWavenumber)) {
                //If the end wavenumbers are set, do an optimization, if possible
                int regStart = output.WavenumberToIndex(StartWavenumber);
                int regEnd = output.WavenumberToIndex(EndWavenumber);

                //test ordering
                if (regEnd <= regStart) {
                    int _temp = regEnd;
                    regEnd = regStart;
                    regStart = _temp;
                }

                int count = output.m_spectraData[0].m_sData.Count();
                // Ensure the counts are right
                if (regEnd >= count || regEnd == regStart || regStart < 0)
                    return false;

                // grab the rant and check the error
                System.Collections.Generic.List<double> testVals = output.m_spectraData[0].m_sData.GetRange(regStart, regEnd - regStart);
                if ((testVals==null) || (testVals.Count == 0) || (testVals.Max() < Level))
                    m_bValid = false;
            }

            //No optimization here
            else if (output.m_spectraData[0].m_sData.Max() < Level)
                m_bValid = false;

            return m_bValid;

        }

        public override string ToString()
        {
            return "MinimumSignalQualityFilter";
        }
    }
}
