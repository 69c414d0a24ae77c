/*
 * Tests the Library menu and Build Curve against a simulated unit whose spectrum is written to a
 * file. OpenOnSample writes that spectrum for each case and opens a window with the needed
 * permissions. TakeData records one spectrum, and SaveReference turns a measurement into a
 * reference file in the user library folder. Later tests build libraries from those references and
 * match new measurements against them. The collection attribute makes xUnit run these tests one
 * after another with others in the same collection, since they all change the shared settings and
 * library folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using WelnoRio.Analysis.LibraryAnalysis;
using WelnoRio.Base;
using WelnoRio.RamanController;
using WelnoRio.Serialization.Application;
using WelnoRio.UI.Charts;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// The Library menu (create, save reference spectrum, analyze) and Build Curve of the main
    /// window, on spectra the window takes from the simulated unit.
    /// </summary>
    [Collection("Settings folder")]
    public class LibraryTests
    {
        /// <summary>
        /// Opens the window with the Library and Build Curve menus allowed, the unit measuring a
        /// sample whose Raman spectrum is one peak of the given height at the given wavenumber.
        /// </summary>
        private static MainWindow OpenOnSample(double dblPeak, double dblHeight = 3000, Action<ApplicationSettings> configure = null)
        {
            // configure runs after the permissions are set, so a caller can add to them or change
            // other settings.
            MainWindow.PrepareSettings(s =>
            {
                // The three masks are OR-ed into a single byte of permissions.
                s.Permissions = (byte)(BaseApplicationSettings.MaskMiniORC | BaseApplicationSettings.MaskAdvancedORC | BaseApplicationSettings.MaskLibrary);
                configure?.Invoke(s);
            });
            // Enumerable.Range(300, 1700) gives wavenumbers 300 to 1999. Each line is a Gaussian
            // peak (width 8) on a baseline of 200. With height 3000, the value is 3200 at the peak
            // and about 200 + 3000 * 0.607 ≈ 2020 eight wavenumbers away.
            File.WriteAllLines(Environment.GetEnvironmentVariable("WINUSB_STUB_SPECTRUM"), Enumerable.Range(300, 1700)
                .Select(wn => $"{wn},{200 + dblHeight * Math.Exp(-Math.Pow((wn - dblPeak) / 8.0, 2) / 2)}"));
            return new MainWindow();
        }

        /// <summary>
        /// Take Data as a user does it: one spectrum, cartridge "C1", the notes dialog confirmed
        /// without a database write.
        /// </summary>
        private static void TakeData(MainWindow window)
        {
            // One spectrum per Take Data.
            window.Get<TextBox>("m_ctrlSpectraCount").Text = "1";
            using (new DialogAnswers(form =>
            {
                // Each answered form is searched for these controls, so the cartridge number and
                // database choice are set in whichever dialog has them.
                foreach (var box in DialogAnswers.AllControls(form).OfType<TextBox>().Where(t => t.Name == "m_ctrlEntryBox"))
                    box.Text = "C1";
                foreach (var database in DialogAnswers.AllControls(form).OfType<CheckBox>().Where(c => c.Name == "m_cbSaveToDatabase"))
                    database.Checked = false;
                return DialogAnswers.Press(form, "OK");
            }))
            {
                window.Click("m_buttonTakeData");
                // Take Data is enabled again once the measurement has finished. The wait is up to
                // 60000 ms.
                Assert.True(MainWindow.WaitFor(() => window.Get<Button>("m_buttonTakeData").Enabled, 60000));
            }
            // The window's sequence must then hold exactly the one spectrum.
            Assert.Single(window.Get<Sequence>("m_spectralDataSequence").m_spectraData);
        }

        /// <summary>
        /// Takes data on a sample and saves it by Library > Save reference spectrum into the
        /// library folder; returns the chart's processed series and the file.
        /// </summary>
        private static (List<DataPoint> displayed, string file) SaveReference(double dblPeak, string strName)
        {
            using (var window = OpenOnSample(dblPeak))
            {
                TakeData(window);
                // The file dialog gets the name without an extension. The saved file is that name
                // plus ".xml".
                string strFile = Path.Combine(BaseApplicationSettings.UserLibraryPath, strName);
                // An old file is removed first, so the file read later comes from this save.
                File.Delete(strFile + ".xml");
                using (new DialogAnswers(form => DialogAnswers.ChooseFile(form, strFile)))
                {
                    window.Click("saveReferenceSpectrumToolStripMenuItem");
                }
                var chart = window.Get<RamanSpectrumChart>("chartSpectrum");
                // The points of the chart's default series after the save, i.e. the processed
                // spectrum as shown.
                return (chart.Series[chart.DefaultSeriesName].Points.ToList(), strFile + ".xml");
            }
        }

        /// <summary>
        /// The wavenumber at the first highest point of the data.
        /// </summary>
        private static double PeakWavenumber(List<double> wavenumbers, List<double> data) => wavenumbers[data.IndexOf(data.Max())];

        [Fact]
        public void SaveReferenceSpectrum_WritesTheDisplayedProcessedSpectrum()
        {
            var (displayed, strFile) = SaveReference(1000, "water");

            var reference = Sequence.Deserialize(strFile);
            var spectrum = Assert.Single(reference.m_spectraData);
            // The reference is saved with an all-zero background.
            Assert.All(reference.m_spectraBackground.m_sData, d => Assert.Equal(0.0, d));
            Assert.InRange(PeakWavenumber(reference.m_nWavenumbers, spectrum.m_sData), 995, 1005);
            double dblDisplayedPeak = displayed.Max(p => p.YValues[0]);
            // The saved peak must be within 10% of the displayed peak.
            Assert.InRange(spectrum.m_sData.Max(), 0.9 * dblDisplayedPeak, 1.1 * dblDisplayedPeak);
            // Below 900 the displayed spectrum is near zero, so the baseline of 200 has been
            // removed.
            Assert.InRange(displayed.Where(p => p.XValue < 900).Average(p => p.YValues[0]), -50, 50);
        }

        [Fact]
        public void LibraryCreate_SavesTheChosenReferences_AndLoadsThemBack()
        {
            MainWindow.PrepareSettings();
            // The library folder is emptied, so the available list holds only the three references
            // saved next.
            foreach (var f in Directory.GetFiles(BaseApplicationSettings.UserLibraryPath))
                File.Delete(f);
            SaveReference(1000, "water");
            SaveReference(1450, "other");
            SaveReference(700, "unused");
            string strLibrary = Path.Combine(BaseTests.NewScratchFolder(), "mine.xmllib");
            // Three library files, one per save. strFileAnswer holds the file that the next save
            // dialog is given.
            string strResaved = Path.ChangeExtension(strLibrary, ".2.xmllib"), strPutBack = Path.ChangeExtension(strLibrary, ".3.xmllib"), strFileAnswer = strLibrary;
            var available = new List<string>();
            var loaded = new List<string>();

            using (var window = OpenOnSample(1000))
            using (new DialogAnswers(form =>
            {
                if (form.Text == "Browse For Folder")
                    return DialogAnswers.Press(form, "OK");
                if (form.Text == "Library Edit Dialog")
                {
                    // The steps are queued on the dialog to run after the handler returns true;
                    // they then press the dialog's buttons one by one.
                    form.BeginInvoke((Action)(() =>
                    {
                        var lists = DialogAnswers.AllControls(form).OfType<ListBox>().ToList();
                        var (lbAvailable, lbLibrary) = (lists.Single(l => l.Name == "m_lbAvailableSpectra"), lists.Single(l => l.Name == "m_lbCurrentSpectra"));
                        // Load Folder fills the available list from the library folder.
                        DialogAnswers.Press(form, "Load Folder");
                        available.AddRange(lbAvailable.Items.Cast<string>());
                        // One name per press: under Mono, removing the first moved name clears
                        // the rest of the selection.
                        foreach (var strName in new[] { "water", "other" })
                        {
                            lbAvailable.SelectedIndex = lbAvailable.Items.IndexOf(strName);
                            DialogAnswers.Press(form, ">>");
                        }
                        DialogAnswers.Press(form, "Save Library");
                        // Clearing the list before Load Library means the names that come back
                        // were read from the saved file.
                        lbLibrary.Items.Clear();
                        DialogAnswers.Press(form, "Load Library");
                        loaded.AddRange(lbLibrary.Items.Cast<string>());
                        // Saved again without the folder's files: the loaded entries are kept.
                        foreach (var f in Directory.GetFiles(BaseApplicationSettings.UserLibraryPath))
                            File.Delete(f);
                        lbLibrary.SelectedIndex = lbLibrary.Items.IndexOf("water");
                        // water goes back to the available list. The library then holds only
                        // other, and that is saved to strResaved.
                        DialogAnswers.Press(form, "<<");
                        strFileAnswer = strResaved;
                        DialogAnswers.Press(form, "Save Library");
                        // Put back and saved once more: it is still found among the loaded entries.
                        lbAvailable.SelectedIndex = lbAvailable.Items.IndexOf("water");
                        DialogAnswers.Press(form, ">>");
                        strFileAnswer = strPutBack;
                        DialogAnswers.Press(form, "Save Library");
                        DialogAnswers.Press(form, "Close");
                    }));
                    return true;
                }
                // Every other form is a file dialog, answered with the file strFileAnswer holds at
                // that moment.
                return DialogAnswers.ChooseFile(form, strFileAnswer);
            }))
            {
                window.Click("createToolStripMenuItem");
            }

            Assert.Equal(new[] { "other", "unused", "water" }, available.OrderBy(s => s));
            var library = Library.Load(strLibrary);
            Assert.Equal(new[] { "other", "water" }, library.Items.Select(cs => cs.Name).OrderBy(s => s));
            // The water entry of the library as a sequence. Its peak must still be at 1000.
            var water = library.Take(library.Items.FindIndex(cs => cs.Name == "water"));
            Assert.InRange(PeakWavenumber(water.m_nWavenumbers, water.m_spectraData[0].m_sData), 995, 1005);
            Assert.Equal(new[] { "other", "water" }, loaded.OrderBy(s => s));
            var resaved = Library.Load(strResaved);
            Assert.Equal("other", Assert.Single(resaved.Items).Name);
            // The entry saved again must match the first save of the same reference.
            Assert.Equal(library.Items.Single(cs => cs.Name == "other").ToString(), resaved.Items[0].ToString());
            // After water is put back, the third file holds the same entries as the first.
            Assert.Equal(library.Items.Select(cs => cs.ToString()).OrderBy(s => s), Library.Load(strPutBack).Items.Select(cs => cs.ToString()).OrderBy(s => s));
        }

        [Fact]
        public void LibraryAnalyze_RanksTheLibrary_AndOverlaysTheBestMatch()
        {
            var library = new Library();
            // Each reference is measured and saved by the window, then added to a library written
            // to a scratch file.
            library.Add(Sequence.Deserialize(SaveReference(1450, "other").file), "other");
            library.Add(Sequence.Deserialize(SaveReference(1000, "water").file), "water");
            string strLibrary = Path.Combine(BaseTests.NewScratchFolder(), "mine.xmllib");
            library.Save(strLibrary);
            var rows = new List<string[]>();
            string strFilter = null;

            using (var window = OpenOnSample(1000))
            {
                TakeData(window);
                using (new DialogAnswers(form =>
                {
                    // Every dialog other than the results dialog is the file dialog. The combo box
                    // texts are joined to capture its filter before the library file is chosen.
                    if (!(form is LibraryMatchingResultsDialog))
                    {
                        strFilter = string.Join("|", DialogAnswers.AllControls(form).OfType<ComboBox>().Select(c => c.Text));
                        return DialogAnswers.ChooseFile(form, strLibrary);
                    }
                    var list = DialogAnswers.AllControls(form).OfType<ListView>().Single();
                    // Each row's subitem texts. Column 1 is the name, column 2 the score.
                    rows.AddRange(list.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()));
                    return DialogAnswers.Press(form, "OK");
                }))
                {
                    window.Click("analyzeToolStripMenuItem");
                }

                Assert.Contains("*.xmllib", strFilter);
                // water, whose peak matches the sample's, ranks first.
                Assert.Equal(new[] { "water", "other" }, rows.Select(r => r[1]));
                Assert.True(double.Parse(rows[0][2]) > 0.9, rows[0][2]);
                Assert.True(double.Parse(rows[1][2]) < 0.5, rows[1][2]);
                var chart = window.Get<RamanSpectrumChart>("chartSpectrum");
                Assert.Contains(chart.ReferenceOverlaySeries, chart.Series);
                Assert.True(chart.ReferenceOverlaySeries.Enabled);
                var overlay = chart.ReferenceOverlaySeries.Points;
                // The overlay's highest point lies at the matched peak near 1000.
                Assert.InRange(overlay.OrderBy(p => p.YValues[0]).Last().XValue, 995, 1005);
                double dblDisplayedPeak = chart.Series[chart.DefaultSeriesName].Points.Max(p => p.YValues[0]);
                // The overlay is scaled to within 20% of the displayed peak.
                Assert.InRange(overlay.Max(p => p.YValues[0]), 0.8 * dblDisplayedPeak, 1.2 * dblDisplayedPeak);
            }
        }

        [Fact]
        public void BuildCurve_PlotsKnownAgainstMeasuredConcentration_AndFitsALine()
        {
            string strData = BaseTests.NewScratchFolder();
            string strDatabaseXml = Environment.GetEnvironmentVariable("WELNORIO_DATABASE_XML");
            // Four measurements of one peak at heights 1000, 2000 and 3000 with known
            // concentrations 10, 20 and 30. The fourth, at 1500, has no known value.
            foreach (var (dblHeight, strKnown) in new[] { (1000.0, "10"), (2000.0, "20"), (3000.0, "30"), (1500.0, "") })
            {
                using (var window = OpenOnSample(1000, dblHeight, s =>
                {
                    // Every window saves into the same folder, and Build Curve reads from it
                    // later.
                    s.UserDataFolder = strData;
                    s.EnableDatabase = true;
                    s.Permissions |= BaseApplicationSettings.MaskDatabase;
                    // The test database settings become the window's database.xml, replacing any
                    // file already there.
                    File.Copy(strDatabaseXml, Path.Combine(ApplicationSettings.ApplicationSettingsPath, "database.xml"), true);
                }))
                {
                    var known = window.Get<TextBox>("m_ctrlKnownConcentration");
                    // The known-concentration box must be shown under these settings.
                    Assert.True(known.Visible);
                    known.Text = strKnown;
                    TakeData(window);
                }
            }
            var saved = Directory.GetFiles(strData, "*.xml", SearchOption.AllDirectories).Select(f => Sequence.Deserialize(f)).ToList();
            Assert.Equal(4, saved.Count);
            // Only measurements with a known value. Each maps its known concentration to the
            // fitted concentration it saved.
            var measured = saved.Where(s => s.m_strKnownConc != "").ToDictionary(s => double.Parse(s.m_strKnownConc), s => double.Parse(s.m_strFitConc));
            Assert.Equal(3, measured.Count);

            Series data = null, fit = null;
            string strNote = null;
            // The Build Curve window reads the same data folder.
            using (var window = OpenOnSample(1000, 3000, s => s.UserDataFolder = strData))
            using (new DialogAnswers(form =>
            {
                // The dialog's one LineChart: its data and fit series and the text of its first
                // annotation are kept for the checks below.
                var chart = DialogAnswers.AllControls(form).OfType<LineChart>().Single();
                (data, fit, strNote) = (chart.Series["data"], chart.Series["fit"], ((TextAnnotation)chart.Annotations[0]).Text);
                return DialogAnswers.Press(form, "Close");
            }))
            {
                window.Click("buildCurveToolStripMenuItem");
            }

            // The plotted points are the (known, measured) pairs the saved files hold.
            Assert.Equal(measured.OrderBy(kv => kv.Key).Select(kv => (kv.Key, kv.Value)),
                data.Points.Select(p => (p.XValue, p.YValues[0])).OrderBy(p => p.XValue));
            // The fitted line at the measurements is the least-squares one: its residuals sum to
            // zero, also when weighted by the known concentration.
            var residuals = data.Points.Zip(fit.Points, (p, f) => (x: p.XValue, r: p.YValues[0] - f.YValues[0])).ToList();
            Assert.Equal(3, residuals.Count);
            // A plain sum and an x-weighted sum near zero are the two conditions that a
            // least-squares line with intercept and slope satisfies.
            Assert.InRange(residuals.Sum(r => r.r), -0.01, 0.01);
            Assert.InRange(residuals.Sum(r => r.x * r.r), -0.1, 0.1);
            // The annotation gives the line's equation, starting "Y=", and contains R².
            Assert.StartsWith("Y=", strNote);
            Assert.Contains("R²", strNote);
        }
    }
}
