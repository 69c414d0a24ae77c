/*
 * Drives the main window and its dialogs through xUnit tests; each modal form is answered, as it
 * opens, by the callback given to DialogAnswers, which returns a bool. Prepare must run before
 * each new MainWindow, because the tests share the settings and the analytes folder on disk, and a
 * window reads both when built. Find and OutOfPlace read a form's controls from inside those
 * callbacks, and what they see is collected into lists that are asserted only after the UI calls
 * return. TakeData runs a whole acquisition and blocks until the window reports it is done, so the
 * tests that use it read the results afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using WelnoRio.Base.Manuals;
using WelnoRio.DataStructures;
using WelnoRio.Serialization.Application;
using WelnoRio.UI;
using WelnoRio.UI.Dialogs;
using WelnoRio.UI.Dialogs.Calibration;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.UI: the base window's analyte menu and manuals, its results view and its dialogs,
    /// used from the main window.
    /// </summary>
    public class UITests
    {
        /// <summary>
        /// Single throws when no control or more than one control has the name, so a renamed or
        /// duplicated control fails the test instead of yielding the wrong control.
        /// </summary>
        private static T Find<T>(Control parent, string strName) where T : Control
            => DialogAnswers.AllControls(parent).OfType<T>().Single(c => c.Name == strName);

        /// <summary>
        /// The main window's settings, with the Water analyte alone in the shared analytes folder.
        /// </summary>
        private static void Prepare(Action<ApplicationSettings> configure = null)
        {
            // The optional configure delegate is handed on with the settings, so each test's
            // values are in place before a window is built.
            MainWindow.PrepareSettings(configure);
            // Every file except water.xml is deleted, so analytes written by earlier tests add no
            // entries to the menu; the name comparison is exact and case-sensitive.
            foreach (var strFile in Directory.GetFiles(ApplicationSettings.AnalytesPath).Where(f => Path.GetFileName(f) != "water.xml"))
                File.Delete(strFile);
        }

        /// <summary>
        /// The visible controls that stick out of their parent's client area.
        /// </summary>
        private static IEnumerable<string> OutOfPlace(Control parent)
            => DialogAnswers.AllControls(parent).Where(c => c.Visible && !c.Parent.ClientRectangle.Contains(c.Bounds)).Select(c => c.Name);

        [Fact]
        public void SettingsCalibrationAndLibraryDialogs_OpenLaidOutAndFilledFromSettings()
        {
            Prepare(s => { s.SignificantDigits = 3; s.FocusIntegrationTime = 250; s.GenerateReport = true; s.Permissions |= BaseApplicationSettings.MaskLibrary; });
            // What each dialog shows, read as it opens (asserted afterwards, outside the UI loop).
            var seen = new List<string>();
            using (var window = new MainWindow())
            using (new DialogAnswers(form =>
            {
                // An empty list of misplaced controls leaves just "Name: ", which is the form the
                // expected array uses for every dialog.
                seen.Add(form.GetType().Name + ": " + string.Join(",", OutOfPlace(form)));
                if (form is GenericSettingsDialog)
                {
                    // Joins the four control values with spaces, so digits 3, time 250 and reports
                    // on read as "3 250 True" followed by the combo box text.
                    seen.Add(string.Join(" ", Find<NumericUpDown>(form, "m_nudSignificantDigits").Value, Find<TextBox>(form, "m_ctrlFocusIntegrationTime").Text,
                        Find<CheckBox>(form, "m_cbReportsGenerate").Checked, Find<ComboBox>(form, "m_cbSpectrometerSerialNumber").Text));
                    // The calibration dialog opens from the message loop, then the settings are cancelled.
                    form.BeginInvoke(new Action(() => { Find<Button>(form, "m_buttonCalibrate").PerformClick(); DialogAnswers.Press(form, "Cancel"); }));
                    // Returns true without pressing a button, because the queued action above
                    // opens the calibration dialog and then cancels this one itself.
                    return true;
                }
                if (form is SpectrometerCalibrationDialog)
                {
                    // The four calibration boxes are joined with commas, then a space and the
                    // selected material's text.
                    seen.Add(string.Join(",", new[] { "ctrlCal1", "ctrlCal2", "ctrlCal3", "ctrlCal4" }.Select(n => Find<TextBox>(form, n).Text)) + " " + Find<ComboBox>(form, "m_cbCalibrationMaterials").Text);
                    return DialogAnswers.Press(form, "Cancel");
                }
                // Any other form, here the library dialog, is closed through its Close button.
                return DialogAnswers.Press(form, "Close");
            }))
            {
                window.Click("optionsToolStripMenuItem");
                Assert.True(window.Get<ToolStripMenuItem>("libraryToolStripMenuItem").Available);
                window.Click("createToolStripMenuItem");
            }
            // The calibration dialog comes before the library dialog because it opens, and is
            // answered, while the settings dialog is still showing.
            Assert.Equal(new[] { "ORCSettingsDialog: ", "3 250 True SIM00417", "SpectrometerCalibrationDialog: ", MainWindow.UsbUnitCalibration + " " + new WelnoRio.Analysis.Calibration.PolystyreneFourPoint(), "LibraryDialog: " }, seen);
        }

        [Fact]
        public void AnalyteMenu_TwoVersionsOfOneName_GoIntoASubmenu_AndSelectingOneLoadsIt()
        {
            // Names Water 1.0.0 as the last analyte, so that version starts checked.
            Prepare(s => s.LastAnalyte = "Water [1.0.0]");
            // Copies the Water analyte under a second version and, on the next line, under a
            // second name, so one name has two versions and another has one.
            AnalysisTests.WriteAnalyteFile(ApplicationSettings.AnalytesPath, AnalysisTests.AnalyteXml.Replace("1.0.0", "2.0.0"), "water2.xml");
            AnalysisTests.WriteAnalyteFile(ApplicationSettings.AnalytesPath, AnalysisTests.AnalyteXml.Replace("Water", "Ethanol"), "ethanol.xml");
            using (var window = new MainWindow())
            {
                var items = window.Get<ToolStripMenuItem>("contaminantToolStripMenuItem").DropDownItems.OfType<ToolStripMenuItem>().ToList();
                // Ethanol has one version and keeps it in its text; Water has two, so it shows by
                // name alone as a submenu, with the two command items last.
                Assert.Equal(new[] { "Ethanol [1.0.0]", "Water", "&Refresh", "&Manage Analytes" }, items.Select(i => i.Text));
                // Versions of one name come in the order the folder was read.
                var versions = items[1].DropDownItems.OfType<ToolStripMenuItem>().OrderBy(i => i.Text).ToList();
                Assert.Equal(new[] { "Water [1.0.0]", "Water [2.0.0]" }, versions.Select(i => i.Text));
                Assert.True(versions[0].Checked);

                // Clicking the second version loads it, moves the check mark and stores its text
                // as the last analyte.
                versions[1].PerformClick();

                Assert.Equal("2.0.0", window.Get<Analyte>("m_anCurrentAnalyte").Version);
                Assert.Equal(new[] { false, true }, versions.Select(i => i.Checked));
                Assert.Equal("Water [2.0.0]", window.Get<ApplicationSettings>("OrcApplicationSettings").LastAnalyte);

                // A new file in the folder: opening the menu rebuilds it and keeps the choice.
                AnalysisTests.WriteAnalyteFile(ApplicationSettings.AnalytesPath, AnalysisTests.AnalyteXml.Replace("Water", "Methanol"), "methanol.xml");
                // WaitFor polls until the menu notices the new file; if it never does, the assert
                // fails rather than hanging.
                Assert.True(MainWindow.WaitFor(() => window.Get<ContaminantMenu>("AnalyteMenu").RebuildContaminantMenu));
                window.Click("contaminantToolStripMenuItem");
                Assert.Contains("Methanol [1.0.0]", window.Get<ToolStripMenuItem>("contaminantToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal("Water [2.0.0]", window.Get<ApplicationSettings>("OrcApplicationSettings").LastAnalyte);
            }
        }

        /// <summary>
        /// The manual's template: a letter-size PDF of three pages, the cover with a dark band.
        /// </summary>
        private static MemoryStream ManualTemplate()
        {
            var template = new PdfDocument();
            for (int i = 0; i < 3; i++)
            {
                var page = template.AddPage();
                // Letter size, so the manual is built on pages of a known width.
                page.Size = PdfSharp.PageSize.Letter;
                using (var gfx = XGraphics.FromPdfPage(page))
                    gfx.DrawRectangle(i == 0 ? XBrushes.DarkSlateBlue : XBrushes.LightGray, 0, 0, page.Width.Point, i == 0 ? 250 : 20);
            }
            var ms = new MemoryStream();
            // The false argument leaves the stream open, so the Manual built from it can still
            // read it.
            template.Save(ms, false);
            return ms;
        }

        [Fact]
        public void Manual_OfTheAnalyte_IsWrittenAsAPdfFromItsTemplate()
        {
            // The font resolver is installed before any text is drawn into the PDF.
            WelnoRio.Serialization.Reports.ReportFontResolver.Install();
            Prepare();
            string strAnalyte = Path.Combine(ApplicationSettings.AnalytesPath, "water.xml");
            var an = Analyte.Load(strAnalyte);
            an.Manuals = new List<Manual> { new Manual(ManualTemplate(), "Quick Guide") { Entries = new List<ManualEntry> { new ManualEntry { Page = 2, X = 1, Y = 3, Text = "Fill the cartridge to the line." } } } };
            an.Save(strAnalyte);
            // Records the PDFs already in the temp folder, so the new manual is found by set
            // difference; Single fails if another PDF appears there meanwhile.
            var before = Directory.GetFiles(Path.GetTempPath(), "*.pdf");

            using (var window = new MainWindow())
            using (var answers = new DialogAnswers(form => DialogAnswers.Press(form, "OK")))
            {
                // Finds the manuals menu by name, without searching submenus; its first dropdown
                // item is the manual added above.
                var item = window.Form.MainMenuStrip.Items.Find(CommonResources.MenuManuals, false).Cast<ToolStripMenuItem>().Single().DropDownItems[0];
                Assert.Equal("Quick Guide", item.Text);
                item.PerformClick();
                // The filled manual is handed to the desktop's viewer; where Mono cannot start one,
                // the user is told where the manual is.
                string strMade = Directory.GetFiles(Path.GetTempPath(), "*.pdf").Except(before).Single();
                // Either no message appeared, or a single one that contains the path of the
                // written file.
                Assert.True(answers.Messages.Count == 0 || answers.Messages.Single().Contains(strMade));
            }

            string strPdf = Directory.GetFiles(Path.GetTempPath(), "*.pdf").Except(before).Single();
            // Import mode opens the file read-only, which is enough to walk its pages' content.
            var pdf = PdfReader.Open(strPdf, PdfDocumentOpenMode.Import);
            // Text on the cover (title, part number) and the middle page (entry, header and
            // footer); the last page stays as the template has it.
            Assert.Equal(new[] { true, true, false }, pdf.Pages.Cast<PdfPage>().Select(p => ContentReader.ReadContent(p).OfType<COperator>().Any(o => o.OpCode.Name == "Tj")));
            // Removes the file so later runs of this test again find exactly one new PDF.
            File.Delete(strPdf);
        }

        /// <summary>
        /// Presses Take Data in the window and answers the cartridge entry (with the answer given)
        /// and the notes dialog; returns, when the run is over, the dialogs seen with their
        /// misplaced controls.
        /// </summary>
        private static List<string> TakeData(MainWindow window, Func<InformationEntryDialogBox, bool> answerEntry)
        {
            var seen = new List<string>();
            using (new DialogAnswers(form =>
            {
                seen.Add(form.GetType().Name + ": " + string.Join(",", OutOfPlace(form)));
                // The cartridge entry dialog gets the caller's answer; every other form, such as
                // the notes dialog, gets OK.
                return form is InformationEntryDialogBox entry ? answerEntry(entry) : DialogAnswers.Press(form, "OK");
            }))
            {
                window.Click("m_buttonTakeData");
                // The run counts as over once Take Data is enabled again and the sequence has its
                // notes set.
                Assert.True(MainWindow.WaitFor(() => window.Get<Button>("m_buttonTakeData").Enabled && window.Get<Sequence>("m_spectralDataSequence").m_strNotes != null));
            }
            return seen;
        }

        private static double RoundToDigits(double dblValue, int nDigits)
        {
            // The unit is the place value of the last kept digit: for 0.012345 and 3 digits, Log10
            // is -1.91 and its floor -2, so the unit is 10^(-2-3+1) = 0.0001, and 123.45 rounds to
            // 123, giving 0.0123. A zero value makes Log10 negative infinity and the result NaN.
            double dblUnit = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(dblValue))) - nDigits + 1);
            // Math.Round rounds halves to the even neighbour by default, so 122.5 units become
            // 122.
            return Math.Round(dblValue / dblUnit) * dblUnit;
        }

        [Fact]
        public void TakeData_ResultsView_ShowsEachResultAndTheAverage_WithTheSetDigits()
        {
            Prepare(s => s.SignificantDigits = 3);
            using (var window = new MainWindow())
            {
                // The entry dialog is given the cartridge number C-7 and accepted.
                var seen = TakeData(window, entry => { Find<TextBox>(entry, "m_ctrlEntryBox").Text = "C-7"; return DialogAnswers.Press(entry, "OK"); });

                var results = window.Get<Results>("ResultList");
                var grid = (DataGridView)window.Get<ResultsView>("m_resultsView").Controls[0];
                var rows = grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToList();
                // Each concentration and then the average are scaled and rounded to 3 digits, so
                // the grid's text must parse back to exactly these values.
                var expected = results.Items.Select(r => r.concentration).Append(results.Average("Water")).Select(d => RoundToDigits(d * results.Scale("Water"), 3));
                Assert.Equal(new[] { "InformationEntryDialogBox: ", "NotesEntryDialog: " }, seen);
                // The rows are numbered 1 to 3, and the last row is labelled as the average.
                Assert.Equal(new[] { "1", "2", "3", CommonResources.Average }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                Assert.Equal(expected, rows.Select(double.Parse));
            }
        }

        [Fact]
        public void ConcentrationDisplay_ValueDeviationAndMaximum_ShowOnTwoLines()
        {
            using (var box = new ConcentrationDisplayBox())
            {
                // The test expects the value 2.5e-6 shown as 3 and the deviation 3e-7 as 0 on the
                // first line, and the maximum 4e-6 as 4 ppm on the second.
                box.SetValue(2.5e-6, 3e-7, 4e-6);

                Assert.True(box.Multiline);
                Assert.Equal(new[] { "3±0 ppm", "4 ppm" }, box.Lines);
            }
        }

        [Fact]
        public void IntegerValidation_RefusesANumberTooLargeForAnInt()
        {
            // 99999999999 is larger than Int32.MaxValue (2147483647), so it cannot parse as an
            // int.
            using (var box = new TextBox { Text = "99999999999" })
            using (var errorProvider = new ErrorProvider())
            {
                var e = new CancelEventArgs();

                // The message format is filled with the minimum and maximum, which gives "1 to
                // 1000".
                DataValidation.Integer(box, e, 1, 1000, "{0} to {1}", errorProvider);

                Assert.True(e.Cancel);
                Assert.Equal("1 to 1000", errorProvider.GetError(box));
            }
        }

        [Fact]
        public void EntryDialog_RefusesEmptyAndTooLongEntries_AndAcceptsAGoodOneWithItsMetadata()
        {
            Prepare();
            using (var window = new MainWindow())
            {
                var errors = new List<string>();
                TakeData(window, entry =>
                {
                    var box = Find<TextBox>(entry, "m_ctrlEntryBox");
                    // Reads the private error provider by reflection; if the field is renamed,
                    // GetField returns null and the test throws.
                    var errorProvider = (ErrorProvider)typeof(InformationEntryDialogBox).GetField("m_errorProvider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(entry);
                    // Tries a whitespace-only entry and one of 300 characters, each of which must
                    // be refused.
                    foreach (var strEntry in new[] { " ", new string('X', 300) })
                    {
                        box.Text = strEntry;
                        DialogAnswers.Press(entry, "OK");
                        // DialogResult stays None when the dialog refuses the entry and stays
                        // open.
                        errors.Add(errorProvider.GetError(box) + "|" + entry.DialogResult);
                    }
                    Find<Button>(entry, "m_buttonMetadataDropdown").PerformClick();
                    // Adds an operator entry to the metadata list, which the last assert expects
                    // to find on the sequence.
                    Find<MetadataListView>(entry, "m_lvMetadata").Add(new Metadata("operator", "ann", "", 0));
                    box.Text = "C-7";
                    return DialogAnswers.Press(entry, "OK");
                });

                Assert.Equal(new[] { CommonResources.EnterSerialNumber + "|None", "The serial number is too long.|None" }, errors);
                // The accepted entry is stored as the cartridge number, and its metadata goes onto
                // the spectral data sequence.
                Assert.Equal("C-7", window.Get<string>("m_strCartridgeNumber"));
                Assert.Contains(window.Get<Sequence>("m_spectralDataSequence").Metadata.Items, m => m.Key == "operator" && m.Value == "ann");
            }
        }
    }
}
