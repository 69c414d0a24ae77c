/*
 * SnRI spectrometer variant with its own polystyrene calibration offsets and a serial-command
 * illuminator switch; Initialize leaves all setup to the base class.
 */
using System;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
    public class IM52 : SnRI, IFocusableSpectrometer, IIlluminatorSpectrometer
    {
        public IM52()
        {
            CalibrationStorage.Add(typeof(Analysis.Calibration.PolystyreneFourPoint), new double[] { -108, 0, 142, 199 });
        }

        public override Spectrometer DeepCopy()
        {
            // Port is copied along with the settings, so the copy can reopen the same port; the
            // serial number is set through the property.
            var newSpectrometer = new IM52();
            m_calibration.m_dblCalibrationPoints.CopyTo(newSpectrometer.m_calibration.m_dblCalibrationPoints, 0);
            this.m_dblCalibrationPixelSpacing.CopyTo(newSpectrometer.m_dblCalibrationPixelSpacing, 0);
            newSpectrometer.m_nPixelStart = this.m_nPixelStart;
            newSpectrometer.m_nPixelLength = this.m_nPixelLength;
            newSpectrometer.IntegrationTime = this.IntegrationTime;
            newSpectrometer.SerialNumber = this.m_strSerialNumber;
            newSpectrometer.PowerLevel = this.PowerLevel;
            newSpectrometer.Port = this.Port;
            return newSpectrometer;
        }

        #region IIlluminatorSpectrometer Members


        public void Illumination(Boolean bOn = false)
        {
            // Ignored until initialized; called with no argument, it turns the illuminator off.
            if (IsInitialized == false)
                return;

            if (bOn)
                m_spPort.SendCommand("ILLUMINATOR ON");
            else
                m_spPort.SendCommand("ILLUMINATOR OFF");
        }

        #endregion

        public override bool Initialize()
        {
            return base.Initialize();
        }
    }
}
