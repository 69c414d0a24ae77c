using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using WelnoRio.Analysis.Calibration;
using Newtonsoft.Json;

namespace WelnoRio.Spectrometers
{
  /// <summary>
  ///     Wasatch Photonics spectrometer class. Can control either XM spectrometers made either by Wasatch 
  /// (WP-XM models) or Hamamatsu (HPK-XM models).
  /// </summary>
  [Serializable]
  public class Wasatch_XM : Spectrometer
  {
    /// <summary>
    /// The location of the first pixel in the spectrum in wavenumbers
    /// </summary>
    [XmlIgnore]
    public override int WavenumberStart => 300;

    /// <summary>
    /// The location of the last pixel in the spectrum in wavenumbers
    /// </summary>
    [XmlIgnore]
    public override int WavenumberEnd => 1800;

    /// <summary>
    /// The number of pixels on the hardware. Used for spectrum cropping
    /// </summary>
    [XmlIgnore]
    public override int HardwarePixelCount => 512;
    [XmlIgnore]
    public override Manufacturer Manufacturer { get; protected set; } = Manufacturer.Hamamatsu;
    [XmlIgnore]
    public override int MaxIntegrationTime { get; protected set; } = 10000; // per specs

    public Wasatch_XM() : base()
    {
              // These four offsets are the polystyrene reference peaks for this hardware; the
              // entry is added to the storage that the base constructor creates.
              CalibrationStorage.Add(typeof(PolystyreneFourPoint), new double[]
              {
                -174, 0, 262, 329
              });
    }

    public override Spectrometer DeepCopy()
    {
      // Unlike Savannah, no Port is copied here.
      var other = new Wasatch_XM();

      m_calibration.m_dblCalibrationPoints.CopyTo(other.m_calibration.m_dblCalibrationPoints, 0);
      m_dblCalibrationPixelSpacing.CopyTo(other.m_dblCalibrationPixelSpacing, 0);

      other.m_nPixelStart = m_nPixelStart;
      other.m_nPixelLength = m_nPixelLength;
      other.IntegrationTime = IntegrationTime;
      other.m_strSerialNumber = m_strSerialNumber;
      other.PowerLevel = PowerLevel;

      return other;
    }

    /// <summary>
    /// Create a spectrometer
    /// </summary>
    /// <param name="ignore">A list of COM ports that we shouldn't open</param>
    /// <returns>An enumerable of spectrometers</returns>
    public static IEnumerable<Spectrometer> EnumerateSpectrometers(List<string> ignore)
    {
      var specs = new List<Spectrometer>();
      // Only one Hamamatsu_C13560 is ever probed, and the ignore list is not consulted. The probe
      // instance is always disconnected, so any returned spectrometer must be initialized again
      // before use.
      var spec = new Hamamatsu_C13560();
      if (spec.Initialize())
        specs.Add(spec);

      spec.Disconnect();

      return specs;
    }

    /// <summary>
    /// Stop the inactive scans, take a background with the shutter closed, then open the shutter
    /// </summary>
    /// <returns>True if the spectrometer is initialized</returns>
    public virtual bool InitializeFocus()
    {
      if (!IsInitialized) return false;

      // Stops the inactive scans so they cannot interleave with the dark reading taken below.
      m_timerInactive.Stop();
      CloseShutter();
      // This dark read becomes the background that FocusTakeData's shutter-open reads require;
      // without it ProcessDataArray throws.
      var data = ReadDataArray();
      ProcessDataArray(false, data);
      OpenShutter();
      return true;
    }

    /// <summary>
    /// Close the shutter, take inactive scans for stability
    /// </summary>
    /// <returns>True, unless for some reason the spectrometer is not initialized</returns>
    public virtual bool FinalizeFocus()
    {
      // Do nothing, we don't need to turn off the focusing beam, it's done by closing the 
      // shutter. However, we will take inactive scans to keep the detector stable.
      if (!IsInitialized) return false;

      m_timerInactive.Start();

      CloseShutter();

      return true;
    }

    /// <summary>
    /// Take data for the focus
    /// </summary>
    /// <returns>True</returns>
    public virtual bool FocusTakeData()
    {
      var data = ReadDataArray();
      ProcessDataArray(true, data);
      // Inactive scans resume between focus frames to keep the detector stable.
      m_timerInactive.Start();

      return true;
    }

