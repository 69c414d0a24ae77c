/*
 * Binds a Misa spectrometer to one fixed USB device identifier and cycles its serial port during
 * initialization. InitializeSpectrometer closes the open port, waits, reopens it, flushes it and
 * sends a setup command. It then reads the serial number and calibration, falling back to
 * Calibrate, and sizes the zeroed background buffers before setting IsInitialized.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

using log4net;

namespace WelnoRio.Spectrometers
{
    public class FirstGenMisa : Misa
    {
        #region Properties

        [XmlIgnore]
        protected override UsbDeviceProperties DefinedUsbDeviceProperties
        {
            get
            {
                return new UsbDeviceProperties("USB\\VID_08B0&PID_2001");
            }
        }

        #endregion

        public override void Disconnect()
        {
            // The port is closed only when open, but IsInitialized is cleared either way.
            if (m_spPort.IsOpen)
                m_spPort.Close();

            IsInitialized = false;
        }
        protected override bool InitializeSpectrometer()
        {
            log.Info("Initializing spectrometer");

            // The port must already be open on entry; it is then closed and reopened.
            if (m_spPort.IsOpen == false)
                return false;

            log.Info("Disconnect first");
            this.Disconnect();

            Thread.Sleep(4000);

            try
            {
                m_spPort.Open();
            }
            catch (Exception ex)
            {
                // An open failure surfaces as SpectrometerCannotOpenException carrying the
                // original message, not as a false return.
                throw new SpectrometerCannotOpenException("unable to initialize spectrometer, error " + ex.Message);
            }

            Thread.Sleep(500);

            if (m_spPort.IsOpen == false)
                return false;

            m_spPort.FlushBuffer(500, Environment.NewLine);

            m_spPort.SendCommand("Factory on snri307");

            // Cleared so that Calibrate runs unless ReadCalibration sets it back to true.
            m_bCalibrated = false;

            m_strSerialNumber = ParseSerialNumber();
            ReadCalibration();

            if (!m_bCalibrated)
                Calibrate();

            if (m_nPixelLength > 0)
            {
                // Zero-filled, with one entry per pixel, so both background lists have the full
                // length before any dark reading is taken.
                m_spectraBackground.m_sData = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
                m_spectraData.m_sBkg = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
            }

            IsInitialized = true;
            return true;
        }

        #region Logging
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
