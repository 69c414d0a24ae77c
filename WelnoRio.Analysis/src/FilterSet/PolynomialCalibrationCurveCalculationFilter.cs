using WelnoRio.Analysis.CalibrationCurves;
using WelnoRio.DataStructures;
using System;
using System.Xml.Serialization;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This filter is intended to take existing parameters like amplitude and baseline
    /// and compute a polynomial statistic of the input. 
    /// </summary>
    [Serializable]
    public class PolynomialCalibrationCurveCalculationFilter : CalculationFilter
    {
        /// <summary>
        /// This is the final key of the parameter set to be added in
        /// </summary>
        public string Parameter_Out_Result = "PolynomialCalibrationCurveResult";

        /// <summary>
        /// A null Curve makes Execute return false, but ToPrintableString would throw.
        /// </summary>
        public PolynomialCalibrationCurve Curve;

        public PolynomialCalibrationCurveCalculationFilter() : base() { }

        protected override bool Execute()
        {
            //naive copy of the input so nothing is lost
            output = input;

            if (Curve == null)
                return false;

            // Evaluated from parameters pushed by earlier stages, not from the spectra.
            double result = Curve.Calculate(Parameters);
            Parameters.Add(new Parameter(Parameter_Out_Result, result.ToString("0.00000")));
            output = input;

            return true;
        }

        public override string ToPrintableString()
        {
            // Throws when Curve is null.
            return "PolynomialCalibrationCurveCalculationFilter: " + Curve.Version;
        }
    }
}
