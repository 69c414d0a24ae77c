// Stand-in for the USB spectrometer unit behind the vendor's WinUSB layer (no hardware here): a
// simulated C13560-like mini Raman unit, 512 pixels, 785 nm laser, answering CPRMU2's control and
// bulk transfers in CPRMU2's byte layout.
//
// - EEPROM (512 bytes): six calibration coefficients at 0..95 as 16-character "+d.dddddddddE+dd"
//   strings (Raman shift in cm-1 = c0 + c1 p + ... + c5 p^5 for pixel p, the first three being what
//   Hamamatsu_C13560 reads), unit ID "GSIM0417", sensor name, serial number "SIM00417", the
//   wavelength band (nm, high byte first) and the product ID word. Writes change it.
// - Parameters: integration time (microseconds), gain, trigger edge and mode, LD power 0..3; the set
//   requests change them and the get requests return them.
// - Frames (4160 bytes: 32 header words then the pixel words, big-endian): computed on each bulk read
//   from the input spectrum at each pixel's Raman shift (the unit's own EEPROM calibration), the
//   integration time (the read takes that long), the LD power (0: laser off, a dark frame) and the
//   gain, on an offset of 1000 counts with read and shot noise.
// - Input spectrum: the environment variable WINUSB_STUB_SPECTRUM names a text file of lines
//   "wavenumber,intensity" (Raman shift in cm-1; counts per second at LD power 3, low gain; other
//   lines are skipped), read when the unit is opened. Unset or unreadable: no Raman signal.
//   WINUSB_STUB_UNPLUGGED=1 leaves the unit unplugged, so no open finds it.
namespace CPRMU2_DLL
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;

    public class SimulatedUnit
    {
        public const string SPECTRUM_VARIABLE = "WINUSB_STUB_SPECTRUM";
        public const string UNPLUGGED_VARIABLE = "WINUSB_STUB_UNPLUGGED";

        private const int PIXELS = 512;
        private const int FRAME_BYTES = 4160;
        private const int EEPROM_SIZE = 512;
        private const double LASER_NM = 785.0;
        private const double OFFSET_COUNTS = 1000.0;
        private const double READ_NOISE_COUNTS = 4.0;
        private const byte BULK_IN = 0x81;
        private static readonly byte[] s_arybyEndpoints = { BULK_IN, 0x02 };
        private static readonly double[] s_arydblFactoryCalibration = { 100.0, 3.9, -6.0E-4, 0.0, 0.0, 0.0 };

        /// <summary>The one unit on the simulated bus.</summary>
        private static readonly SimulatedUnit s_unit = new SimulatedUnit();

        private readonly ushort m_usProductID = (ushort)ConstNUM.PRODUCT_ID_CPRMU2;
        private readonly Random m_rnd = new Random(417);
        private byte[] m_arybyEeprom = FactoryEeprom();
        private bool m_bClaimed;
        private uint m_unIntegrationTime = 100000;
        private byte m_byGain = (byte)ConstNUM.GAIN_LOW;
        private byte m_byTriggerEdge = (byte)ConstNUM.EDGE_NONE;
        private byte m_byTriggerMode = (byte)ConstNUM.TRIGGER_NONE;
        private byte m_byLDPower = (byte)ConstNUM.PWM_LOW;
        private ushort m_usScanCount;
        private bool m_bPeltierOn = true;
        private double[] m_arydblSampleWavenumbers = new double[0];
        private double[] m_arydblSampleIntensities = new double[0];

        internal int EndpointCount { get { return s_arybyEndpoints.Length; } }

        internal byte EndpointId(int nIndex)
        {
            return s_arybyEndpoints[nIndex];
        }

        internal WinUSBDevice.USBD_PIPE_TYPE EndpointType(int nIndex)
        {
            return WinUSBDevice.USBD_PIPE_TYPE.UsbdPipeTypeBulk;
        }

        internal int FindEndpoint(byte byPipeId)
        {
            return Array.IndexOf(s_arybyEndpoints, byPipeId);
        }

        /// <summary>Claims the unit for one open device if it is plugged in, free and of the product ID.</summary>
        internal static SimulatedUnit Claim(ushort usProductID)
        {
            lock (s_unit)
            {
                if (s_unit.m_bClaimed || (usProductID != s_unit.m_usProductID) ||
                    (Environment.GetEnvironmentVariable(UNPLUGGED_VARIABLE) == "1"))
                {
                    return null;
                }

                s_unit.m_bClaimed = true;
                s_unit.LoadSample(Environment.GetEnvironmentVariable(SPECTRUM_VARIABLE));
                return s_unit;
            }
        }

        internal void Release()
        {
            lock (this)
            {
                m_bClaimed = false;
            }
        }

        /// <summary>Answers one vendor control transfer; false stalls it.</summary>
        internal bool ControlTransfer(WinUSBDevice.WINUSB_SETUP_PACKET packet, byte[] arybyBuffer, ref uint unTransferred)
        {
            lock (this)
            {
                int nLength = packet.Length;
                if ((nLength > 0) && ((arybyBuffer == null) || (arybyBuffer.Length < nLength)))
                {
                    return false;
                }

                if (packet.RequestType == (byte)ConstNUM.WINUSB_CONTROL_IN_REQUEST)
                {
                    byte[] arybyReply = AnswerIn(packet.Request, packet.Value, nLength);
                    if (arybyReply == null)
                    {
                        return false;
                    }

                    nLength = Math.Min(nLength, arybyReply.Length);
                    Array.Copy(arybyReply, arybyBuffer ?? new byte[0], nLength);
                }
                else if ((packet.RequestType != (byte)ConstNUM.WINUSB_CONTROL_OUT_REQUEST) ||
                         !TakeOut(packet.Request, packet.Value, packet.Index, arybyBuffer, nLength))
                {
                    return false;
                }

                unTransferred = (uint)nLength;
                return true;
            }
        }

        /// <summary>Sends one frame on the bulk-in pipe; the read lasts the integration time.</summary>
        internal bool ReadPipe(byte byPipeId, byte[] arybyBuffer, uint unBufferLength, ref uint unTransferred)
        {
            lock (this)
            {
                if ((byPipeId != BULK_IN) || (arybyBuffer == null) || (unBufferLength < FRAME_BYTES) ||
                    (arybyBuffer.Length < unBufferLength))
                {
                    return false;
                }

                ushort[] aryusFrame = new ushort[FRAME_BYTES / 2];
                // Word 0: 0x0002 a frame, 0x0003 waiting for the trigger signal (none is wired here).
                aryusFrame[0] = (ushort)((m_byTriggerMode == (byte)ConstNUM.TRIGGER_NONE) ? 2 : 3);
                aryusFrame[2] = PIXELS;
                aryusFrame[6] = ++m_usScanCount;
                if (aryusFrame[0] == 2)
                {
                    Thread.Sleep((int)(m_unIntegrationTime / 1000));
                    ComputePixels(aryusFrame, (int)ConstNUM.HEADER_SIZE);
                }

                for (int i = 0; i < aryusFrame.Length; i++)
                {
                    arybyBuffer[i * 2] = (byte)(aryusFrame[i] >> 8);
                    arybyBuffer[i * 2 + 1] = (byte)aryusFrame[i];
                }

                unTransferred = FRAME_BYTES;
                return true;
            }
        }

        /// <summary>Counts for each pixel: offset, then signal from the sample under the laser, with noise.</summary>
        private void ComputePixels(ushort[] aryusFrame, int nFirst)
        {
            double[] arydblCalibration = ReadCalibration(m_arybyEeprom);
            double dblSeconds = m_unIntegrationTime / 1.0E6;
            double dblScale = dblSeconds * (m_byLDPower / (double)ConstNUM.PWM_SUPER) *
                              ((m_byGain == (byte)ConstNUM.GAIN_HIGH) ? 2.0 : 1.0);

            for (int p = 0; p < PIXELS; p++)
            {
                double dblSignal = SampleAt(RamanShift(arydblCalibration, p)) * dblScale;
                double dblNoise = Math.Sqrt(READ_NOISE_COUNTS * READ_NOISE_COUNTS + Math.Max(dblSignal, 0.0));
                double dblCounts = OFFSET_COUNTS + dblSignal + dblNoise * Gaussian();
                aryusFrame[nFirst + p] = (ushort)Math.Max(0.0, Math.Min(65535.0, Math.Round(dblCounts)));
            }
        }

        private byte[] AnswerIn(byte byRequest, ushort usValue, int nLength)
        {
            switch ((ConstNUM)byRequest)
            {
                case ConstNUM.USB_REQUEST_GET_PARAM:
                    return GetParameter(usValue);
                case ConstNUM.USB_REQUEST_READ_BYTE_EEPROM:
                    if (usValue + nLength > EEPROM_SIZE)
                    {
                        return null;
                    }
                    byte[] arybyData = new byte[nLength];
                    Array.Copy(m_arybyEeprom, usValue, arybyData, 0, nLength);
                    return arybyData;
                case ConstNUM.USB_REQUEST_GET_TEMP:
                    // Sensor temperature in 1/16 degree steps in the upper 12 bits, high byte first.
                    int nRaw = (int)Math.Round((m_bPeltierOn ? 25.0 : 30.0) / 0.0625) << 4;
                    return new byte[] { (byte)(nRaw >> 8), (byte)nRaw };
                case ConstNUM.USB_REQUEST_CHECK_EXT:
                    return new byte[] { (byte)ConstNUM.EXTERNAL_POWER_ON };
                case ConstNUM.USB_REQUEST_A:
                    byte[] arybyStatus = new byte[16];
                    arybyStatus[0] = (byte)((m_byTriggerMode == (byte)ConstNUM.TRIGGER_NONE) ? 0 : 1);
                    arybyStatus[6] = (byte)(m_usScanCount >> 8);
                    arybyStatus[7] = (byte)m_usScanCount;
                    return arybyStatus;
                case ConstNUM.DEV_COMMAND_VERSUB:
                    return Ascii(typeof(SimulatedUnit).Assembly.GetName().Version.ToString(), 12);
                case ConstNUM.DEV_COMMAND_BUILD:
                    DateTime dtBuild = File.GetLastWriteTime(typeof(SimulatedUnit).Assembly.Location);
                    return (usValue == (ushort)ConstNUM.DEV_BUILDDATE)
                        ? Ascii(dtBuild.ToString("MMM dd yyyy", CultureInfo.InvariantCulture), 12)
                        : Ascii(dtBuild.ToString("HH:mm:ss", CultureInfo.InvariantCulture), 10);
                default:
                    // The simulated unit has no CPLD to update.
                    return null;
            }
        }

        private byte[] GetParameter(ushort usParameter)
        {
            switch ((ConstNUM)usParameter)
            {
                case ConstNUM.PARAM_GAIN:
                    return new byte[] { m_byGain };
                case ConstNUM.PARAM_INTEGRATION:
                    // Most significant byte first.
                    return new byte[] { (byte)(m_unIntegrationTime >> 24), (byte)(m_unIntegrationTime >> 16),
                                        (byte)(m_unIntegrationTime >> 8), (byte)m_unIntegrationTime };
                case ConstNUM.PARAM_EDGE:
                    return new byte[] { m_byTriggerEdge };
                case ConstNUM.PARAM_TRIGGER:
                    return new byte[] { m_byTriggerMode };
                case ConstNUM.PARAM_LDPOWER:
                    return new byte[] { m_byLDPower };
                default:
                    return null;
            }
        }

        private bool TakeOut(byte byRequest, ushort usValue, ushort usIndex, byte[] arybyData, int nLength)
        {
            switch ((ConstNUM)byRequest)
            {
                case ConstNUM.USB_REQUEST_SET_PARAM:
                    return SetParameter(usValue, usIndex, arybyData, nLength);
                case ConstNUM.USB_REQUEST_WRITE_BYTE_EEPROM:
                    if (usValue + nLength > EEPROM_SIZE)
                    {
                        return false;
                    }
                    Array.Copy(arybyData, 0, m_arybyEeprom, usValue, nLength);
                    return true;
                case ConstNUM.USB_REQUEST_SHUTDOWN:
                    m_bPeltierOn = (usValue == 0);
                    return true;
                case ConstNUM.USB_REQUEST_SET_EEPpARAM_DEFAULT:
                    if (usValue == 1)
                    {
                        m_arybyEeprom = FactoryEeprom();
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>A byte setting comes in the setup packet's index; the integration time as four data bytes.</summary>
        private bool SetParameter(ushort usParameter, ushort usValue, byte[] arybyData, int nLength)
        {
            switch ((ConstNUM)usParameter)
            {
                case ConstNUM.PARAM_GAIN:
                    if ((usValue != (ushort)ConstNUM.GAIN_LOW) && (usValue != (ushort)ConstNUM.GAIN_HIGH) &&
                        (usValue != (ushort)ConstNUM.GAIN_AUTO))
                    {
                        return false;
                    }
                    m_byGain = (byte)usValue;
                    return true;
                case ConstNUM.PARAM_EDGE:
                    if ((usValue != (ushort)ConstNUM.EDGE_NEGATIVE) && (usValue != (ushort)ConstNUM.EDGE_POSITIVE) &&
                        (usValue != (ushort)ConstNUM.EDGE_NONE))
                    {
                        return false;
                    }
                    m_byTriggerEdge = (byte)usValue;
                    return true;
                case ConstNUM.PARAM_TRIGGER:
                    if (usValue > (ushort)ConstNUM.TRIGGER_HS)
                    {
                        return false;
                    }
                    m_byTriggerMode = (byte)usValue;
                    return true;
                case ConstNUM.PARAM_LDPOWER:
                    if (usValue > (ushort)ConstNUM.PWM_SUPER)
                    {
                        return false;
                    }
                    m_byLDPower = (byte)usValue;
                    return true;
                case ConstNUM.PARAM_INTEGRATION:
                    if (nLength != 4)
                    {
                        return false;
                    }
                    // Two little-endian 16-bit words, the high word first: 01 00 A0 86 is 100000.
                    uint unTime = ((uint)(arybyData[0] | (arybyData[1] << 8)) << 16) | (uint)(arybyData[2] | (arybyData[3] << 8));
                    if ((unTime < (uint)ConstNUM.INTEGRATION_MIN) || (unTime > (uint)ConstNUM.INTEGRATION_MAX))
                    {
                        return false;
                    }
                    m_unIntegrationTime = unTime;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Reads the input spectrum file: one "wavenumber,intensity" pair a line, sorted by wavenumber.</summary>
        private void LoadSample(string strPath)
        {
            SortedDictionary<double, double> dictSample = new SortedDictionary<double, double>();
            try
            {
                if (!string.IsNullOrEmpty(strPath))
                {
                    foreach (string strLine in File.ReadAllLines(strPath))
                    {
                        string[] arystrParts = strLine.Split(new[] { ',', ';', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        double dblWavenumber;
                        double dblIntensity;
                        if ((arystrParts.Length >= 2) &&
                            double.TryParse(arystrParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dblWavenumber) &&
                            double.TryParse(arystrParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dblIntensity))
                        {
                            dictSample[dblWavenumber] = dblIntensity;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("WinUSB stand-in: cannot read {0} '{1}': {2}", SPECTRUM_VARIABLE, strPath, ex.Message);
            }

            m_arydblSampleWavenumbers = new double[dictSample.Count];
            m_arydblSampleIntensities = new double[dictSample.Count];
            dictSample.Keys.CopyTo(m_arydblSampleWavenumbers, 0);
            dictSample.Values.CopyTo(m_arydblSampleIntensities, 0);
        }

        /// <summary>The input spectrum at a Raman shift, linearly interpolated; 0 outside it.</summary>
        private double SampleAt(double dblWavenumber)
        {
            int nCount = m_arydblSampleWavenumbers.Length;
            if ((nCount == 0) || (dblWavenumber < m_arydblSampleWavenumbers[0]) ||
                (dblWavenumber > m_arydblSampleWavenumbers[nCount - 1]))
            {
                return 0.0;
            }

            int nIndex = Array.BinarySearch(m_arydblSampleWavenumbers, dblWavenumber);
            if (nIndex >= 0)
            {
                return m_arydblSampleIntensities[nIndex];
            }

            nIndex = ~nIndex;
            double dblFraction = (dblWavenumber - m_arydblSampleWavenumbers[nIndex - 1]) /
                                 (m_arydblSampleWavenumbers[nIndex] - m_arydblSampleWavenumbers[nIndex - 1]);
            return m_arydblSampleIntensities[nIndex - 1] +
                   dblFraction * (m_arydblSampleIntensities[nIndex] - m_arydblSampleIntensities[nIndex - 1]);
        }

        private double Gaussian()
        {
            return Math.Sqrt(-2.0 * Math.Log(1.0 - m_rnd.NextDouble())) * Math.Cos(2.0 * Math.PI * m_rnd.NextDouble());
        }

        private static double RamanShift(double[] arydblCalibration, double dblPixel)
        {
            double dblShift = 0.0;
            for (int i = arydblCalibration.Length - 1; i >= 0; i--)
            {
                dblShift = dblShift * dblPixel + arydblCalibration[i];
            }
            return dblShift;
        }

        /// <summary>The six calibration slots of the EEPROM; an unreadable slot counts as 0.</summary>
        private static double[] ReadCalibration(byte[] arybyEeprom)
        {
            double[] arydblCalibration = new double[6];
            for (int i = 0; i < arydblCalibration.Length; i++)
            {
                double.TryParse(Encoding.ASCII.GetString(arybyEeprom, 16 * i, 16), NumberStyles.Float,
                                CultureInfo.InvariantCulture, out arydblCalibration[i]);
            }
            return arydblCalibration;
        }

        private static byte[] FactoryEeprom()
        {
            byte[] arybyEeprom = new byte[EEPROM_SIZE];
            for (int i = 0; i < EEPROM_SIZE; i++)
            {
                arybyEeprom[i] = 0xFF;
            }

            for (int i = 0; i < s_arydblFactoryCalibration.Length; i++)
            {
                string strValue = s_arydblFactoryCalibration[i].ToString("+0.000000000E+00;-0.000000000E+00", CultureInfo.InvariantCulture);
                Ascii(strValue, 16).CopyTo(arybyEeprom, 16 * i);
            }

            Ascii("GSIM0417", (int)ConstNUM.UNIT_ID_SIZE).CopyTo(arybyEeprom, (int)ConstNUM.ADDRESS_UNIT_ID);
            Ascii("SIM CMOS 512px  ", (int)ConstNUM.SENSOR_NAME_SIZE).CopyTo(arybyEeprom, (int)ConstNUM.ADDRESS_SENSOR_NAME);
            Ascii("SIM00417", (int)ConstNUM.SERIAL_NUMBER_SIZE).CopyTo(arybyEeprom, (int)ConstNUM.ADDRESS_SERIAL_NUMBER);

            // The band the pixels see under the 785 nm laser, from the calibration: nm = 1e7 / (1e7 / 785 - shift).
            double dblLower = 1.0E7 / (1.0E7 / LASER_NM - RamanShift(s_arydblFactoryCalibration, 0));
            double dblUpper = 1.0E7 / (1.0E7 / LASER_NM - RamanShift(s_arydblFactoryCalibration, PIXELS - 1));
            int nLower = (int)Math.Floor(dblLower);
            int nUpper = (int)Math.Ceiling(dblUpper);
            int nAddress = (int)ConstNUM.ADDRESS_WAVELENGTH;
            arybyEeprom[nAddress] = (byte)(nUpper >> 8);
            arybyEeprom[nAddress + 1] = (byte)nUpper;
            arybyEeprom[nAddress + 2] = (byte)(nLower >> 8);
            arybyEeprom[nAddress + 3] = (byte)nLower;
            arybyEeprom[(int)ConstNUM.ADDRESS_RESERVED] = (byte)((int)ConstNUM.PRODUCT_ID_CPRMU2 >> 8);
            arybyEeprom[(int)ConstNUM.ADDRESS_RESERVED + 1] = (byte)((int)ConstNUM.PRODUCT_ID_CPRMU2 & 0xFF);
            return arybyEeprom;
        }

        /// <summary>ASCII bytes of a text in a field of fixed size, padded with zero bytes.</summary>
        private static byte[] Ascii(string strText, int nSize)
        {
            byte[] arybyField = new byte[nSize];
            Encoding.ASCII.GetBytes(strText, 0, Math.Min(strText.Length, nSize), arybyField, 0);
            return arybyField;
        }
    }
}
