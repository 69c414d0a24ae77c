/*
 * Supplies shared defaults for SnRI serial spectrometers: 2048 pixels, wavenumbers 200 to 2000,
 * integration limit 30000 and detector maximum 64000. It also exchanges the three-term calibration
 * polynomial with the device through text commands. WriteCalibration sends the polynomial with
 * PARAMS SET. ReadCalibration parses the PARAMS reply and then recomputes the calibration pixel
 * positions from the peak wavenumbers. Subclasses override the ranges and may replace both
 * calibration methods.
 */
using log4net;
using WelnoRio.Analysis;
using WelnoRio.Analysis.Calibration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
    public abstract class SnRI : SerialSpectrometer
    {

        #region Contructors
        public SnRI()
        {
        }
        #endregion
        #region Public Properties

        [XmlIgnore]
        public override int HardwarePixelCount => 2048;

        //note:  misa is at 400 for this, but these will override this

        [XmlIgnore]
        public override int WavenumberStart => 200;

        [XmlIgnore]
        public override int WavenumberEnd => 2000;

        [XmlIgnore]
        public override Manufacturer Manufacturer => WelnoRio.Spectrometers.Manufacturer.SnRI; 

        [XmlIgnore]
        protected override string LaserTemperatureCommand => @"LDTEMP";

        [XmlIgnore]
        public override int MaxIntegrationTime => 30000;


        [XmlIgnore]
        public override int MaximumDetectorValue => 64000;


        /// <summary>
        /// A null port or an unset polynomial sends nothing, and only the first three coefficients
        /// are written.
        /// </summary>
        public override void WriteCalibration()
        {
            if(m_spPort == null)
            {
                return;
            }

            if(m_calibration.CalibrationPolynomial != null)
            {
                // Coefficients are written with G8, which keeps eight significant digits.
                // They are written with the invariant culture, which ReadCalibration also uses to
                // parse them.
                var strWrite = @"PARAMS SET ";
                strWrite += m_calibration.CalibrationPolynomial[0].ToString(@"G8", CultureInfo.InvariantCulture) + @" ";
                strWrite += m_calibration.CalibrationPolynomial[1].ToString(@"G8", CultureInfo.InvariantCulture) + @" ";
                strWrite += m_calibration.CalibrationPolynomial[2].ToString(@"G8", CultureInfo.InvariantCulture);
                m_spPort.SendCommand(strWrite);
            }
        }

        /// <summary>
        /// Keeps every whitespace-separated token that parses as an invariant-culture number and
        /// accepts the result only when exactly three are found. For example, PARAMS 1.5 0.2 -3e-05
        /// gives three values, because PARAMS itself fails to parse. A reply with two or four
        /// numbers leaves the polynomial and m_bCalibrated unchanged.
        /// </summary>
        public override void ReadCalibration()
        {
            string strCmd = @"PARAMS";
            string strReply = m_spPort.SendCommand(strCmd);

            string[] eles = Regex.Split(strReply, @"\r\n|\s");
            var dblCalibrationList = new List<double>();
            foreach (var ele in eles)
            {
                if (double.TryParse(ele, NumberStyles.Float, CultureInfo.InvariantCulture, out var dblValue))
                {
                    dblCalibrationList.Add(dblValue);
                }
            }

            if (dblCalibrationList.Count == 3)
            {
                m_calibration.CalibrationPolynomial = dblCalibrationList.ToArray();
                m_bCalibrated = true;
            }

            //need to read calibration peak locations for all these instruments
            int i = 0;
            foreach (var dblPeakWavenumber in m_calibration.CalibrationPeakLocations)
            {
                m_calibration.m_dblCalibrationPoints[i++] = m_calibration.WavenumberToPixel(dblPeakWavenumber);
            }
        }
        #endregion
    }
}
