/*
 * Tests drive the main window the way a user does, through its controls and, for Escape and
 * Ctrl+D, real key presses, then check the acquired sequence, the chart, the results grid, the
 * saved files and the database rows. Each test first calls MainWindow.PrepareSettings, then opens
 * a MainWindow together with a DialogAnswers whose callback answers every dialog that appears,
 * usually by pressing OK. Both are disposed at the end of the using block. The tests wait through
 * MainWindow.WaitFor and MainWindow.Pump, and they treat a disabled Take Data button as a run in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using WelnoRio.Communications.Database;
using WelnoRio.Helpers;
using WelnoRio.RamanController;
using WelnoRio.Serialization.Application;
using WelnoRio.Spectrometers;
using WelnoRio.UI;
using WelnoRio.UI.Charts;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.RamanController on WelnoRio.UI's loop: Take Data, Focus, Abort and the Ctrl+D automated
    /// run from the main window, with the simulated USB unit and the Water analyte.
    /// </summary>
    public class AcquisitionTests
    {
        /// <summary>
        /// A fresh 14-character id ("T-" plus the first 12 hex digits of a GUID written without
        /// dashes) for each test, so the folder search and the cartridge_num lookup match only the
        /// run that test made.
        /// </summary>
        private static string NewCartridge() => "T-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// The settings of the MariaDB server test.sh starts, copied into the settings folder where
        /// the program reads them, with the database switched on and allowed.
        /// </summary>
        private static DatabaseServer EnableDatabase(ApplicationSettings settings)
        {
            // The overwrite flag replaces any database.xml left by an earlier test. The
            // environment variable must name an existing file, or File.Copy throws.
            File.Copy(Environment.GetEnvironmentVariable("WELNORIO_DATABASE_XML"), Path.Combine(ApplicationSettings.ApplicationSettingsPath, "database.xml"), true);
            settings.EnableDatabase = true;
            // ORs in the database bit and leaves the other permission bits as they were.
            settings.Permissions |= BaseApplicationSettings.MaskDatabase;
            // Reads the copied file back so the test can query the same server the program writes
            // to.
            return XmlFileSerialization.Deserialize<DatabaseServer>(Path.Combine(ApplicationSettings.ApplicationSettingsPath, "database.xml"));
        }

        private static List<string> ResultRows(MainWindow window)
        {
            // Takes the first DataGridView among the results view's controls. Each row becomes its
            // cell values joined by "|", for example cells "a" and "1" give "a|1", so that grids
            // can be compared row for row as strings.
            var grid = DialogAnswers.AllControls(window.Get<ResultsView>("m_resultsView")).OfType<DataGridView>().First();
            return grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToList();
        }

        /// <summary>
        /// Presses keys on the window as the user does (X test events through xdotool), once the
        /// window has the keyboard as a window manager hands it over (Xvfb runs none): the X focus,
        /// and its active control focused.
        /// </summary>
        private static void PressKeys(MainWindow window, string strKeys)
        {
            // The null-conditional skips this step when the form has no active control.
            window.Form.ActiveControl?.Focus();
            // The ^ and $ anchors match only a window whose title is exactly the form's text.
            // WaitForExit blocks until xdotool has sent the keys.
            Process.Start(new ProcessStartInfo("xdotool", $"search --name \"^{window.Form.Text}$\" windowfocus --sync key {strKeys}") { UseShellExecute = false }).WaitForExit();
            MainWindow.Pump(200);
        }

        /// <summary>
        /// A run counts as in progress while Take Data is disabled. Tests wait on !Running to see
        /// that a run has ended.
        /// </summary>
        private static bool Running(MainWindow window) => !window.Get<Button>("m_buttonTakeData").Enabled;

        [Fact]
        public void TakeData_TakesAnalysesAndSavesTheSequence_WhichReopensTheSame()
        {
            DatabaseServer db = null;
            // Report and CSV output are switched on so that .pdf and .csv files sit beside the
            // .xml. db is captured so the later lookup uses the same server.
            MainWindow.PrepareSettings(s => { s.GenerateReport = true; s.WriteCsv = true; db = EnableDatabase(s); });
            string strCartridge = NewCartridge();
            Sequence taken;
            List<string> rows;
            string strXml;
            var dialogs = new List<Type>();
            using (var window = new MainWindow())
            using (var answers = new DialogAnswers(form =>
            {
                dialogs.Add(form.GetType());
                if (form is InformationEntryDialogBox)
                    DialogAnswers.AllControls(form).First(c => c.Name == "m_ctrlEntryBox").Text = strCartridge;
                return DialogAnswers.Press(form, "OK");
            }))
            {
                window.Get<TextBox>("m_ctrlIntTime").Text = "50";
                window.Get<TextBox>("m_ctrlSpectraCount").Text = "2";
                window.Click("m_buttonTakeData");
                Assert.True(MainWindow.WaitFor(() => !Running(window)));

                taken = window.Get<Sequence>("m_spectralDataSequence");
                // The count of 2 gives two spectra, each taken at integration time 50 and each
                // with a non-empty background.
                Assert.Equal(2, taken.m_spectraData.Count);
                Assert.All(taken.m_spectraData, s => { Assert.Equal(50, s.m_nIntegrationTime); Assert.NotEmpty(s.m_sBkg); });
                var chart = window.Get<RamanSpectrumChart>("chartSpectrum");
                Assert.NotEmpty(chart.Series[chart.DefaultSeriesName].Points);
                rows = ResultRows(window);
                // Three grid rows after two spectra. The same strings must come back when the file
                // is reopened.
                Assert.Equal(3, rows.Count);
                // Exactly the entry dialog and then the notes dialog, in that order. Any other
                // dialog fails the test.
                Assert.Equal(new[] { typeof(InformationEntryDialogBox), typeof(NotesEntryDialog) }, dialogs);

                // Single() needs exactly one folder that starts with "(" plus the cartridge. The
                // unique cartridge id keeps earlier runs out of the match.
                string strFolder = Directory.GetDirectories(BaseApplicationSettings.DefaultUserDataPath, "(" + strCartridge + ")*").Single();
                string strName = Path.GetFileName(strFolder);
                foreach (var strExt in new[] { ".xml", ".pdf", ".csv" })
                    Assert.True(File.Exists(Path.Combine(strFolder, strName + strExt)), strExt);
                var mysql = new MySqlSerialization(db);
                // Waited for, not checked at once. An id above zero means a Sequence row with this
                // cartridge number exists.
                Assert.True(MainWindow.WaitFor(() => mysql.GetFieldValueId<Sequence>("cartridge_num", strCartridge) > 0));
                strXml = Path.Combine(strFolder, strName + ".xml");
            }

            // Reopened as the program opens a file given on its command line.
            using (var reopened = new MainWindow())
            {
                reopened.Call("OpenFile", strXml, "");
                var seq = reopened.Get<Sequence>("m_spectralDataSequence");
                // Compares the data of each spectrum in order, so a missing, extra or reordered
                // spectrum fails.
                Assert.Equal(taken.m_spectraData.Select(s => s.m_sData), seq.m_spectraData.Select(s => s.m_sData));
                Assert.Equal(rows, ResultRows(reopened));
                // The stored result is the number alone, with no line break after it.
                Assert.Matches(@"\A\S+\z", seq.m_strFitConc);
            }
        }

        [Fact]
        public void TakeData_CartridgeEntry_RefusesEmptyAndTooLong_CancelTakesNothing()
        {
            MainWindow.PrepareSettings();
            var stillOpen = new List<bool>();
            using (var window = new MainWindow())
            using (var answers = new DialogAnswers(form =>
            {
                var box = DialogAnswers.AllControls(form).First(c => c.Name == "m_ctrlEntryBox");
                // A blank entry and a 300-character entry are each submitted with OK. After each
                // one the dialog must still be visible with no result, and then Cancel closes it.
                foreach (var strEntry in new[] { " ", new string('x', 300) })
                {
                    box.Text = strEntry;
                    DialogAnswers.Press(form, "OK");
                    stillOpen.Add(form.Visible && form.DialogResult == DialogResult.None);
                }
                return DialogAnswers.Press(form, "Cancel");
            }))
            {
                window.Click("m_buttonTakeData");
                // A fixed wait, because nothing is expected to start. The checks then confirm that
                // no run began and no spectrum was stored.
                MainWindow.Pump(500);
                Assert.Equal(new[] { true, true }, stillOpen);
                Assert.False(Running(window));
                Assert.Empty(window.Get<Sequence>("m_spectralDataSequence").m_spectraData);
            }
        }

        [Fact]
        public void Focus_LiveSpectraWithTheFocusSettingsUntilAbort_ThenTheUsersSettings()
        {
            // Turns on the override with integration time 30 and power level 2, so the focus
            // values differ from the user's.
            MainWindow.PrepareSettings(s => { s.OverrideAnalyteFocusSettings = true; s.FocusIntegrationTime = 30; s.FocusPowerLevel = 2; });
            using (var window = new MainWindow())
            using (var answers = new DialogAnswers(form => DialogAnswers.Press(form, "OK")))
            {
                var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                var analyte = window.Get<Analyte>("m_anCurrentAnalyte");
                // The power level and background box are captured before Focus so they can be
                // compared once Focus is aborted.
                int nPower = spectrometer.PowerLevel;
                bool bBackground = window.Get<CheckBox>("m_cbTakeBackground").Checked;
                window.Click("m_buttonFocus");
                // Three or more spectra show that Focus keeps acquiring rather than stopping after
                // one.
                Assert.True(MainWindow.WaitFor(() => window.Get<Sequence>("m_spectralDataSequence").m_spectraData.Count >= 3));
                Assert.Equal(30, spectrometer.IntegrationTime);
                Assert.Equal(2, spectrometer.PowerLevel);
                Assert.True(window.Get<CheckBox>("m_cbContinuous").Checked);
                // Focus spectra produce no result rows.
                Assert.Empty(ResultRows(window));

                window.Click("buttonAbort");
                Assert.True(MainWindow.WaitFor(() => !Running(window)));
                // The count is taken after the stop and again after 500 ms. An equal count means
                // no spectrum arrived after the abort.
                int nCount = window.Get<Sequence>("m_spectralDataSequence").m_spectraData.Count;
                MainWindow.Pump(500);
                Assert.Equal(nCount, window.Get<Sequence>("m_spectralDataSequence").m_spectraData.Count);
                Assert.Equal(nPower, spectrometer.PowerLevel);
                Assert.False(window.Get<CheckBox>("m_cbContinuous").Checked);
                Assert.Equal(bBackground, window.Get<CheckBox>("m_cbTakeBackground").Checked);
                // The analyte's single-background flag must also be off after Focus ends.
                Assert.False(analyte.SpectrometerSettings.OneBackgroundScan);
                Assert.Empty(answers.Messages);
            }
        }

        /// <summary>
        /// Runs twice: once with the Abort button and once with the Escape key sent through X.
        /// </summary>
        [Theory]
        [InlineData("button")]
        [InlineData("Escape")]
        public void Abort_StopsAContinuousRun(string strHow)
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            using (var answers = new DialogAnswers(form =>
            {
                if (form is InformationEntryDialogBox)
                    DialogAnswers.AllControls(form).First(c => c.Name == "m_ctrlEntryBox").Text = "abort";
                return DialogAnswers.Press(form, "OK");
            }))
            {
                window.Get<TextBox>("m_ctrlIntTime").Text = "50";
                window.Get<CheckBox>("m_cbContinuous").Checked = true;
                window.Click("m_buttonTakeData");
                // The message "running" or "stopped" names the wait that timed out.
                Assert.True(MainWindow.WaitFor(() => window.Get<Sequence>("m_spectralDataSequence").m_spectraData.Count >= 4), "running");
                if (strHow == "button")
                    window.Click("buttonAbort");
                else
                    PressKeys(window, "Escape");
                Assert.True(MainWindow.WaitFor(() => !Running(window)), "stopped");
                int nCount = window.Get<Sequence>("m_spectralDataSequence").m_spectraData.Count;
                MainWindow.Pump(500);
                Assert.Equal(nCount, window.Get<Sequence>("m_spectralDataSequence").m_spectraData.Count);
                // After an abort, no notes dialog may be left open.
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is NotesEntryDialog);
            }
        }

        [Fact]
        public void CtrlD_RunsAutomationXml_EndingInADatabaseWriteWithoutDialogs()
        {
            DatabaseServer db = null;
            MainWindow.PrepareSettings(s => db = EnableDatabase(s));
            string strRun = NewCartridge();
            // automation.xml is written before the window opens. It names the analyte file, test
            // type, concentration and run name that the Ctrl+D run reads.
            XmlFileSerialization.Serialize(new AutomatedOrcOperation
            {
                AnalyteFilename = Path.Combine(ApplicationSettings.AnalytesPath, "water.xml"),
                TestType = "Automated",
                Concentration = "150",
                RunName = strRun
            }, Path.Combine(ApplicationSettings.ApplicationSettingsPath, "automation.xml"));
            var dialogs = new List<string>();
            using (var window = new MainWindow())
            using (var answers = new DialogAnswers(form => { dialogs.Add(form.Text); return DialogAnswers.Press(form, "OK"); }))
            {
                PressKeys(window, "ctrl+d");
                var mysql = new MySqlSerialization(db);
                // Waits for the database row first, then for the run to end, before reading the
                // stored sequence back.
                Assert.True(MainWindow.WaitFor(() => mysql.GetFieldValueId<Sequence>("cartridge_num", strRun) > 0));
                Assert.True(MainWindow.WaitFor(() => !Running(window)));
                var read = mysql.SequenceSqlDeserialize(mysql.GetFieldValueId<Sequence>("cartridge_num", strRun), true);
                // The stored sequence holds three spectra and keeps the test type taken from the
                // automation file.
                Assert.Equal(3, read.m_spectraData.Count);
                Assert.Equal("Automated", read.m_strTestType);
                Assert.Empty(dialogs);
            }
        }

        [Fact]
        public void CtrlD_UnreadableAutomationXml_WritesATemplate_WithoutDatabase_RunStillEnds()
        {
            MainWindow.PrepareSettings();
            string strAutomation = Path.Combine(ApplicationSettings.ApplicationSettingsPath, "automation.xml");
            // Content that cannot be parsed as XML.
            File.WriteAllText(strAutomation, "not xml");
            using (var window = new MainWindow())
            using (var answers = new DialogAnswers(form => DialogAnswers.Press(form, "OK")))
            {
                PressKeys(window, "ctrl+d");
                // After Ctrl+D the file parses, so a readable template has replaced the bad
                // content, and no spectrum was taken.
                Assert.NotNull(XmlFileSerialization.Deserialize<AutomatedOrcOperation>(strAutomation));
                Assert.Empty(window.Get<Sequence>("m_spectralDataSequence").m_spectraData);

                // A minimal file with only the analyte and a run name. The database stays off in
                // this test.
                XmlFileSerialization.Serialize(new AutomatedOrcOperation { AnalyteFilename = Path.Combine(ApplicationSettings.AnalytesPath, "water.xml"), RunName = "no-db" }, strAutomation);
                PressKeys(window, "ctrl+d");
                // The run must store three spectra and end, and answers.Messages must stay empty,
                // even with no database to write to.
                Assert.True(MainWindow.WaitFor(() => window.Get<Sequence>("m_spectralDataSequence").m_spectraData.Count == 3 && !Running(window)));
                Assert.Empty(answers.Messages);
            }
        }
    }
}
