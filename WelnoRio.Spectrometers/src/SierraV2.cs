/*
 * SnRI spectrometer variant bound to one USB device identifier. It sets up its own serial port,
 * flushes it and reads the ID string, then calibrates and sizes zeroed backgrounds. It also turns
 * off the device's processing modes and switches the laser on. Power level is sent scaled by three
 * in the SHUTTER command, and reads are started with a separate READ line.
 */
using System.Xml.Serialization;

using log4net;
using System;
using System.Linq;
using System.Reflection;

namespace WelnoRio.Spectrometers
{
    public class SierraV2 : SnRI, IFocusableSpectrometer
    {
        #region Constructors

        public SierraV2() : base()
        {
            // Four offsets stored for the four-point polystyrene calibration.
            CalibrationStorage.Add(typeof(Analysis.Calibration.PolystyreneFourPoint), new double[] { -211.6, 0, 282.6, 391.6 });
        }

        public override Spectrometer DeepCopy()
        {
            // Copies the settings and the port name into a new instance; no open port is shared.
            var newSpectrometer = new SierraV2();
            m_calibration.m_dblCalibrationPoints.CopyTo(newSpectrometer.m_calibration.m_dblCalibrationPoints, 0);
            this.m_dblCalibrationPixelSpacing.CopyTo(newSpectrometer.m_dblCalibrationPixelSpacing, 0);
            newSpectrometer.m_nPixelStart = this.m_nPixelStart;
            newSpectrometer.m_nPixelLength = this.m_nPixelLength;
            newSpectrometer.IntegrationTime = this.IntegrationTime;
            newSpectrometer.m_strSerialNumber = this.m_strSerialNumber;
            newSpectrometer.PowerLevel = this.PowerLevel;
            newSpectrometer.Port = this.Port;
            return newSpectrometer;
        }

        #endregion

        #region Properties

        [XmlIgnore]
        protected override UsbDeviceProperties DefinedUsbDeviceProperties
        {
            get
            {
                return new UsbDeviceProperties("USB\\VID_2504&PID_0300");
            }
        }

        #endregion

        #region Overridden Methods

        protected override bool InitializePort()
        {
            // Returns false before touching the port when no port name or port object exists.
            if (Port == null || m_spPort == null)
                return false;

            if (m_spPort.IsOpen)
                m_spPort.Close();

            m_spPort.PortName = Port;
            m_spPort.BaudRate = BaudRate;
            m_spPort.Parity = System.IO.Ports.Parity.None;
            m_spPort.StopBits = System.IO.Ports.StopBits.One;
            m_spPort.Handshake = System.IO.Ports.Handshake.None;
            m_spPort.RtsEnable = true;
            m_spPort.DtrEnable = true;

            // Open errors are logged, not thrown, and the result is whatever IsOpen reports
            // afterwards.
            try
            {
                m_spPort.Open();
            }
            catch (AccessViolationException ex)
            {
                log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            log.Info(String.Format("Port initialized: {0}", m_spPort.IsOpen));

            return m_spPort.IsOpen;
        }

        protected override bool InitializeSpectrometer()
        {
            if (m_spPort.IsOpen == false)
                return false;

            // Clears pending input, using a 150 ms wait and a carriage return terminator.
            m_spPort.FlushBuffer(150, "\r");

            ParseIdString();

            CloseShutter();

            // Cleared just before the check, so Calibrate runs on every initialization.
            m_bCalibrated = false;

            if (!m_bCalibrated)
                Calibrate();

            if (m_nPixelLength > 0)
            {
                // Zero-filled to pixel length, so both background lists are sized before any dark
                // reading.
                m_spectraBackground.m_sData = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
                m_spectraData.m_sBkg = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
            }

            m_spPort.SendCommand("VERBOSE OFF");
            m_spPort.SendCommand("CAL OFF");
            m_spPort.SendCommand("BASELINING OFF");
            m_spPort.SendCommand("REFERENCING OFF");
            // The laser is switched on at the end, while the shutter stays closed from the earlier
            // call.
            LaserPower(true);

            log.Info("Spectrometer initialized");

            return true;
        }

        public override void OpenShutter()
        {
            if (m_spPort == null || !m_spPort.IsOpen)
                return;

            if (PowerLevel > 0)
            {
                // Example: PowerLevel 2 sends "SHUTTER 6"; a level of 0 or below closes the
                // shutter instead.
                Int32 convertedPowerLevel = PowerLevel * 3;
                m_spPort.SendCommand(String.Format("SHUTTER {0}", convertedPowerLevel));
                log.Info(String.Format("Shutter Open: {0}", convertedPowerLevel));
            }
            else
                CloseShutter();
        }

        public override Int32 SetPowerLevel(Int32 nPowerLevel)
        {
            // Returns the previous level; an invalid level leaves PowerLevel as it was.
            Int32 nRet = PowerLevel;

            if (IsPowerLevelValid(nPowerLevel))
                PowerLevel = nPowerLevel;

            return nRet;
        }

        public override void SendReadDataCommand()
        {
            if (m_spPort == null || !m_spPort.IsOpen)
                return;

            // Sent only while the port is open; otherwise nothing is written.
            m_spPort.WriteLine("READ");
            log.Info("Read data command sent");
        }

        #endregion

        #region Logging
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
