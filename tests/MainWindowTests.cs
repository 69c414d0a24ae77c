/*
 * Drives the main window as a user would, through the MainWindow harness. Each test writes
 * settings and analyte files into the shared settings folder with PrepareSettings, then opens the
 * window. It reads or calls the window's private members by name, and answers modal windows with
 * DialogAnswers. The start tests check which spectrometer the window ends with. The others cover
 * the analyte menu, dropped analyte and measurement files, the About box, the chart's context menu
 * and exit, whose written settings a second start reads back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Serialization.Application;
using WelnoRio.Spectrometers;
using WelnoRio.Spectrometers.Serialization;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.RamanController: the program's start and its main window, used as a user does.
    /// </summary>
    [Collection("Settings folder")]
    public class MainWindowTests
    {
        [Fact]
        public void Start_WithTheUnitInTheSettings_InitialisesIt()
        {
            // The returned settings are unused: the parameterless MainWindow deserializes
            // TheORC.xml again, which is the file PrepareSettings just wrote.
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                Assert.IsType<Hamamatsu_C13560>(spectrometer);
                Assert.True(spectrometer.IsInitialized);
                Assert.True(window.Form.Visible);
                Assert.NotEmpty(window.Get<MenuStrip>("menuStrip1").Items);
                // With a calibrated unit and the Water analyte chosen, the take-data button is
                // expected to be enabled at start.
                Assert.True(window.Get<Button>("m_buttonTakeData").Enabled);
                Assert.Equal("Water", window.Get<Analyte>("m_anCurrentAnalyte").Name);
            }
        }

        /// <summary>
        /// The settings hold no spectrometer, and the stub is told the unit is unplugged, so the
        /// search offered at start cannot find it and the window falls back to a FileSpectrometer.
        /// </summary>
        [Fact]
        public void Start_WithoutASpectrometer_AsksToSearch_ThenUsesTheFileSpectrometer()
        {
            MainWindow.PrepareSettings(s => s.Spectrometer = null);
            Environment.SetEnvironmentVariable("WINUSB_STUB_UNPLUGGED", "1");
            try
            {
                // The answerer exists before the window so that its timer already runs inside any
                // modal loop the window's start opens. Press tries "Yes" first and then "OK". A
                // window with neither button returns false, is not recorded as answered, and is
                // tried again on the next tick.
                using (var answers = new DialogAnswers(form => DialogAnswers.Press(form, "Yes") || DialogAnswers.Press(form, "OK")))
                using (var window = new MainWindow())
                {
                    Assert.IsType<FileSpectrometer>(window.Get<Spectrometer>("CurrentSpectrometer"));
                    Assert.Contains(answers.Messages, m => m.Contains(CommonText.SearchQuestion));
                    // Exactly two message boxes are expected: the search question and one more.
                    Assert.Equal(2, answers.Messages.Count);
                }
            }
            finally
            {
                // Environment variables persist for the whole test process, so the flag is cleared
                // even when an assertion fails.
                Environment.SetEnvironmentVariable("WINUSB_STUB_UNPLUGGED", null);
            }
        }

        /// <summary>
        /// Same start without a spectrometer, but with the simulated unit plugged in, so accepting
        /// the search ends with the USB unit initialised.
        /// </summary>
        [Fact]
        public void Start_WithoutASpectrometer_SearchFindsTheUnit()
        {
            MainWindow.PrepareSettings(s => s.Spectrometer = null);
            using (var answers = new DialogAnswers(form => DialogAnswers.Press(form, "Yes") || DialogAnswers.Press(form, "OK")))
            using (var window = new MainWindow())
            {
                var spectrometer = window.Get<Spectrometer>("CurrentSpectrometer");
                Assert.IsType<Hamamatsu_C13560>(spectrometer);
                Assert.True(spectrometer.IsInitialized);
            }
        }

        /// <summary>
        /// A copy of the Water analyte renamed Oil, with integration time 300 and 4 spectra in
        /// place of 200 and 3, so choosing it changes the window's text boxes visibly. Replace
        /// changes nothing when the exact text is absent, so this depends on AnalyteXml containing
        /// these elements written exactly so.
        /// </summary>
        private static string OilAnalyte => AnalysisTests.AnalyteXml.Replace("<Name>Water</Name>", "<Name>Oil</Name>")
            .Replace("<IntegrationTime>200</IntegrationTime><MaximumSpectra>3</MaximumSpectra><MinimumSpectra>3</MinimumSpectra>",
                "<IntegrationTime>300</IntegrationTime><MaximumSpectra>4</MaximumSpectra><MinimumSpectra>4</MinimumSpectra>");

        /// <summary>
        /// Matches the exact item text and returns null when no item matches; only
        /// ToolStripMenuItem entries are searched, so separators are skipped.
        /// </summary>
        private static ToolStripMenuItem MenuItem(ToolStripMenuItem menu, string strText) =>
            menu.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == strText);

        [Fact]
        public void AnalyteMenu_ListsChoosesRefreshesAndInstallsDroppedFiles()
        {
            MainWindow.PrepareSettings();
            // Written before the window opens, so the menu built at start lists Oil next to Water.
            File.WriteAllText(Path.Combine(ApplicationSettings.AnalytesPath, "oil.xml"), OilAnalyte);
            using (var window = new MainWindow())
            {
                var menu = window.Get<ToolStripMenuItem>("contaminantToolStripMenuItem");
                Assert.NotNull(MenuItem(menu, "Water [1.0.0]"));

                MenuItem(menu, "Oil [1.0.0]").PerformClick();
                Assert.Equal("Oil", window.Get<Analyte>("m_anCurrentAnalyte").Name);
                Assert.Equal("300", window.Get<TextBox>("m_ctrlIntTime").Text);
                Assert.Equal("4", window.Get<TextBox>("m_ctrlSpectraCount").Text);

                // Written after start, so Gas is not listed until the menu's Refresh item is
                // clicked.
                File.WriteAllText(Path.Combine(ApplicationSettings.AnalytesPath, "gas.xml"), OilAnalyte.Replace("<Name>Oil</Name>", "<Name>Gas</Name>"));
                Assert.Null(MenuItem(menu, "Gas [1.0.0]"));
                // Last throws if no item text contains "Refresh".
                menu.DropDownItems.OfType<ToolStripMenuItem>().Last(i => i.Text.Contains("Refresh")).PerformClick();
                Assert.NotNull(MenuItem(menu, "Gas [1.0.0]"));

                // The file lies outside the analytes folder; the drop is expected to copy it there
                // as salt.xml, choose it and add it to the menu.
                string strDropped = AnalysisTests.WriteAnalyteFile(BaseTests.NewScratchFolder(), OilAnalyte.Replace("<Name>Oil</Name>", "<Name>Salt</Name>"), "salt.xml");
                var data = new DataObject(DataFormats.FileDrop, new[] { strDropped });
                // Invokes the window's drop handler by name, with the window as sender and a
                // file-drop data object carrying one path.
                window.Call("ORC_DragDrop", window.Form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                Assert.True(File.Exists(Path.Combine(ApplicationSettings.AnalytesPath, "salt.xml")));
                Assert.Equal("Salt", window.Get<Analyte>("m_anCurrentAnalyte").Name);
                Assert.NotNull(MenuItem(menu, "Salt [1.0.0]"));
            }
        }

        [Fact]
        public void About_ShowsTheVersion_AndTheUpdateStatusIsShown()
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                string strAbout = null;
                // The answer function records every label of the modal window joined by '|' and
                // then presses OK. If no window appears, strAbout stays null and the Contains
                // check fails.
                using (new DialogAnswers(form =>
                {
                    strAbout = string.Join("|", DialogAnswers.AllControls(form).OfType<Label>().Select(l => l.Text));
                    return DialogAnswers.Press(form, "OK");
                }))
                {
                    window.Click("aboutWelnoRioRamanControllerToolStripMenuItem");
                }

                Assert.Contains("1.0.0", strAbout);
                Assert.Contains(window.Get<StatusStrip>("statusStrip").Items.OfType<ToolStripLabel>(), l => l.Text == "Standard Deployment");
            }
        }

        /// <summary>
        /// A three-spectrum sequence is saved and dropped as its XML file at folder/name/name.xml,
        /// which loads it as the current measurement.
        /// </summary>
        [Fact]
        public void LoadedMeasurement_SpectrumNumberRawBkgAndChartMenu()
        {
            MainWindow.PrepareSettings();
            var seq = BaseTests.MakeSequence(3);
            string strFolder = BaseTests.NewScratchFolder();
            string strName = seq.SerializeAll(strFolder, null, "C9");
            using (var window = new MainWindow())
            {
                var data = new DataObject(DataFormats.FileDrop, new[] { Path.Combine(strFolder, strName, strName + ".xml") });
                window.Call("ORC_DragDrop", window.Form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                var chart = window.Get<WelnoRio.UI.Charts.RamanSpectrumChart>("chartSpectrum");
                var spectrumNumber = window.Get<NumericUpDown>("m_udSequenceCount");
                Assert.Equal(3, spectrumNumber.Maximum);

                // The spectrum number counts from 1, so value 2 shows m_spectraData[1]; Maximum
                // equals the sequence's spectrum count, 3.
                spectrumNumber.Value = 2;
                window.Click("toolStripRawButton");
                Assert.True(chart.Series[chart.RawDataSeriesName].Enabled);
                Assert.Equal(seq.m_spectraData[1].m_sData, chart.Series[chart.RawDataSeriesName].Points.Select(p => p.YValues[0]));
                window.Click("toolStripBkgButton");
                Assert.True(chart.Series[chart.DefaultBackgroundSeriesName].Enabled);
                Assert.Equal(seq.m_spectraBackground.m_sData, chart.Series[chart.DefaultBackgroundSeriesName].Points.Select(p => p.YValues[0]));

                string strImage = Path.Combine(BaseTests.NewScratchFolder(), "chart.emf");
                // ChooseFile types the path into the file dialog the save handler opens modally
                // and presses Save; the answerer is disposed once the handler returns.
                using (new DialogAnswers(form => DialogAnswers.ChooseFile(form, strImage)))
                    chart.ContextMenuSaveImage(chart, EventArgs.Empty);
                Assert.True(new FileInfo(strImage).Length > 0);
                chart.ContextMenuCopyPngImage(chart, EventArgs.Empty);
                Assert.True(Clipboard.ContainsImage());
                bool bLegend = chart.Legends[chart.DefaultSeriesName].Enabled;
                chart.ContextMenuToggleLegend(chart, EventArgs.Empty);
                Assert.NotEqual(bLegend, chart.Legends[chart.DefaultSeriesName].Enabled);
                // After removal FindByName returns null, since the series no longer exists.
                chart.ContextMenuRemoveSpectrum(chart, EventArgs.Empty, chart.Series[chart.RawDataSeriesName]);
                Assert.Null(chart.Series.FindByName(chart.RawDataSeriesName));
            }
        }

        [Fact]
        public void Exit_WritesTheSettingsAndSpectrometers_AndTheNextStartUsesThem()
        {
            MainWindow.PrepareSettings();
            File.WriteAllText(Path.Combine(ApplicationSettings.AnalytesPath, "oil.xml"), OilAnalyte);
            // Deleting the spectrometer list first means the list read after exit holds only what
            // the window wrote on closing.
            File.Delete(ApplicationSettings.SpectrometersFile);
            using (var window = new MainWindow())
            {
                MenuItem(window.Get<ToolStripMenuItem>("contaminantToolStripMenuItem"), "Oil [1.0.0]").PerformClick();
                window.Click("exitToolStripMenuItem");
                Assert.True(window.Form.IsDisposed);
            }

            var settings = ApplicationSettings.Deserialize();
            Assert.Equal("Oil [1.0.0]", settings.LastAnalyte);
            Assert.Equal("SIM00417", settings.LastSpectrometer);
            var list = SpectrometerList.DeserializeOrCreate(ApplicationSettings.SpectrometersFile);
            // The stored calibration gains a trailing comma, as in the settings round trip in
            // SerializationTests: the four values "a,b,c,d" come back as "a,b,c,d,".
            Assert.Equal(MainWindow.UsbUnitCalibration + ",", list["SIM00417"].Calibration);

            // A second start with no settings passed reads what exit wrote, so the Oil choice and
            // the unit's serial number carry over.
            using (var window = new MainWindow())
            {
                Assert.Equal("Oil", window.Get<Analyte>("m_anCurrentAnalyte").Name);
                Assert.Equal("SIM00417", window.Get<Spectrometer>("CurrentSpectrometer").SerialNumber);
            }
        }
    }

    internal static class CommonText
    {
        /// <summary>
        /// Taken from the UI resources, so the test matches whatever text the window actually shows
        /// for the search question.
        /// </summary>
        internal static string SearchQuestion => WelnoRio.UI.CommonResources.SearchForSpectrometerQuestion;
    }
}
