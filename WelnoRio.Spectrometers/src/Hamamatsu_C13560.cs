/*
 * Drives a USB spectrometer through the CPRMU2 library. Initialize opens the device and a data
 * pipe, keeps both handles, reads the serial number and caches the unit parameters. Shutter state
 * is sent as unit parameters: OpenShutter maps PowerLevel to a laser power byte, CloseShutter sets
 * that byte to 0, and SetUnitParameters sends the set only when power or integration time changed.
 * TakeData and the focus methods read a raw frame with ReadDataArray and store it through
 * ProcessDataArray as either sample or background. A sample read throws unless a background read
 * has filled m_sBkg first.
 */
using CPRMU2_DLL;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
    [Serializable]
    public class Hamamatsu_C13560 : Spectrometer, IFocusableSpectrometer
    {
        [XmlIgnore]
        public override int WavenumberStart { get { return 300; } }

        [XmlIgnore]
        public override int WavenumberEnd { get { return 1800; } }

        [XmlIgnore]
        public override int HardwarePixelCount { get { return 512; } }

        [XmlIgnore]
        public override Manufacturer Manufacturer { get; protected set; } = Manufacturer.Hamamatsu;

        [XmlIgnore]
        public override int MaxIntegrationTime { get; protected set; } = 10000;

        /// <summary>
        /// Handle from USB_OpenDevice; -1 marks a failed open.
        /// </summary>
        [NonSerialized]
        private Int32 m_deviceHandle;

        /// <summary>
        /// Pipe handle from USB_OpenPipe, used for every sensor read.
        /// </summary>
        [field: NonSerialized]
        private Int32 m_devicePipe;

        [field: NonSerialized]
        private const Int32 ProductId = 10568;

        [field: NonSerialized]
        private CPRMU2 m_internalDevice = new CPRMU2();

        /// <summary>
        /// Last parameter set the device accepted; Initialize loads it and SetUnitParameters
        /// updates it only when the device returns 0.
        /// </summary>
        [field: NonSerialized]
        private UNIT_PARAMETER m_currentUnitParameters = new UNIT_PARAMETER();

        public Hamamatsu_C13560()
        {
            // Four offsets stored for the four-point polystyrene calibration.
            CalibrationStorage.Add(typeof(Analysis.Calibration.PolystyreneFourPoint), new double[] { -174, 0, 262, 329 });
        }

        /// <summary>
        /// Copies calibration points and pixel spacing into arrays the new instance already holds,
        /// plus pixel window, integration time, serial number and power level. Device handle and
        /// pipe stay at their defaults, so the copy must run Initialize before use.
        /// </summary>
        public override Spectrometer DeepCopy()
        {
            var newSpectrometer = new Hamamatsu_C13560();
            m_calibration.m_dblCalibrationPoints.CopyTo(newSpectrometer.m_calibration.m_dblCalibrationPoints, 0);
            this.m_dblCalibrationPixelSpacing.CopyTo(newSpectrometer.m_dblCalibrationPixelSpacing, 0);
            newSpectrometer.m_nPixelStart = this.m_nPixelStart;
            newSpectrometer.m_nPixelLength = this.m_nPixelLength;
            newSpectrometer.IntegrationTime = this.IntegrationTime;
            newSpectrometer.m_strSerialNumber = this.m_strSerialNumber;
            newSpectrometer.PowerLevel = this.PowerLevel;
            return newSpectrometer;
        }

        ~Hamamatsu_C13560()
        {
            Disconnect();
        }

        public override void Disconnect()
        {
            // Cleared first; then the pipe and then the device are closed, with a one-second pause
            // after each.
            IsInitialized = false;
            if (m_internalDevice != null)
            {
                m_internalDevice.USB_ClosePipe(m_devicePipe);
                Thread.Sleep(1000);
                m_internalDevice.USB_CloseDevice(m_deviceHandle);
                Thread.Sleep(1000);
            }
        }

        public override bool Initialize()
        {
            // A second Initialize first closes the handles held from the previous one.
            if (IsInitialized)
                Disconnect();

            m_deviceHandle = m_internalDevice.USB_OpenDevice(ProductId);
            // A result of -1 from either open call ends with IsInitialized false.
            if (m_deviceHandle == -1)
            {
                IsInitialized = false;
                return IsInitialized;
            }
            else
            {
                m_devicePipe = m_internalDevice.USB_OpenPipe(m_deviceHandle);
                if (m_devicePipe == -1)
                {
                    IsInitialized = false;
                    return IsInitialized;
                }
            }

            // The whole sensor is used: 512 pixels starting at 0.
            m_nPixelLength = HardwarePixelCount;
            m_nPixelStart = 0;

            // Because the flag is cleared just before the check, Calibrate runs on every
            // Initialize.
            m_bCalibrated = false;
            m_bIsSleeping = false;

            if (!m_bCalibrated)
                Calibrate();

            UNIT_INFORMATION pInfo = new UNIT_INFORMATION();
            m_internalDevice.USB_ReadUnitInformation(m_deviceHandle, ref pInfo);
            // The whole byte array is decoded as UTF-8.
            m_strSerialNumber = Encoding.UTF8.GetString(pInfo.arybySerialNumber);

            // Success rests on this returning 0; the call also fills the cache that
            // SetUnitParameters compares against.
            UInt16 Ret = m_internalDevice.USB_GetParameter(m_deviceHandle, ref m_currentUnitParameters);

            IsInitialized = Ret == 0;
            return IsInitialized;
        }

        /// <summary>
        /// Probes a single device, so the list holds zero or one instance. The instance is
        /// disconnected before it is returned, so callers must Initialize it again.
        /// </summary>
        public static new IEnumerable<Spectrometer> EnumerateSpectrometers(List<String> ignore)
        {
            var found = new List<Spectrometer>();

            Hamamatsu_C13560 instrument = new Hamamatsu_C13560();

            if (instrument.Initialize())
                found.Add(instrument);

            instrument.Disconnect();

            return found;
        }

        public override bool IsCalibrationValid()
        {
            return true;
        }

        // Reads data until the device isn't busy
        public void WaitUntilReady()
        {
            // 22 is the busy status; the loop polls until any other status comes back.
            const Int32 STATUS_BUSY = 22;
            Int32 iRet = STATUS_BUSY;

            // The frame read into this buffer is discarded; the reads serve only to wait out the
            // busy state.
            UInt16[] arywDataBuf = new UInt16[HardwarePixelCount];

            while (iRet == STATUS_BUSY) // Wait until reading is completed
                iRet = m_internalDevice.USB_GetSensorData(m_deviceHandle, m_devicePipe, (UInt16)HardwarePixelCount, ref arywDataBuf);
        }

        // Sets the CPRMU2 unit configuration parameters and validates read times
        public Int32 SetUnitParameters(UNIT_PARAMETER parameters)
        {
            // Only laser power and integration time are compared, so a change in any other field
            // alone is not sent, and 0 is returned without a device call.
            if (parameters.byLDPower == m_currentUnitParameters.byLDPower &&
                parameters.unIntegrationTime == m_currentUnitParameters.unIntegrationTime)
                return 0;

            UInt16 uiRet = m_internalDevice.USB_SetParameter(m_deviceHandle, parameters);
            if (uiRet == 0)
                m_currentUnitParameters = parameters;

            // Runs even when the set failed; the device's return code is passed back unchanged.
            WaitUntilReady();
            return uiRet;
        }

        protected override bool IsPowerLevelValid(Int32 level)
        {
            // Valid levels are 0 to 5 inclusive.
            return level >= 0 && level <= 5;
        }

        public override void OpenShutter()
        {
            Byte PowerLevel2 = 0;
            // Maps levels to the power byte: 1 and 2 give 1, 3 and 4 give 2, 5 gives 3, and 0
            // gives 0.
            if (PowerLevel == 1 || PowerLevel == 2)
                PowerLevel2 = 1;
            else if (PowerLevel == 3 || PowerLevel == 4)
                PowerLevel2 = 2;
            else if (PowerLevel == 5)
                PowerLevel2 = 3;

            UNIT_PARAMETER arybySetParam = new UNIT_PARAMETER();
            arybySetParam.unIntegrationTime = (UInt32)(IntegrationTime * 1000);     // Integration time [msec]
            arybySetParam.byGain = 255;                   // CMOS gain
            arybySetParam.byTriggerEdge = 255;         // Trigger edge
            arybySetParam.byTriggerMode = 0;     // Trigger mode
            arybySetParam.byLDPower = PowerLevel2;        // Laser power

            SetUnitParameters(arybySetParam);
        }

        public override void CloseShutter()
        {
            UNIT_PARAMETER pParam = new UNIT_PARAMETER();
            pParam.unIntegrationTime = (UInt32)(IntegrationTime * 1000);     // Integration time [msec]
            pParam.byGain = 255;                   // CMOS gain
            pParam.byTriggerEdge = 255;         // Trigger edge
            pParam.byTriggerMode = 0;     // Trigger mode
            // Matches OpenShutter except for laser power 0, so SetUnitParameters sends it only
            // when power was nonzero or the integration time changed.
            pParam.byLDPower = 0;

            SetUnitParameters(pParam);
        }

        protected override String ParseSerialNumber()
        {
            UNIT_INFORMATION pInfo = new UNIT_INFORMATION();
            m_internalDevice.USB_ReadUnitInformation(m_deviceHandle, ref pInfo);

            return Encoding.UTF8.GetString(pInfo.arybySerialNumber);
        }

        public override void WriteCalibration()
        {
        }

        public override void ReadCalibration()
        {
            // Six values are read; only the first three become polynomial coefficients, then the
            // wavenumber array is rebuilt from them.
            double[] pCalVal = new double[6];
            m_internalDevice.USB_ReadCalibrationValue(m_deviceHandle, ref pCalVal);

            m_calibration.CalibrationPolynomial[0] = pCalVal[0];
            m_calibration.CalibrationPolynomial[1] = pCalVal[1];
            m_calibration.CalibrationPolynomial[2] = pCalVal[2];

            UpdateWavenumberArray();
        }

        public override Boolean InitializeFocus()
        {
            if (IsInitialized == false)
                return false;

            // The inactivity timer stays stopped during focusing; FocusTakeData and FinalizeFocus
            // start it again.
            m_timerInactive.Stop();
            CloseShutter();

            // The dark frame is stored as background, which the sample reads in FocusTakeData
            // need.
            UInt16[] data = ReadDataArray();
            ProcessDataArray(false, data);

            OpenShutter();
            return true;
        }

        public override Boolean FinalizeFocus()
        {
            if (IsInitialized == false)
                return false;

            m_timerInactive.Start();
            CloseShutter();

            return true;
        }

        public override Boolean FocusTakeData()
        {
            // Has no IsInitialized check, so InitializeFocus should run first to set up the
            // background.
            UInt16[] data = ReadDataArray();
            ProcessDataArray(true, data);

            m_timerInactive.Start();
            return true;
        }

        public override void Wake()
        {
        }

        public override void Sleep()
        {
            CloseShutter();
        }

        public override Boolean SetupDataCollection(Int32 nIntTime)
        {
            IntegrationTime = nIntTime;
            return true;
        }

        public override Boolean SetupDataCollection(Int32 nIntTime, Int32 nPowerLevel)
        {
            IntegrationTime = nIntTime;
            PowerLevel = nPowerLevel;
            return true;
        }

        public override Boolean TakeData(Boolean bShutterOpen = true)
        {
            if (IsInitialized == false)
                return false;

            // The parameter set for the requested mode is sent before the frame is read.
            if (bShutterOpen)
                OpenShutter();
            else
                CloseShutter();

            UInt16[] data = ReadDataArray();
            ProcessDataArray(bShutterOpen, data);

            // Always ends with the laser power at 0, whichever mode was read.
            CloseShutter();
            return true;
        }

        protected override UInt16[] ReadDataArray()
        {
            UInt16[] data = new UInt16[HardwarePixelCount];

            const Int32 STATUS_BUSY = 22;
            Int32 iRet = STATUS_BUSY;

            while (iRet == STATUS_BUSY) // Wait until reading is completed
                iRet = m_internalDevice.USB_GetSensorData(m_deviceHandle, m_devicePipe, (UInt16)HardwarePixelCount, ref data);

            // The first 50 entries of the frame are set to zero before it is returned.
            for (Int32 i = 0; i < 50; i++)
                data[i] = 0;

            return data;
        }

        protected override void ProcessDataArray(Boolean bShutterOpen, UInt16[] data)
        {
            if (bShutterOpen)
            {
                // Copies m_nPixelLength values starting at m_nPixelStart, so m_nPixelStart +
                // m_nPixelLength must not exceed 512.
                m_spectraData.m_sData = new List<Double>(m_nPixelLength);

                for (Int32 i = 0; i < m_nPixelLength; i++)
                    m_spectraData.m_sData.Add(data[i + m_nPixelStart]);

                m_spectraData.m_dtTimestamp = DateTime.Now;
                m_spectraData.m_nIntegrationTime = _nIntegrationTime;

                // The new sample data is already stored when this throws.
                if (m_spectraData.m_sBkg.Count == 0)
                    throw new InvalidOperationException("ERROR: no background data");
            }
            else
            {
                m_spectraBackground.m_sData = new List<Double>(m_nPixelLength);
                // Each dark value goes both to the background spectrum and to the sample's m_sBkg,
                // which the check above requires.
                m_spectraData.m_sBkg = new List<Double>(m_nPixelLength);

                for (Int32 i = 0; i < m_nPixelLength; i++)
                {
                    Double temp = data[i + m_nPixelStart];
                    m_spectraBackground.m_sData.Add(temp);
                    m_spectraData.m_sBkg.Add(temp);
                }

                m_spectraBackground.m_dtTimestamp = DateTime.Now;
                m_spectraBackground.m_nIntegrationTime = _nIntegrationTime;
            }
        }
    }
}
