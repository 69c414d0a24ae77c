/*
 * Drives the program's settings dialog and its hardware calibration dialog through the shown main
 * window, as a user would. Each test prepares settings files, opens Settings ▸ Options from the
 * menu, sets private controls by reflection, presses a button, and checks what the window and its
 * settings hold afterwards. Modal windows are answered by DialogAnswers timers that tick inside
 * the modal loops. Options answers the settings dialog, Click answers whatever one of its buttons
 * opens, and PickPeaks fills in the calibration dialog. Spectra come either from the simulated USB
 * unit, which reads a CSV named by an environment variable, or from the Python serial simulator
 * that SierraUnit starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WelnoRio.Analysis.Calibration;
using WelnoRio.Base;
using WelnoRio.DataStructures;
using WelnoRio.RamanController;
using WelnoRio.Serialization.Application;
using WelnoRio.Spectrometers;
using WelnoRio.Spectrometers.Serialization;
using WelnoRio.UI.Charts;
using WelnoRio.UI.Dialogs.Calibration;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.RamanController and WelnoRio.UI: Settings ▸ Options (ORCSettingsDialog) and its
    /// Hardware Calibration (SpectrometerCalibrationDialog), opened from the main window as a user
    /// does.
    /// </summary>
    public class SettingsDialogTests
    {
        /// <summary>
        /// Instance members of any visibility; Field adds DeclaredOnly to look at one class at a
        /// time.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// The pixels of the PolystyreneFourPoint bands on the simulated USB unit.
        /// </summary>
        private static readonly double[] s_arydblUsbPeakPixels = MainWindow.UsbUnitCalibration.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Looks up the field one class at a time, from the object's own type up through its bases,
        /// so private fields declared in a base class are found too. The first match wins, and a
        /// name found nowhere throws MissingMemberException, so a renamed control fails the test at
        /// once.
        /// </summary>
        private static T Field<T>(object o, string strName)
        {
            for (var type = o.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(strName, Members | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, strName);
        }

        /// <summary>
        /// Message boxes: OK, or No to a question.
        /// </summary>
        private static bool Dismiss(Form form) => DialogAnswers.IsMessageBox(form) && (DialogAnswers.Press(form, "OK") || DialogAnswers.Press(form, "No"));

        /// <summary>
        /// Answers the file dialog with the path, and the message boxes after it.
        /// </summary>
        private static bool ChooseFile(Form form, string strPath) => DialogAnswers.ChooseFile(form, strPath) || Dismiss(form);

        /// <summary>
        /// Clicks a button of an open dialog (on its tab), answering the windows it opens; returns the texts of
        /// the message boxes shown.
        /// </summary>
        private static List<string> Click(Form dialog, string strButton, Func<Form, bool> answer)
        {
            var button = Field<Button>(dialog, strButton);
            // A button can be clicked on the tab shown.
            for (Control parent = button.Parent; parent != null; parent = parent.Parent)
                if (parent is TabPage page)
                    ((TabControl)page.Parent).SelectedTab = page;
            // The answers are set up before the click so their timer is running when the click
            // opens a modal window. Its ticks run inside that window's modal loop, and the 200 ms
            // pump lets follow-up message boxes appear and be answered before the answers stop.
            using (var answers = new DialogAnswers(answer))
            {
                button.PerformClick();
                MainWindow.Pump(200);
                // The message list stays readable after the answers are disposed, since disposing
                // only stops the timer.
                return answers.Messages;
            }
        }

        /// <summary>
        /// Settings ▸ Options as the window opens it: the steps run on the dialog, then strButton
        /// is pressed; message boxes are dismissed.
        /// </summary>
        private static void Options(MainWindow window, Action<ORCSettingsDialog> steps, string strButton = "OK")
        {
            // bOpened lets the steps run for the first settings dialog only; the assertion after
            // the menu click fails the test if no settings dialog appeared at all.
            bool bOpened = false;
            using (new DialogAnswers(form =>
            {
                // Other modal windows, such as message boxes shown while the dialog is open, are
                // dismissed; anything that is not a message box stays unanswered.
                if (!(form is ORCSettingsDialog dialog))
                    return Dismiss(form);
                if (bOpened)
                    return false;
                bOpened = true;
                // The steps run from the timer tick on the UI thread while the settings dialog is
                // modal, so nested Click calls inside them set up their own DialogAnswers there.
                steps(dialog);
                return DialogAnswers.Press(dialog, strButton);
            }))
            {
                // The menu click comes back once the modal settings dialog has been closed by the
                // button press.
                window.Click("optionsToolStripMenuItem");
            }
            Assert.True(bOpened);
        }

        /// <summary>
        /// spectrometers.xml knows the USB unit with its calibration, as after an earlier run.
        /// </summary>
        private static void KnownUsbUnit()
        {
            // Stores the USB unit, serial SIM00417, with the simulated axis calibration in the
            // spectrometer list file; the tests then expect the dialog to list that unit and reuse
            // its calibration.
            var list = new SpectrometerList();
            list.Add(new Hamamatsu_C13560 { SerialNumber = "SIM00417", Calibration = MainWindow.UsbUnitCalibration, CalibrationTime = DateTime.Now });
            list.Serialize(BaseApplicationSettings.SpectrometersFile);
        }

        /// <summary>
        /// Like BaseTests.NewScratchFolder, this makes a new empty folder under the temp path, with
        /// the given name in it to tell folders apart.
        /// </summary>
        private static string Folder(string strName)
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "welnorio-settings-" + strName + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>
        /// The serial simulator as a Sierra on a pty linked as strPort in the working directory
        /// (where the driver opens it), listed by the WMI stand-in; needs stubs/serial/ptyshim.so
        /// preloaded (test.sh).
        /// </summary>
        private sealed class SierraUnit : IDisposable
        {
            /// <summary>
            /// The simulator process and the path of the link it creates are kept so Dispose can
            /// stop the one and delete the other.
            /// </summary>
            private readonly Process m_process;
            private readonly string m_strLink;

            /// <summary>The pixels of the PolystyreneFourPoint bands, as the simulator prints them.</summary>
            internal readonly double[] PeakPixels;

            internal SierraUnit(string strPort)
            {
                // Walks up from the test assembly's folder until it reaches one that holds the
                // simulator script.
                var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(SierraUnit).Assembly.CodeBase).LocalPath));
                while (!File.Exists(Path.Combine(dir.FullName, "stubs", "serial", "spectrometer_sim.py")))
                    dir = dir.Parent;
                m_strLink = Path.Combine(Environment.CurrentDirectory, strPort);
                // Output is redirected because the constructor reads the peak pixels from what the
                // simulator prints.
                m_process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir.FullName, "stubs", "serial", "spectrometer_sim.py")}\" --model sierra --link \"{m_strLink}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                // The first output line is skipped, and the second ends in ": " followed by
                // comma-separated peak pixels. Both reads block until the simulator has printed
                // them, so the constructor returns only once it is running.
                m_process.StandardOutput.ReadLine();
                string strLine = m_process.StandardOutput.ReadLine();
                PeakPixels = strLine.Substring(strLine.LastIndexOf(": ") + 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                // The device is announced through this environment variable, which Dispose clears
                // again.
                Environment.SetEnvironmentVariable("WELNORIO_SERIAL_DEVICES", $@"Sierra ({strPort})=USB\VID_0403&PID_6001\S10001");
            }

            public void Dispose()
            {
                // The device listing is cleared first; then the simulator is killed and awaited,
                // so its link can be deleted.
                Environment.SetEnvironmentVariable("WELNORIO_SERIAL_DEVICES", null);
                m_process.Kill();
                m_process.WaitForExit();
                File.Delete(m_strLink);
            }
        }

        [Fact]
        public void Options_ListsTheUnitsFound_OkMovesTheWindowToTheChosenOne()
        {
            // Setup: no spectrometer in the settings, the USB unit known from an earlier run, and
            // the serial simulator running.
            MainWindow.PrepareSettings(s => s.Spectrometer = null);
            KnownUsbUnit();
            using (var sierra = new SierraUnit("COM61"))
            {
                MainWindow window;
                // No unit in the settings: the window asks to search, and is told no.
                using (new DialogAnswers(Dismiss))
                    window = new MainWindow();
                using (window)
                {
                    var chart = window.Get<RamanSpectrumChart>("chartSpectrum");
                    // After being told no to the search, the window falls back to a file
                    // spectrometer, with Focus disabled and the axis running to 2000.
                    Assert.IsType<FileSpectrometer>(window.Get<Spectrometer>("CurrentSpectrometer"));
                    Assert.False(window.Get<Button>("m_buttonFocus").Enabled);
                    Assert.Equal(2000, chart.ChartAreas[0].AxisX.Maximum);

                    List<string> listed = null;
                    Options(window, dialog =>
                    {
                        // The units are read from the combo box before one is chosen; then
                        // SIM00417 is picked and the power combo set to index 3.
                        var units = Field<ComboBox>(dialog, "m_cbSpectrometerSerialNumber");
                        listed = units.Items.Cast<Spectrometer>().Select(s => s.SerialNumber).ToList();
                        units.SelectedItem = units.Items.Cast<Spectrometer>().Single(s => s.SerialNumber == "SIM00417");
                        Field<ComboBox>(dialog, "m_cbSpectrometerPower").SelectedIndex = 3;
                    });

                    // Both units are expected, the serial unit first and the known USB unit
                    // second.
                    Assert.Equal(new[] { "S10001", "SIM00417" }, listed);
                    var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                    Assert.IsType<Hamamatsu_C13560>(spectrometer);
                    Assert.True(spectrometer.IsInitialized);
                    // Power index 3 is expected to become power level 3.
                    Assert.Equal(3, spectrometer.PowerLevel);
                    // The chosen unit keeps the calibration stored for it in the spectrometer
                    // list, and the window's settings point at that same object.
                    Assert.StartsWith(MainWindow.UsbUnitCalibration, spectrometer.Calibration);
                    Assert.Same(spectrometer, window.Get<ApplicationSettings>("OrcApplicationSettings").Spectrometer);
                    // Once a unit is connected, the axis is expected at 300..1800 and the Focus
                    // and Take Data buttons enabled.
                    Assert.Equal(300, chart.ChartAreas[0].AxisX.Minimum);
                    Assert.Equal(1800, chart.ChartAreas[0].AxisX.Maximum);
                    Assert.True(window.Get<Button>("m_buttonFocus").Enabled);
                    Assert.True(window.Get<Button>("m_buttonTakeData").Enabled);
                }
            }
        }

        [Fact]
        public void Options_FocusDigitsAndReports_OkStoresThem_CancelLeavesThem()
        {
            MainWindow.PrepareSettings();
            string strLogo = Path.Combine(Folder("logo"), "logo.png");
            // An 8 by 8 PNG stands ready for the Load Logo file dialog to pick.
            using (var bitmap = new Bitmap(8, 8))
                bitmap.Save(strLogo, System.Drawing.Imaging.ImageFormat.Png);
            using (var window = new MainWindow())
            {
                var settings = window.Get<ApplicationSettings>("OrcApplicationSettings");
                Options(window, dialog =>
                {
                    Field<CheckBox>(dialog, "m_cbFocusOverrideAnalyte").Checked = true;
                    Field<TextBox>(dialog, "m_ctrlFocusIntegrationTime").Text = "250";
                    Field<ComboBox>(dialog, "m_comboFocusPower").SelectedIndex = 2;
                    Field<CheckBox>(dialog, "m_cbFocusDisplayResults").Checked = true;
                    Field<NumericUpDown>(dialog, "m_nudSignificantDigits").Value = 3;
                    Field<CheckBox>(dialog, "m_cbReportsGenerate").Checked = false;
                    Field<CheckBox>(dialog, "m_checkDataFormatCsv").Checked = true;
                    // The logo button opens a file dialog that is answered with the PNG's path;
                    // any message box after it is dismissed.
                    Click(dialog, "m_buttonReportsLoadLogo", form => ChooseFile(form, strLogo));
                });

                // OK applies the changes to the existing settings object rather than replacing it.
                // The focus parameters are read back through the window's private
                // GetFocusParameters.
                Assert.Same(settings, window.Get<ApplicationSettings>("OrcApplicationSettings"));
                var focus = (SpectrometerParameters)window.Call("GetFocusParameters");
                Assert.Equal(250, focus.IntegrationTime);
                Assert.Equal(2, (int)focus.Power);
                Assert.True(settings.DisplayResultsDuringFocus);
                Assert.Equal(3, settings.SignificantDigits);
                Assert.False(settings.GenerateReport);
                Assert.True(settings.WriteCsv);
                Assert.Equal(strLogo, settings.Logo);

                // The second visit changes three values and presses Cancel. The digits and CSV
                // flag keep their earlier values, the power level stays 5 rather than taking index
                // 1, and the unit stays connected.
                Options(window, dialog =>
                {
                    Field<NumericUpDown>(dialog, "m_nudSignificantDigits").Value = 4;
                    Field<CheckBox>(dialog, "m_checkDataFormatCsv").Checked = false;
                    Field<ComboBox>(dialog, "m_cbSpectrometerPower").SelectedIndex = 1;
                }, "Cancel");

                Assert.Equal(3, settings.SignificantDigits);
                Assert.True(settings.WriteCsv);
                Assert.Equal(5, settings.Spectrometer.PowerLevel);
                Assert.True(window.Get<Spectrometer>("CurrentSpectrometer").IsInitialized);
            }
        }

        [Fact]
        public void Configuration_CopyGivesTheSettingsXml_InstallLoadsAFile()
        {
            // SignificantDigits 3 is written to the settings so that the copied XML can be changed
            // to 4 by plain text replacement.
            MainWindow.PrepareSettings(s => s.SignificantDigits = 3);
            string strFile = Path.Combine(Folder("install"), "settings.xml");
            using (var window = new MainWindow())
            {
                var before = window.Get<ApplicationSettings>("OrcApplicationSettings");
                List<string> messages = null;
                string strCopied = null;
                Options(window, dialog =>
                {
                    // Copy confirms with a message box, which is dismissed; the clipboard is read
                    // while the settings dialog is still open.
                    messages = Click(dialog, "m_buttonCopyConfiguration", Dismiss);
                    strCopied = Clipboard.GetText();
                    // The copied settings, edited and saved as a file, are installed.
                    File.WriteAllText(strFile, strCopied.Replace("<SignificantDigits>3<", "<SignificantDigits>4<"));
                    // Install is answered with the path of the edited file.
                    Click(dialog, "m_buttonInstallConfiguration", form => ChooseFile(form, strFile));
                });

                Assert.Contains("Configuration copied to the clipboard", messages);
                Assert.Contains("<SignificantDigits>3</SignificantDigits>", strCopied);
                Assert.Contains("SIM00417", strCopied);
                var settings = window.Get<ApplicationSettings>("OrcApplicationSettings");
                // Installing builds a new settings object from the file, and the window's current
                // unit is the one that object names, connected.
                Assert.NotSame(before, settings);
                Assert.Equal(4, settings.SignificantDigits);
                var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                Assert.Same(settings.Spectrometer, spectrometer);
                Assert.Equal("SIM00417", spectrometer.SerialNumber);
                Assert.True(spectrometer.IsInitialized);
            }
        }

        [Fact]
        public void Configuration_Reset_LoadsTheShippedDefaults_OrSaysThereAreNone()
        {
            MainWindow.PrepareSettings(s => { s.SignificantDigits = 3; s.WriteCsv = true; });
            KnownUsbUnit();
            // default.xml beside the settings is deleted, so the first Reset finds none.
            string strDefault = Path.Combine(BaseApplicationSettings.ApplicationSettingsPath, "default.xml");
            File.Delete(strDefault);
            using (var window = new MainWindow())
            {
                List<string> messages = null;
                // A Reset without a defaults file shows a message, and the dialog is then
                // cancelled.
                Options(window, dialog => messages = Click(dialog, "m_buttonReset", Dismiss), "Cancel");
                Assert.Contains("no default configuration file available", messages);

                // The defaults shipped with the program, put beside the settings; reset after a
                // look at the Hardware Calibration, which connects the unit.
                File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(AdvancedORCForm).Assembly.CodeBase).LocalPath), "default.xml"), strDefault);
                // The second visit opens Hardware Calibration and cancels it, then presses Reset
                // and OK; the shipped defaults are expected: 2 digits, no CSV, reports on.
                Options(window, dialog =>
                {
                    Click(dialog, "m_buttonCalibrate", form => form is SpectrometerCalibrationDialog calibration ? DialogAnswers.Press(calibration, "Cancel") : Dismiss(form));
                    Click(dialog, "m_buttonReset", Dismiss);
                });

                var settings = window.Get<ApplicationSettings>("OrcApplicationSettings");
                Assert.Equal(2, settings.SignificantDigits);
                Assert.False(settings.WriteCsv);
                Assert.True(settings.GenerateReport);
                // The defaults name no unit: the one found is chosen, with its known calibration.
                var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                Assert.Equal("SIM00417", spectrometer.SerialNumber);
                Assert.True(spectrometer.IsInitialized);
                Assert.StartsWith(MainWindow.UsbUnitCalibration, spectrometer.Calibration);
            }
        }

        /// <summary>
        /// Answers the hardware calibration dialog: a spectrum taken, the bands' pixels typed (the third one
        /// given), OK pressed. It runs after the timer's tick, so that the questions OK asks are answered: Yes
        /// to a poor reference match (the simulated unit's smoothed spectrum matches the standard's reference
        /// poorly), No otherwise.
        /// </summary>
        private static bool PickPeaks(Form form, double dblThirdPeak, Action<SpectrometerCalibrationDialog> beforeOk, Action<SpectrometerCalibrationDialog> afterOk)
        {
            // Windows other than the calibration dialog: the index quality question gets Yes, and
            // anything else goes to Dismiss.
            if (!(form is SpectrometerCalibrationDialog calibration))
                return (DialogAnswers.MessageText(form).StartsWith("The index quality") && DialogAnswers.Press(form, "Yes")) || Dismiss(form);
            calibration.BeginInvoke((Action)(() =>
            {
                // Turning automatic calibration off keeps the typed pixels in place. The spectrum
                // is taken first, and each box then gets the rounded pixel of its band, except the
                // third box, which gets dblThirdPeak.
                Field<CheckBox>(calibration, "m_cbAutocalibrate").Checked = false;
                Field<Button>(calibration, "buttonTakeSpectrum").PerformClick();
                var boxes = new[] { "ctrlCal1", "ctrlCal2", "ctrlCal3", "ctrlCal4" }.Select(s => Field<TextBox>(calibration, s)).ToList();
                // On the USB axis 100 + 3.9 p - 0.0006 p^2, the band at 1001.4 solves to p = (3.9
                // - sqrt(15.21 - 0.0024 * 901.4)) / 0.0012 ≈ 240.0. The four bands land near
                // pixels 136.4, 240.0, 367.0 and 411.2, which round to 136, 240, 367 and 411.
                for (int i = 0; i < boxes.Count; i++)
                    boxes[i].Text = (i == 2 ? dblThirdPeak : Math.Round(s_arydblUsbPeakPixels[i])).ToString(CultureInfo.InvariantCulture);
                // beforeOk sees the filled-in dialog. Press returns only after OK and the
                // questions it raised have been answered, so afterOk sees the outcome.
                beforeOk?.Invoke(calibration);
                DialogAnswers.Press(calibration, "OK");
                afterOk?.Invoke(calibration);
            }));
            // Returns true at once, so the timer does not hand this dialog over again while the
            // queued steps run.
            return true;
        }

        [Fact]
        public void HardwareCalibration_PeaksPickedOnTheTakenSpectrum_OkStoresTheCalibrationAndMovesTheAxis_APoorFitDeclinedKeepsTheOld()
        {
            // The unit's stored calibration is 4 pixels off; it measures polystyrene.
            MainWindow.PrepareSettings(s => s.Spectrometer.Calibration = string.Join(",", s_arydblUsbPeakPixels.Select(p => (p + 4).ToString(CultureInfo.InvariantCulture))));
            string strSpectrum = Path.Combine(Folder("polystyrene"), "polystyrene.csv");
            // The polystyrene spectrum is a sum of Gaussians with standard deviation 8 cm-1, one
            // per standard band, each scaled by its height and by 20000, on a flat 200; it runs
            // from 100 to 3299 cm-1.
            File.WriteAllLines(strSpectrum, Enumerable.Range(100, 3200).Select(wn => FormattableString.Invariant(
                $"{wn},{200 + 20000 * CalibrationStandardData.PolystyreneBands.Zip(CalibrationStandardData.PolystyreneHeights, (b, h) => h * Math.Exp(-Math.Pow((wn - b) / 8.0, 2) / 2)).Sum()}")));
            Environment.SetEnvironmentVariable("WINUSB_STUB_SPECTRUM", strSpectrum);
            using (var window = new MainWindow())
            {
                var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                // With every stored point 4 pixels high, pixel 240 reads as the true pixel 236:
                // 100 + 3.9 * 236 - 0.0006 * 236^2 ≈ 987.0, inside the 980..990 range asserted
                // below.
                double dblBefore = spectrometer.m_calibration.PixelToWavenumber(240);
                double[] arydblOld = null, arydblAfterDecline = null, arydblAfterValley = null;
                // The calibration file is deleted so that its existence after the declined run
                // shows whether anything was saved.
                File.Delete(spectrometer.SpectrometerCalibrationFile());
                string strStandard = null, strPopupButton = null;
                bool bPopupShown = false, bSavedAfterDecline = true;
                int[] arynFitPoints = null;
                List<string> declined = null;
                Options(window, dialog =>
                {
                    // The third peak typed on the 1155.3 band (pixel 283): the poor fit is declined.
                    declined = Click(dialog, "m_buttonCalibrate", form => PickPeaks(form, 283, null, calibration =>
                        (arydblOld, arydblAfterDecline, bSavedAfterDecline) = (calibration.SavedCalibrationPoints,
                            calibration.m_spectrometer.m_calibration.m_dblCalibrationPoints.ToArray(), File.Exists(spectrometer.SpectrometerCalibrationFile()))));
                    // The third peak typed in the dip between the 1001.4 and 1031.8 bands: its fit is rejected.
                    Click(dialog, "m_buttonCalibrate", form => PickPeaks(form, 244, null, calibration =>
                        arydblAfterValley = calibration.m_spectrometer.m_calibration.m_dblCalibrationPoints.ToArray()));
                    // The third run types the true pixels. Before OK it records the chosen
                    // standard, the point counts of the four fit series, and the popup state after
                    // the show-spectrum button is clicked; that button's text is then expected to
                    // be "<".
                    Click(dialog, "m_buttonCalibrate", form => PickPeaks(form, Math.Round(s_arydblUsbPeakPixels[2]), calibration =>
                    {
                        strStandard = Field<ComboBox>(calibration, "m_cbCalibrationMaterials").Text;
                        var chart = Field<RamanSpectrumChart>(calibration, "chartSpectrum");
                        arynFitPoints = Enumerable.Range(0, 4).Select(i => chart.Series["fit" + i].Points.Count).ToArray();
                        Field<Button>(calibration, "m_buttonShowPolystyreneSpectrum").PerformClick();
                        bPopupShown = Field<ReferenceSpectrumPopupDialog>(calibration, "ppd").Visible;
                        strPopupButton = Field<Button>(calibration, "m_buttonShowPolystyreneSpectrum").Text;
                    }, null));
                });

                Assert.Equal("Polystyrene (4 points)", strStandard);
                // The declined run shows exactly one message, the mismatch warning, and leaves the
                // points unchanged and the file unwritten.
                Assert.Contains("does not match the expected value", Assert.Single(declined));
                Assert.Equal(arydblOld, arydblAfterDecline);
                Assert.False(bSavedAfterDecline);
                // The valley pick must leave no NaN among the calibration points.
                Assert.DoesNotContain(arydblAfterValley, double.IsNaN);
                Assert.All(arynFitPoints, n => Assert.True(n > 0));
                Assert.True(bPopupShown);
                Assert.Equal("<", strPopupButton);

                Assert.Same(spectrometer, window.Get<Spectrometer>("CurrentSpectrometer"));
                Assert.True(spectrometer.IsInitialized);
                var points = spectrometer.m_calibration.m_dblCalibrationPoints;
                // After the good run, each point lies within a pixel of its band, pixel 240 reads
                // about 1001.4, and the first wavenumber is near 300.
                for (int i = 0; i < 4; i++)
                    Assert.InRange(points[i], s_arydblUsbPeakPixels[i] - 1, s_arydblUsbPeakPixels[i] + 1);
                Assert.InRange(dblBefore, 980, 990);
                Assert.InRange(spectrometer.m_calibration.PixelToWavenumber(240), 1000.4, 1002.4);
                Assert.InRange(spectrometer.Wavenumbers.First(), 295, 305);

                // The saved calibration file reads back as a sequence holding the spectrum taken
                // and the points, which match the live points to within 0.06 pixel.
                var stored = Sequence.Deserialize(spectrometer.SpectrometerCalibrationFile());
                Assert.Equal(512, stored.m_spectraData.Single().m_sData.Count);
                for (int i = 0; i < 4; i++)
                    Assert.InRange(stored.m_dblCalibrationPoints[i], points[i] - 0.06, points[i] + 0.06);
            }
        }

        [Fact]
        public void HardwareCalibration_SierraPeaksPredicted_OkCalibratesTheUnit()
        {
            // With no unit in the settings and the serial simulator running, the simulator is the
            // unit found.
            MainWindow.PrepareSettings(s => s.Spectrometer = null);
            using (var sierra = new SierraUnit("COM62"))
            {
                MainWindow window;
                using (new DialogAnswers(Dismiss))
                    window = new MainWindow();
                using (window)
                {
                    double[] arydblPredicted = null;
                    // The unit found first is selected; Find peaks automatically is on.
                    Options(window, dialog => Click(dialog, "m_buttonCalibrate", form =>
                    {
                        if (!(form is SpectrometerCalibrationDialog calibration))
                            return Dismiss(form);
                        // This answer does not use BeginInvoke: it takes the spectrum, reads the
                        // four pixels the dialog predicted, and presses OK from within the tick.
                        Field<Button>(calibration, "buttonTakeSpectrum").PerformClick();
                        arydblPredicted = new[] { "ctrlCal1", "ctrlCal2", "ctrlCal3", "ctrlCal4" }
                            .Select(s => double.Parse(Field<TextBox>(calibration, s).Text, CultureInfo.InvariantCulture)).ToArray();
                        return DialogAnswers.Press(calibration, "OK");
                    }));

                    // The current unit must be of the serial simulator's type and connected.
                    var spectrometer = Assert.IsType<Sierra>(window.Get<Spectrometer>("CurrentSpectrometer"));
                    Assert.True(spectrometer.IsInitialized);
                    for (int i = 0; i < 4; i++)
                    {
                        // Both the predicted pixels and the stored points must lie within a pixel
                        // of the simulator's bands, and the second band must read about 1001.4.
                        Assert.InRange(arydblPredicted[i], sierra.PeakPixels[i] - 1, sierra.PeakPixels[i] + 1);
                        Assert.InRange(spectrometer.m_calibration.m_dblCalibrationPoints[i], sierra.PeakPixels[i] - 1, sierra.PeakPixels[i] + 1);
                    }
                    Assert.InRange(spectrometer.m_calibration.PixelToWavenumber(sierra.PeakPixels[1]), 1000.4, 1002.4);
                }
            }
        }

        [Fact]
        public void HardwareCalibration_OkWithoutASpectrum_KeepsTheCalibration()
        {
            // The dialog is built directly and never shown, on a fresh folder; the unit is passed
            // by ref, so the check reads the variable after the dialog is gone.
            Spectrometer spectrometer = new Hamamatsu_C13560 { SerialNumber = "SIM00417", Calibration = MainWindow.UsbUnitCalibration };
            string strBefore = spectrometer.Calibration;
            using (var dialog = new SpectrometerCalibrationDialog(ref spectrometer, Folder("nospectrum")))
            {
                Assert.Equal(strBefore, spectrometer.Calibration);
                // OK is clicked before any spectrum has been taken, and the calibration string
                // must be unchanged both then and after disposal.
                Field<Button>(dialog, "buttonOK").PerformClick();
            }
            Assert.Equal(strBefore, spectrometer.Calibration);
        }
    }
}