    /// <summary>
    /// Create a cancellable task to focus the spectrometer
    /// </summary>
    /// <param name="cts">The source of the cancellation token</param>
    /// <returns>The focusing task</returns>
    public Task FocusSpectrometerTask(CancellationTokenSource cts)
    {
      // When the token is already cancelled, no work is queued. Once started, the token does not
      // interrupt FocusSpectrometer itself.
      return cts.IsCancellationRequested ? Task.CompletedTask : Task.Run(FocusSpectrometer, cts.Token);
    }

    /// <summary>
    /// Focus the spectrometer
    /// </summary>
    public void FocusSpectrometer()
    {
      m_bIsRunning = true;
      FocusTakeData();
      m_bIsRunning = false;

      return;
    }

    /// <summary>
    /// Wake the spectrometer; nothing to do for this hardware
    /// </summary>
    public override void Wake()
    {
    }

    /// <summary>
    /// Close the shutter
    /// </summary>
    public override void Sleep()
    {
      // As far as I can tell, WP spectrometers don't have a sleep mode.
      CloseShutter();
    }

    /// <summary>
    /// Store/update the integration time of the spectometer
    /// </summary>
    /// <param name="nIntTime">The new integration time, in milliseconds</param>
    /// <returns>True</returns>
    public override bool SetupDataCollection(int nIntTime)
    {
      IntegrationTime = nIntTime;

      return true;
    }

    /// <summary>
    /// Store/update the integration time and power level of the spectrometer. Power level is not 
    /// used at the moment.
    /// </summary>
    /// <param name="nIntTime">The new integration time, in milliseconds</param>
    /// <param name="nPowerLevel">The new power level, in percent</param>
    /// <returns>True</returns>
    public override bool SetupDataCollection(int nIntTime, int nPowerLevel)
    {
      IntegrationTime = nIntTime;
      PowerLevel = nPowerLevel;

      return true;
    }

    /// <summary>
    /// Take data
    /// </summary>
    /// <param name="bShutterOpen">Whether the shutter should be opened or closed when taking the data</param>
    /// <returns>True if the spectrometer was initialized and we could take data; false otherwise</returns>
    public override bool TakeData(bool bShutterOpen = true)
    {
      if (!IsInitialized) return false;

      // The shutter state picks which buffer the read fills. The shutter is always closed again
      // afterwards, whichever state was requested.
      if (bShutterOpen) OpenShutter(); else CloseShutter();
      var data = ReadDataArray();
      ProcessDataArray(bShutterOpen, data);
      CloseShutter();

      return true;
    }

    /// <summary>
    /// Do some post-processing on the data we obtained from the spectrometer
    /// </summary>
    /// <param name="bShutterOpen">Whether we took data with the shutter open</param>
    /// <param name="data">The data</param>
    protected override void ProcessDataArray(bool bShutterOpen, ushort[] data)
    {
      if (bShutterOpen)
      {
        m_spectraData.m_sData = new List<double>(m_nPixelLength);
        for (var i = 0; i < m_nPixelLength; i++)
        {
          // Copies the cropped window starting at m_nPixelStart; data must hold at least
          // m_nPixelStart + m_nPixelLength values. With 512 hardware pixels, for example, start 10
          // and length 500 reads indices 10 to 509.
          m_spectraData.m_sData.Add(data[i + m_nPixelStart]);
        }
        m_spectraData.m_dtTimestamp = DateTime.Now;
        m_spectraData.m_nIntegrationTime = _nIntegrationTime;

        // The sample is stored before this check, so an empty background still leaves new sample
        // data in place while the call throws.
        if (m_spectraData.m_sBkg.Count == 0) throw new InvalidOperationException("ERROR: no background data");
      }
      else
      {
        m_spectraBackground.m_sData = new List<double>(m_nPixelLength);
        // The background is written both to the background spectrum and to the sample's m_sBkg, so
        // each carries its own list built from the same values.
        m_spectraData.m_sBkg = new List<double>(m_nPixelLength);
        for (var i = 0; i < m_nPixelLength; i++)
        {
          var d = (double) data[i + m_nPixelStart];
          m_spectraBackground.m_sData.Add(d);
          m_spectraData.m_sBkg.Add(d);
        }

        m_spectraBackground.m_dtTimestamp = DateTime.Now;
        m_spectraBackground.m_nIntegrationTime = _nIntegrationTime;
      }
    }
  }
}
