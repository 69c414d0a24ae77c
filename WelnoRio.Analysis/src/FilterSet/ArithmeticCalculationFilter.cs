using System;
using System.Globalization;
using System.Xml.Serialization;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Sets the parameter [Name] to [Left] [Operator] [Right], where each operand is the name of
    /// a parameter already in the set or a number. Operators: + - * /.
    /// </summary>
    [Serializable]
    public class ArithmeticCalculationFilter : CalculationFilter
    {
        [XmlAttribute]
        public string Left { get; set; }

        [XmlAttribute]
        public string Operator { get; set; } = "+";

        [XmlAttribute]
        public string Right { get; set; }

        public ArithmeticCalculationFilter() : base() { }

        protected override bool Execute()
        {
            // A missing name or operand fails the stage without changing the parameters.
            if (string.IsNullOrEmpty(Name) || !TryGetOperand(Left, out double a) || !TryGetOperand(Right, out double b))
                return false;

            double dblResult;
            switch (Operator)
            {
                case "+": dblResult = a + b; break;
                case "-": dblResult = a - b; break;
                case "*": dblResult = a * b; break;
                case "/": dblResult = a / b; break;
                default: return false;
            }

            Parameters.Add(new Parameter(Name, dblResult.ToString(CultureInfo.InvariantCulture)));
            return true;
        }

        private bool TryGetOperand(string strOperand, out double dblValue)
        {
            dblValue = double.NaN;
            if (string.IsNullOrEmpty(strOperand))
                return false;
            string strValue = Parameters[strOperand] ?? strOperand;
            return double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue);
        }

        public override string ToPrintableString()
        {
            return "ArithmeticCalculationFilter: " + Name + " => " + Left + " " + Operator + " " + Right;
        }
    }
}
