/*
 * Three calibration-curve contracts, each mapping one kind of input, a number, parameter set or
 * sequence, to a double.
 */
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.CalibrationCurves
{
    interface IScalarCalibrationCurve
    {
        double Calculate(double d);
    }

    interface IParameterCalibrationCurve
    {
        double Calculate(ParameterSet ps);
    }

    interface ISequenceCalibrationCurve
    {
        double Calculate(Base.Sequence seq);
    }
}
