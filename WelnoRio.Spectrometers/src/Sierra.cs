/*
 * An SnRI variant that keeps SnRI's defaults except for its USB id and a single four-value
 * calibration entry, and supplies its own frame reader. ReadDataArray reads m_nPixelLength 16-bit
 * values in one call and copies them into a zero-filled buffer. It then checks for saturation, and
 * a read timeout triggers a reinitialization. DeepCopy clones the settings into a new instance.
 */
using log4net;
using WelnoRio.Analysis.Calibration;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
    public class Sierra : SnRI, IFocusableSpectrometer
    {
        #region Constructors

        public Sierra()
        {
            CalibrationStorage.Add(typeof(PolystyreneFourPoint), new double[] { -211.6, 0, 282.6, 391.6 });
        }

        #endregion

        /// <summary>
        /// The buffer starts as m_nPixelLength zeros and is returned in every case. A closed port
        /// or a timeout gives all zeros, because the copy runs only after the whole read succeeds.
        /// A saturated frame comes back intact, since saturation is checked after the copy. The
        /// port's read timeout is swapped for DataReadTimeout and restored in finally.
        /// </summary>
        protected override ushort[] ReadDataArray()
        {
            ushort[] framebuf = Enumerable.Repeat((ushort)0, m_nPixelLength).ToArray();

            if (!m_spPort.IsOpen)
            {
                return framebuf;
            }

            int nTimeout = m_spPort.ReadTimeout;
            m_spPort.ReadTimeout = DataReadTimeout;

            const int nSerialFromPv = 0;
            int nSerialToPv = m_nPixelLength - 1;

            try
            {

                int i = 0;
                ushort[] tframe = ReadSerialByteArrayToUInt16(m_nPixelLength);
                for (i = nSerialFromPv; i < nSerialToPv + 1; i++)
                {
                    framebuf[i - nSerialFromPv] = tframe[i];
                }

                CheckForSaturation(framebuf);
            }
            catch (SpectrometerTimeoutException e)
            {
                _log.Error(e.Message);
                // A timeout runs a full Initialize before the zero frame is returned.
                Initialize();

            }
            catch (SpectrometerSaturationException e)
            {
                _log.Error(e.Message);
            }
            catch (TimeoutException e)
            {
                _log.Error(e.Message);
                Initialize();

            }
            catch (Exception e)
            {
                _log.Error(e.Message);
            }
            finally
            {
                m_spPort.ReadTimeout = nTimeout;
            }

            return framebuf;
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Public Properties

        [XmlIgnore]
        protected override UsbDeviceProperties DefinedUsbDeviceProperties => new UsbDeviceProperties(@"USB\VID_0403&PID_6001");

        #endregion

        #region Public Methods

        public override Spectrometer DeepCopy()
        {
            var retval = new Sierra();

            m_calibration.m_dblCalibrationPoints.CopyTo(retval.m_calibration.m_dblCalibrationPoints, 0);
            m_dblCalibrationPixelSpacing.CopyTo(retval.m_dblCalibrationPixelSpacing, 0);
            retval.m_nPixelStart = m_nPixelStart;
            retval.m_nPixelLength = m_nPixelLength;
            retval.IntegrationTime = IntegrationTime;
            retval.SerialNumber = m_strSerialNumber;
            retval.Port = Port;
            retval.PowerLevel = PowerLevel;

            return retval;
        }

        #endregion
    }
}
