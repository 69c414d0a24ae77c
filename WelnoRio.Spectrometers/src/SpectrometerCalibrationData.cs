using System;
using System.Linq;
using Newtonsoft.Json;
using WelnoRio.Analysis.Calibration;

namespace WelnoRio.Spectrometers
{
  /// <summary>
  /// Class to allow saving a dataset and having a historical calibration along with it
  /// </summary>
  public class SpectrometerCalibrationData
  {
    /// <summary>
    /// The default is four zero points, each followed by a comma, the same shape as a real
    /// calibration string.
    /// </summary>
    public string Calibration { get; set; } = "0.00,0.00,0.00,0.00,";

    /// <summary>
    /// Defaults to construction time, so an object made without arguments looks freshly calibrated.
    /// </summary>
    public DateTime CalibrationTime { get; set; } = DateTime.Now;
    public CalibrationStandard CalibrationStandard { get; set; } = new PolystyreneFourPoint();

    /// <summary>
    /// Creates an uninitialized spectrometer calibration data
    /// </summary>
    public SpectrometerCalibrationData()

    {
    }

    /// <summary>
    /// Creates a SpectrometerCalibrationData from a calibration string, a calibration time, and a standard
    /// </summary>
    /// <param name="calibration">The calibration string</param>
    /// <param name="calibrationTime">When the calibration was made</param>
    /// <param name="calibrationStandard">The standard used for the calibration</param>
    public SpectrometerCalibrationData(string calibration, DateTime calibrationTime, CalibrationStandard calibrationStandard)
    {
      Calibration = calibration;
      CalibrationTime = calibrationTime;
      CalibrationStandard = calibrationStandard;
    }

    /// <summary>
    /// Takes a snapshot of the spectrometer's current calibration, time and standard, so the values
    /// stay stored with a dataset.
    /// </summary>
    public SpectrometerCalibrationData(Spectrometer spectrometer)
    {
      Calibration = spectrometer.Calibration;
      CalibrationTime = spectrometer.CalibrationTime;
      CalibrationStandard = spectrometer.CalibrationStandard;
    }
  }
}
