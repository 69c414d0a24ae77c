/*
 * Drives spectrometers over a serial port with text commands and a binary pixel read.
 * EnumerateSpectrometers turns the ports from SerialPortSearcher into configured instances by
 * pinging each for an ID string and parsing it with GetSpectrometerIdDictionary. Initialize must
 * then open m_spPort and run InitializeSpectrometer before acquisitions. An acquisition sends
 * START and a READ command, then pulls 16-bit pixel words through ReadDataArray. The shutter,
 * laser-power and ID/status helpers send nothing while the port is closed, which is why Disconnect
 * issues them before closing.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Reflection;

using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using WelnoRio.DataStructures;

namespace WelnoRio.Spectrometers
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read these derived types through a
    /// SerialSpectrometer-typed member.
    /// </summary>
    [XmlInclude(typeof(ReporteR))]
    [XmlInclude(typeof(IM52))]
    [XmlInclude(typeof(Sierra))]
    [XmlInclude(typeof(SierraV2))]
    [XmlInclude(typeof(Misa))]
    [XmlInclude(typeof (FirstGenMisa))]
    [XmlInclude(typeof(Savannah))]
    public class SerialSpectrometer : Spectrometer
    {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Data Members

        /// <summary>
        /// Created once per instance with no parity and one stop bit; name and baud rate are
        /// applied in InitializePort, so the port stays closed until Initialize runs.
        /// </summary>
        [XmlIgnore]
        protected SpectrometerSerialPort m_spPort = new SpectrometerSerialPort
        {
            Parity = Parity.None,
            StopBits = StopBits.One,
        };

        #endregion Data Members

        /// <summary>
        /// Reads and writes go straight to m_spPort.PortName, so the persisted name and the opened
        /// name are the same value.
        /// </summary>
        public string Port
        {
            get => m_spPort?.PortName;
            set => m_spPort.PortName = value;
        }

        /// <summary>
        /// Only read when InitializePort opens the port; subclasses override it for other rates.
        /// </summary>
        [XmlIgnore]
        public virtual int BaudRate => 115200;

        [XmlIgnore]
        protected virtual string LaserTemperatureCommand => "LDTEMP";

        /// <summary>
        /// Swapped in as the port's read timeout only around the binary pixel read in
        /// ReadDataArray, then restored.
        /// </summary>
        [XmlIgnore]
        protected virtual int DataReadTimeout => 2000;

        #region Constructor, finalizer, dispose
        public SerialSpectrometer() : base()
        {
        }

        /// <summary>
        /// Runs Disconnect so shutter and laser are shut down if the object is collected with the
        /// port still open.
        /// </summary>
        ~SerialSpectrometer()
        {
            Disconnect();
        }

        #endregion Constructor, finalizer, dispose

        // Disconnect
        public override void Disconnect()
        {
            // Calibration write, shutter close and laser off must precede Close, since those
            // helpers send nothing on a closed port; IsInitialized is cleared either way.
            if (m_spPort.IsOpen)
            {
                WriteCalibration();

                CloseShutter();
                LaserPower(false);
                m_spPort.Close();
            }
            IsInitialized = false;
        }

        public static IEnumerable<Spectrometer> EnumerateSpectrometers(List<string> ignorePorts)
        {
            SerialSpectrometer ss = new SerialSpectrometer(); // first spec instance used to access instance method
            return ss.EnumerateSpectrometersFromInstance(ignorePorts);
        }

        /// <summary>
        /// The candidate type comes from the port's USB properties; an instance of it pings the
        /// port for its ID. When the parsed ID names type ReporteR, that instance is replaced by a
        /// ReporteR. A spectrometer is returned only when the ID parses and yields a non-empty
        /// serial number; unknown types, non-serial types and empty replies are skipped.
        /// </summary>
        private IEnumerable<Spectrometer> EnumerateSpectrometersFromInstance(List<string> ignorePorts)
        {
            List<Spectrometer> spectrometers = new List<Spectrometer>();

            // The WMI query runs once and returns a list; this Where is deferred, so Count() and
            // the foreach each re-filter that list without querying again.
            IEnumerable<SpectrometerSerialPortInfo> sspList = SerialPortSearcher.FindSpectrometerComPorts()
                .Where(p => !ignorePorts.Contains(p.Port));

            log.Info($"Found {sspList.Count()} potential spectrometers");
            foreach (SpectrometerSerialPortInfo sspInfo in sspList)
            {
                Type t = sspInfo.DeviceProperties.DeviceType;
                if (t != null)
                {
                    var obj = Activator.CreateInstance(t);
                    SerialSpectrometer spec = (obj as SerialSpectrometer);

                    if (spec != null)
                    {
                        string strId = SpectrometerSerialPort.PingPortForIDString(sspInfo.Port, spec);
                        if (!string.IsNullOrEmpty(strId))
                        {
                            Dictionary<string, string> idDictionary = GetSpectrometerIdDictionary(strId);
                            
                            if (idDictionary != null && idDictionary.ContainsKey("type") && idDictionary["type"] == "ReporteR")
                            {
                                // obj is reassigned too, so the log line below reports the
                                // replacement type.
                                spec = (SerialSpectrometer)(obj = Activator.CreateInstance(typeof(ReporteR))); // now know it's a ReporteR
                            }

                            // Prompt characters and line breaks are flattened for a one-line log,
                            // e.g. "X\r\nY>" becomes "X -Y".
                            log.Info($"... {obj.GetType()} " +
                                      $"with {strId.Replace('>', ' ').Trim().Replace('\n', '-').Replace('\r', ' ')}");

                            if (idDictionary != null)
                            {
                                spec.Port = sspInfo.Port;
                                spec.SerialNumber = idDictionary.ContainsKey("serial_number")
                                    ? idDictionary["serial_number"]
                                    : null;

                                if (!string.IsNullOrEmpty(spec.SerialNumber))
                                {
                                    spectrometers.Add(spec);
                                }
                            }
                        }
                        else
                        {
                            log.Info($"... {obj.GetType()} returned empty id string");
                        }
                    }
                }
            }

            return spectrometers;
        }

        /// <summary>
        /// The copy is always a plain SerialSpectrometer holding calibration points, pixel window,
        /// integration time, serial number, power level and port name; its own port is unopened, so
        /// it needs Initialize. CopyTo throws if the copy's calibration array is shorter than this
        /// one.
        /// </summary>
        public override Spectrometer DeepCopy()
        {

            SerialSpectrometer ss = new SerialSpectrometer();
            m_calibration.m_dblCalibrationPoints.CopyTo(ss.m_calibration.m_dblCalibrationPoints, 0);
            ss.m_nPixelStart = m_nPixelStart;
            ss.m_nPixelLength = m_nPixelLength;
            ss.IntegrationTime = IntegrationTime;
            ss.m_strSerialNumber = m_strSerialNumber;
            ss.PowerLevel = PowerLevel;
            ss.Port = Port;
            return ss;
        }

        public override bool Initialize()
        {
            IsInitialized = false;

            // && short-circuits, so InitializeSpectrometer runs only once the port is open, and
            // IsInitialized stays false on either failure.
            if (InitializePort() && InitializeSpectrometer())
            {
                IsInitialized = true;
            }

            return IsInitialized;
        }

        // InitializePort
        protected virtual bool InitializePort()
        {
            if (string.IsNullOrEmpty(Port))
            {
                return false;
            }

            // An already open port is closed so it reopens with the current Port and BaudRate.
            if (m_spPort.IsOpen)
            {
                m_spPort.Close();
            }

            try
            {
                m_spPort.PortName = Port;
                m_spPort.BaudRate = BaudRate;
                m_spPort.Open();
            }
            catch (Exception e)
            {
                // Open failures are only logged; the result is whether the port actually ended up
                // open.
                log.Error(e.Message);
            }

            return m_spPort.IsOpen;
        }

        // InitializeSpectrometer
        protected override bool InitializeSpectrometer()
        {
            if (!m_spPort.IsOpen)
            {
                return false;
            }

            // Pending input is flushed before the ID query so the ID reply is what gets parsed.
            m_spPort.FlushBuffer(150);
            ParseIdString();

            CloseShutter();

            // The flag is reset just before the check, so Calibrate runs on every initialization.
            m_bCalibrated = false;
            if (!m_bCalibrated)
            {
                Calibrate();
            }

            // Background arrays are zero-filled to the current pixel window; skipped while the
            // length is still 0.
            if (m_nPixelLength > 0)
            {
                m_spectraBackground.m_sData = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
                m_spectraData.m_sBkg = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
            }

            // A successful initialization ends with verbose mode off, the stored PowerLevel
            // re-sent, the laser on and the shutter closed.
            m_spPort.SendCommand("VERBOSE OFF");
            SetPowerLevel(PowerLevel);
            LaserPower(true);

            return true;
        }

        /// <summary>
        /// Parses the ID string from a spectrometer
        /// Returns basic spectrometer type
        /// </summary>
        public virtual Dictionary<string, string> GetSpectrometerIdDictionary(string strID)
        {
            Dictionary<string, string> specInfo = new Dictionary<string, string>();

            if (strID == null)
            {
                return null;
            }

            // Section 1 of the report string
            string[] tokens = Regex.Split(strID, @"\r\n|\s")
                .Where(s => s.Length > 0)
                .ToArray();

            // Splitting on CRLF or any whitespace with empties dropped means a whitespace-only
            // reply yields no tokens and null.
            int numTokens = tokens.Count();

            if (numTokens == 0)
            {
                return null;
            }

            // Only the first token that, trimmed of ':', '#' and spaces and uppercased, contains
            // SERIAL counts: the next token is the serial number and the one after is firmware, or
            // the following one when that reads VERSION:. E.g. "SRI_CB Serial#: A1 Version: V3"
            // gives serial A1 and firmware V3. With no match neither key is added.
            int idx = 0;
            string firmware = string.Empty;
            foreach (var token in tokens)
            {
                if (token.Trim(':', '#', ' ').ToUpper().Contains("SERIAL"))
                {
                    specInfo.Add("serial_number", tokens[idx + 1]);
                    firmware = tokens[idx + 2];
                    if (firmware.ToUpper() == @"VERSION:")
                    {
                        firmware = tokens[idx+3];
                    }

                    specInfo.Add("firmware", firmware);
                    break;
                }

                idx++;
            }

            // The first token decides the type: SRI_CB is IM52 when firmware exists and does not
            // start with 'V', else Sierra (so the example above is Sierra); Sierra maps to
            // SierraV2, DeltaNu to ReporteR, MISA in any case to Misa; "Model:" or any token
            // containing Ready overwrites the manufacturer with Metrohm and gives Misa OEM;
            // anything else gets an empty type.
            specInfo.Add("manufacturer", tokens[0]);
            if (tokens[0] == "SRI_CB")
            {
                string strType = (!string.IsNullOrEmpty(firmware) && firmware[0] != 'V') ? "IM52" : "Sierra";
                specInfo.Add("type", strType);
            }
            else if (tokens[0] == "Sierra")
            {
                specInfo.Add("type", "SierraV2");
            }
            else if (tokens[0] == "DeltaNu")
            {
                specInfo.Add("type", "ReporteR");
            }
            else if (tokens[0].ToUpper() == "MISA")
            {
                specInfo.Add("type", "Misa");
            }
            else if (tokens[0] == "Model:" || tokens[0].Contains("Ready"))
            {
                specInfo["manufacturer"] = "Metrohm";
                specInfo.Add("type", "Misa OEM");
            }
            else
            {
                specInfo.Add("type", string.Empty);
            }

            return specInfo;
        }

        /// <summary>
        /// Only captures important info
        /// </summary>
        protected virtual void ParseIdString()
        {
            if (!m_spPort.IsOpen)
            {
                return;
            }

            var oBuf = m_spPort.SendCommand("ID");
            Dictionary<string, string> idDictionary = GetSpectrometerIdDictionary(oBuf);
            if (idDictionary == null)
            {
                return;
            }

            m_strSerialNumber = idDictionary["serial_number"];
            // Firmware falls back to UNK when the ID reply had none.
            m_strFirmware = idDictionary.ContainsKey("firmware") ? idDictionary["firmware"] : "UNK";
        }

        protected override string ParseSerialNumber()
        {
            if (!m_spPort.IsOpen)
            {
                return null;
            }

            string str = m_spPort.SendCommand("SERIAL#");
            // Only leading and trailing CR, LF and '>' are removed; inner characters stay.
            return str.Trim('\r', '\n', '>');
        }

        // ParseStatusString
        protected override List<string> ParseStatusString()
        {
            // A closed port yields an empty list rather than null; otherwise the STATUS reply
            // becomes its non-empty whitespace-separated tokens.
            if (!m_spPort.IsOpen)
            {
                return new List<string>();
            }

            string str = m_spPort.SendCommand("STATUS");
            string[] tokens = Regex.Split(str, @"\r\n|\s")
                .Where(s => s.Length > 0)
                .ToArray();

            return tokens.Where(st => st.Length > 0).ToList();
        }

        public override void Wake()
        {
            // The flag changes even with the port closed, so TakeData and SetupDataCollection
            // still see the right state and call Wake.
            m_bIsSleeping = false;
            if (m_spPort.IsOpen)
            {
                CloseShutter();
                LaserPower(true);
            }
        }

        public override void Sleep()
        {
            // Only setting the flag here makes the next TakeData, InitializeFocus or
            // SetupDataCollection call Wake first.
            m_bIsSleeping = true;
            if (m_spPort.IsOpen)
            {
                CloseShutter();
                LaserPower(false);
            }
        }

        public override void CloseShutter()
        {
            if (m_spPort.IsOpen)
            {
                m_spPort.SendCommand("SHUTTER CLOSE");
            }
        }

        public override void OpenShutter()
        {
            if (m_spPort.IsOpen)
            {
                m_spPort.SendCommand("SHUTTER OPEN");
            }
        }

        public override void LaserPower(bool on)
        {
            if (m_spPort.IsOpen)
            {
                string str = on ? "ON" : "OFF";
                m_spPort.SendCommand("LASERPWR " + str);
            }
        }

        public override void SetLaserTemperature(float nTemp)
        {
            // Invariant culture keeps '.' as decimal point; e.g. 25f with the default command
            // sends "LDTEMP 25.0".
            string str = nTemp.ToString("0.0", CultureInfo.InvariantCulture);
            m_spPort.SendCommand(LaserTemperatureCommand + " " + str);
        }

        // "ACTUAL", "SET"
        public override float GetLaserTemperature(string type = "ACTUAL")
        {
            float fRet = 0.0f;
            // Any type other than ACTUAL or SET returns 0 without a query. The value is read three
            // tokens after the matching label, counting the empty tokens that adjacent separators
            // produce; the last match wins and an unparsable value gives 0.
            if (type == "ACTUAL" || type == "SET")
            {
                string[] tokens = m_spPort.SendCommand(LaserTemperatureCommand).
                    Split(new[] {'\r', '\n', ' ', ':', '='});

                for (int i = 0; i < tokens.Length; ++i)
                {
                    if (tokens[i] == type &&
                        !float.TryParse(tokens[i + 3], NumberStyles.Float, CultureInfo.InvariantCulture, out fRet))
                    {
                        fRet = 0.0f;
                    }
                }
            }

            return fRet;
        }

        public override void Abort()
        {
        }

        /// <summary>
		/// Sends the command to the spectrometer that initiates a data collection, but does not handle the response string
        /// This is so that this part of the process can be handled asynchronously
		/// </summary>
        public override void SendReadDataCommand()
        {
            // Write is used instead of SendCommand so the binary pixel reply stays in the port for
            // ReadDataArray; e.g. start 0, length 2048 sends "READ 0 2048\r".
            m_spPort.Write($"READ {m_nPixelStart} {m_nPixelLength}\r");
        }

        // SetupDataCollection
        public override bool SetupDataCollection(int nIntTime)
        {
            // The range is inclusive; an out-of-range time returns false with nothing sent and
            // IntegrationTime unchanged.
            if (nIntTime < MinIntegrationTime || nIntTime > MaxIntegrationTime)
            {
                return false;
            }

            IntegrationTime = nIntTime;
            float fSecs = IntegrationTime / 1000f;
            // Milliseconds become seconds with two decimals, e.g. 1500 sends "INT_TIME 1.50" and
            // 1234 sends "INT_TIME 1.23".
            string strSecs = fSecs.ToString("0.00", CultureInfo.InvariantCulture);
            m_spPort.SendCommand("INT_TIME " + strSecs);

            SetPowerLevel(PowerLevel);
            m_spPort.SendCommand("REFERENCING OFF");

            if (m_bIsSleeping)
            {
                Wake();
            }

            return true;
        }

        // SetupDataCollection
        public override bool SetupDataCollection(int nIntTime, int nPowerLevel)
        {
            // Power is applied before the time range check, so it is sent even when the time is
            // then rejected.
            SetPowerLevel(nPowerLevel);
            return SetupDataCollection(nIntTime);
        }

        // SetupDataCollection
        public override bool SetupDataCollection(SpectrometerParameters sp)
        {
            return SetupDataCollection(sp.IntegrationTime, (int) sp.Power);
        }

        // SetPowerLevel
        public override int SetPowerLevel(int nPowerLevel)
        {
            // The prior level is returned either way; an invalid level is only logged, with
            // nothing sent and PowerLevel unchanged.
            int nPrev = PowerLevel;
            if (IsPowerLevelValid(nPowerLevel))
            {
                PowerLevel = nPowerLevel;
                m_spPort.SendCommand($"POWER SELECT {PowerLevel}");

                return nPrev;
            }

            log.Info($"Invalid power level setting {nPowerLevel}, power not set");
            return nPrev;
        }

        // ReadDataArray
        protected override UInt16[] ReadDataArray()
        {
            // The result is always m_nPixelLength long and zero-filled, and stays zeros when the
            // port is closed or the read fails.
            UInt16[] arrRawData = Enumerable.Repeat<UInt16>(0, m_nPixelLength).ToArray();
            if (!m_spPort.IsOpen)
            {
                return arrRawData;
            }

            int nOldTimeout = m_spPort.ReadTimeout;
            m_spPort.ReadTimeout = DataReadTimeout;

            int nStartPixel = m_nPixelStart;
            // The window end is clamped to the detector, e.g. start 100, length 2000 on 2048
            // pixels ends at 2048, copying 1948 values and leaving the last 52 entries zero.
            int nEndPixel = m_nPixelStart + m_nPixelLength > HardwarePixelCount
                ? HardwarePixelCount
                : m_nPixelStart + m_nPixelLength;

            if (m_nPixelStart < 0)
            {
                throw new InvalidCalibrationException("Pixel start is less than zero");
            }

            if (m_nPixelStart > HardwarePixelCount)
            {
                throw new InvalidCalibrationException("Pixel start is beyond the end of the array");
            }

            try
            {
                // The full hardware frame is read, then only the window is copied out.
                UInt16[] inputArray = ReadSerialByteArrayToUInt16(HardwarePixelCount);

                for (int i = nStartPixel; i < nEndPixel; i++)
                {
                    arrRawData[i - nStartPixel] = inputArray[i];
                }

                // Saturation is checked on the copied window; a saturation exception is only
                // logged, so the data is still returned.
                CheckForSaturation(arrRawData);
            }
            catch (SpectrometerTimeoutException e)
            {
                log.Error(e.Message);
                Initialize();
            }
            catch (SpectrometerSaturationException e)
            {
                log.Error(e.Message);
            }
            catch (TimeoutException e)
            {
                log.Error(e.Message);
                // reinitialize the spectrometer
                Initialize();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
            finally
            {
                m_spPort.ReadTimeout = nOldTimeout; // restored regardless of success or failure
            }

            return arrRawData;
        }

        // TakeData
        public override bool TakeData(bool bShutterOpen = true)
        {
            if (!m_spPort.IsOpen)
            {
                return false;
            }

            if (m_bIsSleeping)
            {
                Wake();
            }

            // The inactivity timer is paused for the whole acquisition and restarted after the
            // final flush.
            m_timerInactive.Stop();

            // The shutter opens only for a light frame with power above 0; dark frames keep it
            // closed.
            if (bShutterOpen && PowerLevel > 0)
            {
                OpenShutter();
            }

            m_spPort.SendCommand("START");
            // The shutter is closed right after START and before the READ request goes out.
            CloseShutter();

            SendReadDataCommand();
            UInt16[] data = ReadDataArray();
            ProcessDataArray(bShutterOpen, data);

            // Leftover input is flushed after processing so it cannot mix into the next command's
            // reply.
            m_spPort.FlushBuffer(150);

            m_timerInactive.Start();

            return true;
        }

        protected virtual UInt16[] ReadSerialByteArrayToUInt16(int nLength)
        {
            // -1 asks for the whole detector, HardwarePixelCount words.
            if (nLength == -1)
            {
                nLength = HardwarePixelCount;
            }

            UInt16[] dataWords = new UInt16[nLength];

            int i = 0;
            try
            {
                // Each word takes two byte reads; a timeout at any pixel is rethrown as
                // SpectrometerTimeoutException naming the index, e.g. pixel 37 means 37 words were
                // complete.
                for (i = 0; i < nLength; i++)
                {
                    dataWords[i] = ReadSingleDataPoint();
                }
            }
            catch (TimeoutException e)
            {
                string sMsg = $"Timeout during read array, pixel {i}";
                throw new SpectrometerTimeoutException(sMsg, e);
            }

            return dataWords;
        }

        protected virtual UInt16 ReadSingleDataPoint()
        {
            byte bLow = (byte) m_spPort.ReadByte();
            byte bHigh = (byte) m_spPort.ReadByte();
            // On a little-endian host BitConverter treats index 0 as the low byte, so the second
            // byte received is the low byte: 0x12 then 0x34 yields 0x1234.
            byte[] byteArr = {bHigh, bLow};
            return BitConverter.ToUInt16(byteArr, 0);
        }

        // InitializeFocus
        public override bool InitializeFocus()
        {
            if (!m_spPort.IsOpen)
            {
                return false;
            }

            if (m_bIsSleeping)
            {
                Wake();
            }

            // One dark frame is taken with the shutter closed, then the shutter is left open; the
            // inactivity timer stays stopped until FinalizeFocus or FocusTakeData restarts it.
            m_timerInactive.Stop();

            CloseShutter();

            m_spPort.SendCommand("START");
            SendReadDataCommand();
            UInt16[] data = ReadDataArray();
            ProcessDataArray(false, data);
            m_spPort.FlushBuffer(150);

            OpenShutter();
            m_spPort.FlushBuffer(150);

            return true;
        }

        // FinalizeFocus
        public override bool FinalizeFocus()
        {
            if (!m_spPort.IsOpen)
            {
                return false;
            }

            // Restarts the inactivity timer and closes the shutter InitializeFocus left open.
            m_timerInactive.Start();

            CloseShutter();
            m_spPort.FlushBuffer(150);

            return true;
        }

        // FocusTakeData
        public override bool FocusTakeData()
        {
            // Takes one light frame through the shutter left open by InitializeFocus, with no port
            // or sleep check, and restarts the inactivity timer after each frame.
            m_spPort.SendCommand("START");
            SendReadDataCommand();
            UInt16[] data = ReadDataArray();
            ProcessDataArray(true, data);
            m_spPort.FlushBuffer(50);
            m_timerInactive.Start();
            return true;
        }
    }
}
