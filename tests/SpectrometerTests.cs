/*
 * Runs the spectrometer drivers end to end against Python serial simulators and the USB stub, and
 * checks the file spectrometer and the saved spectrometer list. Each test writes one synthetic
 * spectrum file and starts a simulator or points the USB stub at that file. It then opens a
 * driver, takes one acquisition and checks where the peak falls. Every process, pty link and
 * opened driver is recorded in a list so that Dispose can undo it even when an assertion fails
 * part way. Environment variables that steer enumeration and the USB stub are set only around the
 * calls that need them and are cleared in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WelnoRio.Analysis.Calibration;
using WelnoRio.Base;
using WelnoRio.Spectrometers;
using WelnoRio.Spectrometers.Serialization;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.Spectrometers: the drivers against their stand-ins (the serial simulator on a pty, the
    /// simulated C13560 under CPRMU2), the file spectrometer and spectrometers.xml. The serial tests
    /// need stubs/serial/ptyshim.so preloaded into mono (test.sh does that).
    /// </summary>
    public class SpectrometerTests : IDisposable
    {
        /// <summary>
        /// The position of the strong line in the sample file, which is the line every driver test
        /// expects as the maximum.
        /// </summary>
        private const double PeakWavenumber = 1200;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder.
        /// </summary>
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "welnorio-spectrometers-" + Guid.NewGuid().ToString("N"));
        private readonly string m_strSpectrumFile;
        private readonly List<Process> m_simulators = new List<Process>();
        private readonly List<string> m_links = new List<string>();
        private readonly List<Spectrometer> m_opened = new List<Spectrometer>();

        public SpectrometerTests()
        {
            Directory.CreateDirectory(m_strFolder);
            // The input spectrum: a strong line at 1200 cm-1 and a weaker one at 800 cm-1.
            m_strSpectrumFile = Path.Combine(m_strFolder, "sample.csv");
            // Wavenumbers 100 to 3200 in steps of 1, with two Lorentzians of half-width 6: 20000
            // high at 1200 and 6000 high at 800. Invariant formatting keeps the decimal separator
            // from clashing with the comma between columns.
            File.WriteAllLines(m_strSpectrumFile, Enumerable.Range(100, 3101).Select(wn => FormattableString.Invariant(
                $"{wn},{20000 * 36.0 / ((wn - 1200) * (wn - 1200) + 36.0) + 6000 * 36.0 / ((wn - 800) * (wn - 800) + 36.0)}")));
        }

        public void Dispose()
        {
            // Drivers are disconnected before their simulators are killed and the links removed.
            foreach (var spec in m_opened)
                spec.Disconnect();
            foreach (var process in m_simulators)
            {
                if (!process.HasExited)
                    process.Kill();
                // WaitForExit runs after Kill as well, so no simulator is still running when the
                // folder is deleted.
                process.WaitForExit();
            }
            foreach (var strLink in m_links)
                File.Delete(strLink);
            Directory.Delete(m_strFolder, true);
        }

        private static string RepositoryFolder()
        {
            // CodeBase is a file URI, so it goes through Uri.LocalPath before the folder walk
            // starts from it.
            var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(SpectrometerTests).Assembly.CodeBase).LocalPath));
            // Walks up one parent at a time until a folder holds the simulator script, which marks
            // the repository root.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "serial", "spectrometer_sim.py")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Starts the simulator with its pty linked as strPort in the working directory (where the
        /// driver opens "COMn"); returns the Calibration points it prints.
        /// </summary>
        private string StartSimulator(string strModel, string strPort)
        {
            // The link goes in the current directory, so every test needs a COM name of its own.
            string strLink = Path.Combine(Environment.CurrentDirectory, strPort);
            string strScript = Path.Combine(RepositoryFolder(), "stubs", "serial", "spectrometer_sim.py");
            var process = Process.Start(new ProcessStartInfo("python3",
                $"\"{strScript}\" --model {strModel} --spectrum \"{m_strSpectrumFile}\" --link \"{strLink}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The process and link are recorded before the output is read, so Dispose cleans them
            // up even if reading fails.
            m_simulators.Add(process);
            m_links.Add(strLink);
            // The first output line is skipped; the second carries the calibration points after
            // its last ": ".
            process.StandardOutput.ReadLine();
            string strLine = process.StandardOutput.ReadLine();
            return strLine.Substring(strLine.LastIndexOf(": ") + 2);
        }

        private T Open<T>(T spec) where T : Spectrometer
        {
            // The driver is recorded before Initialize, so it is disconnected in Dispose even if
            // the assertion fails.
            m_opened.Add(spec);
            Assert.True(spec.Initialize());
            return spec;
        }

        /// <summary>
        /// Enumerates with these serial devices in WMI, and the USB unit plugged in or not.
        /// </summary>
        private static List<Spectrometer> Enumerate(string strDevices, bool bUsbPlugged)
        {
            // Each device is given as "Name (COMn)=device id", and entries are joined with
            // semicolons.
            Environment.SetEnvironmentVariable("WELNORIO_SERIAL_DEVICES", strDevices);
            // A null value removes the variable, which leaves the USB unit plugged in; "1" unplugs
            // it.
            Environment.SetEnvironmentVariable("WINUSB_STUB_UNPLUGGED", bUsbPlugged ? null : "1");
            try
            {
                return Spectrometer.EnumerateSpectrometers(null).ToList();
            }
            finally
            {
                // Cleared in finally so later tests enumerate without these devices.
                Environment.SetEnvironmentVariable("WELNORIO_SERIAL_DEVICES", null);
                Environment.SetEnvironmentVariable("WINUSB_STUB_UNPLUGGED", null);
            }
        }

        /// <summary>
        /// One acquisition as the program makes it: 200 ms at full power with a background, added
        /// to a fresh sequence.
        /// </summary>
        private static Sequence Acquire(Spectrometer spec)
        {
            Assert.True(spec.SetupDataCollection(200, 5));
            spec.RunSpectrometerTask(_ => { }, new CancellationTokenSource(), true).Wait();
            var seq = new Sequence();
            spec.ResetSequence(ref seq);
            spec.AddDataToSequence(seq);
            return seq;
        }

        private static void AssertPeakAndDarkerBackground(Sequence seq)
        {
            // Single asserts that the acquisition added exactly one sample spectrum.
            List<double> sample = seq.m_spectraData.Single().m_sData;
            List<double> background = seq.m_spectraBackground.m_sData;
            Assert.Equal(seq.m_nWavenumbers.Count, sample.Count);
            int nPeak = sample.IndexOf(sample.Max());
            // A tolerance of ±3 cm-1 still separates the 1200 line from the weaker 800 line.
            Assert.InRange(seq.m_nWavenumbers[nPeak], PeakWavenumber - 3, PeakWavenumber + 3);
            Assert.True(background[nPeak] < sample[nPeak] / 2, $"background {background[nPeak]}, sample {sample[nPeak]}");
        }

        [Fact]
        public void EnumerateSpectrometers_FindsSerialDevicesAndUsbUnit()
        {
            StartSimulator("sierra", "COM41");
            StartSimulator("misa", "COM42");

            // With the USB unit plugged in, the Hamamatsu unit is expected beside the two serial
            // devices.
            var found = Enumerate(@"Sierra (COM41)=USB\VID_0403&PID_6001\S10001;Misa (COM42)=USB\VID_0403&PID_6015\M00001", true);

            Assert.Equal("COM41", Assert.IsType<Sierra>(found.Single(s => s.SerialNumber == "S10001")).Port);
            Assert.Equal("COM42", Assert.IsType<Misa>(found.Single(s => s.SerialNumber == "M00001")).Port);
            Assert.IsType<Hamamatsu_C13560>(found.Single(s => s.SerialNumber == "SIM00417"));
        }

        [Fact]
        public void EnumerateSpectrometers_ReturnsTheReporteRItsIdReplyNames()
        {
            StartSimulator("reporter", "COM43");

            // The device name is generic, so the ReporteR type cannot come from the name; the USB
            // unit is unplugged so only the serial device is found.
            var found = Enumerate(@"USB Serial Port (COM43)=USB\VID_0403&PID_6001\R00001", false);

            var reporter = Assert.IsType<ReporteR>(found.Single(s => s.SerialNumber == "R00001"));
            Assert.Equal("COM43", reporter.Port);
        }

        [Theory]
        [InlineData("sierra", typeof(Sierra), "COM44")]
        [InlineData("reporter", typeof(ReporteR), "COM45")]
        [InlineData("misa", typeof(Misa), "COM46")]
        public void SerialDriver_TakesSpectrumWithPeakAtInputWavenumberAndDarkerBackground(string strModel, Type type, string strPort)
        {
            var spec = (SerialSpectrometer)Activator.CreateInstance(type);
            // The simulator's calibration points are set before Open, so Initialize runs with
            // them.
            spec.Calibration = StartSimulator(strModel, strPort);
            spec.Port = strPort;
            Open(spec);

            AssertPeakAndDarkerBackground(Acquire(spec));
        }

        [Fact]
        public void HamamatsuC13560_TakesSpectrumThroughCprmu2WithPeakAtInputWavenumberAndDarkerBackground()
        {
            // Points the USB stub at the same sample spectrum the serial simulators use.
            Environment.SetEnvironmentVariable("WINUSB_STUB_SPECTRUM", m_strSpectrumFile);
            // The unit's axis is 100 + 3.9 p - 0.0006 p^2: the standard's peaks at those pixels.
            Func<double, double> pixelOf = wn => (3.9 - Math.Sqrt(3.9 * 3.9 - 4 * 0.0006 * (wn - 100))) / (2 * 0.0006);
            var spec = new Hamamatsu_C13560
            {
                Calibration = string.Join(",", new PolystyreneFourPoint().m_dblCalibrationPeakLocations.Select(wn => pixelOf(wn).ToString(System.Globalization.CultureInfo.InvariantCulture)))
            };
            try
            {
                Open(spec);
                Assert.Equal("SIM00417", spec.SerialNumber);

                AssertPeakAndDarkerBackground(Acquire(spec));
            }
            finally
            {
                // Cleared so later tests that use the USB stub do not read this file.
                Environment.SetEnvironmentVariable("WINUSB_STUB_SPECTRUM", null);
            }
        }

        [Theory]
        [InlineData("misa", typeof(Misa), "COM47", "M00001")]
        [InlineData("firstgenmisa", typeof(FirstGenMisa), "COM48", "M10001")]
        [InlineData("savannah", typeof(Savannah), "COM49", "V00001")]
        public void MisaSetDriver_Initialize_KeepsTheSerialNumberItReads(string strModel, Type type, string strPort, string strSerial)
        {
            var spec = (SerialSpectrometer)Activator.CreateInstance(type);
            spec.Calibration = StartSimulator(strModel, strPort);
            spec.Port = strPort;

            Open(spec);

            // The expected serial number differs for each model, so it must come from the device
            // during Open.
            Assert.Equal(strSerial, spec.SerialNumber);
        }

        [Fact]
        public void FileSpectrometer_ReplaysSavedSequenceInOrderThenWraps()
        {
            // Axis 300 to 1800 in 1501 points, with a flat background of 100; each spectrum is 200
            // everywhere except 5000 at index 500 or 900.
            var saved = new Sequence { m_nWavenumbers = Enumerable.Range(300, 1501).Select(wn => (double)wn).ToList() };
            saved.m_spectraBackground = new Spectrum { m_sData = Enumerable.Repeat(100.0, 1501).ToList() };
            foreach (int nPeak in new[] { 500, 900 })
                saved.m_spectraData.Add(new Spectrum { m_sData = Enumerable.Range(0, 1501).Select(i => i == nPeak ? 5000.0 : 200.0).ToList() });
            string strFile = Path.Combine(m_strFolder, "saved.xml");
            saved.SerializeXml(strFile);

            var spec = new FileSpectrometer();
            Assert.True(spec.SetupDataCollection(strFile));
            var seq = new Sequence();
            spec.ResetSequence(ref seq);
            // Three acquisitions from two saved spectra: the third must wrap back to the first.
            for (int i = 0; i < 3; i++)
            {
                spec.RunSpectrometerTask(_ => { }, new CancellationTokenSource(), true).Wait();
                spec.AddDataToSequence(seq);
            }

            Assert.Equal(saved.m_nWavenumbers, seq.m_nWavenumbers);
            // IndexOf with exact equality works because the saved values are whole numbers that
            // survive the XML round trip.
            Assert.Equal(new[] { 500, 900, 500 }, seq.m_spectraData.Select(s => s.m_sData.IndexOf(5000.0)));
            Assert.Equal(saved.m_spectraBackground.m_sData, seq.m_spectraBackground.m_sData);

            // A file that does not load leaves nothing to replay.
            Assert.False(spec.SetupDataCollection(Path.Combine(m_strFolder, "missing.xml")));
            // After the failed load, TakeData returns false rather than replaying the earlier
            // file.
            Assert.False(spec.TakeData());
        }

        [Fact]
        public void SpectrometerList_KeepsSpectrometersAndCalibrationBySerialNumber()
        {
            // The WelnoRio subfolder does not exist yet, so DeserializeOrCreate has to create it
            // as well.
            string strFile = Path.Combine(m_strFolder, "WelnoRio", "spectrometers.xml");
            var list = SpectrometerList.DeserializeOrCreate(strFile);
            // Created at once: the program writes the list at exit only into an existing file.
            Assert.True(File.Exists(strFile));

            var calibrated = new DateTime(2024, 5, 6, 7, 8, 9);
            list.Add(new Sierra
            {
                SerialNumber = "S10001", Port = "COM41", Calibration = "488.5,699.6,717.5,1091.1,",
                CalibrationTime = calibrated, CalibrationStandard = new PhenylboronicAcid(), PowerLevel = 3
            });
            list.Add(new Misa { SerialNumber = "M00001", Port = "COM42" });
            list.Add(new Savannah { SerialNumber = "V00001", Port = "COM43" });
            // Assigning through the indexer by serial number must store the entry just as Add
            // does.
            list["SIM00417"] = new Hamamatsu_C13560 { SerialNumber = "SIM00417", Calibration = "136.4,245.6,254.9,460.8," };
            list.Serialize(strFile);

            var read = SpectrometerList.DeserializeOrCreate(strFile);

            var sierra = Assert.IsType<Sierra>(read["S10001"]);
            // The calibration string round-trips verbatim, trailing comma included, along with
            // port, time and power level.
            Assert.Equal(("COM41", "488.5,699.6,717.5,1091.1,", calibrated, 3),
                (sierra.Port, sierra.Calibration, sierra.CalibrationTime, sierra.PowerLevel));
            Assert.IsType<PhenylboronicAcid>(sierra.CalibrationStandard);
            Assert.Equal("136.4,245.6,254.9,460.8,", Assert.IsType<Hamamatsu_C13560>(read["SIM00417"]).Calibration);
            // Exists matches on serial number, so a fresh Misa object with only that number is
            // found.
            Assert.True(read.Exists(new Misa { SerialNumber = "M00001" }));
            Assert.IsType<Savannah>(read["V00001"]);
            Assert.False(read.Exists("X99"));
        }
    }
}
