/*
 * Multiplies each spectrum by a factor. The factor is either a fixed constant or that constant
 * divided by a statistic of the spectrum over a wavenumber window. Execute copies the input and
 * may take the constant from a named run parameter. It then maps Parameter1 and Parameter2 to
 * indices and rebuilds the output spectrum list, one scaled spectrum at a time and in input order.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using WelnoRio.Base;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class ScalingFilter : SpectralFilter
    {
        [XmlAttribute]
        public double ScaleValue { get; set; } = 1;

        /// <summary>
        /// Matched case-sensitively against CONST, MAX, MIN, AVE or AVERAGE, and AREA. Any other
        /// value keeps the statistic at 1, so it scales by ScaleValue but still needs valid window
        /// indices.
        /// </summary>
        public string ScaleType { get; set; } = "MAX";


        [XmlAttribute]
        public string Parameter_In_ScalingFactor { get; set; }

        public double Parameter1 { get; set; }
        public double Parameter2 { get; set; }


        public ScalingFilter()
        {
        }

        public ScalingFilter(double nScaleFactor)
        {
            ScaleValue = nScaleFactor;
            ScaleType = "CONST";
        }

        public ScalingFilter(double nLowWn, double nHighWn, string type = "MAX")
        {
            ScaleType = type;
            Parameter1 = nLowWn;
            Parameter2 = nHighWn;
        }

        public double GetScaleFactor()
        {
            return ScaleValue;
        }

        #region Execution
        protected override bool Execute()
        {
            output = input.DeepCopy();

            output.m_spectraData.Clear();
            // A parseable parameter overwrites ScaleValue and ScaleType on the instance itself, so
            // the switch to CONST remains in later runs even when the parameter is absent.
            // double.TryParse uses the current culture, so the decimal separator follows machine
            // settings.
            if (!string.IsNullOrEmpty(Parameter_In_ScalingFactor) && double.TryParse(Parameters[Parameter_In_ScalingFactor], out double value))
            {
                ScaleValue = value;
                ScaleType = "CONST";
                Console.WriteLine($"CONST scale Parameter_In_ScalingFactor => {ScaleValue}");
            }


            int start = input.WavenumberToIndex(Parameter1);
            int end = input.WavenumberToIndex(Parameter2);
            // The window is inclusive: indices 10 and 14 give a range of 5 samples.
            int end_diff = end - start + 1;

            for (int j = 0; j < input.Count; j++)
            {
                // Each spectrum gets its own factor derived from ScaleValue: with ScaleValue 1 and
                // maxima 2 then 4, the spectra are scaled by 1/2 and 1/4.
                double factor = ScaleValue;
                if (ScaleType != "CONST")
                {
                    double area = 1;
                    // This check runs on the first spectrum, after output has been cleared.
                    // Invalid bounds therefore return false with an empty spectrum list in output.
                    if (start < 0 || end < 0 || end < start)
                    {
                        return false;
                    }

                    if (ScaleType == "MAX")
                    {
                        area = input.m_spectraData[j].m_sData.GetRange(start, end_diff).Max();
                    }
                    else if (ScaleType == "MIN")
                    {
                        area = input.m_spectraData[j].m_sData.GetRange(start, end_diff).Min();
                    }
                    else if (ScaleType == "AVE" || ScaleType == "AVERAGE")
                    {
                        area = input.m_spectraData[j].m_sData.GetRange(start, end_diff).Average();
                    }
                    else if (ScaleType == "AREA")
                    {
                        area = input.m_spectraData[j].m_sData.GetRange(start, end_diff).Sum();
                    }

                    // A zero statistic falls back to plain ScaleValue instead of dividing. For
                    // example, an AREA that sums to 0 leaves the spectrum multiplied by
                    // ScaleValue.
                    factor = area != 0 ? ScaleValue / area : ScaleValue;
                }

                output.m_spectraData.Add(input.m_spectraData[j] * factor);
            }

            return true;
        }
        #endregion Execution

        // Filter Overide Functions

        public override string ToString()
        {
            return "ScalingFilter";
        }

        public override string ToPrintableString()
        {
            return ToString() + $": {ScaleType} on [{Parameter1},{Parameter2}]";
        }
    }
}
