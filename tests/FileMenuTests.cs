/*
 * Drives the main window's File and Manuals features through its private controls, using helpers
 * that read fields (Get), click buttons or menu items (Click) and call methods (Call). Each test
 * first calls MainWindow.PrepareSettings and opens a window. TakeData then records a
 * three-spectrum measurement, which becomes the file to load, overlay, drop, print or export.
 * Dialogs the window opens are answered by the delegate given to DialogAnswers, and Answer is the
 * shared reply. Waits poll with MainWindow.WaitFor, and the command-line test starts the program
 * as a separate Mono process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using WelnoRio.RamanController;
using WelnoRio.Serialization.FileFormats;
using WelnoRio.Serialization.Reports;
using WelnoRio.UI.Charts;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.RamanController: the File menu of the main window (load, overlay, raw data, report),
    /// opening a measurement from the command line or by dropping it, and the Manuals menu, on
    /// measurements the window itself takes and saves.
    /// </summary>
    public class FileMenuTests
    {
        /// <summary>
        /// Flags for reading the private instance fields of dialog forms.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Answers the window's dialogs as a user does: the cartridge number "C1", the file name
        /// typed into a file dialog, OK otherwise.
        /// </summary>
        private static bool Answer(Form form, string strPath = null)
        {
            // The form is matched by type name, and its private entry box is filled by reflection,
            // so every measurement gets cartridge number "C1".
            if (form.GetType().Name == "InformationEntryDialogBox")
                ((TextBox)form.GetType().GetField("m_ctrlEntryBox", Private).GetValue(form)).Text = "C1";
            // With a path, a file dialog gets that file chosen. Any other form, or no path, falls
            // back to pressing OK. The result is true when one of the two succeeded.
            return (strPath != null && DialogAnswers.ChooseFile(form, strPath)) || DialogAnswers.Press(form, "OK");
        }

        /// <summary>
        /// Takes three spectra with the window's Take Data and returns the sequence file it saves
        /// (the report beside it is written last).
        /// </summary>
        private static string TakeData(MainWindow window)
        {
            string strData = window.Get<string>("m_strUserDataPath");
            // Created first, because Directory.GetFiles throws on a folder that does not exist.
            Directory.CreateDirectory(strData);
            // Snapshot of the existing files: only files that appear later belong to this
            // measurement.
            var before = Directory.GetFiles(strData, "*", SearchOption.AllDirectories);
            using (new DialogAnswers(form => Answer(form)))
            {
                window.Click("m_buttonTakeData");
                // Waits up to 60000 ms for a new PDF and for Take Data to be enabled again. The
                // report is written last, so the sequence XML already exists by then.
                Assert.True(MainWindow.WaitFor(() => Directory.GetFiles(strData, "*.pdf", SearchOption.AllDirectories).Except(before).Any()
                    && window.Get<Button>("m_buttonTakeData").Enabled, 60000));
            }
            // Single fails if the measurement saved no XML, or more than one.
            return Directory.GetFiles(strData, "*.xml", SearchOption.AllDirectories).Except(before).Single();
        }

        private static Results Results(MainWindow window) => window.Get<Results>("ResultList");

        [Fact]
        public void Load_SequenceSpcAndReport_ReplaysTheSpectraThroughTheAnalyte()
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                string strFile = TakeData(window);
                // The average Water result of the measurement just taken. Loading the saved
                // sequence and the report must reproduce it.
                double dblMeasured = Results(window).Average("Water");
                // No menu of the window writes SPC: the program's own writer makes one from the sequence.
                var seq = Sequence.Deserialize(strFile);
                string strSpc = Path.ChangeExtension(strFile, BaseResources.SpcFileExtension);
                // GramsSpc.Save takes the sequence by ref.
                GramsSpc.Save(strSpc, ref seq);
                var label = window.Get<ToolStripStatusLabel>("toolStripFileLabel");

                // The same measurement opened three ways: as its sequence XML, as SPC, and as its
                // report.
                foreach (var strOpen in new[] { strFile, strSpc, Path.ChangeExtension(strFile, BaseResources.ReportFileExtension) })
                {
                    // Clearing the label lets the wait below tell that a new load has finished.
                    label.Text = "";
                    using (new DialogAnswers(form => Answer(form, strOpen)))
                    {
                        window.Click("loadToolStripMenuItem");
                        // strOpen is the failure message, so a failed wait names the file that did
                        // not load.
                        Assert.True(MainWindow.WaitFor(() => label.Text != ""), strOpen);
                    }
                    Assert.Contains(Path.GetFileNameWithoutExtension(strFile), label.Text);
                    Assert.Equal(3, Results(window).Items.Count);
                    Assert.Contains("** Average (ppm):", window.Get<RichTextBox>("m_ctrlNotes").Text);
                    // SPC holds the spectra without their background, so only the others give the measured value.
                    if (strOpen != strSpc)
                        Assert.Equal(dblMeasured, Results(window).Average("Water"), 6);
                }
            }
        }

        [Fact]
        public void CommandLineArgument_OpensTheSequenceAndCopiesItsResults()
        {
            MainWindow.PrepareSettings();
            string strFile, strAverage;
            using (var window = new MainWindow())
            {
                strFile = TakeData(window);
                // The last notes line that starts with "Water: ", i.e. the result line written
                // under the average header.
                strAverage = window.Get<RichTextBox>("m_ctrlNotes").Lines.Last(l => l.StartsWith("Water: "));
            }

            // The program puts the opened file's notes (with the results) on the clipboard.
            Clipboard.SetText("-");
            // Runs the program under Mono from the test assembly's folder, with the saved file as
            // its only argument. Both paths are quoted in case they contain spaces.
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(Path.GetDirectoryName(typeof(FileMenuTests).Assembly.Location), "WelnoRio.RamanController.exe")}\" \"{strFile}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var program = Process.Start(info))
            {
                try
                {
                    // Waits up to 60000 ms for the average header followed, on the next line, by
                    // the same Water line the window showed.
                    Assert.True(MainWindow.WaitFor(() => Clipboard.GetText().Contains("** Average (ppm):" + Environment.NewLine + strAverage), 60000));
                }
                finally
                {
                    // The program keeps running once it has opened the file, so it is killed
                    // unless it has already exited.
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }

        [Fact]
        public void DropSavedSequenceOnWindow_OpensItAsData()
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                string strFile = TakeData(window);
                var label = window.Get<ToolStripStatusLabel>("toolStripFileLabel");
                label.Text = "";

                // Calls the window's drop handler directly with a FileDrop of the saved file. The
                // DragEventArgs carry key state 0, position (0, 0), and All as both allowed and
                // chosen effect.
                window.Call("OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { strFile }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All));

                Assert.Contains(Path.GetFileNameWithoutExtension(strFile), label.Text);
                Assert.Equal(3, Results(window).Items.Count);
                // The rows of the measurement taken before are gone: three spectra and the average.
                var grid = (DataGridView)window.Get<WelnoRio.UI.ResultsView>("m_resultsView").Controls[0];
                Assert.Equal(new object[] { "1", "2", "3", "average" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                Assert.Equal("Water", window.Get<Analyte>("m_anCurrentAnalyte").Name);
            }
        }

        [Fact]
        public void Overlay_AddsAButtonWhoseMenuDeletesIt_AndANewOneGetsAFreeName()
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                string strFile = TakeData(window);
                var strip = window.Get<ToolStrip>("toolSpectraStrip");
                var chart = window.Get<RamanSpectrumChart>("chartSpectrum");
                // Number of strip items before any overlay. The first overlay button lands at this
                // index.
                int nItems = strip.Items.Count;
                // Each overlay loads the saved file again and waits until the strip has gained an
                // item.
                void Overlay()
                {
                    int nBefore = strip.Items.Count;
                    using (new DialogAnswers(form => Answer(form, strFile)))
                    {
                        window.Click("overlayToolStripMenuItem");
                        Assert.True(MainWindow.WaitFor(() => strip.Items.Count > nBefore));
                    }
                }

                Overlay();
                Overlay();
                var button = strip.Items[nItems];
                // One series per spectrum, each named with the button's text and an underscore,
                // for the three spectra of the measurement.
                Assert.Equal(3, chart.Series.Count(s => s.Name.StartsWith(button.Text + "_")));
                // The tooltip shows the cartridge number that Answer typed.
                Assert.Equal("C1", button.ToolTipText);

                // Clicking the overlay button shows its context menu.
                button.PerformClick();
                // Mono keeps every tool strip, the shown context menus among them, in this list.
                var strips = (System.Collections.Generic.List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                // Single fails unless exactly one overlay menu is visible.
                var menu = strips.Select(w => w.Target).OfType<OverlayContextMenuStrip>().Single(m => m.Visible);
                Assert.Equal(button.Text, menu.m_strName);
                // The first menu item deletes the overlay. Pump(100) lets the window handle the
                // events this queues.
                menu.Items[0].PerformClick();
                MainWindow.Pump(100);

                // One overlay button is left, the second one.
                Assert.Equal(nItems + 1, strip.Items.Count);
                Assert.DoesNotContain(chart.Series, s => s.Name.StartsWith(button.Text + "_"));

                // Added after the delete, the overlay takes a name the one left does not hold.
                Overlay();
                // The names of the overlay buttons, the one left and the new one. They must all
                // differ, and each must still name three series.
                var names = strip.Items.Cast<ToolStripItem>().Skip(nItems).Select(i => i.Text).ToList();
                Assert.Equal(names.Distinct(), names);
                Assert.All(names, name => Assert.Equal(3, chart.Series.Count(s => s.Name.StartsWith(name + "_"))));
            }
        }

        [Fact]
        public void SaveRawData_WritesTheSequenceCsvToTheDesktop()
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                var seq = Sequence.Deserialize(TakeData(window));
                // The Desktop folder of the user's home.
                string strCsv = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "rawdata.csv");
                // Created and cleared first: the folder may not exist on a test machine, and an
                // old rawdata.csv must not pass for a new one.
                Directory.CreateDirectory(Path.GetDirectoryName(strCsv));
                File.Delete(strCsv);

                // Every dialog gets OK. The messages shown are collected in answers.Messages.
                using (var answers = new DialogAnswers(form => DialogAnswers.Press(form, "OK")))
                {
                    window.Click("saveRawDataToolStripMenuItem");
                    Assert.True(MainWindow.WaitFor(() => answers.Messages.Any()));
                    Assert.Equal("Saved to the desktop as rawdata.csv", answers.Messages.Single());
                }
                var lines = File.ReadAllLines(strCsv);
                // A header line, then one line per wavenumber.
                Assert.Equal(seq.m_nWavenumbers.Count + 1, lines.Length);
                // Three header columns contain " data (200ms)".
                Assert.Equal(3, lines[0].Split(',').Count(c => c.Contains(" data (200ms)")));
                // Field 6 of the first data row must equal the first point of the third spectrum.
                // It is parsed with the invariant culture.
                Assert.Equal(seq.m_spectraData[2].m_sData[0], double.Parse(lines[1].Split(',')[6], System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public void Print_WritesTheReportOfTheMeasurement()
        {
            MainWindow.PrepareSettings();
            using (var window = new MainWindow())
            {
                var seq = Sequence.Deserialize(TakeData(window));
                string strReport = Path.Combine(BaseTests.NewScratchFolder(), "report.pdf");
                Sequence printed = null;

                using (new DialogAnswers(form => Answer(form, strReport)))
                {
                    window.Click("printToolStripMenuItem");
                    // The report is written in the background: read it once it is complete.
                    Assert.True(MainWindow.WaitFor(() =>
                    {
                        // Reading fails while the file is still being written, so errors are
                        // ignored and the read is repeated until it returns a sequence.
                        try { printed = Report.GetSequence(strReport); } catch (Exception) { }
                        return printed != null;
                    }));
                }
                Assert.Equal("C1", printed.m_strCartridgeNum);
                // The report carries the measured points of every spectrum, in order.
                Assert.Equal(seq.m_spectraData.Select(s => s.m_sData), printed.m_spectraData.Select(s => s.m_sData));
            }
        }
    }
}
