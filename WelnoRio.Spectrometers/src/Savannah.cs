using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WelnoRio.Analysis.Calibration;
using log4net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
  ///<summary>
  /// A Metrohm Savannah spectrometer. Uses the Misa firmware to communicate, but overrides the physical parameters.
  ///</summary>
  public class Savannah : Misa
  {
    [XmlIgnore]
    protected override UsbDeviceProperties DefinedUsbDeviceProperties => new UsbDeviceProperties("USB\\VID_0403&PID_6015");
    [XmlIgnore]
    public override int WavenumberStart => 400;
    [XmlIgnore]
    public override int WavenumberEnd => 2300;
    [XmlIgnore]
    public override int HardwarePixelCount => 1044;
    [XmlIgnore]
    public override Manufacturer Manufacturer { get; protected set; } = Manufacturer.Metrohm;
    [XmlIgnore]
    public override int MaxIntegrationTime { get; protected set; } = 20000; // per manufacturer: 20 seconds
    [XmlIgnore]
    public override int BaudRate => 2000000;
    [XmlIgnore]
    protected override int DataReadTimeout => 30000;

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public Savannah()
    {
      m_nPixelLength = HardwarePixelCount;
      CalibrationStorage = new Dictionary<Type, double[]>();
      // Each standard maps to four reference peak offsets; the order of values has to match the
      // order of the points that standard defines.
      CalibrationStorage.Add(typeof(PolystyreneFourPoint), new double[] { -124, 0, 166, 228 });
      CalibrationStorage.Add(typeof(PhenylboronicAcid), new double[] { -124, -92, 0, 228 });
    }

    /// <summary>
    ///     Creates a deep copy of this Savannah object.
    /// </summary>
    /// <returns>The new Savannah object</returns>
    public override Spectrometer DeepCopy()
    {
      // Port is copied as well, so the copy can reconnect to the same device.
      var other = new Savannah { m_nPixelStart = m_nPixelStart, m_nPixelLength = m_nPixelLength,
                                 IntegrationTime = IntegrationTime, m_strSerialNumber = m_strSerialNumber,
                                 PowerLevel = PowerLevel, Port = Port };
      // Copies into the arrays the new object already owns rather than sharing the source's
      // arrays, so both arrays must already be at least as long as the source.
      m_calibration.m_dblCalibrationPoints.CopyTo(other.m_calibration.m_dblCalibrationPoints, 0);
      m_dblCalibrationPixelSpacing.CopyTo(other.m_dblCalibrationPixelSpacing, 0);

      return other;
    }

    /// <summary>
    /// Closes the internal serial port
    /// </summary>
    public override void Disconnect()
    {
      if (m_spPort.IsOpen)
      {
        // The calibration is written back while the port is still open, and RESET follows it, so
        // the device stores the calibration before it restarts.
        WriteCalibration();
        m_spPort.WriteLine("RESET");
        // Waits for the device to act on RESET before the port is closed underneath it.
        Thread.Sleep(2000);
        m_spPort.Close();
      }

      IsInitialized = false;
    }

    /// <summary>
    /// Sets up the serial port connection and configuration.
    /// </summary>
    /// <returns>True if the port succesfully initializes, false otherwise</returns>
    protected override bool InitializePort()
    {
      if (Port == null) return false;

      try
      {
        if (m_spPort.IsOpen)
          m_spPort.Close();

        m_spPort.PortName = Port;
        m_spPort.BaudRate = BaudRate;


        m_spPort.Open();
      }
      catch
      {
        log.Error("error initializing port");
      }
      
      // Returns whether the port is actually open, so a failed Open, after the error is logged,
      // gives false instead of throwing.
      return m_spPort.IsOpen;
    }

    /// <summary>
    ///     Setup the misa spectrometer connected to the current port.
    /// </summary>
    /// <remarks>
    ///     This function:
    ///     -1 Enters factory mode
    ///     -2 Reads and stores the calibration  
    ///     -3 If the flash didn't contain calibration data, performs a calibration. The calibration can also be
    ///     triggered manually.
    /// </remarks>
    /// <returns>True if we were successfully able to open the port, enter factory mode, and obtain the serial number</returns>
    protected override bool InitializeSpectrometer()
    {
      if (!m_spPort.IsOpen) return false;

      // After the comm port opens, windows can keep the comm port open
      // for an arbitrary amount of time. Close the port
      // and re-open it to guarantee a fresh set of data.
      m_spPort.Close();
      // The one-second pauses either side of reopening give the driver time to release and then
      // re-acquire the port.
      Thread.Sleep(1000);
      m_spPort.Open();
      Thread.Sleep(1000);

      // Check to see if the port is really open.
      if (!m_spPort.IsOpen) return false;

      m_spPort.FlushBuffer(500, Environment.NewLine);

      // Now, wake up the spectroMeter!
      m_spPort.FlushBuffer(500, Environment.NewLine);
      // Factory mode is entered before the serial number and calibration are read, since those
      // reads depend on it.
      m_spPort.SendCommand("Factory on snri307", false);

      // Cleared first so that only a successful ReadCalibration can prevent the fallback Calibrate
      // below.
      m_bCalibrated = false;
      m_strSerialNumber = ParseSerialNumber();
      // Read whatever calibration data is stored with the Misa.
      ReadCalibration();

      // If the hardware did not have calibration data, then calibrate it
      // with the parameterized polymer file
      if (!m_bCalibrated)
      {
        Calibrate();
      }

      // clear the background
      if (m_nPixelLength > 0)
      {
        // Background and the sample's background copy both become zero arrays of the current pixel
        // length, so later subtraction has matching lengths.
        m_spectraBackground.m_sData = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
        m_spectraData.m_sBkg = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
      }

      return true;
    }

    public override Dictionary<string, string> GetSpectrometerIdDictionary(string strId)
    {
      if (string.IsNullOrEmpty(strId)) return null;

      // Splits on CRLF, whitespace, colons and '>', then drops empty tokens, so runs of separators
      // never shift the token indices used below.
      string[] ssplit = Regex.Split(strId, @"\r\n|\s|:|>").Where(s => !string.IsNullOrEmpty(s)).ToArray();
      if (ssplit.Count() < 6) return null;

      var dictId = new Dictionary<string, string>();

      // When the third token is "OEM", every later field sits one position further along, so the
      // serial number and firmware indices each move up by one.
      if (ssplit[2] != "OEM")
      {
        dictId.Add("serial_number", ssplit[3]);
        dictId.Add("firmware", ssplit[5]);
        dictId.Add("manufacturer", "Metrohm");
        dictId.Add("type", ssplit[1]);
      }
      else
      {
        // The OEM layout reads index 6, which needs at least seven tokens; the earlier check only
        // guarantees six.
        if (ssplit.Length < 7) return null;
        dictId.Add("serial_number", ssplit[4]);
        dictId.Add("firmware", ssplit[6]);
        dictId.Add("manufacturer", "Metrohm");
        dictId.Add("type", ssplit[1] ?? "");
      }
      return dictId;
    }
  }
}
