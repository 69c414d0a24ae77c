/*
 * DeltaNu spectrometer variant with fixed limits for pixels, range, timing and detector values.
 * Shutter commands depend on the firmware string. Initialization adds commands that turn off
 * automatic features. ReadDataArray reads one frame over serial under a temporary timeout and
 * falls back to all zeros when the port is closed or the read fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
    public class ReporteR : DeltaNu, IFocusableSpectrometer
    {
        #region Properties

        [XmlIgnore]
        public override int HardwarePixelCount { get { return 2048; } }

        [XmlIgnore]
        public override int WavenumberEnd { get { return 2000; } }

        [XmlIgnore]
        protected override string LaserTemperatureCommand { get { return "LDTEMP"; } }

        [XmlIgnore]
        public override int MaxIntegrationTime { get { return 60000; } }

        [XmlIgnore]
        public override int WavenumberStart { get { return 300; } } // Original firmware at 200

        [XmlIgnore] // For non-original firmware SPM with gain 3.0 and integration time 10000
        public override int MaximumDetectorValue { get { return 65500; } }

        [XmlIgnore]
        public override double RelativePower { get { return 1.5; } }

        #endregion

        public ReporteR() : base()
        {
            CalibrationStorage.Add(typeof(Analysis.Calibration.PolystyreneFourPoint), new double[] { -103, 0, 138.6, 190.2 }); // Flat wider calibration
        }

        public override Spectrometer DeepCopy()
        {
            var newSpectrometer = new ReporteR();
            m_calibration.m_dblCalibrationPoints.CopyTo(newSpectrometer.m_calibration.m_dblCalibrationPoints, 0);
            this.m_dblCalibrationPixelSpacing.CopyTo(newSpectrometer.m_dblCalibrationPixelSpacing, 0);
            newSpectrometer.m_nPixelStart = this.m_nPixelStart;
            newSpectrometer.m_nPixelLength = this.m_nPixelLength;
            newSpectrometer.IntegrationTime = this.IntegrationTime;
            newSpectrometer.m_strSerialNumber = this.m_strSerialNumber;
            newSpectrometer.Port = this.Port;
            newSpectrometer.PowerLevel = this.PowerLevel;
            return newSpectrometer;
        }

        public override void OpenShutter()
        {
            // Firmware "3.0" switches laser power instead of the shutter.
            ShutterCommand(m_strFirmware != "3.0" ? "SHUTTER OPEN" : "LASERPWR ON");
        }

        public override void CloseShutter()
        {
            ShutterCommand(m_strFirmware != "3.0" ? "SHUTTER CLOSE" : "LASERPWR OFF");
        }

        private void ShutterCommand(String cmd)
        {
            // Does nothing when the port is closed, so shutter calls never throw on a closed port.
            if (m_spPort.IsOpen == false)
                return;

            m_spPort.SendCommand(cmd);
        }

        protected override bool InitializeSpectrometer()
        {
            if (m_spPort.IsOpen == false)
                return false;

            // The base result is returned, but the three OFF commands and the shutter close are
            // sent whatever it was.
            var bRet = base.InitializeSpectrometer();


            m_spPort.SendCommand("INT_TIME AUTO OFF");
            m_spPort.SendCommand("LIBRARY MATCHING OFF");
            m_spPort.SendCommand("REFERENCING OFF");


            this.CloseShutter();

            return bRet;
        }

        public override void WriteCalibration()
        {
            if (m_spPort == null || !m_spPort.IsOpen)
                return;
        }

        public override void ReadCalibration()
        {
            if (m_spPort == null || !m_spPort.IsOpen)
                return;
        }

        /// <summary>
        /// Checks only that the port is open; no setup is done.
        /// </summary>
        public override bool InitializeFocus()
        {
            if (m_spPort.IsOpen == false)
                return false;

            return true;
        }

        public override bool FinalizeFocus()
        {
            if (m_spPort.IsOpen == false)
                return false;

            return true;
        }

        public override bool FocusTakeData()
        {
            // The result of TakeData is ignored, so this reports true even when the read did not
            // succeed.
            this.TakeData(true);
            return true;
        }

        public override void Wake()
        {
            m_bIsSleeping = false;
        }

        public override void Sleep()
        {
            // The flag is set even when the port is closed and the laser command cannot be sent.
            m_bIsSleeping = true;

            if (m_spPort.IsOpen)
                m_spPort.SendCommand("LASERPWR OFF");
        }

        protected override UInt16[] ReadDataArray()
        {
            // Zeros of pixel length are returned when the port is closed or the read throws.
            var retVal = Enumerable.Repeat((UInt16)0, m_nPixelLength).ToArray();

            if (m_spPort.IsOpen == false)
                return retVal;

            int nTimeout = m_spPort.ReadTimeout;
            // The port's own timeout is swapped for DataReadTimeout during the read and restored
            // after both catch paths.
            m_spPort.ReadTimeout = DataReadTimeout;

            try
            {
                retVal = ReadSerialByteArrayToUInt16(m_nPixelLength);
            }
            catch (TimeoutException)
            {
                MessageBox.Show(Helpers.Messages.Error(CommonResources.ReadTimeout));

                // After a timeout the device is initialized again before the zeros are returned.
                this.Initialize();
            }
            catch (Exception)
            {
                MessageBox.Show(Helpers.Messages.Error(CommonResources.GeneralReadError));
            }

            m_spPort.ReadTimeout = nTimeout;
            return retVal;
        }
    }
}
