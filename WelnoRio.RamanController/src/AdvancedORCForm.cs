/*
 * Acquisition, saving and file handling for the advanced controller window, built on
 * BaseControllerForm's shared state (CurrentSpectrometer, m_spectralDataSequence, ResultList,
 * NumberSpectraToTake). The constructor passes the designer controls to base-class properties, and
 * Load applies permissions, the database connection, the context menu, the command line and the
 * updater timer. A manual run (buttonTakeData_Click) or an automated run (Ctrl+D reading
 * automation.xml) checks calibration, sets the integration time, clears the sequence and results,
 * estimates the run time for the progress timer and starts the spectrometer loop. Each acquisition
 * appends its data and counts NumberSpectraToTake down until it reaches zero; then the results are
 * finalized and saved. SaveData writes the sequence to disk and, by choice, to the database, a PDF
 * report and a CSV file; the other handlers manage overlays, reference spectra, library matching
 * and printing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using log4net;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Analysis.LibraryAnalysis;
using WelnoRio.Base;
using WelnoRio.Communications.Database;
using WelnoRio.Communications.Updater;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using WelnoRio.RamanController.Resources;
using WelnoRio.Serialization;
using WelnoRio.Serialization.Application;
using WelnoRio.Serialization.FileFormats;
using WelnoRio.Serialization.Reports;
using WelnoRio.Spectrometers;
using WelnoRio.Spectrometers.Serialization;
using WelnoRio.UI;
using WelnoRio.UI.Charts;
using CommonResources = WelnoRio.UI.CommonResources;

namespace WelnoRio.RamanController {

    public partial class AdvancedORCForm : BaseControllerForm {
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays null until InitializeDatabase reads database.xml; AutomatedSaveData and
        /// WriteDataToDatabase both do nothing when it is null.
        /// </summary>
        protected MySqlSerialization m_dbSerialization = null;
        protected DatabaseServer m_dbServer = null;

        /// <summary>
        /// Created and started in Load before the status label and the ten-minute timer read its
        /// Status and UpdateAvailable.
        /// </summary>
        private Updater m_update = null;
        /// <summary>
        /// Added to the right end of the status strip in Load; M_timerUpdaterStatus_Elapsed
        /// refreshes its text from the updater status on each tick.
        /// </summary>
        private ToolStripLabel m_tsmiClickOnceStatus;

        /// <summary>
        /// Runs an unattended acquisition from automation.xml in the application settings folder
        /// and returns false whenever it stops before acquiring: no file, a file that deserializes
        /// to null, an analyte that fails to load, an invalid calibration, an integration time the
        /// spectrometer rejects, or any exception thrown outside the inner try. Once the
        /// spectrometer loop has been awaited it returns true, even if that loop failed; a failure
        /// then shows only as a negative NumberSpectraToTake.
        /// </summary>
        protected async Task<bool> AutomatedOperation() {

            string strAutomationFilename = Path.Combine(BaseApplicationSettings.ApplicationSettingsPath, "automation.xml");

            if (!File.Exists(strAutomationFilename)) {
                return false;
            }

            try {
                var aop = XmlFileSerialization.Deserialize<AutomatedOrcOperation>(strAutomationFilename);

                // A file that deserializes to null is overwritten with a template holding only the
                // analyte path, so the user has a file to fill in; no run happens on this call.
                if (aop == null) {
                    aop = new AutomatedOrcOperation() {
                        AnalyteFilename = Path.Combine(BaseApplicationSettings.AnalytesPath, "Amine-MEA (LPM) 1.1.0.xml")
                    };
                    XmlFileSerialization.Serialize<AutomatedOrcOperation>(aop, strAutomationFilename);

                    return false;
                }

                // The analyte named in the file is loaded; a null result ends the operation before
                // any UI state changes.
                var anNext = Analyte.Load(aop.AnalyteFilename);

                if (anNext == null) {
                    return false;
                }

                // SetCurrentAnalyte also pushes the analyte into the target combo box and the
                // results view, so the steps below that use m_anCurrentAnalyte depend on it having
                // run.
                SetCurrentAnalyte(anNext);

                m_cbTestType.Text = aop.TestType;
                m_ctrlKnownConcentration.Text = aop.Concentration;

                // Calibration is checked before the display or sequence is cleared, so a rejected
                // run leaves the previous data on screen.
                if (!CurrentSpectrometer.IsCalibrationValid()) {
                    log.Error(Messages.Error(CommonResources.InvalidCalibration));
                    return false;
                }

                // The run name becomes the cartridge number that AutomatedSaveData writes into
                // both the notes and the sequence.
                m_strCartridgeNumber = aop.RunName;

                // SetIntegrationTime uses 100 ms when the text box does not parse and returns
                // whatever SetupDataCollection reports.
                if (!SetIntegrationTime(out int nIntTime)) {
                    return false;
                }

                // The buttons are disabled before the old data is cleared, so a second run cannot
                // start while this one is being set up.
                DisableSpectrometerButtons();
                DisplayAllSpectra(false);
                chartSpectrum.ShowReferenceSpectrum(false);
                CtrlNotes.Clear();
                m_resultsView.ClearRows();
                // A fresh sequence from the spectrometer replaces the old one, and ResultList is
                // cleared, so results from an earlier run cannot mix with this one.
                m_spectralDataSequence = CurrentSpectrometer.GetCleanSequence(m_spectralDataSequence);
                ResultList.Clear();

                if (m_anCurrentAnalyte != null) {
                    CtrlNotes.Text = string.Format(CommonResources.AnalysisSetupTitle + Environment.NewLine, m_anCurrentAnalyte.Name);
                    // The analyte's version metadata goes into the sequence so the saved record
                    // names the analyte version used.
                    m_spectralDataSequence.Metadata.Add(m_anCurrentAnalyte.GetVersionMetadata());
                }

                // TryParse writes 0 when it fails, so the fallback of 1 covers empty or
                // non-numeric text.
                if (!int.TryParse(m_ctrlSpectraCount.Text, out NumberSpectraToTake)) {
                    NumberSpectraToTake = 1;
                }

                // NumberSpectraToTake counts down during the run, so the starting count is kept
                // for the time estimate and for the progress code in the base class.
                m_nStartingSpectraToTake = NumberSpectraToTake;

                toolStripProgressBar.Value = 0;

                m_nEstimatedMilliseconds = 0;

                // Background time is one integration per run when OneBackgroundScan is set,
                // otherwise one per spectrum. Example: 200 ms and 5 spectra with a background
                // before each spectrum give 200 × 5 = 1000 ms here.
                if (TakeBackgroundSpectrum) {
                    int nFactor = m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan ? 1 : m_nStartingSpectraToTake;
                    m_nEstimatedMilliseconds = nIntTime * nFactor;
                }

                // Unlike the manual run, the automated run always estimates with zero delay
                // between spectra. Continuing the example, 1000 + 5 × 200 + 4 × 0 = 2000 ms.
                int nDelayTime = 0;
                m_nEstimatedMilliseconds += m_nStartingSpectraToTake * nIntTime + (m_nStartingSpectraToTake - 1) * nDelayTime;

                // The timer ticks into the base m_timerProgress_Tick; its 1000 ms interval is set
                // in the designer.
                m_timerProgress.Start();

                // Each run gets a new token source; the acquisition loop checks it after every
                // acquisition to decide whether to stop.
                SpectrometerCancellationTokenSource = new CancellationTokenSource();
                try {
                    await StartAutomatedDataSpectrometerAsync();
                }
                catch (Exception ex) {
                    // An exception that escapes the loop is logged and marked with -1, and the
                    // method still returns true below.
                    log.Error("TakeData " + ex.Message);
                    NumberSpectraToTake = -1;
                }

                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Does one acquisition per call and calls itself again while more spectra are needed, so a
        /// run of N spectra nests N calls. A failed acquisition logs the error, sets
        /// NumberSpectraToTake to -2, resets the UI and returns false without touching the
        /// sequence.
        /// </summary>
        protected virtual async Task<bool> StartAutomatedDataSpectrometerAsync() {
            try {
                await CurrentSpectrometer.RunSpectrometerTask(ReportProgress, SpectrometerCancellationTokenSource, TakeBackgroundSpectrum);
            }
            catch (Exception ex) {
                log.Error("StartAutomatedDataSpectrometerAsync " + ex.Message);
                NumberSpectraToTake = -2;
                ResetSpectrometerUI();
                return false;
            }
            // This runs only after a successful acquisition, so the spectrometer's data is
            // appended before the count is checked.
            CurrentSpectrometer.AddDataToSequence(m_spectralDataSequence);
            // NumberSpectraToTake doubles as a status flag: positive means more to take, zero
            // means done, negative means failed.
            NumberSpectraToTake--;

            // The display is updated with the count of spectra in the sequence, which is the
            // spectrum just added.
            UpdateDisplayWithData(m_spectralDataSequence.m_spectraData.Count());

            // Cancellation is checked first, so a cancelled run stops even in continuous mode and
            // skips result processing and saving.
            if (SpectrometerCancellationTokenSource.IsCancellationRequested) {
                ResetSpectrometerUI();
            }
            else if (CbContinuous.Checked || NumberSpectraToTake > 0) {
                // After the first pass a background is taken again before each spectrum only when
                // the analyte does not ask for a single background scan.
                TakeBackgroundSpectrum = !m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan;
                // The progress display is reset to 0 before the next acquisition starts.
                ReportProgress(0);
                try {
                    await StartAutomatedDataSpectrometerAsync();
                }
                catch {
                    // A failure in a nested call is marked with -1 here, which overrides the -2
                    // that the failing call set.
                    NumberSpectraToTake = -1;
                }
            }
            else if (NumberSpectraToTake == 0) {
                // The count reached exactly zero: the results are finalized, and the override adds
                // the final row to the results view.
                ProcessResultsList();

                // Cancellation is checked again so a run cancelled during processing is not
                // written to the database.
                if (!SpectrometerCancellationTokenSource.IsCancellationRequested) {
                    await AutomatedSaveData();
                }

                ResetSpectrometerUI();
            }
            else {
                ResetSpectrometerUI();
            }

            return true;
        }

        /// <summary>
        /// Saves an automated run to the database only; no file, report or CSV is written. It reads
        /// the first spectrum's integration time, so the sequence must hold at least one spectrum,
        /// and it dereferences the current analyte for its version.
        /// </summary>
        public async Task<bool> AutomatedSaveData() {

            List<string> Notes = new List<string> {
                string.Format("Collected with ORC version {0} on OT2 with {1}", Application.ProductVersion, CurrentSpectrometer),
                string.Format("Exposure Time: {0} ms", m_spectralDataSequence.m_spectraData[0].m_nIntegrationTime),
                ("Notes: " + string.Join(Environment.NewLine, CtrlNotes.Text.Split('\n'))),
                ("Cartridge: " + m_strCartridgeNumber),
                ("Version: " + m_anCurrentAnalyte.Version)
            };

            // Test type, target, known concentration, cartridge number and program version are
            // copied from the UI onto the sequence before serialization.
            m_spectralDataSequence.m_strTestType = m_cbTestType.Text;
            m_spectralDataSequence.m_strTarget = m_cbTarget.Text;
            m_spectralDataSequence.m_strKnownConc = m_ctrlKnownConcentration.Text;
            m_spectralDataSequence.m_strCartridgeNum = m_strCartridgeNumber;
            m_spectralDataSequence.m_strOrcRev = Application.ProductVersion;
            m_spectralDataSequence.Metadata += m_userMetadata.DeepCopy();
            m_spectralDataSequence.m_strNotes = string.Join(Environment.NewLine, Notes);

            // The database write runs on the thread pool so the UI thread is not blocked; the
            // null-conditional call makes this a no-op when no database was set up.
            await Task.Run(() => { return m_dbSerialization?.Serialize(m_spectralDataSequence.DeepCopy()); });

            return true;
        }

        /// <summary>
        /// Maps each context-menu routine label to whether it is on. The click handler looks
        /// entries up by menu item text, so the item text and the key must match exactly.
        /// </summary>
        protected Dictionary<string, bool> m_dictAnalysisRoutines = new Dictionary<string, bool>();

        /// <summary>
        /// Filled from InformationEntryDialogBox on each manual run, merged into the sequence on
        /// save, and searched for the user scaling factor tag when a run starts.
        /// </summary>
        protected SequenceMetadata m_userMetadata = new SequenceMetadata();


        // Timer to check for updates
        private System.Timers.Timer m_timerUpdaterStatus = new System.Timers.Timer();

        /// <summary>
        /// InitializeComponent must run before SetUIMembers, which hands the controls it creates to
        /// the base class. The spectrometer list is read from the spectrometer data file, or
        /// created when the file cannot be read.
        /// </summary>
        public AdvancedORCForm(ApplicationSettings appSettings) {
            InitializeComponent();
            SetUIMembers();

            m_spectrometerList = SpectrometerList.DeserializeOrCreate(S_strSpectrometerDataFile);

            KeyPreview = true;
            OrcApplicationSettings = appSettings;
        }

        /// <summary>
        /// The base class works only through these properties, so a designer control that is
        /// renamed or replaced must also be reassigned here, or base-class code will use a stale or
        /// null control.
        /// </summary>
        public void SetUIMembers() {
            SpectrumChart = chartSpectrum;
            SpectrometerControlGroupBox = groupBox1;
            CtrlIntegrationTime = m_ctrlIntTime;
            CbContinuous = m_cbContinuous;
            CbTakeBackground = m_cbTakeBackground;
            CtrlSpectraCount = m_ctrlSpectraCount;
            UdSequenceCount = m_udSequenceCount;
            CtrlNotes = m_ctrlNotes;
            ButtonAbort = buttonAbort;
            ButtonTakeData = m_buttonTakeData;
            ButtonFocus = m_buttonFocus;
            FolderBrowserDialogMember = folderBrowserDialog1;
            ErrorProviderMember = errorProvider;
            ToolTips = toolTips;
            StatusStrip = statusStrip;
            ToolStripProgressBar = toolStripProgressBar;
            ToolStripStatusLabel = toolStripStatusLabel;
            ToolStripFileLabel = toolStripFileLabel;
            TimerProgress = m_timerProgress;
            MenuContaminant = contaminantToolStripMenuItem;
        }

        /// <summary>
        /// The order here matters: InitializeDatabase sets whether the data group is visible, and
        /// DisplayAdvancedSpectrometerAndDataControls reads that to lay out the group boxes, so the
        /// database step must come first.
        /// </summary>
        private void AdvancedORCForm_Load(object sender, EventArgs e) {

            log.Info("WelnoRio Raman Controller " + Application.ProductVersion + " started");


            CommonFormLoad();
            InitializeDatabase();

            // Permissions form a bit mask; a non-zero result after masking with the library bit
            // shows the Library menu.
            byte canAccessLibrary = (byte)(OrcApplicationSettings.Permissions & BaseApplicationSettings.MaskLibrary);
            libraryToolStripMenuItem.Visible = (canAccessLibrary != 0);

            byte canAccessAdvancedORC = (byte)(OrcApplicationSettings.Permissions & BaseApplicationSettings.MaskAdvancedORC);
            buildCurveToolStripMenuItem.Visible = (canAccessAdvancedORC != 0);

            DisplayAdvancedSpectrometerAndDataControls();

            ConfigureContextMenu();

            // A data file passed on the command line is opened once the context menu and analysis
            // routines exist.
            ProcessCommandLine();

            chartSpectrum.EnableDoubleClick = false;
            chartSpectrum.ConfigureLegend(Color.Black);

            // Start updates
#pragma warning disable CS0618
            m_update = new Updater();
#pragma warning restore CS0618
            // The updater starts before its Status is read for the status label just below.
            m_update.Start();

            m_tsmiClickOnceStatus = new ToolStripLabel(m_update.Status) { Alignment = ToolStripItemAlignment.Right };
            statusStrip.Items.Add(m_tsmiClickOnceStatus);

            m_timerUpdaterStatus.Interval = 600000d; // Ten minutes
            // With SynchronizingObject set to the form, Elapsed is raised on the UI thread, so the
            // handler can change the status strip and menu directly.
            m_timerUpdaterStatus.SynchronizingObject = this;
            m_timerUpdaterStatus.Elapsed += M_timerUpdaterStatus_Elapsed;

            m_timerUpdaterStatus.Start();

            // The results view gets the significant-digit setting before any results are added.
            m_resultsView.SetSignificantDigits(OrcApplicationSettings.SignificantDigits);

            UpdateDisplayForFocusableSpectrometers();

            log.Info("Spectrometer: " + (CurrentSpectrometer?.SerialNumber ?? "Not Found"));
            // The size is logged before the form is set to its maximum size on the next line.
            log.Info($"Screen size: {Width}x{Height}");

            Size = MaximumSize;
        }

        private void UpdateDisplayForFocusableSpectrometers() {
            // Enabled only when the spectrometer supports focusing; a null spectrometer fails the
            // type test and leaves the button disabled.
            ButtonFocus.Enabled = CurrentSpectrometer is IFocusableSpectrometer;
        }

        /// <summary>
        /// Arranges the panel for the permission and database combination. With the advanced group
        /// shown and the data group hidden, the advanced group moves to the data group's position
        /// and widens to keep its right edge. Example: at X = 300 with width 200 (right edge 500),
        /// moving to X = 100 gives width 400.
        /// </summary>
        private void DisplayAdvancedSpectrometerAndDataControls() {
            byte canAccessAdvancedORC = (byte)(OrcApplicationSettings.Permissions & BaseApplicationSettings.MaskAdvancedORC);
            m_gbAdvancedSpectrometerControls.Visible = (canAccessAdvancedORC != 0);

            if (m_gbAdvancedSpectrometerControls.Visible && !m_gbData.Visible) {
                int nRightEdge = m_gbAdvancedSpectrometerControls.Location.X + m_gbAdvancedSpectrometerControls.Width;
                m_gbAdvancedSpectrometerControls.Location = m_gbData.Location;
                m_gbAdvancedSpectrometerControls.Width = nRightEdge - m_gbAdvancedSpectrometerControls.Location.X;
            }

            // With both groups hidden, the spectrometer group box grows by the advanced group's
            // height, and the focus and take-data buttons are enlarged to fill the space.
            if (!m_gbAdvancedSpectrometerControls.Visible && !m_gbData.Visible) {
                int nRightEdge = m_ctrlIntTime.Location.X + m_ctrlIntTime.Width;

                SpectrometerControlGroupBox.Height += m_gbAdvancedSpectrometerControls.Height;

                // The focus button moves down 5 px and is stretched to the bottom of the abort
                // button and the right edge of the integration-time box.
                m_buttonFocus.Location = new Point(m_buttonFocus.Location.X, m_buttonFocus.Location.Y + 5);
                m_buttonFocus.Height = buttonAbort.Location.Y + buttonAbort.Height - m_buttonFocus.Location.Y;
                m_buttonFocus.Width = nRightEdge - m_buttonFocus.Location.X;

                // The take-data button sits 5 px below the focus button, spans to the abort
                // button's right edge and matches the focus button's height.
                m_buttonTakeData.Location = new Point(m_buttonTakeData.Location.X, m_buttonFocus.Location.Y + m_buttonFocus.Height + 5);
                m_buttonTakeData.Width = buttonAbort.Location.X + buttonAbort.Width - m_buttonTakeData.Location.X;
                m_buttonTakeData.Height = m_buttonFocus.Height;

            }
        }

        /// <summary>
        /// Element 0 of the argument array is the program path, so element 1 is the first real
        /// argument. It is opened only when its extension string equals the XML extension resource
        /// exactly.
        /// </summary>
        private void ProcessCommandLine() {
            string[] cmdLine = Environment.GetCommandLineArgs();
            if (cmdLine.Count() > 1 && Path.GetExtension(cmdLine[1]) == BaseResources.XmlFileExtension) {
                OpenFile(cmdLine[1], "");
            }
        }

        /// <summary>
        /// Runs every ten minutes on the UI thread. It refreshes the updater label, then adds or
        /// removes an About submenu item keyed by the localized update text. The ContainsKey checks
        /// keep later ticks from adding a second copy or removing an item that is not there.
        /// </summary>
        private void M_timerUpdaterStatus_Elapsed(object sender, ElapsedEventArgs e) {
            if (statusStrip.Items.Contains(m_tsmiClickOnceStatus)) {
                statusStrip.Items[statusStrip.Items.IndexOf(m_tsmiClickOnceStatus)].Text = m_update.Status;
            }

            var key = AdvancedOrc_CommonResources.Update;

            if (m_update.UpdateAvailable) {
                if (!aboutToolStripMenuItem.DropDownItems.ContainsKey(key)) {
                    aboutToolStripMenuItem.DropDownItems.Add(new ToolStripMenuItem(key) { Name = key });
                }
            }
            else {
                if (aboutToolStripMenuItem.DropDownItems.ContainsKey(key)) {
                    aboutToolStripMenuItem.DropDownItems.RemoveByKey(key);
                }
            }
        }

        /// <summary>
        /// Hides the data group and clears m_dbTestFlag first, so a disabled database, a missing
        /// permission, an unreadable database.xml or a failed connection all leave the group hidden
        /// and the notes dialog without a database option. The settings dialog calls this again,
        /// which is why the reset comes first.
        /// </summary>
        private void InitializeDatabase() {
            m_gbData.Visible = m_dbTestFlag = false;

            if (!OrcApplicationSettings.EnableDatabase) {
                return;
            }

            if (OrcApplicationSettings.Allowed(BaseApplicationSettings.MaskDatabase)) {
                // Setup database
                var strDbSettingsPath = Path.Combine(Path.GetDirectoryName(BaseApplicationSettings.ApplicationSettingsFile), "database.xml");
                m_dbServer = XmlFileSerialization.Deserialize<DatabaseServer>(strDbSettingsPath);

                if (m_dbServer == null)
                    return;

                m_dbSerialization = new MySqlSerialization(m_dbServer);
                // The data group appears, and the database save option is offered, only when a
                // test connection succeeds.
                m_dbTestFlag = m_gbData.Visible = m_dbSerialization?.ConnectionAvailable() ?? false;
            }
        }

        protected override bool LoadAndConfigureSpectrometer() {
            return base.LoadAndConfigureSpectrometer();
        }

        /// <summary>
        /// Writes the whole sequence as CSV to the desktop under a fixed file name, and confirms
        /// only when something was written; with no data the menu item does nothing.
        /// </summary>
        private void saveRawDatatoolStripMenuItem_Click(object sender, EventArgs e) {
            var strRawFilename = AdvancedOrc_CommonResources.RawDataCsvFileName;

            string outputFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), strRawFilename);

            if (m_spectralDataSequence != null && m_spectralDataSequence.Count > 0) {
                m_spectralDataSequence.SerializeCsv(outputFilePath);
                MessageBox.Show(string.Format(AdvancedOrc_CommonResources.SavedToDesktopAs, strRawFilename));
            }
        }

        /// <summary>
        /// Writes the sequence in SPC format to a file named "data" on the desktop. The sequence is
        /// passed by reference, so Save may replace the form's sequence object.
        /// </summary>
        private void gRAMSSPCToolStripMenuItem_Click(object sender, EventArgs e) {
            var strSpcFilename = "data" + BaseResources.SpcFileExtension;
            string outputFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), strSpcFilename);

            GramsSpc.Save(outputFilePath, ref m_spectralDataSequence);

            MessageBox.Show(string.Format(AdvancedOrc_CommonResources.SavedToDesktopAs, strSpcFilename));
        }

        /// <summary>
        /// The results rows are cleared before the base loads a file, so the loaded file's results
        /// do not add to the old rows.
        /// </summary>
        protected override void loadToolStripMenuItem_Click(object sender, EventArgs e) {
            m_resultsView.ClearRows();
            base.loadToolStripMenuItem_Click(sender, e);
        }

        protected override void exitToolStripMenuItem_Click(object sender, EventArgs e) {
            base.exitToolStripMenuItem_Click(sender, e);
        }

        private void buildCurveToolStripMenuItem_Click(object sender, EventArgs e) {
            // The folder of the last opened measurement, else the data folder the measurements are saved in.
            using (AnalyteCalibrationDialog curveDlg = new AnalyteCalibrationDialog(m_strCurrentDataPath ?? m_strUserDataPath)) {
                curveDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Loads a saved sequence as an overlay. It is background-subtracted in its own filter set,
        /// drawn in white, and given a toolbar button that opens its delete menu. Cancelling the
        /// dialog or loading a file that deserializes to null adds nothing.
        /// </summary>
        private void overlayToolStripMenuItem_Click(object sender, EventArgs e) {
            string strFilename = string.Empty;

            using (OpenFileDialog od = new OpenFileDialog()) {
                od.Filter = BaseResources.WelnoRioXMLFileFilter;
                od.InitialDirectory = m_strCurrentDataPath;

                if (od.ShowDialog() == DialogResult.OK) {
                    strFilename = od.FileName;
                    var seq = Sequence.Deserialize(strFilename);
                    if (seq == null) {
                        return;
                    }

                    SpectralFilterSet set = new SpectralFilterSet(seq);

                    set.Add(new BackgroundSubtractionFilter());

                    // Process(null) runs the filters on the sequence the set was built with, and
                    // set.output holds the subtracted result.
                    set.Process(null);

                    // The legend label is at most the first 20 characters of the cartridge number;
                    // a 25-character number is cut to 20, and shorter ones are used whole.
                    var strLabel = seq.m_strCartridgeNum.Substring(0, Math.Min(seq.m_strCartridgeNum.Length, 20));

                    chartSpectrum.AddSequence(set.output, Color.White);
                    chartSpectrum.Series.Last().LegendText = strLabel;

                    Image img = null;
                    // A saved spectrum image beside the data file, when one exists, becomes the
                    // overlay button's icon.
                    var imageSaveFilepath = Path.Combine(Path.GetDirectoryName(strFilename), AdvancedOrc_CommonResources.SavedSpectrumFileNamePng);

                    if (File.Exists(imageSaveFilepath)) {
                        img = Image.FromFile(imageSaveFilepath);
                    }

                    // The button text is the new series' display name with trailing underscores
                    // removed. The remove handler adds "_" back to this text to find the series,
                    // so this trim and that suffix must stay in step.
                    var tsmi = new ToolStripButton(chartSpectrum.SeriesData.Last().DisplayName.TrimEnd(new char[] { '_' }), img, toolStripOverlayButton_Click) {
                        TextAlign = ContentAlignment.MiddleLeft,
                        ImageAlign = ContentAlignment.MiddleLeft,
                        ToolTipText = strLabel
                    };

                    // A right click opens the same delete menu that a left click opens through the
                    // Click handler.
                    tsmi.MouseDown += toolStripOverlayButton_MouseDown;

                    toolSpectraStrip.Items.Add(tsmi);
                }
            }

        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e) {
            // The About box shows the executing assembly's version after the localized "Version"
            // word.
            using (AdvancedORCAboutBox aboutDlg = new AdvancedORCAboutBox(string.Format("{0} {1}", CommonResources.Version, Assembly.GetExecutingAssembly().GetName().Version))) {
                aboutDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Refuses to open while the spectrometer is running. On OK it replaces the settings, sets
        /// up the database again, takes the spectrometer from the new settings, reloads it and
        /// resets the chart's wavenumber range. Whether the dialog returned OK or not, the
        /// spectrometer is then initialized if needed and the take-data button restored, except for
        /// file-based spectrometers, which return before the buttons are enabled.
        /// </summary>
        private void settingsToolStripMenuItem_Click(object sender, EventArgs e) {
            if (CurrentSpectrometer.m_bIsRunning) {
                MessageBox.Show(Messages.Error(CommonResources.CancelActiveSpectrometer));
                return;
            }

            using (ORCSettingsDialog settingsDlg = new ORCSettingsDialog(OrcApplicationSettings)) {
                log.Info("Loading the settings dialog");
                if (settingsDlg.ShowDialog() == DialogResult.OK) {
                    OrcApplicationSettings = settingsDlg.GetApplicationSettings();

                    // Database settings
                    InitializeDatabase();

                    // Process and Spectrometer Settings
                    CurrentSpectrometer = OrcApplicationSettings.Spectrometer;
                    // LoadAndConfigureSpectrometer runs after CurrentSpectrometer has been set
                    // from the new settings, so it works on the newly chosen device.
                    LoadAndConfigureSpectrometer();

                    if (CurrentSpectrometer != null) {
                        chartSpectrum.SetChartRange(CurrentSpectrometer.WavenumberStart, CurrentSpectrometer.WavenumberEnd);
                    }

                    UpdateDisplayForFocusableSpectrometers();
                    log.Info("Finished the settings dialog with OK: " + CurrentSpectrometer?.SerialNumber);
                }
            }

            if (CurrentSpectrometer != null) {
                if (!CurrentSpectrometer.IsInitialized) {
                    CurrentSpectrometer.Initialize();
                }
            }

            if (CurrentSpectrometer is IFileSpectrometer) {
                return;
            }

            if (CurrentSpectrometer != null && CurrentSpectrometer.IsInitialized) {
                EnableSpectrometerButtons();
                ButtonTakeData.BackColor = SystemColors.Control;
                ButtonTakeData.Text = CommonResources.StartDataCollection;
            }
        }

        /// <summary>
        /// Asks for a report file on the desktop and writes a PDF of the current sequence and
        /// results. An existing but empty sequence ends the handler before any dialog opens.
        /// </summary>
        private void generateReportToolStripMenuItem_Click(object sender, EventArgs e) {
            if (m_spectralDataSequence?.Count == 0) {
                return;
            }

            using (SaveFileDialog dlg = new SaveFileDialog()) {
                dlg.FileName = AdvancedOrc_CommonResources.ReportFilenameWithoutExtension + BaseResources.ReportFileExtension;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dlg.Filter = CommonResources.Reports + "|*" + BaseResources.ReportFileExtension;

                if (dlg.ShowDialog() == DialogResult.OK) {
                    // A configured logo file is used when it exists; otherwise the built-in logo
                    // resource is used.
                    Image imgLogo = !string.IsNullOrEmpty(OrcApplicationSettings.Logo) && File.Exists(OrcApplicationSettings.Logo) ? Image.FromFile(OrcApplicationSettings.Logo) : CommonResources.WelnoRioLogo;

                    Report report = new Report(dlg.FileName);
                    var images = GetImageDictionary();
                    // The report task is not awaited, so the handler returns while the PDF is
                    // still being written from the copies passed in.
                    report.SavePdfReportAsync(m_spectralDataSequence.DeepCopy(), ResultList.DeepCopy(), images, imgLogo);
                }
            }
        }

        /// <summary>
        /// Only background subtraction starts enabled. Dictionary.Add throws on a duplicate key, so
        /// this may run only once per form; Load is the only caller.
        /// </summary>
        private void ConfigureContextMenu() {
            m_dictAnalysisRoutines.Add("background subtraction", true);
            m_dictAnalysisRoutines.Add("spectrum subtraction", false);
            m_dictAnalysisRoutines.Add(CommonResources.Average, false);
            m_dictAnalysisRoutines.Add("smoothing", false);
            m_dictAnalysisRoutines.Add("first derivative", false);
            m_dictAnalysisRoutines.Add("second derivative", false);

            spectrumContextMenuStrip.Initialize(m_dictAnalysisRoutines, UpdateSpectrumChart);
        }

        /// <summary>
        /// Flips the clicked item's check mark and stores it under the item text; the indexer adds
        /// a new key when the text is not already present. The chart is redrawn for any click,
        /// including one on an item that is not a menu item.
        /// </summary>
        private void spectrumContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (e.ClickedItem is ToolStripMenuItem) {
                var otsMenuItem = e.ClickedItem as ToolStripMenuItem;
                otsMenuItem.Checked = !otsMenuItem.Checked;

                m_dictAnalysisRoutines[otsMenuItem.Text] = otsMenuItem.Checked;
            }

            UpdateSpectrumChart();
        }

        /// <summary>
        /// The base call must come first because it sets m_anCurrentAnalyte, whose name is read on
        /// the next line.
        /// </summary>
        protected override void SetCurrentAnalyte(Analyte an) {
            base.SetCurrentAnalyte(an);
            m_cbTarget.Text = m_anCurrentAnalyte.Name;
            m_resultsView.SetAnalyte(an);
            m_resultsView.SetSignificantDigits(OrcApplicationSettings.SignificantDigits);
        }

        protected override void buttonAbort_Click(object sender, EventArgs e) {
            base.buttonAbort_Click(sender, e);
        }

        /// <summary>
        /// Focus mode: saves the current acquisition options, then forces one spectrum per pass, a
        /// single background scan and continuous mode, so the spectrometer repeats until the run is
        /// cancelled. Afterwards it restores every saved option, including the analyte's
        /// OneBackgroundScan, which is changed in place during focusing. An exception from the loop
        /// is caught, so the restore always runs.
        /// </summary>
        private async void m_buttonFocus_Click(object sender, EventArgs e) {
            if (!CurrentSpectrometer.IsCalibrationValid()) {
                MessageBox.Show(Messages.Error(CommonResources.InvalidCalibration));
                return;
            }

            if (!(CurrentSpectrometer is IFocusableSpectrometer focusableSpectrometer)) {
                MessageBox.Show(Messages.Error(Spectrometers.CommonResources.CannotFocusSpectrometer));
                return;
            }

            // This captures the options that are put back after focusing ends.
            var currentParameters = new SpectrometerParameters() {
                Power = (SpectrometerParameters.PowerLevelEnum) CurrentSpectrometer.PowerLevel,
                TakeBackgroundScans = TakeBackgroundSpectrum,
                OneBackgroundScan = m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan,
                Continuous = m_cbContinuous.Checked
            };

            // Disable Continuous, because we need it on to make focus work
            m_cbContinuous.Enabled = false;

            // UpdateResults reads IsFocusing to decide whether focus passes add rows to the
            // results view.
            IsFocusing = true;

            SpectrometerParameters focusParameters = GetFocusParameters();

            // The focus parameters are applied to the spectrometer before the buttons are disabled
            // and the loop starts.
            CurrentSpectrometer.SetupDataCollection(focusParameters);

            DisableSpectrometerButtons();
            // The reference spectrum is overlaid during focusing only when the settings ask for
            // it.
            chartSpectrum.ShowReferenceSpectrum(OrcApplicationSettings.OverlaySpectrumDuringFocus);

            SpectrometerCancellationTokenSource = new CancellationTokenSource();

            m_spectralDataSequence = CurrentSpectrometer.GetCleanSequence(m_spectralDataSequence);
            ResultList.Clear();

            m_resultsView.ClearRows();

            CtrlNotes.Clear();
            CtrlNotes.Text = string.Format(CommonResources.StartingFocusRoutine + Environment.NewLine, 
                focusParameters.IntegrationTime);

            NumberSpectraToTake = 1;
            TakeBackgroundSpectrum = true; 
            m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan = true;
            m_cbContinuous.Checked = true;

            // InitializeFocus runs just before the loop and FinalizeFocus just after it, before
            // the UI is reset.
            focusableSpectrometer.InitializeFocus();

            try {
                await StartFocusSpectrometerAsync();
            }
            catch {
                NumberSpectraToTake = -1;
            }

            focusableSpectrometer.FinalizeFocus();
            ResetSpectrometerUI();
            // Back to normal
            m_cbContinuous.Enabled = true;
            m_cbContinuous.Checked = currentParameters.Continuous;
            TakeBackgroundSpectrum = currentParameters.TakeBackgroundScans;
            m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan = currentParameters.OneBackgroundScan;
            // The power level goes back to the enum value saved before focusing, cast to the
            // spectrometer's integer property.
            CurrentSpectrometer.PowerLevel = (int)currentParameters.Power;
            IsFocusing = false;
        }

        /// <summary>
        /// Starts a manual run. The order is: calibration check, cartridge and metadata dialog
        /// (cancel aborts), integration time, optional autoscaling that may change the time,
        /// clearing of the chart, sequence and results, the user scaling factor, analyte metadata,
        /// spectrum count, time estimate, progress timer, and finally the spectrometer loop.
        /// </summary>
        private async void buttonTakeData_Click(object sender, EventArgs e) {
            if (!CurrentSpectrometer.IsCalibrationValid()) {
                MessageBox.Show(Messages.Error(CommonResources.InvalidCalibration));
                return;
            }

            if (!GetUserInfoEntry()) {
                return;
            }

            if (!SetIntegrationTime(out int nIntTime)) {
                return;
            }

            DisableSpectrometerButtons();

            // Autoscaling runs after the buttons are disabled, so the user cannot start another
            // run while it measures.
            nIntTime = await RunIntegrationTimeAutoscale(nIntTime);

            DisplayAllSpectra(false);
            chartSpectrum.HideBaseSpectrum();
            chartSpectrum.ShowReferenceSpectrum(false);
            CtrlNotes.Clear();
            m_resultsView.ClearRows();
            m_spectralDataSequence = CurrentSpectrometer.GetCleanSequence(m_spectralDataSequence);
            ResultList.Clear();

            // The scaling tag is matched without regard to case by upper-casing both sides.
            var userscale = m_userMetadata.Items.Find(um => um.Key.ToUpper() == AdvancedOrc_CommonResources.UserScalingFactorTag.ToUpper());
            // The value is parsed with the invariant culture, so "2.5" gives 2.5 in any locale. A
            // missing tag or a value that does not parse gives 1.0.
            ResultList.UserScalingFactor = userscale != null && double.TryParse(userscale.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dblScalingFactor) ? dblScalingFactor : 1.0;
            SpectrumChart.SetScaleAnnotation(ResultList.UserScalingFactor);

            if (m_anCurrentAnalyte != null) {
                CtrlNotes.Text = string.Format(CommonResources.AnalysisSetupTitle + Environment.NewLine, m_anCurrentAnalyte.Name);
                m_spectralDataSequence.Metadata.Add(m_anCurrentAnalyte.GetVersionMetadata());
            }

            if (!int.TryParse(m_ctrlSpectraCount.Text, out NumberSpectraToTake)) {
                NumberSpectraToTake = 1;
            }

            m_nStartingSpectraToTake = NumberSpectraToTake;

            toolStripProgressBar.Value = 0;

            m_nEstimatedMilliseconds = 0;

            // Same background estimate as the automated run: one integration with a single
            // background scan, otherwise one per spectrum.
            if (TakeBackgroundSpectrum) {
                int nFactor = m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan ? 1 : m_nStartingSpectraToTake;
                m_nEstimatedMilliseconds = nIntTime * nFactor;
            }

            // A delay that does not parse counts as 0. Example: 100 ms, 3 spectra, one background
            // scan and a 50 ms delay give 100 + 3 × 100 + 2 × 50 = 500 ms.
            int.TryParse(m_ctrlDelayTime.Text, out int nDelayTime);
            m_nEstimatedMilliseconds += m_nStartingSpectraToTake * nIntTime + (m_nStartingSpectraToTake - 1) * nDelayTime;

            m_timerProgress.Interval = 1000;
            m_timerProgress.Start();

            // A new token source for each run; the loop checks it to stop early.
            SpectrometerCancellationTokenSource = new CancellationTokenSource();
            try {
                await StartDataSpectrometerAsync();
            }
            catch (Exception ex) {
                log.Error("TakeData " + ex.Message);
                NumberSpectraToTake = -1;
            }
        }

        /// <summary>
        /// Shows the cartridge and metadata dialog, limited to the cartridge name length allowed
        /// for the data path. The metadata and cartridge number are taken from the dialog even when
        /// it is cancelled; only an OK result lets the run go ahead.
        /// </summary>
        private bool GetUserInfoEntry() {
            int nCartridgeNameLength = DataValidation.GetValidCartridgeNameStringLength(m_strUserDataPath);
            // The form's resource manager supplies the same icon for the dialog.
            var resources = new ComponentResourceManager(GetType());

            var dictionaryOfProperties = new Dictionary<string, string>() {
                { "c", m_ctrlKnownConcentration.Text }
            };

            using (var infoEntryDlg = new InformationEntryDialogBox(nCartridgeNameLength, AdvancedOrc_CommonResources.SerialNumberTooLong, m_userMetadata)) {
                infoEntryDlg.Icon = (Icon)(resources.GetObject("$this.Icon"));
                infoEntryDlg.m_strTitle = UI.CommonResources.CartridgeSerialNumber;
                infoEntryDlg.m_strHeader = UI.CommonResources.EnterSerialNumber;
                infoEntryDlg.m_strEditBox = m_strCartridgeNumber;
                var result = infoEntryDlg.ShowDialog();
                m_userMetadata = infoEntryDlg.GetMetadata();
                // The entered text goes through ParseCartridgeString with a dictionary mapping "c"
                // to the known-concentration text, then every character not allowed in a file name
                // becomes an underscore.
                m_strCartridgeNumber = DataValidation.ReplaceNonFileNameCharacters(DataValidation.ParseCartridgeString(infoEntryDlg.m_strEditBox, dictionaryOfProperties), "_");

                return result == DialogResult.OK;
            }
        }

        /// <summary>
        /// Text that does not parse gives a delay of 0 ms.
        /// </summary>
        protected override int GetDelayTime() {
            int.TryParse(m_ctrlDelayTime.Text, out int delayTimeInMilliseconds);
            return delayTimeInMilliseconds;
        }

        /// <summary>
        /// Text that does not parse gives 100 ms; the result is whatever the spectrometer reports
        /// for SetupDataCollection.
        /// </summary>
        private bool SetIntegrationTime(out int nIntTime) {
            if (!int.TryParse(m_ctrlIntTime.Text, out nIntTime)) {
                nIntTime = 100;
            }

            return CurrentSpectrometer.SetupDataCollection(nIntTime);
        }

        /// <summary>
        /// Runs only when settings exist and autoscaling is on; otherwise the input time is
        /// returned unchanged. The scaled time is written back to the text box, so the next run
        /// starts from it, and a 500 ms pause follows before acquisition.
        /// </summary>
        private async Task<int> RunIntegrationTimeAutoscale(int nIntTime) {
            if (OrcApplicationSettings != null && OrcApplicationSettings.AutoscaleIntegrationTime) {
                CtrlNotes.Text += AdvancedOrc_CommonResources.RunningAutoscaling + Environment.NewLine;

                // Starting integration time for the autoscale; AutoscaleIntegrationTime rescales
                // it from the measured spectra.
                int nStartIntTime = 500;

                nIntTime = await CurrentSpectrometer.AutoscaleIntegrationTime(nStartIntTime);
                m_ctrlIntTime.Text = nIntTime.ToString();

                CtrlNotes.Text += string.Format(AdvancedOrc_CommonResources.AutoscalingComplete + Environment.NewLine, m_ctrlIntTime.Text);

                await Task.Delay(500);
            }

            return nIntTime;
        }

        /// <summary>
        /// Does nothing for an empty sequence. m_nDisplaySpectrum is 1-based, so spectrum n is read
        /// at index n - 1. Maximum is set before Value because NumericUpDown throws when Value is
        /// outside its range.
        /// </summary>
        protected override void UpdateSpectrumChart() {
            if (m_spectralDataSequence.m_spectraData.Count() > 0) {
                m_udSequenceCount.Maximum = m_spectralDataSequence.m_spectraData.Count();
                m_udSequenceCount.Value = m_nDisplaySpectrum;

                List<double> data = GetProcessedDataForDisplay(m_spectralDataSequence, m_nDisplaySpectrum - 1);

                SpectrumChart.ShowBaseSpectrum();
                // The processed spectrum goes to the default series, and the raw spectrum to the
                // raw series, which is visible only while the raw button is checked.
                chartSpectrum.UpdateSeries(chartSpectrum.DefaultSeriesName, data, null, m_spectralDataSequence.m_nWavenumbers);
                chartSpectrum.UpdateSeries(chartSpectrum.RawDataSeriesName, m_spectralDataSequence.m_spectraData[m_nDisplaySpectrum - 1].m_sData, null, m_spectralDataSequence.m_nWavenumbers, toolStripRawButton.Checked);

                // The background series is filled only while its button is checked and disabled
                // otherwise.
                if (toolStripBkgButton.Checked) {
                    chartBackgroundOverlay();
                }
                else {
                    chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Enabled = false;
                }
            }
        }

        /// <summary>
        /// The base call comes first so ResultList is updated before a row is built from it.
        /// </summary>
        protected override void UpdateResults() {
            base.UpdateResults();
            // While focusing the base adds no results unless DisplayResultsDuringFocus is set, so
            // no row is added either.
            if (!IsFocusing || OrcApplicationSettings.DisplayResultsDuringFocus) {
                m_resultsView.AddResultLineItem(ResultList);
            }
        }

        /// <summary>
        /// After the base finishes the results list, its final result is added as the last row.
        /// </summary>
        protected override void ProcessResultsList() {
            base.ProcessResultsList();
            m_resultsView.AddFinalResult(ResultList);
        }

        public override List<double> GetProcessedDataForDisplay(Sequence sequence, int nSpectrumNumber) {
            return base.GetProcessedDataForDisplay(sequence, nSpectrumNumber);
        }

        /// <summary>
        /// Saves a manual run. UI fields and user metadata go onto the sequence, the notes dialog
        /// runs, a database write may start in the background, and then SerializeAll writes to
        /// disk. The output name it returns is also the subfolder used for the optional report and
        /// CSV files.
        /// </summary>
        public async override Task<bool> SaveData() {
            m_spectralDataSequence.m_strTestType = m_cbTestType.Text;
            m_spectralDataSequence.m_strTarget = m_cbTarget.Text;
            m_spectralDataSequence.m_strKnownConc = m_ctrlKnownConcentration.Text;
            m_spectralDataSequence.m_strCartridgeNum = m_strCartridgeNumber;
            m_spectralDataSequence.m_strOrcRev = Application.ProductVersion;
            m_spectralDataSequence.Metadata += m_userMetadata.DeepCopy();

            List<string> Notes;

            string strExtraUserNotes;
            bool writeDatabase;
            // HandleNotesDialog also merges the dialog's metadata into the sequence, so it must
            // run before the copy for the database and before SerializeAll.
            HandleNotesDialog(out Notes, out strExtraUserNotes, out writeDatabase);

            if (writeDatabase) {
                StringBuilder sbDbNotes = new StringBuilder();
                sbDbNotes.AppendLine(strExtraUserNotes);
                sbDbNotes.Append(CtrlNotes.Text);
                // The database notes are the extra user notes followed by the run's notes box
                // text.
                m_spectralDataSequence.m_strDbNotes = sbDbNotes.ToString();
                Sequence SequenceToWriteToDb = m_spectralDataSequence.DeepCopy();

                // The database write is not awaited, so the disk save continues while it runs on
                // the copy made above.
                Task.Run(() => { WriteDataToDatabase(SequenceToWriteToDb); });
            }

            // Save to disk
            toolStripFileLabel.Text = CommonResources.StatusBarSavingData;
            // The data folder is checked, and created if needed, before SerializeAll writes into
            // it.
            CheckCreateUserDataFolder();

            string strOutputFilename = m_spectralDataSequence.SerializeAll(m_strUserDataPath, Notes, m_strCartridgeNumber);

            toolStripFileLabel.Text = string.Format(AdvancedOrc_CommonResources.DataSaved, strOutputFilename);

            // Create and save report
            if (OrcApplicationSettings.GenerateReport) {
                toolStripFileLabel.Text = AdvancedOrc_CommonResources.CreatingReport;
                // Example: an output name of "ABC_1" puts the report at <data folder>/ABC_1/ABC_1
                // plus the report extension.
                m_strReportFileName = Path.Combine(m_strUserDataPath, strOutputFilename, strOutputFilename + BaseResources.ReportFileExtension);
                var report = new Report(m_strReportFileName);

                Image imgLogo = null;

                try {
                    imgLogo = !string.IsNullOrEmpty(OrcApplicationSettings.Logo) && File.Exists(OrcApplicationSettings.Logo) ? Image.FromFile(OrcApplicationSettings.Logo) : null;
                    imgLogo = imgLogo ?? CommonResources.WelnoRioLogo;

                    var images = GetImageDictionary();
                    // Report errors are logged and not rethrown, so the status below reads
                    // ReportReady even when the report failed.
                    await report.SavePdfReportAsync(m_spectralDataSequence.DeepCopy(), ResultList.DeepCopy(), images, imgLogo);
                }
                catch (Exception ex) {
                    log.Error(ex.Message);
                    Console.Write(ex.StackTrace);
                }

                imgLogo?.Dispose();

                toolStripFileLabel.Text = AdvancedOrc_CommonResources.ReportReady;
            }

            // CSV Serialization
            if (OrcApplicationSettings.WriteCsv) {
                // The CSV file goes in the same output subfolder, named after the output name.
                m_spectralDataSequence.SerializeCsv(Path.Combine(m_strUserDataPath, strOutputFilename, strOutputFilename + BaseResources.CsvFileExtension));
            }

            return true;
        }

        /// <summary>
        /// Shows the notes dialog and builds the notes lines for the saved file. The dialog result
        /// is not checked, so closing it still returns its text and checkbox. It reads the first
        /// spectrum's integration time, so at least one spectrum must exist.
        /// </summary>
        private void HandleNotesDialog(out List<string> Notes, out string strExtraUserNotes, out bool WriteDatabase) {
            Notes = new List<string>();
            strExtraUserNotes = string.Empty;
            WriteDatabase = false;

            // The save-to-database checkbox is offered according to whether the database
            // connection test passed.
            using (NotesEntryDialog dlg = new NotesEntryDialog(m_dbTestFlag))  //This is the dialog box that pops up
            {
                dlg.ShowDialog();

                Notes.Add(CommonResources.Summary + ": " + dlg.m_ctrlTextBox.Text + Environment.NewLine);
                strExtraUserNotes = dlg.m_ctrlTextBox.Text;
                WriteDatabase = dlg.m_cbSaveToDatabase.Checked;

                m_spectralDataSequence.Metadata += dlg.GetMetadata();
            }

            Notes.Add($"{CommonResources.CollectedWith} {Application.ProductVersion} {CommonResources.On} {CurrentSpectrometer}");
            Notes.Add($"{CommonResources.ExposureTime}: {m_spectralDataSequence.m_spectraData[0].m_nIntegrationTime} ms");
            // The notes box text is split on line feeds and joined again with the platform
            // newline.
            Notes.Add($"{CommonResources.Notes}: " + string.Join(Environment.NewLine, CtrlNotes.Text.Split('\n')));
            Notes.Add($"{CommonResources.Cartridge}: " + m_strCartridgeNumber);
            Notes.Add($"{CommonResources.AnalyteVersion}: " + m_anCurrentAnalyte.Version);
            Notes.Add(strExtraUserNotes);
        }

        /// <summary>
        /// When the data folder is missing, the settings go back to the default data path. The
        /// second check then creates whatever folder m_strUserDataPath names at that point.
        /// </summary>
        private void CheckCreateUserDataFolder() {
            if (!Directory.Exists(m_strUserDataPath)) {
                OrcApplicationSettings.UserDataFolder = BaseApplicationSettings.DefaultUserDataPath;
            }

            if (!Directory.Exists(m_strUserDataPath)) {
                Directory.CreateDirectory(m_strUserDataPath);
            }
        }

        /// <summary>
        /// Builds one report chart image per analyte, keyed by analyte name. For a multi-analyte,
        /// the annotation dropdown is switched to each analyte before its image is captured and
        /// then set back to its old index. Dictionary.Add throws if two analytes share a name.
        /// </summary>
        private Dictionary<string, Image> GetImageDictionary() {
            var images = new Dictionary<string, Image>();
            Image image = null;

            int nReportPlotWidth = 1656; //6in wide with 0.5in margins on each side
            int nReportPlotHeight = 592; //2.5in tall 2.5in+0.5in = 3in

            MultiAnalyte multiAnalyte = m_anCurrentAnalyte as MultiAnalyte;

            // The pattern test is false when the cast gave null, so a single analyte takes the
            // else branch.
            if (multiAnalyte is MultiAnalyte) {
                var nOldCbIndex = SpectrumChart.m_cbAnalyteAnnotationDropdown.SelectedIndex;
                foreach (Analyte an in multiAnalyte.AnalyteList) {
                    SpectrumChart.m_cbAnalyteAnnotationDropdown.SelectedIndex = SpectrumChart.m_cbAnalyteAnnotationDropdown.Items.IndexOf(an.Name);

                    image = GetReportImage(nReportPlotWidth, nReportPlotHeight);

                    images.Add(an.Name, image);
                }

                SpectrumChart.m_cbAnalyteAnnotationDropdown.SelectedIndex = nOldCbIndex;
            }
            else {
                image = GetReportImage(nReportPlotWidth, nReportPlotHeight);

                images.Add(m_anCurrentAnalyte.Name, image);
            }


            return images;
        }

        /// <summary>
        /// Sequences with fewer than 10 spectra have every spectrum drawn into the image; the
        /// overlay is removed after capture either way. With the default 0 × 0 size, the choice of
        /// size is left to GetPrintableImage.
        /// </summary>
        private Image GetReportImage(int nWidth = 0, int nHeight = 0) {
            if (m_spectralDataSequence.Count < 10) {
                DisplayAllSpectra(true);
            }

            Image img = chartSpectrum.GetPrintableImage(nWidth, nHeight);
            DisplayAllSpectra(false);

            return img;
        }

        /// <summary>
        /// Called on a worker thread from SaveData. A negative result from Serialize prompts Retry
        /// or Cancel, and each Retry calls this method again. Every level of that recursion writes
        /// its own log line when it returns.
        /// </summary>
        protected override void WriteDataToDatabase(Sequence seq) {
            if (seq == null || m_dbSerialization == null) {
                return;
            }

            int nResult = m_dbSerialization.Serialize(seq);
            if (nResult < 0)
                if (MessageBox.Show(CommonResources.DatabaseNotWritten, AdvancedOrc_CommonResources.Retry, MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                WriteDataToDatabase(seq);

            log.Info(nResult < 0 ? "Database error" : string.Format("Written to database {0}", nResult));
        }


        /// <summary>
        /// UpdateSpectrumChart fills the background series while the button is checked; the line
        /// after then sets the series' visibility from the button state.
        /// </summary>
        private void toolStripBkgButton_Click(object sender, EventArgs e) {
            UpdateSpectrumChart();

            chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Enabled = toolStripBkgButton.Checked;
        }

        private void toolStripRawButton_Click(object sender, EventArgs e) {
            UpdateSpectrumChart();
        }

        protected override void chartSpectrum_Click(object sender, EventArgs e) {
            UpdateSpectrumChart();
        }

        /// <summary>
        /// Background points are paired by index with the spectrometer's wavenumbers, so that list
        /// must be at least as long as the background data.
        /// </summary>
        private void chartBackgroundOverlay() {
            if (m_spectralDataSequence.m_spectraData.Count > 0) {

                chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Points.Clear();

                List<double> wavenumbers = CurrentSpectrometer.Wavenumbers;
                for (int i = 0; i < m_spectralDataSequence.m_spectraBackground.m_sData.Count; i++) {
                    chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Points.AddXY(wavenumbers[i], m_spectralDataSequence.m_spectraBackground.m_sData[i]);
                }
            }
        }

        /// <summary>
        /// True adds a processed copy of every spectrum, in the report's spectrum color and tagged
        /// "DisplayAll", and hides those series from the legend. False removes the tagged series.
        /// </summary>
        private void DisplayAllSpectra(bool b = true) {
            if (b) {
                Sequence seq = ProcessSequence(m_spectralDataSequence);
                // A Report with an empty file name is built only to read its spectrum color.
                Color color = new Report(string.Empty).SpectrumColor;

                chartSpectrum.AddSequence(seq, color, "DisplayAll");

                foreach (Series series in chartSpectrum.Series) {
                    if (series.Name.Contains("DisplayAll")) {
                        series.IsVisibleInLegend = false;
                    }
                }
            }
            else {
                chartSpectrum.RemoveSeries("DisplayAll");
            }
        }

        /// <summary>
        /// Puts each spectrum through the display filters on its own, using a new filter set each
        /// time. The last spectrum of each output goes into the result, and the wavenumbers come
        /// from the last pass. An empty input gives a copy with no spectra and its original
        /// wavenumbers.
        /// </summary>
        public Sequence ProcessSequence(Sequence seq) {
            Sequence output = seq.DeepCopy();
            output.m_spectraData.Clear();

            Sequence seqTemp = seq.DeepCopy();

            foreach (Spectrum spc in seq.m_spectraData) {
                var set = GetDisplaySpectralFilterSet();

                seqTemp.m_spectraData.Clear();
                seqTemp.m_spectraData.Add(spc);

                set.Process(seqTemp);

                output.m_spectraData.Add(set.output.m_spectraData.Last());
                output.m_nWavenumbers = set.output.m_nWavenumbers;
            }

            return output;
        }

        /// <summary>
        /// A left click opens the delete menu for the overlay whose button text was clicked.
        /// </summary>
        private void toolStripOverlayButton_Click(object sender, EventArgs e) {
            if (!(sender is ToolStripItem toolStripItem)) {
                return;
            }

            ShowOverlayContextMenuStrip(toolStripItem.Text);
        }

        private void ShowOverlayContextMenuStrip(string strText) {
            // The button text is carried in m_strName so the remove handler can find both the
            // series and the button.
            OverlayContextMenuStrip cms = new OverlayContextMenuStrip() { AutoSize = true, m_strName = strText };

            cms.Add(new ToolStripButton("DEL", Images.DeleteSpectrumIcon, toolStripOverlayContextMenuStripRemove_Click));

            cms.Show(Control.MousePosition);
        }

        /// <summary>
        /// Only the right mouse button opens the menu here; the left button is handled by the Click
        /// handler.
        /// </summary>
        private void toolStripOverlayButton_MouseDown(object sender, MouseEventArgs e) {
            switch (e.Button) {
                case MouseButtons.Right:
                    if (!(sender is ToolStripItem toolStripItem)) {
                        return;
                    }

                    ShowOverlayContextMenuStrip(toolStripItem.Text);
                    break;
            }
        }

        /// <summary>
        /// Removes the overlay's series, named as the button text plus "_", and then its toolbar
        /// button. The loop keeps the last matching index. Index 0 is never removed, and that
        /// position always holds the designer's first separator, since overlays are added after the
        /// four designer items.
        /// </summary>
        private void toolStripOverlayContextMenuStripRemove_Click(object sender, EventArgs e) {
            if (!(sender is ToolStripItem toolStripItem)) {
                return;
            }

            if (!(toolStripItem.Owner is OverlayContextMenuStrip cms)) {
                return;
            }

            chartSpectrum.RemoveSeries(cms.m_strName + "_");

            int nIdx = -1;
            for (int i = 0; i < toolSpectraStrip.Items.Count; i++) {
                if (toolSpectraStrip.Items[i].Text == cms.m_strName) {
                    nIdx = i;
                }
            }
            if (nIdx > 0) {
                toolSpectraStrip.Items.RemoveAt(nIdx);
            }
        }

        protected override void ResetSpectrometerUI() {
            base.ResetSpectrometerUI();
        }

        protected override void cbContinuous_CheckedChanged(object sender, EventArgs e) {
            base.cbContinuous_CheckedChanged(sender, e);
        }

        protected override void m_ctrlIntTime_Validating(object sender, CancelEventArgs e) {
            base.m_ctrlIntTime_Validating(sender, e);
        }

        protected override void m_ctrlDelayTime_Validating(object sender, CancelEventArgs e) {
            base.m_ctrlDelayTime_Validating(sender, e);
        }

        protected override void m_ctrlSpectraCount_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            base.m_ctrlSpectraCount_Validating(sender, e);
        }

        /// <summary>
        /// Progress timer ticks pass straight to the base handler, which updates the progress bar
        /// during a run.
        /// </summary>
        protected override void m_timerProgress_Tick(object sender, EventArgs e) {
            base.m_timerProgress_Tick(sender, e);
        }

        /// <summary>
        /// Ctrl+D starts the automated run from automation.xml; every other key goes to the base
        /// handler.
        /// </summary>
        protected override async void BaseControllerForm_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.D && ModifierKeys.HasFlag(Keys.Control)) {
                await AutomatedOperation();
            }
            else {
                base.BaseControllerForm_KeyDown(sender, e);
            }
        }

        protected override void MainForm_LocationChanged(object sender, EventArgs e) {
            base.MainForm_LocationChanged(sender, e);
        }

        protected override void contaminantsToolStripMenuItem_Click(object sender, EventArgs e) {
            base.contaminantsToolStripMenuItem_Click(sender, e);
        }

        private void m_udSequenceCount_ValueChanged(object sender, EventArgs e) {
            // Changes to the spectrum number box are forwarded to the base, which selects the
            // spectrum to show.
            base.numericUpDownSeqCount_ValueChanged(sender, e);
        }

        private void ORC_DragEnter(object sender, DragEventArgs e) {
            // Only file drops are accepted; anything else gets no drop effect.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.All : DragDropEffects.None;
        }

        private void ORC_DragDrop(object sender, DragEventArgs e) {

            var files = (string[])e.Data.GetData(DataFormats.FileDrop);

            foreach (var file in files) {
                // Each dropped file is tried as an analyte first and otherwise opened as data
                // (Load throws InvalidDataException for XML that is not an analyte). When several
                // analytes are dropped, the last one stays selected.
                Analyte an = null;
                try { an = Analyte.Load(file); } catch (InvalidDataException) { }
                if (an != null) {
                    // An analyte file is installed and the analyte menu rebuilt for the current
                    // spectrometer's type before the analyte is selected.
                    ApplicationSettings.InstallAnalyteFile(file, false);
                    AnalyteMenu.BuildAnalyteMenuItems(OrcApplicationSettings.LastAnalyte, CurrentSpectrometer.GetType().ToString(), null);
                    SetCurrentAnalyte(an);
                } else {
                    m_resultsView.ClearRows();
                    OpenFile(file, "");
                }
            }
        }

        /// <summary>
        /// Opens the library dialog on the user library folder.
        /// </summary>
        private void createLibraryToolStripMenuItem_Click(object sender, EventArgs e) {
            using (var dlg = new LibraryDialog(BaseApplicationSettings.UserLibraryPath)) {
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Saves the displayed processed spectrum as a one-spectrum reference file and does nothing
        /// when there is no data. When the extension is not exactly the XML extension string, that
        /// extension is appended, so "ref" becomes "ref" plus the XML extension.
        /// </summary>
        private void saveReferenceSpectrumToolStripMenuItem_Click(object sender, EventArgs e) {
            if (m_spectralDataSequence.m_spectraData.Count == 0) {
                return;
            }

            List<double> p = GetProcessedDataForDisplay(m_spectralDataSequence, m_nDisplaySpectrum - 1);
            Sequence seq = MakeReferenceSequenceFromList(p);

            using (SaveFileDialog dlg = new SaveFileDialog()) {
                dlg.InitialDirectory = m_strCurrentDataPath;
                dlg.DefaultExt = "xml";
                dlg.Filter = BaseResources.WelnoRioXMLFileFilter;

                if (dlg.ShowDialog() == DialogResult.OK) {
                    var filename = dlg.FileName;
                    if (Path.GetExtension(filename) != BaseResources.XmlFileExtension) {
                        filename += BaseResources.XmlFileExtension;
                    }

                    seq.SerializeXml(filename);
                }
            }
        }

        /// <summary>
        /// Matches the displayed processed spectrum against a library chosen by the user, shows the
        /// ranked results, and then charts the first match's library entry as the reference
        /// spectrum. Without data it shows a message and stops.
        /// </summary>
        private void analyzeLibraryToolStripMenuItem_Click(object sender, EventArgs e) {
            if (m_spectralDataSequence.Count == 0) {
                MessageBox.Show("Please take or load some data before trying a spectral library match");
                return;
            }

            using (OpenFileDialog dlg = new OpenFileDialog()) {
                dlg.InitialDirectory = BaseApplicationSettings.UserLibraryPath;
                dlg.Filter = CommonResources.WelnoRioLibraryXMLFile;
                if (dlg.ShowDialog() == DialogResult.OK) {
                    if (!File.Exists(dlg.FileName)) {
                        return;
                    }

                    var library = Library.Load(dlg.FileName);
                    LibraryMatching spectrumMatching = new LibraryMatching(library);

                    // The library holds processed reference spectra, so the displayed processed
                    // spectrum is matched, made as Save reference spectrum makes one.
                    var seq = MakeReferenceSequenceFromList(GetProcessedDataForDisplay(m_spectralDataSequence, m_nDisplaySpectrum - 1));

                    spectrumMatching.Match(seq);

                    // Max is called for its effect on the matching object; the value it returns is
                    // discarded.
                    spectrumMatching.Max(seq, out double _);

                    if (spectrumMatching.MatchingSpectra == null || spectrumMatching.MatchingSpectra.Count == 0) {
                        MessageBox.Show(Messages.Error("There is an error with the library"));
                        return;
                    }

                    // The library entry of the first match is shown on the chart as the reference
                    // after the results dialog closes (the match holds its smoothed derivative).
                    var cs = spectrumMatching.MatchingSpectra.First();

                    using (var libraryResultsDialog = new LibraryMatchingResultsDialog(spectrumMatching)) {
                        libraryResultsDialog.ShowDialog();
                    }

                    chartSpectrum.InitializeReferenceSpectrum();
                    // The library entry is found by matching its name to the first match's name,
                    // and that entry becomes the chart's reference sequence.
                    chartSpectrum.SetReferenceSequence(library.Take(library.Items.FindIndex(s => s.Name == cs.Name)));
                    chartSpectrum.ShowReferenceSpectrum(true);
                }
            }
        }

        /// <summary>
        /// Requires at least one spectrum, since the timestamp and exposure come from the first
        /// one.
        /// </summary>
        private Sequence MakeReferenceSequenceFromList(List<double> p) {
            /* Copy the m_spectralDataSequence, then clear out all the spectra. Create a new spectrum with the timestamp and exposure time of the
             * first spectrum in the sequence, then add the processed data into that. Alter the properties of the sequence to reflect the changes.
             * In the end, this should be a copy of the original sequence, that contains only one dark-subtracted spectrum. */

            Sequence outSeq = m_spectralDataSequence.DeepCopy();

            var spec = new Spectrum() {
                m_dtTimestamp = outSeq.m_spectraData[0].m_dtTimestamp,
                m_nIntegrationTime = outSeq.m_spectraData[0].m_nIntegrationTime
            };

            spec.m_sData.AddRange(p);

            outSeq.m_spectraBackground = null;
            outSeq.m_spectraData.Clear();
            outSeq.m_spectraData.Add(spec);

            // Normalize wavenumbers to the spectrometer bounds
            SpectralFilterSet set = new SpectralFilterSet(outSeq);
            // The single spectrum is resampled to the current spectrometer's wavenumber range, so
            // reference files share that range.
            set.Add(new NormalizeWavenumbersSpectralFilter(CurrentSpectrometer.WavenumberStart, CurrentSpectrometer.WavenumberEnd));
            set.Process(null);

            outSeq = set.output.DeepCopy();

            // Each spectrum's background data is cleared after normalization, which matches the
            // sequence background being set to null above.
            for (int i = 0; i < outSeq.m_spectraData.Count; i++) {
                outSeq.m_spectraData[i].m_sBkg.Clear();
            }


            return outSeq;
        }

        private void printDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e) {
            Image img = null;

            if (string.IsNullOrEmpty(OrcApplicationSettings.Logo) && File.Exists(OrcApplicationSettings.Logo)) {
                img = Image.FromFile(OrcApplicationSettings.Logo);
            }

            Image image = GetReportImage();

            e.HasMorePages = false;

            image?.Dispose();
            img?.Dispose();

        }

        PrintPreviewDialog printPreviewDialog = new PrintPreviewDialog();
        PrintDocument printDocument = new PrintDocument();

        /// <summary>
        /// Draws one 400 × 400 chart image at the page origin and prints a single page.
        /// </summary>
        private void printDocument_PrintSpectrum(object sender, System.Drawing.Printing.PrintPageEventArgs e) {
            e.Graphics.DrawImage(GetReportImage(400, 400), 0, 0);
            e.HasMorePages = false;
        }

        /// <summary>
        /// Each print job gets a new PrintDocument, and it prints only when the print dialog
        /// returns OK.
        /// </summary>
        private void printSpectrumToolStripMenuItem_Click(object sender, EventArgs e) {
            PrintDocument printDocumentSpectrum = new PrintDocument();
            printDocumentSpectrum.PrintPage += printDocument_PrintSpectrum;
            using (PrintDialog dlg = new PrintDialog()) {
                dlg.Document = printDocumentSpectrum;
                if (dlg.ShowDialog() == DialogResult.OK) {
                    printDocumentSpectrum.Print();
                }
            }
        }
    }
}
