using WelnoRio.Analysis.CalibrationCurves;
using WelnoRio.DataStructures;
using System;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// This filter is intended to take existing parameters like amplitude and baseline
    /// and compute the statistic for mars calibration curve [2019-12-03]
    /// </summary>
    [Serializable]
    public class MarsCalibrationCurveCalculationFilter : CalculationFilter
    {
        /// <summary>
        /// This is the final key of the parameter set to be added in
        /// </summary>
        public string Parameter_Out_Result = "MarsCalibrationCurveResult";

        /// <summary>
        /// A null Curve makes Execute return false, but ToPrintableString would throw.
        /// </summary>
        public MARSCalibrationCurve Curve;

        public MarsCalibrationCurveCalculationFilter() { }

        protected override bool Execute()
        {
            //naive copy of the input so nothing is lost
            output = input;

            if (Curve == null)
                return false;

            // The curve is evaluated on the sequence itself, unlike the polynomial variant, which
            // reads from the parameter set.
            double result = Curve.Calculate(input);
            // Fixed five decimals, formatted with the current culture.
            Parameters.Add(new Parameter(Parameter_Out_Result, result.ToString("0.00000")));
            output = input;

            return true;
        }

        public override string ToPrintableString()
        {
            // Throws when Curve is null.
            return "MarsCalibrationCurveCalculationFilter: " + Curve.Version;
        }

    }
}
