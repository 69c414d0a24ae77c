using System;
using System.Linq;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This quality filter is intended to be used after preconditions have been met and results
    /// in a usuable sequence. This filter specifies that the signal cannot be more than a fixed value.
    /// </summary>
    [Serializable]
    public class MaximumSignalQualityFilter : SpectralQualityFilter
    {
        public double Level { get; set; } = 64000.0;
        public double StartWavenumber { get; set; } = double.NaN;
        public double EndWavenumber { get; set; } = double.NaN;

        public MaximumSignalQualityFilter() : base()
        {
            m_strErrorString = "High/saturated signal";
        }

        /// <summary>
        /// This constructor leaves the default error string unset.
        /// </summary>
        public MaximumSignalQualityFilter(int max) : base()
        {
            Level = max;
        }

        protected override bool Execute()
        {
            //start optimistically
            m_bValid = true;

            //If the end wavenumbers are set, do an optimization, if possible
            if (!double.IsNaN(StartWavenumber) && !double.IsNaN(EndWavenumber))
            {
                // Indices follow the order of the wavenumbers given. Reversed or equal bounds fail
                // the stage, while m_bValid stays true.
                int start = output.WavenumberToIndex(StartWavenumber);
                int end = output.WavenumberToIndex(EndWavenumber);

                if (end <= start)
                    return false;

                // Only the first spectrum is checked. The range excludes end.
                if (output.m_spectraData[0].m_sData.GetRange(start, end - start).Max() > Level)
                    m_bValid = false;
            }

            //No optimization here
            else if (output.m_spectraData[0].m_sData.Max() > Level)
                m_bValid = false;

            return m_bValid;
        }

        public override string ToString()
        {
            return "MaximumSignalQualityFilter";
        }
    }
}
