using System;
using System.Xml.Serialization;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This calculation filter will set a known constant value into the parameter set.
    /// This is used to inject known values for downstream process.
    /// [Name] and [Value] are two required values.
    /// </summary>
    [Serializable]
    public class ConstantCalculationFilter : CalculationFilter
    {
        [XmlAttribute]
        public new string Value { get; set; }

        public ConstantCalculationFilter() : base() { }

        protected override bool Execute()
        {
            // Both fields are required. A missing one fails the stage without changing the
            // parameters.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Value))
                return false;
            Parameters.Add(new Parameter(Name, Value));
            return true;
        }

        public override string ToPrintableString()
        {
            return "ConstantCalculationFilter: " + Name + " => " + Value;
        }
    }
}
