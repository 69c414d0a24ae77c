using WelnoRio.DataStructures;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This calculation filter finds the wavenumber whose mean value is the highest within the lower and upper ranges.
    /// Then, it adds to the parameter set the wavenumber to the input key.
    /// </summary>
    [Serializable]
    public class MaximumIntensityWavenumberCalculationFilter : CalculationFilter
    {
        /// <summary>
        /// Low and High are parsed invariantly, so a dot is always the decimal separator. Their
        /// order does not matter.
        /// </summary>
        [XmlAttribute]
        public string Low { get; set; }
        [XmlAttribute]
        public string High { get; set; }
        [XmlAttribute]
        public string Name { get; set; } = "WavenumberMaxIntensity";

        public MaximumIntensityWavenumberCalculationFilter() : base() { }

        protected override bool Execute()
        {
            //naive copy of the input so nothing is lost
            output = input;

            if (string.IsNullOrEmpty(Low) || string.IsNullOrEmpty(High))
                return false;

            if (!double.TryParse(Low, NumberStyles.Float, CultureInfo.InvariantCulture, out double low))
                return false;
            if (!double.TryParse(High, NumberStyles.Float, CultureInfo.InvariantCulture, out double high))
                return false;

            if (low > high)
            {
                double tmp = low;
                low = high;
                high = tmp;
            }

            //find the indexes of the regions to care about
            int lowIdx = input.WavenumberToIndex(low);
            int highIdx = input.WavenumberToIndex(high);

            // Bounds are checked here so that GetRange below gets valid arguments.
            if (lowIdx < 0)
                return false;

            if (!(highIdx < input.m_nWavenumbers.Count))
                return false;

            //cycle through all spectra and find the wavenumber with the highest mean intensity
            int nSpectra = input.m_spectraData.Count;
            double maxIntenWavenumberAve = 0.0f;

            for (int spectrum = 0; spectrum < nSpectra; spectrum++)
            {
                // The range excludes highIdx, and it must not be empty, or Max throws.
                List<double> subVec = input.m_spectraData[spectrum].m_sData.GetRange(lowIdx, highIdx - lowIdx);
                double maxIntensity = subVec.Max();
                // The first occurrence wins when the maximum repeats.
                int idx = subVec.FindIndex(d => d == maxIntensity);

                // The peak position from each spectrum is averaged. For example, peaks at 500 and
                // 502 give 501.
                maxIntenWavenumberAve += input.m_nWavenumbers[idx + lowIdx];
            }
            // With no spectra, this divides by zero and yields NaN.
            double result = maxIntenWavenumberAve / nSpectra;

            Parameters.Add(new Parameter(Name, result.ToString(CultureInfo.InvariantCulture)));
            return true;
        }
    }
}
