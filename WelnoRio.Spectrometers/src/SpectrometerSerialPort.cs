namespace WelnoRio.Spectrometers
{
    using System;
    using System.Data;
    using System.IO.Ports;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using log4net;
    using WelnoRio.Helpers;

    /// <summary>
    /// A collection of methods that extend the .NET System.IO.Ports.SerialPort class for the WelnoRio.Spectrometers library.
    /// </summary>
    public class SpectrometerSerialPort : SerialPort
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectrometerSerialPort"/> class.
        /// </summary>
        public SpectrometerSerialPort()
        {
            // A long read timeout lets slow measurements finish before the prompt arrives; writes
            // should complete quickly.
            ReadTimeout = 45000;
            WriteTimeout = 5000;
        }

        /// <summary>
        /// Gets or sets the device id command. What command does a device require to respond with its unique id.
        /// Not all devices require the same command to respond with the id. This command can be altered at run time.
        /// </summary>
        public static string DeviceIdCommand { get; set; } = "ID";

        /// <summary>
        /// Gets or sets a value indicating whether [suppress communications port read timeout error messages].
        /// </summary>
        /// <value><c>true</c> if [suppress communications timeout error messages]; otherwise, <c>false</c>.</value>
        public bool SuppressErrorMessages { get; set; }

        /// <summary>
        /// Flushes the device buffer by discarding any unread bytes and then writing a carriage return to the device.
        /// </summary>
        /// <param name="nSleepTime">Time to wait after carriage return is written for bytes to arrive to the buffer.</param>
        /// <param name="cmd">The command to bo written to the device.</param>
        /// <returns>Any bytes received from the device.</returns>
        public string FlushBuffer(int nSleepTime = 150, string cmd = "\r")
        {
            if (!IsOpen)
            {
                return string.Empty;
            }

            // Stale input and pending output are dropped first, so the returned text holds only
            // what arrives after cmd is written. On a closed port an empty string is returned and
            // nothing is written.
            DiscardInBuffer();
            DiscardOutBuffer();
            Write(cmd);
            Thread.Sleep(nSleepTime);
            return ReadExisting();
        }

        /// <summary>
        /// Opens or reopens a communications port.
        /// </summary>
        /// <remarks>Reopening a port that is already open can create problems.</remarks>
        public virtual void OpenOrReopen()
        {
            try
            {
                if (!IsOpen)
                {
                    Open();
                }
                else
                {
                    Close();
                    // The pause gives the driver time to release the port before it is reopened.
                    // Any failure to open is swallowed, so callers must check IsOpen afterwards.
                    Thread.Sleep(200);
                    Open();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write a text string to the port and waits for a response.
        /// </summary>
        /// <param name="strCommand">The text string to write.</param>
        /// <param name="bSuppressErrorMessages">
        /// A flag to suppress error messages if true.
        /// Useful for test or query messages from main body of the code.
        /// </param>
        /// <returns>A response from the device.</returns>
        public string SendCommand(string strCommand, bool bSuppressErrorMessages = false)
        {
            if (!IsOpen)
            {
                return "ERROR";
            }

            // The flag is stored on the instance rather than passed down, because WaitForBracket
            // reads it; it stays set for later calls that do not set it themselves.
            SuppressErrorMessages = bSuppressErrorMessages;

            try
            {
                WriteLine(strCommand);
            }
            catch (TimeoutException ex)
            {
                if (!SuppressErrorMessages)
                {
                    MessageBox.Show(Messages.Error(CommonResources.WriteTimeout));
                }

                log.Error("SendCommmand: " + ex.Message);
            }
            catch (Exception ex)
            {
                log.Error("SendCommmand: " + ex.Message);
            }

            // The prompt is awaited even after a failed write, so a write error can also cost a
            // full ReadTimeout wait (45 s by default).
            return WaitForBracket();
        }

        /// <summary>
        /// Asynchronously sends a command and waits for a response.
        /// </summary>
        /// <param name="strCommand">A device command.</param>
        /// <returns>A response from the device.</returns>
        public async Task<string> SendCommandAsync(string strCommand)
        {
            if (!IsOpen)
            {
                return "ERROR";
            }

            // Unlike SendCommand, no NewLine is appended, so strCommand must carry its own
            // terminator. The wait for the prompt afterwards is synchronous and blocks the caller.
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(strCommand);
            await BaseStream.WriteAsync(temp, 0, temp.Length);
            return WaitForBracket();
        }

        /// <summary>
        /// Waits for an acknowledge response from a device.
        /// </summary>
        /// <returns>response from a device.</returns>
        public string WaitForAck()
        {
            return WaitForChar(0x06);
        }

        /// <summary>
        /// Waits for a prompt from a device.
        /// </summary>
        /// <returns>response from a device.</returns>
        public string WaitForBracket()
        {
            return WaitForChar(0x3E);
        }

        /// <summary>
        /// Waits for any character response.
        /// </summary>
        /// <param name="nChar">
        /// A character coded as an int that the device sends as a command prompt.
        /// It is used to indicate when the device is ready for another command.
        /// </param>
        /// <returns>A response from the device.</returns>
        public string WaitForChar(int nChar)
        {
            string strReturn = string.Empty;

            try
            {
                char c = (char)nChar;
                // The returned text excludes the prompt character itself, which ReadTo consumes.
                // On timeout or error the result is an empty string, never null.
                strReturn = ReadTo(c.ToString());
            }
            catch (TimeoutException)
            {
                if (!SuppressErrorMessages)
                {
                    MessageBox.Show(Messages.Error(CommonResources.ReadTimeout));
                }
            }
            catch (Exception ex)
            {
                if (!SuppressErrorMessages)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Gets a unique identifier for the spectrometer at the specified port.
        /// </summary>
        /// <param name="strPort">com port string.</param>
        /// <param name="ss">serial spectrometer object.</param>
        /// <returns>device string.</returns>
        /// <remarks>
        /// When more than one device is connected and is charring the operation of a device, the ping sequence can fail.
        /// </remarks>
        public static string PingPortForIDString(string strPort, SerialSpectrometer ss)
        {
            if (ss is null)
            {
                return null;
            }

            // Misa devices keep the port defaults for parity, stop bits, handshake and RTS/DTR;
            // every other device gets 8N1-style settings with no handshake and RTS and DTR raised.
            // The 100 ms timeouts keep a probe of an unresponsive port short.
            SerialPort comPort = ss is Misa
                ? new SerialPort(strPort)
                {
                    BaudRate = ss.BaudRate,
                    ReadTimeout = 100,
                    WriteTimeout = 100
                }
                : new SerialPort(strPort)
                {
                    BaudRate = ss.BaudRate,
                    ReadTimeout = 100,
                    WriteTimeout = 100,
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    Handshake = Handshake.None,
                    RtsEnable = true,
                    DtrEnable = true
                };

            string strRetVal = null;
            try
            {
                comPort.Open();

                if (comPort.IsOpen)
                {
                    // An empty line first wakes the device or clears a half-typed command, and its
                    // reply is read and discarded so the ID read below only sees the answer to
                    // DeviceIdCommand.
                    comPort.WriteLine(string.Empty);
                    Thread.Sleep(200);
                    _ = comPort.ReadExisting();

                    comPort.WriteLine(DeviceIdCommand);
                    // Reads whatever arrived within 200 ms instead of waiting for a prompt, so a
                    // device that answers more slowly returns null or a partial ID.
                    Thread.Sleep(200);

                    strRetVal = comPort.ReadExisting();
                    // An empty reply maps to null, the same value returned on any exception, so
                    // callers see a single "no device" result.
                    strRetVal = string.IsNullOrEmpty(strRetVal) ? null : strRetVal.Trim();
                }
            }
            catch (TimeoutException ex)
            {
                _ = ex.Message;
                log.Error("PingPortForIDString: " + ex.Message);
                strRetVal = null;
            }
            catch (AccessViolationException ex)
            {
                _ = ex.Message;
                log.Error("PingPortForIDString: " + ex.Message);
                strRetVal = null;
            }
            catch (Exception ex)
            {
                _ = ex.Message;
                log.Error("PingPortForIDString: " + ex.Message);
                strRetVal = null;
            }
            finally
            {
                // The probe port is always closed here, whether the ID read succeeded or threw, so
                // the port is free for the real connection afterwards.
                if (comPort.IsOpen)
                {
                    comPort.Close();
                }
            }

            return strRetVal;
        }
    }
}
