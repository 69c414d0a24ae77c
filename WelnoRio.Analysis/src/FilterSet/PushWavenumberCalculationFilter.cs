using WelnoRio.DataStructures;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This calculation filter allows the the kinetic or offline decision maker to make the assumption that
    /// the value of some wavenumber should be immediately placed into the parameter set.
    /// </summary>
    [Serializable]
    public class PushWavenumberCalculationFilter : CalculationFilter
    {
        /// <summary>
        /// Hides the inherited Name so it serializes as an XML attribute.
        /// </summary>
        [XmlAttribute]
        public new string Name;
        [XmlAttribute]
        public string Wavenumber;

        public PushWavenumberCalculationFilter() : base() { }

        protected override bool Execute()
        {
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Wavenumber) || 
                !double.TryParse(Wavenumber, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                return false;

            // Reads from the sequence's position indexer and writes the value invariantly. This
            // filter never sets output itself.
            Parameters.Add(new Parameter(Name, input[val].ToString(CultureInfo.InvariantCulture)));
            return true;
        }
    }
}
