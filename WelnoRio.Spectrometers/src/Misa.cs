/*
 * Drives one SnRI spectrometer model over a serial port. Initialization resets the unit and
 * reopens the port. After that it sends text commands such as acquire, status and configuration,
 * and reads binary pixel frames, each followed by a hash or JSON metadata trailer. JSON replies to
 * status and configuration are checked against their trailing 40-character hash by GetJsonString
 * before parsing. The parsed laser temperatures are cached in private properties that
 * GetLaserTemperature returns. Acquisition stops the inactivity timer, reads a sample frame and
 * then a second frame stored as background, drains the port, and restarts the timer.
 */
using log4net;
using Newtonsoft.Json.Linq;
using WelnoRio.Analysis.Calibration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
    public class Misa : SnRI, IFocusableSpectrometer
    {
        #region Constructors

        public Misa()
        {
            // Pixel length starts at this model's 1044 hardware pixels rather than SnRI's 2048;
            // ParseJsonConfigurationString can later replace it with the unit's reported
            // PixelCount.
            m_nPixelLength = HardwarePixelCount;
            // Each supported calibration standard gets a four-value array in CalibrationStorage,
            // keyed by the standard's type.
            CalibrationStorage.Add(typeof(PolystyreneFourPoint), new double[] { -103, 0, 139, 191 });
            CalibrationStorage.Add(typeof(PhenylboronicAcid), new double[] { -103, -80, 0, 191 });

        }

        #endregion

        #region Private Variables

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only ever false in this class, so TakeData sends metadata flag 0 and
        /// ReadAndProcessDataArray takes its hash-only branch instead of ReadMetadata.
        /// </summary>
        private bool Metadata { get; set; } = false;
        /// <summary>
        /// Length of a SHA-1 digest written as hex (20 bytes, two characters each), the form
        /// Sha1Hash produces and GetJsonString, ReadHashSerial and ReadMetadata cut from replies.
        /// </summary>
        protected static int HashLength = 40;
        /// <summary>
        /// Written by ParseJsonStatusString and ReadMetadata; it is 0.0 until the first successful
        /// parse and NaN when the reply's value does not parse as an invariant-culture number.
        /// </summary>
        [XmlIgnore]
        private double LaserCurrentTemperature { get; set; } = 0.0;
        /// <summary>
        /// Written only by ParseJsonStatusString, from LaserTempSet; GetLaserTemperature returns it
        /// for any type other than ACTUAL.
        /// </summary>
        [XmlIgnore]
        private double LaserSetTemperature { get; set; } = 0.0;


        #endregion

        #region Public Properties

        [XmlIgnore]
        protected override UsbDeviceProperties DefinedUsbDeviceProperties => new UsbDeviceProperties(@"USB\VID_0403&PID_6015");

        /// <summary>
        /// This model's wavenumber range, 400 to 2300, replaces SnRI's 200 to 2000.
        /// </summary>
        [XmlIgnore]
        public override int WavenumberStart => 400;

        [XmlIgnore]
        public override int WavenumberEnd => 2300;

        /// <summary>
        /// Sent as the averages field of TakeData's acquire command; DeepCopy does not carry it
        /// over, so a copy starts at 1.
        /// </summary>
        [XmlIgnore]
        public int Averages { get; set; } = 1;

        [XmlIgnore]
        public override int HardwarePixelCount => 1044;

        [XmlIgnore]
        public override Manufacturer Manufacturer { get; protected set; } = Manufacturer.Metrohm; 

        [XmlIgnore]
        public override int BaudRate => 2000000;

        [XmlIgnore]
        protected override int DataReadTimeout => 30000;

        /// <summary>
        /// Inclusive upper bound checked by SetupDataCollection; it is lower than SnRI's 30000.
        /// </summary>
        [XmlIgnore]
        public override int MaxIntegrationTime { get; protected set; } = 20000;

        #endregion

        #region Public Methods

        /// <summary>
        /// The copy starts from a fresh constructor state. The calibration point and pixel-spacing
        /// values are copied element by element into the copy's own arrays, which CopyTo requires
        /// to be at least as long as the source. Only the Port name is carried over, not any open
        /// connection.
        /// </summary>
        public override Spectrometer DeepCopy()
        {
            var retval = new Misa();

            m_calibration.m_dblCalibrationPoints.CopyTo(retval.m_calibration.m_dblCalibrationPoints, 0);
            m_dblCalibrationPixelSpacing.CopyTo(retval.m_dblCalibrationPixelSpacing, 0);
            retval.m_nPixelStart = m_nPixelStart;
            retval.m_nPixelLength = m_nPixelLength;
            retval.IntegrationTime = IntegrationTime;
            retval.m_strSerialNumber = m_strSerialNumber;
            retval.PowerLevel = PowerLevel;
            retval.Port = Port;

            return retval;
        }


        #region Communication Methods

        /// <summary>
        /// Splits a trimmed reply into JSON text and its trailing 40-character hash, and returns
        /// the JSON only if its SHA-1 hex matches. For example, a 60-character reply gives the
        /// first 20 characters as data and the last 40 as hash. A mismatch throws
        /// SpectrometerBadHashException with the whole reply in the message. The length test runs
        /// before trimming, so surrounding whitespace counts toward the 45 characters, and shorter
        /// replies return null.
        /// </summary>
        protected static string GetJsonString(string s)
        {
            if (s.Length < 45) { return null; }

            s = s?.Trim();
            string data = s?.Substring(0, s.Length - HashLength); // hash is not part of the new string
            string hash = s?.Trim().Substring(s.Length - HashLength, HashLength); // hash is at the end, take the last bytes
            if (!CheckHash(data, hash))
            {
                throw new SpectrometerBadHashException(@"Spectrometer did not return valid " + s + @" data");

            }
            return data;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input and formats each byte as two lowercase hex digits,
        /// giving 40 characters; CheckHash compares with ==, so a hash sent in uppercase would not
        /// match.
        /// </summary>
        protected static string Sha1Hash(string input)
        {
            var hash = (new SHA1Managed()).ComputeHash(Encoding.UTF8.GetBytes(input));
            return string.Concat(hash.Select(b => b.ToString(@"x2")));
        }

        /// <summary>
        /// The returned string is always HashLength characters long; any characters that Read does
        /// not fill keep the array's default '\0'.
        /// </summary>
        protected string ReadHashSerial()
        {
            var bytesForHash = new char[HashLength];
            m_spPort.Read(bytesForHash, 0, HashLength);
            return new string(bytesForHash);
        }

        protected static bool CheckHash(string data, string hash)
        {
            return Sha1Hash(data) == hash;
        }

        #endregion

        /// <summary>
        /// Only an open port gets the shutdown sequence. WriteCalibration runs first while the port
        /// is still usable, then RESET is written and the port stays open for 2 seconds before
        /// closing. IsInitialized is cleared in every case, including when the port was already
        /// closed.
        /// </summary>
        public override void Disconnect()
        {
            if (m_spPort.IsOpen)
            {
                WriteCalibration();
                // Reset causes the unit to reboot. Alternately, use "Power OFF".
                m_spPort.WriteLine("RESET");
                Thread.Sleep(2000);
                m_spPort.Close();
            }
            IsInitialized = false;
        }

        /// <summary>
        /// Returns false without touching the port when no Port name is set. An open port is closed
        /// first so the new name and baud rate take effect on a fresh Open. Any exception is logged
        /// and swallowed, and the result is just whether the port ended up open.
        /// </summary>
        protected override bool InitializePort()
        {
            if (Port == null) { return false; }
            try
            {
                if (m_spPort.IsOpen)
                {
                    m_spPort.Close();
                }
                m_spPort.PortName = Port;
                m_spPort.BaudRate = BaudRate;
                m_spPort.Open();
            }
            catch
            {
                log.Error(@"error initializing port");
            }
            return m_spPort.IsOpen;
        }

        /// <summary>
        /// Requires an open port, reboots the unit, then sends the factory command, reads the
        /// serial number and calibration, and prepares zeroed background arrays.
        /// </summary>
        protected override bool InitializeSpectrometer()
        {
            if (!m_spPort.IsOpen)
            {
                return false;
            }
            // The port is closed across the reboot and reopened after a 2-second wait, then
            // another 500 ms pass before the open check below.
            m_spPort.WriteLine("RESET");
            m_spPort.Close();
            Thread.Sleep(2000);
            m_spPort.Open();
            Thread.Sleep(500);
            if (!m_spPort.IsOpen)
            {
                return false;
            }
            m_spPort.FlushBuffer(500, Environment.NewLine);
            m_spPort.SendCommand(@"Factory on snri307");

            // Get spectrometer serial number.
            m_bCalibrated = false;
            m_strSerialNumber = ParseSerialNumber();

            ReadCalibration();

            // Misa's ReadCalibration is empty, so m_bCalibrated stays false after being cleared
            // above, and Calibrate runs on every initialization of this model.
            if (!m_bCalibrated)
            {
                Calibrate();
            }
            //Fill the data buffer with "0" values
            if (m_nPixelLength > 0) // Only if length was already set.
            {
                // Both lists are replaced with new zero lists of the current pixel length.
                // TakeData with the shutter closed reads nothing, so afterwards the background
                // stays all zeros.
                m_spectraBackground.m_sData = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
                m_spectraData.m_sBkg = Enumerable.Repeat(0.0, m_nPixelLength).ToList();
            }

            return true;
        }

        /// <summary>
        /// Splits the SERIALNUM reply on CRLF, whitespace, colons and '&gt;' and drops empty
        /// tokens, then returns the second token. For example, a reply of SERIALNUM: X1 followed by
        /// CRLF and &gt; gives tokens SERIALNUM and X1, so X1 is returned. A closed port gives
        /// null, and a reply with fewer than two tokens gives an empty string.
        /// </summary>
        protected override String ParseSerialNumber()
        {
            if (!m_spPort.IsOpen)
            {
                return null;
            }

            var strings = Regex.Split(m_spPort.SendCommand(@"SERIALNUM"), @"\r\n|\s|:|>").Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (strings.Count() <= 1)
            {
                return string.Empty;
            }

            return strings[1];
        }

        public override void Wake()
        {
        }

        public override void Sleep()
        {
        }

        /// <summary>
        /// This override replaces SnRI's PARAMS SET write, so Disconnect sends no calibration to
        /// this model.
        /// </summary>
        public override void WriteCalibration()
        {
            // Misa does not require or handle this yet
        }

        /// <summary>
        /// This override replaces SnRI's PARAMS read; it never sets m_bCalibrated or the
        /// calibration points.
        /// </summary>
        public override void ReadCalibration()
        {
            // Misa does not require or handle this yet.
        }

        /// <summary>
        /// Does nothing on a closed port. A reply whose hash does not match is dropped silently and
        /// leaves all state as it was. A reply under 45 characters yields null data, which makes
        /// JObject.Parse throw; the parser's catch logs that and returns false.
        /// </summary>
        public void GetConfiguration()
        {
            if (!m_spPort.IsOpen) { return; }
            var json = m_spPort.SendCommand(@"configuration");
            try
            {
                var data = GetJsonString(json);
                ParseJsonConfigurationString(data);
            }
            catch (SpectrometerBadHashException) { }
        }

        /// <summary>
        /// Same flow as GetConfiguration for the status command; on success it refreshes the two
        /// cached laser temperatures.
        /// </summary>
        protected void GetStatus()
        {
            if (!m_spPort.IsOpen) { return; }
            var json = m_spPort.SendCommand(@"status");
            try
            {
                var data = GetJsonString(json);
                ParseJsonStatusString(data);
            }
            catch (SpectrometerBadHashException) { }
        }

        /// <summary>
        /// Every key is read through the indexer and then ToString, so a missing key gives null and
        /// throws. The catch logs it, returns false and skips the remaining keys. The only field
        /// this method writes is m_nPixelLength.
        /// </summary>
        private bool ParseJsonConfigurationString(string json)
        {
            try
            {
                var job = JObject.Parse(json);
                if (job != null)
                {
                    var jsonSchemaVersion = int.TryParse(job[@"JsonSchemaVersion"].ToString(), out var i) ? i : -1;
                    var model = job[@"Model"].ToString();
                    var serialNumber = job[@"SerialNumber"].ToString();
                    var appname = job[@"Name"].ToString();
                    var blue = !(job[@"Bluetooth"].ToString().Equals(@"Off"));
                    var wavelength = int.TryParse(job[@"WaveLength"].ToString(), out var s) ? s : -1;
                    // TryParse writes its out argument even on failure, so a non-numeric
                    // PixelCount sets m_nPixelLength to 0, and FillEmptyBackgroundArrays would
                    // then produce empty lists.
                    int.TryParse(job[@"PixelCount"].ToString(), out m_nPixelLength);
                    var wavenumberCount = int.TryParse(job[@"WavenumberCount"].ToString(), out var wavenumbercount) ? wavenumbercount : -1;
                    var laserTime = double.TryParse(job[@"LaserTime"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lasertime) ? lasertime : -1;
                    var rasterTime = double.TryParse(job[@"RasterTime"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var rastertime) ? rastertime : -1;
                    var batteryVoltage = int.TryParse(job[@"BatteryVoltage"].ToString(), out var batteryvoltage) ? batteryvoltage : -1;
                    var batteryCurrent = int.TryParse(job[@"BatteryCurrent"].ToString(), out var batterycurrent) ? batterycurrent : -1;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keys are read in order and one missing key aborts the whole block. If an earlier key
        /// such as Interlock1 is absent, both temperature properties keep their previous values. If
        /// only a temperature value is non-numeric, that property becomes NaN.
        /// </summary>
        private bool ParseJsonStatusString(string json)
        {
            try
            {
                var job = JObject.Parse(json);
                if (job != null)
                {
                    var jsonSchemaVersion = int.TryParse(job[@"JsonSchemaVersion"].ToString(), out var i) ? i : -1;
                    var interlock1 = int.TryParse(job[@"Interlock1"].ToString(), out var i1) ? i1 : -1;
                    var interlock2 = int.TryParse(job[@"Interlock2"].ToString(), out var i2) ? i2 : -1;
                    var instrumentSafe = bool.TryParse(job[@"InstrumentSafe"].ToString(), out var s) ? s : false;
                    var linuxTimeUTC = int.TryParse(job[@"LinuxTimeUTC"].ToString(), out var i4) ? i4 : 0;
                    // Temperatures parse with the invariant culture, so a value such as 29.1 reads
                    // the same whatever the machine's locale.
                    LaserSetTemperature = double.TryParse(job[@"LaserTempSet"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var tempset) ? tempset : double.NaN;
                    LaserCurrentTemperature = double.TryParse(job[@"LaserTempActual"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var tempactual) ? tempactual : double.NaN;
                    var verbose = bool.TryParse(job[@"Verbose"].ToString(), out var v) ? v : false;
                    var ambientTemp = int.TryParse(job[@"AmbientTemp"].ToString(), out var t) ? t : -1;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a status query on every call and returns the refreshed cache; if the query fails
        /// or the port is closed, the previous value is returned (0.0 at start). The comparison is
        /// exact and case-sensitive, so any other string, including lowercase actual, returns the
        /// set temperature.
        /// </summary>
        public override float GetLaserTemperature(string type = @"ACTUAL")
        {
            GetStatus();
            return (float)((type == @"ACTUAL") ? LaserCurrentTemperature : LaserSetTemperature);
        }


        /// <summary>
        /// Tokenizes with the same separators as ParseSerialNumber and needs at least six tokens,
        /// with token 1 becoming the type. For tokens t0 to t5 where t2 is not OEM, serial_number
        /// is t3 and firmware is t5. When t2 is OEM, both shift one position later, to t4 and t6.
        /// </summary>
        public override Dictionary<string, string> GetSpectrometerIdDictionary(string strId)
        {
            if (string.IsNullOrEmpty(strId))
            {
                return null;
            }

            var strings = Regex.Split(strId, @"\r\n|\s|:|>").Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (strings.Count() < 6)
            {
                return null;
            }

            var dict = new Dictionary<string, string>();
            if (strings[2] != @"OEM")
            {
                dict.Add(@"serial_number", strings[3]);
                dict.Add(@"firmware", strings[5]);
            }
            else
            {
                dict.Add(@"serial_number", strings[4]);
                dict.Add(@"firmware", strings[6]);
            }

            dict.Add(@"manufacturer", @"Metrohm");
            dict.Add(@"type", strings[1] ?? "");
            return dict;
        }

        /// <summary>
        /// Accepts values in the inclusive range MinIntegrationTime to MaxIntegrationTime, so 20000
        /// passes and 20001 fails. It only stores the value; TakeData and the focus commands send
        /// it later.
        /// </summary>
        public override bool SetupDataCollection(int nIntTime)
        {
            if (nIntTime < MinIntegrationTime || nIntTime > MaxIntegrationTime)
            {
                return false;
            }
            IntegrationTime = nIntTime;
            return true;
        }

        /// <summary>
        /// With the shutter closed it returns true without contacting the device, so the background
        /// stays as last stored. Otherwise the inactivity timer is held stopped for the whole
        /// exchange.
        /// </summary>
        public override bool TakeData(bool bShutterOpen = true)
        {
            if (!bShutterOpen)
            {
                return true; // There is no background
            }

            if (!m_spPort.IsOpen)
            {
                return false;
            }

            if (m_bIsSleeping)
            {
                Wake();
            }

            m_timerInactive.Stop();

            // bShutterOpen is always true at this point, so the power sent is PowerLevel.
            int nLaserPowerLevel = bShutterOpen ? PowerLevel : 0;
            int nMetadata = Metadata ? 1 : 0;
            const int nDiv = 1;
            int nAverages = Averages;
            const int nAsync = 0;
            // Example: PowerLevel 50, IntegrationTime 1000, Averages 1 and Metadata off give
            // acquire 50 1 1 1000 0 0 1 0 0; the final field is the metadata flag that decides how
            // each trailer is consumed.
            string cmd = string.Format(@"acquire {0} 1 {1} {2} 0 {3} {4} 0 {5}", nLaserPowerLevel, nDiv, IntegrationTime, nAsync, nAverages, nMetadata);
            m_spPort.WriteLine(cmd);
            // The frame answering acquire is stored as sample data, and the frame answering
            // lastspectrum 1 0 is then stored as background, so the two reads must stay in this
            // order.
            ReadAndProcessDataArray(true);

            const string cmdS = @"lastspectrum 1 0";
            m_spPort.WriteLine(cmdS);

            ReadAndProcessDataArray(false);

            m_timerInactive.Start();
            return true;
        }

        /// <summary>
        /// Each frame is followed by a trailer that must be taken off the port before the next
        /// command: JSON metadata when Metadata is set, otherwise the hash text read by
        /// ReadExisting.
        /// </summary>
        private void ReadAndProcessDataArray(bool bShutterOpen)
        {

            ushort[] framebuf = ReadDataArray();

            ProcessDataArray(bShutterOpen, framebuf);

            if (Metadata) // Metadata includes Hash
            {
                ReadMetadata();
            }
            else // Just For Hash
            {
                var tmp = m_spPort.ReadExisting();
                if (tmp.Length > HashLength)
                {
                    var hash = new string(tmp.Take(HashLength).ToArray());
                }
            }

            // All metadata and hash has been captured. However, if the user attempted multiple captures, there may be extra characters on the serial port buffer.
            m_spPort.ReadExisting(); //Read await characters (This prefents mysterious exceptions when trying to read one more data char).

        }

        /// <summary>
        /// Sample data gets a new list on each call. The background path clears and refills the
        /// existing lists in place, so m_spectraData.m_sBkg and m_spectraBackground.m_sData end up
        /// with identical values and must already exist. framebufD is a deferred query over data,
        /// enumerated once per AddRange.
        /// </summary>
        protected override void ProcessDataArray(bool bShutterOpen, ushort[] data)
        {
            var framebufD = data.Select(Convert.ToDouble);
            if (bShutterOpen)
            {
                m_spectraData.m_sData = new List<double>(data.Length);
                m_spectraData.m_sData.AddRange(framebufD);
                m_spectraData.m_dtTimestamp = DateTime.Now;
                m_spectraData.m_nIntegrationTime = _nIntegrationTime;
            }
            else
            {
                m_spectraData.m_sBkg.Clear();
                m_spectraData.m_sBkg.AddRange(framebufD);
                m_spectraBackground.m_sData.Clear();
                m_spectraBackground.m_sData.AddRange(framebufD);
                m_spectraBackground.m_dtTimestamp = DateTime.Now;
                m_spectraBackground.m_nIntegrationTime = _nIntegrationTime;
            }
        }

        /// <summary>
        /// Refills both background lists in place with m_nPixelLength zeros and stamps the
        /// background with the current time and integration time; a pixel length of 0 leaves both
        /// lists empty.
        /// </summary>
        protected void FillEmptyBackgroundArrays()
        {
            var nPixels = m_nPixelLength;
            m_spectraData.m_sBkg.Clear();
            m_spectraData.m_sBkg.AddRange(Enumerable.Repeat(0.0, nPixels));    //empty background
            m_spectraBackground.m_sData.Clear();
            m_spectraBackground.m_sData.AddRange(Enumerable.Repeat(0.0, nPixels));    //empty background
            m_spectraBackground.m_dtTimestamp = DateTime.Now;
            m_spectraBackground.m_nIntegrationTime = _nIntegrationTime;
        }

        /// <summary>
        /// Cuts HashLength plus five characters from the end of the bracketed reply and reads only
        /// LaserTempActual. Any failure, such as a null read or text the cut leaves unparseable,
        /// becomes SpectrometerMetadataException, which propagates out of ReadAndProcessDataArray
        /// and TakeData.
        /// </summary>
        private void ReadMetadata()
        {
            // SNR3.08 format:
            // {"JsonSchemaVersion":1,"LaserTempActual":"29.1","LaserPower":1,"PixelCount":1044,"IntegrationTime":1000,"replyId":3,"Division":1,"Averages":1,"hashNext":"bacf87e8801c99406a8418eea28163567cd5e1be"}ca04865bd54b72ae20257b6935b4fe47b1f2bc77

            string sJson = m_spPort.WaitForBracket();
            // remove "hashNext".
            const int extraHashChars = 5; // appear to be escape chars - unstable
            sJson = sJson?.Substring(0, sJson.Length - HashLength - extraHashChars); ;

            try
            {
                var job = JObject.Parse(sJson);
                if (job != null)
                {
                    LaserCurrentTemperature = double.TryParse(job[@"LaserTempActual"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var t) ? t : double.NaN;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw new SpectrometerMetadataException(@"Failed to read metadata", e);
            }
        }

        /// <summary>
        /// Each pixel arrives as two bytes, low byte first; bytes 0x34 then 0x12 give 0x1234, which
        /// is 4660. BitConverter uses host byte order, and on a little-endian host the first array
        /// element is the low byte.
        /// </summary>
        protected override ushort ReadSingleDataPoint()
        {
            byte nLowByte = (byte)m_spPort.ReadByte();
            byte nHighByte = (byte)m_spPort.ReadByte();

            return BitConverter.ToUInt16(new[] { nLowByte, nHighByte }, 0);
        }

        /// <summary>
        /// Only runs once initialized. It stops the inactivity timer and leaves it stopped until
        /// FocusTakeData or FinalizeFocus restarts it. In TakeData's field positions, the command
        /// asks for laser power 0, one average and metadata flag 1. The frame is stored as
        /// background and the trailer is flushed rather than parsed.
        /// </summary>
        public override bool InitializeFocus()
        {
            if (!IsInitialized)
            {
                return false;
            }
            
            m_timerInactive.Stop();
            var cmd = string.Format(@"acquire 0 1 1 {0} 0 0 1 0 1", IntegrationTime);
            m_spPort.WriteLine(cmd);

            ushort[] framebuf = ReadDataArray();
            ProcessDataArray(false, framebuf);
            m_spPort.FlushBuffer(150, "\r");

            return true;
        }

        public override bool FinalizeFocus()
        {
            if (!IsInitialized)
            {
                return false;
            }
            m_timerInactive.Start();
            return true;
        }

        /// <summary>
        /// Same command with the current PowerLevel; the frame becomes sample data, the trailer is
        /// flushed, and the inactivity timer is restarted after every focus frame.
        /// </summary>
        public override bool FocusTakeData()
        {
            var cmd = string.Format(@"acquire {0} 1 1 {1} 0 0 1 0 1", PowerLevel, IntegrationTime);
            m_spPort.WriteLine(cmd);

            ushort[] framebuf = ReadDataArray();
            ProcessDataArray(true, framebuf);
            m_spPort.FlushBuffer(150, "\r");

            m_timerInactive.Start();
            return true;
        }
        #endregion
    }
}
