/*
 * Runs a Raman spectrometer acquisition window on top of BaseControllerForm. SetUIMembers hands
 * the designer controls to the base, and the Load handler then sets up the database,
 * permission-gated menus, the analysis context menu, command-line opening and the updater.
 * Interactive runs go from the Take Data click through the user-info dialog, integration-time
 * setup and optional autoscaling into the base StartDataSpectrometerAsync. The Ctrl+D path reads
 * automation.xml, takes the first spectrum itself and can write finished results to the database
 * without dialogs. Both paths share m_spectralDataSequence, ResultList, NumberSpectraToTake and
 * the current analyte, and each run resets them with GetCleanSequence and ResultList.Clear before
 * collecting. Saving, report images, overlays, library matching and reference spectra all read
 * that same sequence and the chart's display filters.
 */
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
using WelnoRio.Serialization.Application;
using WelnoRio.Serialization.FileFormats;
using WelnoRio.Serialization.Reports;
using WelnoRio.Spectrometers;
using WelnoRio.Spectrometers.Serialization;
using WelnoRio.UI;
using WelnoRio.UI.Charts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CommonResources = WelnoRio.UI.CommonResources;
using IContainer = System.ComponentModel.IContainer;
using Timer = System.Windows.Forms.Timer;

namespace WelnoRio.RamanController
{
    /// <summary>
    /// Main acquisition window. It adds focusing, database output, reports, overlays, library
    /// matching and a Ctrl+D automated run to the base controller form.
    /// </summary>
    public class AdvancedORCFormNew : BaseControllerForm
    {
        /// <summary>
        /// Logger named after the declaring type of this form. It records startup information, the
        /// spectrometer serial number, and exceptions caught during collection, automated saving
        /// and report generation.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Database writer. It stays null until InitializeDatabase finds a readable database.xml.
        /// AutomatedSaveData and WriteDataToDatabase both check it for null before writing, so a
        /// missing configuration never reaches Serialize.
        /// </summary>
        protected MySqlSerialization m_dbSerialization;
        /// <summary>
        /// Server description deserialized from database.xml. Each InitializeDatabase call that
        /// gets past the permission check replaces it, and it is only used to build
        /// m_dbSerialization.
        /// </summary>
        protected DatabaseServer m_dbServer;
        /// <summary>
        /// Maps each analysis name in the spectrum context menu to its checked state.
        /// ConfigureContextMenu fills it with Dictionary.Add, which throws on a duplicate key, so
        /// that method must run only once per form. Item clicks then update the entries by key.
        /// </summary>
        protected readonly Dictionary<string, bool> m_dictAnalysisRoutines = new Dictionary<string, bool>();
        /// <summary>
        /// User-entered metadata from the information dialog. GetUserInfoEntry replaces the whole
        /// object on every Take Data click. Both save paths append a deep copy of it to the
        /// sequence, and buttonTakeData reads the USERSCALINGFACTOR item from it.
        /// </summary>
        protected SequenceMetadata m_userMetadata = new SequenceMetadata();

        /// <summary>
        /// Updater created and started once in the Load handler. Its Status text and
        /// UpdateAvailable flag are polled by the status timer to refresh the status label and the
        /// About menu.
        /// </summary>
        private Updater m_update;

        /// <summary>
        /// Status-strip label that shows the updater status. It is created at load, and the timer
        /// handler finds it on the strip by reference before changing its text.
        /// </summary>
        private ToolStripLabel m_tsmiClickOnceStatus;

        /// <summary>
        /// System.Timers.Timer rather than a Forms timer. The Load handler sets SynchronizingObject
        /// to this form, so Elapsed is marshalled onto the UI thread and can touch menu items and
        /// status labels directly.
        /// </summary>
        private readonly System.Timers.Timer m_timerUpdaterStatus = new System.Timers.Timer();
        private PrintPreviewDialog printPreviewDialog = new PrintPreviewDialog();
        private PrintDocument printDocument = new PrintDocument();

        /// <summary>
        /// Designer container that owns the error provider, the tooltips, the progress timer and
        /// the spectrum context menu, so they are disposed together with the form.
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        /// <summary>
        /// Spectrum chart. SetUIMembers also assigns it to the base SpectrumChart property, so
        /// chartSpectrum and SpectrumChart refer to the same control throughout this class.
        /// </summary>
        private WelnoRio.UI.Charts.RamanSpectrumChart chartSpectrum;
        private System.Windows.Forms.TextBox m_ctrlIntTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox m_cbContinuous;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// Tool strip with the designer's separators and the raw and background toggle buttons.
        /// Each loaded overlay adds one more button at the end, and the remove handler deletes
        /// those buttons by text.
        /// </summary>
        private System.Windows.Forms.ToolStrip toolSpectraStrip;
        private System.Windows.Forms.ToolStripButton toolStripBkgButton;
        private System.Windows.Forms.ToolStripButton toolStripRawButton;
        private System.Windows.Forms.CheckBox m_cbTakeBackground;
        /// <summary>
        /// Text box for the number of spectra per run. Both collection paths parse it into
        /// NumberSpectraToTake and use 1 when the text is not an integer.
        /// </summary>
        private System.Windows.Forms.TextBox m_ctrlSpectraCount;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        /// <summary>
        /// Read-only spinner whose value selects the displayed spectrum, counted from 1.
        /// UpdateSpectrumChart sets its Maximum to the sequence length before setting its Value.
        /// </summary>
        private System.Windows.Forms.NumericUpDown m_udSequenceCount;
        private System.Windows.Forms.Button buttonAbort;
        private System.Windows.Forms.Button m_buttonTakeData;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private WelnoRio.UI.SpectrumContextMenuStrip spectrumContextMenuStrip;
        private System.Windows.Forms.RichTextBox m_ctrlNotes;
        /// <summary>
        /// Data group with test type, target and known concentration. It is visible only after a
        /// successful database connection check, and its three fields are copied into the sequence
        /// on every save.
        /// </summary>
        private System.Windows.Forms.GroupBox m_gbData;
        private System.Windows.Forms.TextBox m_ctrlKnownConcentration;
        private System.Windows.Forms.Label label_known_conc;
        private System.Windows.Forms.ComboBox m_cbTarget;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox m_cbTestType;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contaminantToolStripMenuItem;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.ToolStripMenuItem libraryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem createToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveReferenceSpectrumToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutWelnoRioRamanControllerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem analyzeToolStripMenuItem;
        private System.Windows.Forms.ToolTip toolTips;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripLaserStatusLabel;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.ToolStripMenuItem overlayToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.Button m_buttonFocus;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripFileLabel;
        /// <summary>
        /// Progress timer that the base form drives from m_nEstimatedMilliseconds. The designer
        /// sets it to 1000 ms, and the interactive path sets 1000 ms again before starting it.
        /// </summary>
        private System.Windows.Forms.Timer m_timerProgress;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem buildCurveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
        /// <summary>
        /// Advanced controls group with the delay time, background and continuous options. It is
        /// shown only when the advanced permission bit is set, and it is moved and stretched when
        /// the data group is hidden.
        /// </summary>
        private System.Windows.Forms.GroupBox m_gbAdvancedSpectrometerControls;
        private System.Windows.Forms.Label label10;
        /// <summary>
        /// Delay in milliseconds between spectra. Both GetDelayTime and the interactive time
        /// estimate read empty or non-numeric text as 0 because TryParse leaves the out value at 0.
        /// </summary>
        private System.Windows.Forms.TextBox m_ctrlDelayTime;
        private System.Windows.Forms.ToolStripMenuItem saveRawToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveRawDataToolStripMenuItem;
        /// <summary>
        /// Results table. Both run paths clear its rows at the start, UpdateResults adds one line
        /// per spectrum and ProcessResultsList adds the final row.
        /// </summary>
        private WelnoRio.UI.ResultsView m_resultsView;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private System.Windows.Forms.GroupBox groupBox2;

        /// <summary>
        /// The constructor only builds controls, registers them with the base and loads the
        /// spectrometer list. Database, permission, updater and chart setup wait for the Load
        /// handler, which reads the settings stored here.
        /// </summary>
        public AdvancedORCFormNew(ApplicationSettings appSettings)
        {
            // Creates every designer control. All control fields are null until this returns,
            // which is why SetUIMembers must come after it.
            InitializeComponent();

            SetUIMembers();

            // The spectrometer list is loaded from file, or created when the file cannot be read.
            m_spectrometerList = SpectrometerList.DeserializeOrCreate(S_strSpectrometerDataFile);
            KeyPreview = true;

            // The settings are only stored here. The Load handler, InitializeDatabase and the
            // settings dialog read permissions, database, logo and report options from this
            // property later.
            OrcApplicationSettings = appSettings;
        }

        /// <summary>
        /// Hands the designer controls to the base form, which works through these properties. This
        /// must run after InitializeComponent, while the fields are set.
        /// </summary>
        public void SetUIMembers()
        {
            // From here on the base form works through these properties, so later replacement of a
            // designer field would not reach the base unless this method is called again.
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
        /// Runs a data collection from automation.xml without dialogs. It returns false when the
        /// file is missing (a template is written instead), when the analyte cannot be loaded, when
        /// calibration is invalid, when the integration time is rejected, or when anything throws.
        /// It returns true once collection has been started.
        /// </summary>
        protected async Task<bool> AutomatedOperation()
        {
            // The automation file has a fixed name in the application settings directory, so only
            // one automated configuration exists per settings location.
            string strAutomationFilename = Path.Combine(BaseApplicationSettings.ApplicationSettingsPath, "automation.xml");

            try
            {
                // A null result is treated as no usable automation file. In that case a template
                // with a default analyte path is written and the method returns false without
                // touching the spectrometer.
                AutomatedOrcOperation automation =
                    XmlFileSerialization.Deserialize<AutomatedOrcOperation>(strAutomationFilename);

                if (automation == null)
                {
                    automation = new AutomatedOrcOperation
                    {
                        AnalyteFilename = Path.Combine(BaseApplicationSettings.AnalytesPath, "Amine-MEA (LPM) 1.1.0.xml")
                    };
                    // A template is written on first use so the file can be edited. The run itself
                    // does not start until the next attempt.
                    XmlFileSerialization.Serialize<AutomatedOrcOperation>(automation, strAutomationFilename);

                    //Write the configured analyte here if no automation.xml exists
                    return false;
                }

                // The pattern match fails both when Load returns null and when it returns an
                // object that is not an Analyte. Either case ends the run before any control or
                // sequence is changed.
                if (!(Analyte.Load(automation.AnalyteFilename) is Analyte an))
                    return false;

                // SetCurrentAnalyte also sets m_cbTarget and reconfigures the results view. The
                // analyte set here is later used for version metadata, for the background count in
                // the time estimate, and in AutomatedSaveData.
                SetCurrentAnalyte(an);

                // Set the test type correctly
                m_cbTestType.Text = automation.TestType;

                //Set the known concentration
                m_ctrlKnownConcentration.Text = automation.Concentration;

                // Calibration is checked after the analyte is chosen, so an invalid calibration
                // still leaves the new analyte, test type and concentration in the controls.
                if (!CurrentSpectrometer.IsCalibrationValid())
                {
                    log.Error(Messages.Error($"{CommonResources.InvalidCalibration}"));
                    return false;
                }

                // The run name from the file becomes the cartridge number, which interactive runs
                // get from GetUserInfoEntry instead. AutomatedSaveData later writes it into the
                // sequence and the notes.
                m_strCartridgeNumber = automation.RunName;
                // Unlike the interactive path, no autoscaling runs here. The integration-time text
                // box value, or 100 ms when it is not a number, goes straight to the spectrometer.
                if (!SetIntegrationTime(out int nIntTime))
                    return false;

                // Buttons are disabled only after every check has passed, so each early false
                // return above leaves the form fully usable.
                DisableSpectrometerButtons();

                // Removes any DisplayAll series left on the chart, so the new run starts with only
                // the standard series.
                DisplayAllSpectra(false);
                chartSpectrum.ShowReferenceSpectrum(false);
                CtrlNotes.Clear();
                m_resultsView.ClearRows();
                // A clean sequence replaces the previous data, so earlier spectra are not mixed
                // into this run.
                m_spectralDataSequence = CurrentSpectrometer.GetCleanSequence(m_spectralDataSequence);
                ResultList.Clear();

                if (m_anCurrentAnalyte != null)
                {
                    CtrlNotes.Text = string.Format(CommonResources.AnalysisSetupTitle + Environment.NewLine, m_anCurrentAnalyte.Name);
                    // Analyte version metadata is stored with the sequence so saved data records
                    // which analyte definition produced it.
                    m_spectralDataSequence.Metadata.Add(m_anCurrentAnalyte.GetVersionMetadata());
                }

                // A spectra count that is not a number falls back to 1.
                if (!int.TryParse(m_ctrlSpectraCount.Text, out NumberSpectraToTake))
                    NumberSpectraToTake = 1;

                // The starting count is kept separately because NumberSpectraToTake is decremented
                // once per spectrum. The estimate below uses the original count.
                m_nStartingSpectraToTake = NumberSpectraToTake;

                toolStripProgressBar.Value = 0;
                m_nEstimatedMilliseconds = 0;

                if (TakeBackgroundSpectrum)
                {
                    // With OneBackgroundScan one background exposure is counted, otherwise one per
                    // spectrum. For example, 4 spectra at 250 ms count 250 ms or 1000 ms of
                    // background time.
                    int numBackgrounds = m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan ? 1 : m_nStartingSpectraToTake;
                    m_nEstimatedMilliseconds = nIntTime * numBackgrounds;
                }

                int nDelayTime = 0;
                // The automated run uses no delay between spectra, so only exposures count. For
                // example, 3 spectra at 200 ms with one background scan gives 200 + 3 × 200 = 800
                // ms.
                m_nEstimatedMilliseconds += (m_nStartingSpectraToTake * nIntTime) + ((m_nStartingSpectraToTake - 1) * nDelayTime);

                // Unlike the interactive path, no interval is set here. The timer keeps its
                // current interval, which the designer and buttonTakeData both set to 1000 ms.
                m_timerProgress.Start();
                //Begin data Collection
                SpectrometerCancellationTokenSource = new System.Threading.CancellationTokenSource();
                try
                {
                    // Exceptions here are logged and turn the remaining count into -1, but they
                    // are caught inside this block, so the method still returns true.
                    await StartAutomatedDataSpectrometerAsync();
                }
                catch (Exception ex) { log.Error("TakeData " + ex.Message); NumberSpectraToTake = -1; }
            }
            catch
            {
                // Any exception before collection starts returns false without being logged. This
                // covers file, analyte and control errors as well as errors from the spectrometer
                // setup.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each pass collects one spectrum, appends it to the sequence and decrements the remaining
        /// count. A positive count or Continuous mode moves on to the interactive collection path.
        /// A count of exactly 0 processes results and writes them to the database. A negative
        /// count, set after an exception, only resets the UI.
        /// </summary>
        protected virtual async Task<bool> StartAutomatedDataSpectrometerAsync()
        {
            try
            {
                // One acquisition is awaited. TakeBackgroundSpectrum is passed so the spectrometer
                // is told whether this acquisition needs a background. Any failure sets the count
                // to -2, resets the UI and returns false.
                await CurrentSpectrometer.RunSpectrometerTask(ReportProgress, SpectrometerCancellationTokenSource, TakeBackgroundSpectrum);
            }
            catch (Exception ex) { log.Error("StartAutomatedDataSpectrometerAsync " + ex.Message); NumberSpectraToTake = -2; ResetSpectrometerUI(); return false; }

            // The new spectrum is appended before the count is decremented and the display is
            // updated, so the chart always includes the spectrum just taken.
            CurrentSpectrometer.AddDataToSequence(m_spectralDataSequence);
            NumberSpectraToTake--;
            UpdateDisplayWithData(m_spectralDataSequence.m_spectraData.Count, 0);
            // Cancellation is checked only after the spectrum has been stored. An aborted run
            // therefore keeps the spectra already taken but skips result processing and the
            // database write.
            if (SpectrometerCancellationTokenSource.IsCancellationRequested)
            {
                ResetSpectrometerUI();
                return true;
            }
            else if (CbContinuous.Checked || (NumberSpectraToTake > 0))
            {
                // A background is taken before later spectra only when the analyte asks for a
                // background per spectrum. With OneBackgroundScan set, only the first pass takes
                // one.
                TakeBackgroundSpectrum = !m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan;
                // Progress restarts at zero for the next spectrum.
                ReportProgress(0);
                try
                {
                    // With more than one spectrum, or in Continuous mode, the remaining spectra
                    // are collected by the base's StartDataSpectrometerAsync rather than by this
                    // method.
                    await StartDataSpectrometerAsync();
                }
                catch { NumberSpectraToTake = -1; }
            }
            else if (NumberSpectraToTake == 0)
            {
                // Reached when the last requested spectrum has just been stored. Final results are
                // processed and shown in the results view before the optional database write.
                ProcessResultsList();
                // The token is checked again because cancellation may be requested while results
                // are processed. Results are then shown but not stored.
                if (!SpectrometerCancellationTokenSource.IsCancellationRequested)
                    await AutomatedSaveData();

                ResetSpectrometerUI();
            }
            else
            {
                // Negative counts come from exceptions in the callers, so no results are processed
                // or saved and only the UI is reset.
                ResetSpectrometerUI();
            }

            return true;
        }

        public async Task<bool> AutomatedSaveData()
        {
            // The form fields are copied into the sequence first, so the snapshot taken below
            // carries the test type, target, concentration and cartridge number to the database.
            m_spectralDataSequence.m_strTestType = m_cbTestType.Text;
            m_spectralDataSequence.m_strTarget = m_cbTarget.Text;
            m_spectralDataSequence.m_strKnownConc = m_ctrlKnownConcentration.Text;
            m_spectralDataSequence.m_strCartridgeNum = m_strCartridgeNumber;
            m_spectralDataSequence.m_strOrcRev = Application.ProductVersion;
            // Unlike SaveData, the automated path appends only the user metadata. There is no
            // notes dialog, so no dialog metadata is added.
            m_spectralDataSequence.Metadata += m_userMetadata.DeepCopy();

            // This header is fixed English text, while SaveData builds the same lines from
            // localized resources.
            string strNotes = $"Collected with ORC version {Application.ProductVersion} on OT2 with {CurrentSpectrometer}";
            // The exposure time reads the first spectrum, which exists because this runs only
            // after AddDataToSequence. Splitting on '\n' and joining with Environment.NewLine
            // turns each line feed into the platform newline but leaves any '\r' in place.
            List<string> listNotes = new List<string>
            {
                strNotes,
                $"Exposure Time: {m_spectralDataSequence.m_spectraData[0].m_nIntegrationTime} ms",
                "Notes: " + string.Join(Environment.NewLine, CtrlNotes.Text.Split('\n')),
                "Cartridge: " + m_strCartridgeNumber,
                "Version: " + m_anCurrentAnalyte.Version,
            };
            m_spectralDataSequence.m_strNotes = string.Join(Environment.NewLine, listNotes);

            // A deep copy is serialized so the background write sees a fixed snapshot. Later
            // changes to m_spectralDataSequence on the UI thread do not reach it.
            Sequence seq = m_spectralDataSequence.DeepCopy();

            // The database write runs off the UI thread but is awaited, so the automated run ends
            // only after it completes.
            if (m_dbSerialization == null)
            {
                log.Error("AutomatedSaveData: database is not configured");
                return false;
            }

            var nRowId = await Task.Run(() => m_dbSerialization.Serialize(seq));
            // A failed write is only logged and returns false. There is no retry prompt as in
            // WriteDataToDatabase, so an automated run never waits on a dialog.
            if (nRowId < 0)
            {
                log.Error("AutomatedSaveData: database write did not succeed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Interactive save. It asks for a summary, optionally starts a database write, then writes
        /// the data files, an optional PDF report and an optional CSV. Report errors are logged,
        /// while other exceptions reach the caller.
        /// </summary>
        public override async Task<bool> SaveData()
        {
            m_spectralDataSequence.m_strTestType = m_cbTestType.Text;
            m_spectralDataSequence.m_strTarget = m_cbTarget.Text;
            m_spectralDataSequence.m_strKnownConc = m_ctrlKnownConcentration.Text;
            m_spectralDataSequence.m_strCartridgeNum = m_strCartridgeNumber;
            m_spectralDataSequence.m_strOrcRev = Application.ProductVersion;
            m_spectralDataSequence.Metadata += m_userMetadata.DeepCopy();

            List<string> listNotes = new List<string>();

            string strSummary = String.Empty;
            // The dialog receives m_dbTestFlag, the result of the last connection check in
            // InitializeDatabase.
            using (NotesEntryDialog notesDialog = new NotesEntryDialog(m_dbTestFlag))
            {
                // The dialog result is not checked, so closing it still saves with whatever
                // summary text and checkbox state it holds.
                notesDialog.ShowDialog();

                listNotes.Add(CommonResources.Summary + ": " + notesDialog.m_ctrlTextBox.Text + Environment.NewLine);
                strSummary = notesDialog.m_ctrlTextBox.Text;
                if (notesDialog.m_cbSaveToDatabase.Checked)
                {
                    // Database notes are the summary followed by the on-screen notes. They are
                    // kept in m_strDbNotes, separate from the file notes assembled below.
                    StringBuilder sbDbNote = new StringBuilder();
                    sbDbNote.AppendLine(notesDialog.m_ctrlTextBox.Text);
                    sbDbNote.Append(CtrlNotes.Text);

                    m_spectralDataSequence.m_strDbNotes = sbDbNote.ToString();
                    // The database write runs on a copy in a task that is not awaited. File saving
                    // below continues straight away, and the later Metadata += does not change
                    // what goes to the database.
                    Sequence SequenceToWriteToDb = m_spectralDataSequence.DeepCopy();
                    Task.Run(() => { WriteDataToDatabase(SequenceToWriteToDb); });
                }

                m_spectralDataSequence.Metadata += notesDialog.GetMetadata();
            }

            // The file notes begin with the summary line added inside the dialog block. The bare
            // summary text is appended again as the last item.
            listNotes.Add(string.Format($"{CommonResources.CollectedWith} {Application.ProductVersion} {CommonResources.On} {CurrentSpectrometer}"));
            // Index 0 is read, so a sequence without spectra throws here, after any database task
            // has already been started.
            listNotes.Add(string.Format($"{CommonResources.ExposureTime}: {m_spectralDataSequence.m_spectraData[0].m_nIntegrationTime} ms"));
            listNotes.Add(CommonResources.Notes + ": " + string.Join(Environment.NewLine, CtrlNotes.Text.Split('\n')));
            listNotes.Add(CommonResources.Cartridge + ": " + m_strCartridgeNumber);
            listNotes.Add(CommonResources.AnalyteVersion + ": " + m_anCurrentAnalyte.Version);
            listNotes.Add(strSummary);

            toolStripFileLabel.Text = CommonResources.StatusBarSavingData;
            // SerializeAll returns the output name. That name also names the folder that holds the
            // report and the CSV below.
            string strOutputFilename = m_spectralDataSequence.SerializeAll(m_strUserDataPath, listNotes, m_strCartridgeNumber);
            toolStripFileLabel.Text = string.Format($"{AdvancedOrc_CommonResources.DataSaved}", strOutputFilename);

            // The report is awaited, so the caller continues only after the PDF has been written
            // or its exception has been logged.
            if (OrcApplicationSettings.GenerateReport)
            {
                toolStripFileLabel.Text = AdvancedOrc_CommonResources.CreatingReport;
                // The report is written inside a folder named after the saved output, under the
                // user data path, for example <data path>\X\X plus the report extension.
                m_strReportFileName = Path.Combine(m_strUserDataPath, strOutputFilename, strOutputFilename + BaseResources.ReportFileExtension);
                Report report = new Report(m_strReportFileName);

                Image imgLogo = null;
                try
                {
                    // Image.FromFile keeps the logo file open until the image is disposed, which
                    // happens after the report call returns.
                    Image logo =string.IsNullOrEmpty(OrcApplicationSettings.Logo) || !File.Exists(OrcApplicationSettings.Logo) ?
                                   null : Image.FromFile(OrcApplicationSettings.Logo);
                    // The built-in logo is used when no custom logo is set or the file does not
                    // exist.
                    imgLogo = logo ?? CommonResources.WelnoRioLogo;

                    // Chart captures are made on the UI thread before the await, because capturing
                    // changes the chart's series and annotation selection.
                    var dict = GetImageDictionary();
                    // The report receives copies, so later changes to the live sequence or results
                    // do not affect the PDF being written.
                    await report.SavePdfReportAsync(m_spectralDataSequence.DeepCopy(), ResultList.DeepCopy(), dict, imgLogo);
                }
                catch (Exception ex) { log.Error(ex.Message); }
                imgLogo?.Dispose();

                toolStripFileLabel.Text = AdvancedOrc_CommonResources.ReportReady;
            }

            // The CSV goes into the same output folder as the report and shares its base name,
            // with a .csv extension.
            if (OrcApplicationSettings.WriteCsv)
                m_spectralDataSequence.SerializeCsv(Path.Combine(m_strUserDataPath, strOutputFilename, strOutputFilename + ".csv"));

            return true;
        }

        /// <summary>
        /// Builds the images for the report, keyed by analyte name. A MultiAnalyte gets one capture
        /// per contained analyte, each with that analyte's annotations selected. Any other analyte
        /// gets one capture. Dictionary.Add throws if two analytes share a name.
        /// </summary>
        private Dictionary<string, Image> GetImageDictionary()
        {
            const int nWidth = 1656; // This is 7" in 236 dpi
            const int nHeight = 592;

            Dictionary<string, Image> dict = new Dictionary<string, Image>();
            Image img = null;

            if (m_anCurrentAnalyte is MultiAnalyte ma)
            {
                // Save the index of the annotations
                int nOldCbIndex = SpectrumChart.m_cbAnalyteAnnotationDropdown.SelectedIndex;
                // Iterate over each analyte
                foreach (Analyte an in ma.AnalyteList)
                {
                    // Change annotation menu, then save bitmap of current chart
                    int index = SpectrumChart.m_cbAnalyteAnnotationDropdown.Items.IndexOf(an.Name);
                    // IndexOf returns -1 when the name is not in the dropdown, and a SelectedIndex
                    // of -1 clears the selection.
                    SpectrumChart.m_cbAnalyteAnnotationDropdown.SelectedIndex = index;
                    img = GetReportImage(nWidth, nHeight);

                    // Store bitmap in dictionary
                    dict.Add(an.Name, img);
                }
                // The user's annotation selection is restored after all captures, so the report
                // leaves the on-screen annotations as they were.
                SpectrumChart.m_cbAnalyteAnnotationDropdown.SelectedIndex = nOldCbIndex;
            }
            else
            {
                img = GetReportImage(nWidth, nHeight);
                // The analyte name is read for the key, so this throws when no analyte is
                // selected.
                dict.Add(m_anCurrentAnalyte.Name, img);
            }

            return dict;
        }

        /// <summary>
        /// Returns a bitmap image of the current raman spectrum chart
        /// If fewer than 10 spectra were taken, will display all spectra
        /// </summary>
        /// <returns></returns>
        private Image GetReportImage(int nWidth = 0, int nHeight = 0)
        {
            // For runs of up to 9 spectra, every spectrum is drawn into the capture. The
            // DisplayAll series is removed afterwards in all cases, so the on-screen chart returns
            // to a single spectrum.
            if (m_spectralDataSequence.Count < 10)
                DisplayAllSpectra();

            Image returnedImage = chartSpectrum.GetPrintableImage(nWidth, nHeight);

            DisplayAllSpectra(false);

            return returnedImage;
        }

        protected override void WriteDataToDatabase(Sequence seq)
        {
            // A nonzero row id means success and a negative value means failure. Choosing Retry
            // calls this method again, so it repeats until the write succeeds or the user cancels.
            if (seq == null || m_dbSerialization == null) return;

            // This returns the row_id if it was successful
            if (m_dbSerialization?.Serialize(seq) < 0)
            {
                if (MessageBox.Show(CommonResources.DatabaseNotWritten,
                        AdvancedOrc_CommonResources.Retry, MessageBoxButtons.RetryCancel) ==
                    DialogResult.Retry)
                    WriteDataToDatabase(seq);
            }
        }

        /// <summary>
        /// Runs at load and again after each accepted settings dialog. Each call first hides the
        /// data group and clears the test flag before checking the settings again.
        /// </summary>
        private void InitializeDatabase()
        {
            // The data group is shown only when the database is enabled, permitted, configured in
            // database.xml and reachable. Otherwise it stays hidden and m_dbTestFlag stays false.
            m_gbData.Visible = m_dbTestFlag = false;
            if (!OrcApplicationSettings.EnableDatabase)
                return;

            // Allowed tests the database permission bit. Without it the method ends with the data
            // group hidden.
            if (OrcApplicationSettings.Allowed(BaseApplicationSettings.MaskDatabase))
            {
                // database.xml is looked up in the directory of the settings file.
                string file = Path.Combine(Path.GetDirectoryName(BaseApplicationSettings.ApplicationSettingsFile),
                    "database.xml");
                m_dbServer = XmlFileSerialization.Deserialize<DatabaseServer>(file);

                // If null then the database is not configured so return
                if (m_dbServer == null)
                    return;

                m_dbSerialization = new MySqlSerialization(m_dbServer);
                // A failed connection check hides the data group. m_dbSerialization is still kept
                // in that case.
                m_gbData.Visible = m_dbTestFlag = m_dbSerialization?.ConnectionAvailable() ?? false;
            }
        }

        /// <summary>
        /// Startup order matters. InitializeDatabase must run before
        /// DisplayAdvancedSpectrometerAndDataControls, which reads m_gbData.Visible to decide where
        /// the advanced group goes and how big the buttons become.
        /// </summary>
        private void AdvancedORCForm_Load(object sender, EventArgs e)
        {
            log.Info("WelnoRio Raman Controller " + Application.ProductVersion + " started");
            CommonFormLoad();
            InitializeDatabase();

            // Only the library permission bit survives the mask. The menu is shown when that bit
            // is set.
            byte libraryMask = (byte) (OrcApplicationSettings.Permissions & BaseApplicationSettings.MaskLibrary);
            libraryToolStripMenuItem.Visible = 0 != libraryMask;
            // The same masking is used for the advanced bit. It gates the calibration-curve menu
            // here and the advanced controls group in DisplayAdvancedSpectrometerAndDataControls.
            byte nAdvOrcMask = (byte) (OrcApplicationSettings.Permissions &
                                       BaseApplicationSettings.MaskAdvancedORC); // Mask off all but one bit
            buildCurveToolStripMenuItem.Visible = 0 != nAdvOrcMask;

            DisplayAdvancedSpectrometerAndDataControls();

            // ConfigureContextMenu adds its keys with Dictionary.Add, so this handler must not run
            // twice on the same form.
            ConfigureContextMenu();

            // A file named on the command line is opened only after the menus and context menu are
            // configured.
            ProcessCommandLine();

            chartSpectrum.EnableDoubleClick = false;
            chartSpectrum.ConfigureLegend(Color.Black);

            // Only load the updater once
            m_update = new Updater();
            m_update.Start();

            // The label starts with the updater's current status and sits at the right end of the
            // status strip. The timer updates its text later.
            m_tsmiClickOnceStatus = new ToolStripLabel(m_update.Status) { Alignment = ToolStripItemAlignment.Right };
            statusStrip.Items.Add(m_tsmiClickOnceStatus);
            // 600000 ms is 10 minutes between updater status refreshes.
            m_timerUpdaterStatus.Interval = 600000;
            m_timerUpdaterStatus.SynchronizingObject = this;
            m_timerUpdaterStatus.Elapsed += M_timerUpdaterStatus_Elapsed;
            m_timerUpdaterStatus.Start();

            // The results view also gets this setting again whenever an analyte is set, because
            // SetCurrentAnalyte applies it too.
            m_resultsView.SetSignificantDigits(OrcApplicationSettings.SignificantDigits);
            // Focus is enabled only for spectrometers that implement IFocusableSpectrometer. The
            // settings handler checks this again after it replaces the spectrometer.
            UpdateDisplayForFocusableSpectrometers();
            // "Not Found" is logged when no spectrometer is loaded.
            log.Info("Spectrometer: " + (CurrentSpectrometer?.SerialNumber ?? "Not Found"));
        }

        private void UpdateDisplayForFocusableSpectrometers()
        {
            ButtonFocus.Enabled = CurrentSpectrometer is IFocusableSpectrometer;
        }

        private void DisplayAdvancedSpectrometerAndDataControls()
        {
            //If advanced mode and data controls are true, then display normally
            byte nAdvOrcMask = (byte) (OrcApplicationSettings.Permissions & BaseApplicationSettings.MaskAdvancedORC); // Mask off all but one bit
            m_gbAdvancedSpectrometerControls.Visible = 0 != nAdvOrcMask;

            // The advanced controls move into the hidden data group's place, while their right
            // edge stays where it was. For example, with X = 300 and width 200 (right edge 500),
            // moving to X = 10 gives width 490.
            if (m_gbAdvancedSpectrometerControls.Visible && !m_gbData.Visible)
            {
                // Stretch the advanced controls over the width of the peaks table
                 //Align the position of the advanced controls with the data
                int nStretch = m_gbAdvancedSpectrometerControls.Location.X + m_gbAdvancedSpectrometerControls.Width;
                m_gbAdvancedSpectrometerControls.Location = m_gbData.Location;
                m_gbAdvancedSpectrometerControls.Width = nStretch - m_gbAdvancedSpectrometerControls.Location.X;
            }

            // When both the advanced and data groups are hidden, the spectrometer group grows by
            // the advanced group's height. Focus and Take Data are enlarged to fill it, with Take
            // Data placed 5 px below Focus.
            if (!m_gbAdvancedSpectrometerControls.Visible && !m_gbData.Visible)
            {
                //Make the spectrometer buttons a bit wider and taller to fill the space better
                int nWidthPad = m_ctrlIntTime.Location.X + m_ctrlIntTime.Width;
                // Heights are added, so a second call would grow the group again. Only the Load
                // handler calls this method.
                SpectrometerControlGroupBox.Height += m_gbAdvancedSpectrometerControls.Height;
                // Focus moves 5 px down, and its height is set so its bottom lines up with the
                // bottom of the Abort button.
                m_buttonFocus.Location = new Point(m_buttonFocus.Location.X, m_buttonFocus.Location.Y + 5);
                m_buttonFocus.Height = (buttonAbort.Location.Y + buttonAbort.Height) - m_buttonFocus.Location.Y;
                // Focus width reaches the right edge of the integration-time box.
                m_buttonFocus.Width = nWidthPad - m_buttonFocus.Location.X;

                m_buttonTakeData.Location = new Point(m_buttonTakeData.Location.X,
                    m_buttonFocus.Location.Y + m_buttonFocus.Height + 5);
                // Take Data width reaches the right edge of the Abort button, and its height
                // matches Focus.
                m_buttonTakeData.Width = (buttonAbort.Location.X + buttonAbort.Width) - m_buttonTakeData.Location.X;
                m_buttonTakeData.Height = m_buttonFocus.Height;
            }
        }

        private void ProcessCommandLine()
        {
            string[] commandLineArgs = Environment.GetCommandLineArgs();

            // Argument 0 is the executable path. Only the first real argument is used, and only
            // when its extension matches the XML extension exactly.
            if (commandLineArgs.Count() <= 1)
                return;

            if (Path.GetExtension(commandLineArgs[1]) == BaseResources.XmlFileExtension)
                OpenFile(commandLineArgs[1]);
        }

        /// <summary>
        /// Fires every 10 minutes on the UI thread. It refreshes the status label and keeps exactly
        /// one Update item under About while an update is available.
        /// </summary>
        private void M_timerUpdaterStatus_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Toolstrip status label
            if (statusStrip.Items.Contains(m_tsmiClickOnceStatus))
            {
                var idx = statusStrip.Items.IndexOf(m_tsmiClickOnceStatus);
                // The status label is updated in place, found by reference, and only if it is
                // still on the strip.
                statusStrip.Items[idx].Text = m_update.Status;
            }

            // Update the drop down menu bar
            string strText = AdvancedOrc_CommonResources.Update;
            if (m_update.UpdateAvailable)
            {
                // The item's Name equals its text, so ContainsKey prevents duplicates and
                // RemoveByKey finds the same item later.
                if (!aboutToolStripMenuItem.DropDownItems.ContainsKey(strText))
                    aboutToolStripMenuItem.DropDownItems.Add(new ToolStripMenuItem(strText) { Name = strText });
                // Returning here leaves the Update item in place for as long as an update is
                // available.
                return;
            }

            if (aboutToolStripMenuItem.DropDownItems.ContainsKey(strText))
                aboutToolStripMenuItem.DropDownItems.RemoveByKey(strText);
        }

        protected override bool LoadAndConfigureSpectrometer()
        {
            return base.LoadAndConfigureSpectrometer();
        }

        /// <summary>
        /// Writes the whole sequence as CSV to a fixed file name on the desktop. Nothing is written
        /// and no message appears when the sequence is null or empty.
        /// </summary>
        private void saveRawDatatoolStripMenuItem_Click(object sender, EventArgs e)
        {
            string strFilename = "data.csv";
            string strSaveFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), strFilename);

            if (m_spectralDataSequence != null && m_spectralDataSequence.Count > 0)
            {
                m_spectralDataSequence.SerializeCsv(strSaveFilename);

                MessageBox.Show(string.Format($"{AdvancedOrc_CommonResources.SavedToDesktopAs}", strFilename));
            }
        }

        private void gRAMSSPCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string strFilename = "data.spc";
            string strSaveFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), strFilename);

            GramsSpc.Save(strSaveFilename, ref m_spectralDataSequence);

            MessageBox.Show(string.Format($"{AdvancedOrc_CommonResources.SavedToDesktopAs}", strFilename));
        }

        /// <summary>
        /// Old result rows are cleared before the base loads new data, so the table never shows
        /// results from the previous sequence.
        /// </summary>
        protected override void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_resultsView.ClearRows();

            // Load the spectrum
            base.loadToolStripMenuItem_Click(sender, e);
        }

        protected override void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            base.exitToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Opens the calibration-curve dialog on the current data path. The menu that calls this is
        /// visible only with the advanced permission bit.
        /// </summary>
        private void buildCurveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (AnalyteCalibrationDialog curveDlg = new AnalyteCalibrationDialog(m_strCurrentDataPath))
            {
                curveDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Loads a saved sequence, subtracts its background and adds it to the chart as an extra
        /// series. A tool-strip button is added for that series, and its menu is used to remove it
        /// later.
        /// </summary>
        private void overlayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = BaseResources.WelnoRioXMLFileFilter;
                openFileDialog.InitialDirectory = m_strCurrentDataPath;

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string strFilename = openFileDialog.FileName;

                    // A file that cannot be deserialized ends the handler silently, with no series
                    // or button added.
                    Sequence background = Sequence.Deserialize(strFilename);

                    if (background == null)
                        return;

                    // Generate the display seqeunce
                    SpectralFilterSet filterSet = new SpectralFilterSet(background);
                    SpectralFilter bkgSubtract = new BackgroundSubtractionFilter();

                    filterSet.Add(bkgSubtract);
                    // Background subtraction runs on the loaded sequence itself, so the overlay
                    // matches the processed view rather than raw counts.
                    filterSet.Process(null);

                    // The legend text is limited to the first 20 characters of the cartridge
                    // number. Shorter names are kept whole.
                    string strLegendText = background.m_strCartridgeNum.Substring(0, Math.Min(background.m_strCartridgeNum.Length, 20));
                    // The overlay is read back as the last entry of Series and SeriesData right
                    // after this call, so nothing may add series in between.
                    chartSpectrum.AddSequence(filterSet.output, Color.White, null);
                    chartSpectrum.Series.Last().LegendText = strLegendText;

                    Image imgAnalyteImage = null;

                    string strAnalyteFilename = Path.Combine(Path.GetDirectoryName(strFilename), AdvancedOrc_CommonResources.SavedSpectrumFileNamePng);
                    // An image saved next to the data file, if present, becomes the overlay
                    // button's icon.
                    if (File.Exists(strAnalyteFilename))
                        imgAnalyteImage = Image.FromFile(strAnalyteFilename);

                    // The button text is the series display name without trailing underscores. The
                    // remove handler relies on this and appends "_" to rebuild the series name.
                    ToolStripButton tsb = new ToolStripButton(chartSpectrum.SeriesData.Last().DisplayName.TrimEnd('_'), imgAnalyteImage, toolStripOverlayButton_Click)
                    {
                        TextAlign = ContentAlignment.MiddleLeft,
                        ImageAlign = ContentAlignment.MiddleLeft,
                        ToolTipText = strLegendText
                    };

                    // Right mouse-down and the normal click both open the same delete menu for
                    // this overlay.
                    tsb.MouseDown += toolStripOverlayButton_MouseDown;

                    toolSpectraStrip.Items.Add(tsb);
                }
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (AdvancedORCAboutBox AboutDlg = new AdvancedORCAboutBox($"{CommonResources.Version} {Assembly.GetExecutingAssembly().GetName().Version}"))
            {
                AboutDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Replaces settings, database and spectrometer from the options dialog. Re-enabling the
        /// buttons afterwards also depends on the spectrometer being initialized.
        /// </summary>
        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Settings cannot change while the spectrometer is running, because the spectrometer
            // may be replaced below.
            if (CurrentSpectrometer.m_bIsRunning)
            {
                MessageBox.Show(Messages.Error($"{CommonResources.CancelActiveSpectrometer}"));
                return;
            }

            using (ORCSettingsDialog settingsDialog = new ORCSettingsDialog(OrcApplicationSettings))
            {
                log.Info("Loading the settings dialog");

                if (settingsDialog.ShowDialog() == DialogResult.OK)
                {
                    // Order matters: the database is configured first, then the spectrometer from
                    // the new settings, and the chart range is taken from the new spectrometer's
                    // wavenumber limits.
                    OrcApplicationSettings = settingsDialog.GetApplicationSettings();
                    InitializeDatabase();
                    CurrentSpectrometer = OrcApplicationSettings.Spectrometer;
                    LoadAndConfigureSpectrometer();
                    if (CurrentSpectrometer != null)
                        chartSpectrum.SetChartRange(CurrentSpectrometer.WavenumberStart, CurrentSpectrometer.WavenumberEnd);

                    UpdateDisplayForFocusableSpectrometers();
                    log.Info("Finished the settings dialog with OK: " + CurrentSpectrometer?.SerialNumber);
                }
            }

            // A spectrometer left uninitialized is initialized even when the dialog was cancelled.
            if (CurrentSpectrometer != null && !CurrentSpectrometer.IsInitialized)
                CurrentSpectrometer.Initialize();

            // File-based spectrometers only replay data, so the acquisition buttons are not
            // re-enabled for them.
            if (CurrentSpectrometer != null && !(CurrentSpectrometer is IFileSpectrometer) && CurrentSpectrometer.IsInitialized)
            {
                EnableSpectrometerButtons();

                ButtonTakeData.BackColor = SystemColors.Control;
                ButtonTakeData.Text = $"{CommonResources.StartDataCollection}";
            }
        }

        /// <summary>
        /// Saves a PDF report to a path the user chooses. The designer wires the Print menu item to
        /// this handler.
        /// </summary>
        private void generateReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_spectralDataSequence?.Count == 0)
                return;

            using (SaveFileDialog savePDF = new SaveFileDialog())
            {
                savePDF.FileName = "report" + BaseResources.ReportFileExtension;
                savePDF.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                savePDF.Filter = CommonResources.Reports + "|*" + BaseResources.ReportFileExtension;

                if (savePDF.ShowDialog() == DialogResult.OK)
                {
                    // Same logo rule as SaveData: a custom logo is used only when its path is set
                    // and the file exists, otherwise the built-in logo.
                    Image imgLogo = string.IsNullOrEmpty(OrcApplicationSettings.Logo) || !File.Exists(OrcApplicationSettings.Logo) ?
                                    CommonResources.WelnoRioLogo : Image.FromFile(OrcApplicationSettings.Logo);
                    Report report = new Report(savePDF.FileName);

                    var dict = GetImageDictionary();

                    report.SavePdfReportAsync(m_spectralDataSequence.DeepCopy(), ResultList.DeepCopy(), dict, imgLogo);
                }
            }
        }

        /// <summary>
        /// Opens the library editor on the user library path. The library menu is visible only with
        /// the library permission bit.
        /// </summary>
        private void createLibraryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (LibraryDialog libraryDlg = new LibraryDialog(BaseApplicationSettings.UserLibraryPath))
            {
                libraryDlg.ShowDialog();
            }
        }

        private void ConfigureContextMenu()
        {
            // Keys must equal the context-menu item text. The click handler indexes this
            // dictionary by item.Text, and setting a missing key adds it.
            m_dictAnalysisRoutines.Add("background subtraction", true);
            // Only background subtraction starts enabled. The other routines stay off until the
            // user checks them in the menu.
            m_dictAnalysisRoutines.Add("spectrum subtraction", false);
            m_dictAnalysisRoutines.Add(CommonResources.Average, false);
            m_dictAnalysisRoutines.Add("smoothing", false);
            m_dictAnalysisRoutines.Add("first derivative", false);
            m_dictAnalysisRoutines.Add("second derivative", false);

            // UpdateSpectrumChart is passed to the menu so it can redraw the chart after changes.
            spectrumContextMenuStrip.Initialize(m_dictAnalysisRoutines, UpdateSpectrumChart);
        }

        /// <summary>
        /// Clicks on items that are not menu items skip the toggle but still redraw the chart.
        /// </summary>
        private void spectrumContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem is ToolStripMenuItem)
            {
                var item = e.ClickedItem as ToolStripMenuItem;

                //Toggle Checked status
                item.Checked = !item.Checked;
                m_dictAnalysisRoutines[item.Text] = item.Checked;
            }

            UpdateSpectrumChart();
        }

        protected override void SetCurrentAnalyte(Analyte an)
        {
            base.SetCurrentAnalyte(an);

            m_cbTarget.Text = m_anCurrentAnalyte.Name;
            // The results view gets the new analyte and then the significant-digit setting, so
            // changing analyte also reapplies the display format.
            m_resultsView.SetAnalyte(an);
            m_resultsView.SetSignificantDigits(OrcApplicationSettings.SignificantDigits);
        }

        protected override void buttonAbort_Click(object sender, EventArgs e)
        {
            base.buttonAbort_Click(sender, e);
        }

        /// <summary>
        /// Focusing temporarily forces continuous collection, one spectrum with a single
        /// background, and the focus parameters. The user's settings are saved first and restored
        /// after the focus loop ends, whether it finishes normally or throws.
        /// </summary>
        private async void m_buttonFocus_Click(object sender, EventArgs e)
        {
            // Calibration is checked before any setting is saved or changed, so an invalid
            // calibration leaves the form untouched.
            if (!CurrentSpectrometer.IsCalibrationValid())
            {
                MessageBox.Show(Messages.Error($"{CommonResources.InvalidCalibration}"));
                return;
            }

            Spectrometer sp = CurrentSpectrometer;
            if (sp is IFocusableSpectrometer iFoc)
            {
                SpectrometerParameters currentParameters = new SpectrometerParameters
                {
                    Power = (SpectrometerParameters.PowerLevelEnum)CurrentSpectrometer.PowerLevel,
                    TakeBackgroundScans = TakeBackgroundSpectrum,
                    OneBackgroundScan = m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan,
                    Continuous = m_cbContinuous.Checked,
                };

                // The Continuous box is locked while focusing, because the focus loop runs with
                // Continuous forced on below.
                m_cbContinuous.Enabled = false;

                IsFocusing = true;

                // The focus parameters are applied to the spectrometer, and their integration time
                // is shown in the notes.
                SpectrometerParameters focusParameters = GetFocusParameters();
                
                CurrentSpectrometer.SetupDataCollection(focusParameters);
                
                DisableSpectrometerButtons();

                chartSpectrum.ShowReferenceSpectrum(OrcApplicationSettings.OverlaySpectrumDuringFocus);
                SpectrometerCancellationTokenSource = new System.Threading.CancellationTokenSource();
                m_spectralDataSequence = CurrentSpectrometer.GetCleanSequence(m_spectralDataSequence);
                ResultList.Clear();
                m_resultsView.ClearRows();
                CtrlNotes.Clear();
                CtrlNotes.Text = string.Format($"{CommonResources.StartingFocusRoutine}" + Environment.NewLine,
                    focusParameters.IntegrationTime);

                NumberSpectraToTake = 1;
                TakeBackgroundSpectrum = true;
                // This writes into the current analyte's settings, which are shared with normal
                // collection. That is why it is put back below.
                m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan = true;
                m_cbContinuous.Checked = true;

                // InitializeFocus and FinalizeFocus bracket the loop on the focusable interface.
                // FinalizeFocus runs even when the loop throws, because the exception is caught
                // just before it.
                iFoc.InitializeFocus();

                try
                {
                    await StartFocusSpectrometerAsync();
                }
                catch
                {
                    NumberSpectraToTake = -1;
                }

                // Reset the parameters
                iFoc.FinalizeFocus();

                // The UI is reset before the Continuous box and other settings are restored, so
                // the restored values are what remain afterwards.
                ResetSpectrometerUI();

                m_cbContinuous.Enabled = true;
                m_cbContinuous.Checked = currentParameters.Continuous;
                TakeBackgroundSpectrum = currentParameters.TakeBackgroundScans;
                m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan = currentParameters.OneBackgroundScan;
                // The power level may have been changed by the focus parameters, so it is set back
                // from the saved value.
                CurrentSpectrometer.PowerLevel = (int)currentParameters.Power;

                IsFocusing = false;
            }
            else
            {
                MessageBox.Show(
                    Messages.Error($"{WelnoRio.Spectrometers.CommonResources.CannotFocusSpectrometer}"));
            }
        }

        private async void buttonTakeData_Click(object sender, EventArgs e)
        {
            // Calibration is checked before the user dialog, so an invalid calibration never
            // prompts for a cartridge number.
            if (!CurrentSpectrometer.IsCalibrationValid())
            {
                MessageBox.Show(Messages.Error($"{CommonResources.InvalidCalibration}"));
                return;
            }

            // A cancelled information dialog ends the click here with the buttons still enabled
            // and no sequence cleared.
            if (!GetUserInfoEntry())
                return;

            // A rejected integration time also returns before the buttons are disabled.
            if (!SetIntegrationTime(out int nIntTime))
                return;

            DisableSpectrometerButtons();

            // Autoscaling may replace the integration time, and the time estimate below uses the
            // returned value.
            nIntTime = await RunIntegrationTimeAutoscale(nIntTime);

            DisplayAllSpectra(false);
            // Unlike the automated path, the base spectrum is hidden as well. The next
            // UpdateSpectrumChart shows it again.
            chartSpectrum.HideBaseSpectrum();
            chartSpectrum.ShowReferenceSpectrum(false);
            CtrlNotes.Clear();
            m_resultsView.ClearRows();
            m_spectralDataSequence = CurrentSpectrometer.GetCleanSequence(m_spectralDataSequence);
            ResultList.Clear();
            // The key is matched case-insensitively. The value is parsed with the invariant
            // culture, and anything missing or unparseable falls back to 1.0. For example, "2.5"
            // gives 2.5, while "2,5" fails and gives 1.0.
            var userMetadata = m_userMetadata.Items.Find(um => um.Key.ToUpper() == "USERSCALINGFACTOR");

            // The factor is stored on ResultList and also shown on the chart as an annotation, so
            // both reflect the same value for this run.
            ResultList.UserScalingFactor = userMetadata != null && double.TryParse(userMetadata.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double result) ? result : 1.0;
            SpectrumChart.SetScaleAnnotation(ResultList.UserScalingFactor);

            if (m_anCurrentAnalyte != null)
            {
                CtrlNotes.Text = string.Format(CommonResources.AnalysisSetupTitle + Environment.NewLine, m_anCurrentAnalyte.Name);
                m_spectralDataSequence.Metadata.Add(m_anCurrentAnalyte.GetVersionMetadata());
            }

            // As in the automated path, a count that is not a number becomes 1.
            if (!int.TryParse(m_ctrlSpectraCount.Text, out NumberSpectraToTake))
                NumberSpectraToTake = 1;

            m_nStartingSpectraToTake = NumberSpectraToTake;

            toolStripProgressBar.Value = 0;
            m_nEstimatedMilliseconds = 0;

            if (TakeBackgroundSpectrum)
            {
                int numBackgrounds = m_anCurrentAnalyte.SpectrometerSettings.OneBackgroundScan ? 1 : m_nStartingSpectraToTake;
                m_nEstimatedMilliseconds = nIntTime * numBackgrounds;
            }

            // An empty or invalid delay counts as 0 ms.
            int.TryParse(m_ctrlDelayTime.Text, out int nDelayTime);
            // The estimate counts every exposure plus one delay between each pair of spectra, not
            // after the last one. For example, 5 spectra at 100 ms with a background before each
            // one and a 200 ms delay gives 500 + 500 + 4 × 200 = 1800 ms. With a single spectrum
            // the delay term is 0.
            m_nEstimatedMilliseconds += (m_nStartingSpectraToTake * nIntTime) + ((m_nStartingSpectraToTake - 1) * nDelayTime);

            // The interval is set back to 1000 ms before every interactive run.
            m_timerProgress.Interval = 1000;
            m_timerProgress.Start();

            //Begin data Collection
            SpectrometerCancellationTokenSource = new System.Threading.CancellationTokenSource();
            try
            {
                await StartDataSpectrometerAsync();
            }
            catch (Exception ex) { log.Error("TakeData " + ex.Message); NumberSpectraToTake = -1; }
        }

        /// <summary>
        /// Asks for the cartridge number and user metadata. It returns true only when the dialog
        /// ends with OK.
        /// </summary>
        private bool GetUserInfoEntry()
        {
            // The allowed cartridge-name length depends on the user data path, which keeps the
            // resulting file paths within limits.
            int nMaxLength = DataValidation.GetValidCartridgeNameStringLength(m_strUserDataPath);
            // Resources of the runtime type supply the form's own icon for the dialog.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(GetType());

            // The key "c" maps to the known concentration text, which ParseCartridgeString
            // receives together with the entered cartridge string.
            Dictionary<string, string> dict = new Dictionary<string, string>() { { "c", m_ctrlKnownConcentration.Text } };

            // Take the user metadata and apply it back to the control
            using (InformationEntryDialogBox InfoDlg = new InformationEntryDialogBox(nMaxLength, AdvancedOrc_CommonResources.SerialNumberTooLong, m_userMetadata))
            {
                InfoDlg.Icon = (Icon)resources.GetObject("$this.Icon");
                InfoDlg.m_strTitle = CommonResources.CartridgeSerialNumber;
                InfoDlg.m_strHeader = CommonResources.EnterSerialNumber;
                // The dialog starts with the previous cartridge number, so repeated runs can reuse
                // it.
                InfoDlg.m_strEditBox = m_strCartridgeNumber;

                // The metadata and cartridge number are taken even when the dialog is cancelled.
                // Only the return value tells the caller whether to continue.
                DialogResult RetVal = InfoDlg.ShowDialog();

                // Always take the new user data regardless of button pressed (for now)
                m_userMetadata = InfoDlg.GetMetadata();

                // Always replace the cartridge # with the user string IF
                m_strCartridgeNumber = DataValidation.ReplaceNonFileNameCharacters(DataValidation.ParseCartridgeString(InfoDlg.m_strEditBox, dict), "_");

                return RetVal == DialogResult.OK;
            }
        }

        /// <summary>
        /// Uses the same parse as the estimate in buttonTakeData, so empty or invalid text gives a
        /// delay of 0 ms.
        /// </summary>
        protected override int GetDelayTime()
        {
            int.TryParse(m_ctrlDelayTime.Text, out int nDelayTime);
            return nDelayTime;
        }

        private bool SetIntegrationTime(out int nIntTime)
        {
            // Text that is not a number falls back to 100 ms. The spectrometer's answer to
            // SetupDataCollection decides whether collection may start.
            if (!int.TryParse(m_ctrlIntTime.Text, out nIntTime))
                nIntTime = 100;

            return CurrentSpectrometer.SetupDataCollection(nIntTime);
        }

        /// <summary>
        /// Returns the input unchanged when the settings are null or autoscaling is off, so the
        /// caller can always use the returned value.
        /// </summary>
        private async Task<int> RunIntegrationTimeAutoscale(int nIntTime)
        {
            if (OrcApplicationSettings != null && OrcApplicationSettings.AutoscaleIntegrationTime)
            {
                // Autoscaling may raise the integration time to at most 500 ms. The chosen value
                // is written back to the text box.
                const int nMaxAutoscaleIntTime = 500;

                CtrlNotes.Text += $"{AdvancedOrc_CommonResources.RunningAutoscaling}" + Environment.NewLine;

                nIntTime = await CurrentSpectrometer.AutoscaleIntegrationTime(nMaxAutoscaleIntTime);
                m_ctrlIntTime.Text = nIntTime.ToString();

                // Reset the spectrometer and flush out the most recent data
                CtrlNotes.Text += string.Format($"{AdvancedOrc_CommonResources.AutoscalingComplete}" + Environment.NewLine, m_ctrlIntTime.Text);
                // The 500 ms pause lets data captured during autoscaling be flushed before the
                // real run starts.
                await Task.Delay(500);
            }

            return nIntTime;
        }

        /// <summary>
        /// Redraws the processed, raw and background series for the spectrum chosen in the spinner.
        /// Nothing happens when the sequence has no spectra.
        /// </summary>
        protected override void UpdateSpectrumChart()
        {
            if (m_spectralDataSequence.m_spectraData.Count() > 0)
            {
                // Maximum is set before Value because NumericUpDown throws when Value lies outside
                // its range. m_nDisplaySpectrum is 1-based, hence the -1 when indexing.
                m_udSequenceCount.Maximum = m_spectralDataSequence.m_spectraData.Count();
                m_udSequenceCount.Value = m_nDisplaySpectrum;

                List<double> sProcessedData = GetProcessedDataForDisplay(m_spectralDataSequence, m_nDisplaySpectrum - 1);

                SpectrumChart.ShowBaseSpectrum();

                // Add data to chart
                chartSpectrum.UpdateSeries(chartSpectrum.DefaultSeriesName, sProcessedData, null, m_spectralDataSequence.m_nWavenumbers, true);

                // Raw data series
                chartSpectrum.UpdateSeries(chartSpectrum.RawDataSeriesName,
                    m_spectralDataSequence.m_spectraData[m_nDisplaySpectrum - 1].m_sData, null,
                    m_spectralDataSequence.m_nWavenumbers, toolStripRawButton.Checked);

                // Overlay series
                if (toolStripBkgButton.Checked)
                    chartBackgroundOverlay();
                else
                {
                    // Without a background series there is nothing to hide.
                    if (chartSpectrum.HasBackgroundSeries)
                        chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Enabled = false;
                }
            }
        }

        /// <summary>
        /// The chart is redrawn first, and then the background series is enabled or disabled to
        /// match the button.
        /// </summary>
        private void toolStripBkgButton_Click(object sender, EventArgs e)
        {
            // Overlay series
            UpdateSpectrumChart();
            chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Enabled =
                toolStripBkgButton.Checked;
        }

        private void toolStripRawButton_Click(object sender, EventArgs e)
        {
            UpdateSpectrumChart();
        }

        private void m_udSequenceCount_ValueChanged(object sender, EventArgs e)
        {
            base.numericUpDownSeqCount_ValueChanged(sender, e);
        }

        /// <summary>
        /// Each per-spectrum result adds a line to the results view after the base update.
        /// </summary>
        protected override void UpdateResults()
        {
            base.UpdateResults();

            m_resultsView.AddResultLineItem(ResultList);
        }

        /// <summary>
        /// The final result row is added after the base has processed the list.
        /// </summary>
        protected override void ProcessResultsList()
        {
            base.ProcessResultsList();

            m_resultsView.AddFinalResult(ResultList);
        }

        public override List<double> GetProcessedDataForDisplay(Sequence sequence, int nSpectrumNumber)
        {
            return base.GetProcessedDataForDisplay(sequence, nSpectrumNumber);
        }

        protected override void chartSpectrum_Click(object sender, EventArgs e)
        {
            UpdateSpectrumChart();
        }

        private void chartBackgroundOverlay()
        {
            if (m_spectralDataSequence.m_spectraData.Count > 0)
            {
                // Old points are cleared first, so repeated redraws do not stack copies of the
                // background.
                chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Points.Clear();

                List<double> sWavenumbers = CurrentSpectrometer.Wavenumbers;

                // Background points are paired by index with the current spectrometer wavenumbers.
                // The two lists are assumed to be at least as long as the background data.
                for (int i = 0; i < m_spectralDataSequence.m_spectraBackground.m_sData.Count; i++)
                    chartSpectrum.Series[chartSpectrum.DefaultBackgroundSeriesName].Points.AddXY(sWavenumbers[i],
                        m_spectralDataSequence.m_spectraBackground.m_sData[i]);
            }
        }

        /// <summary>
        /// When b is true, every processed spectrum is added under the DisplayAll name and hidden
        /// from the legend. When b is false, those series are removed.
        /// </summary>
        private void DisplayAllSpectra(bool b = true)
        {
            if (b)
            {
                Sequence seq = ProcessSequence(m_spectralDataSequence);
                chartSpectrum.AddSequence(seq, Color.White, "DisplayAll");
                foreach (Series series in chartSpectrum.Series)
                    if (series.Name.Contains("DisplayAll"))
                        series.IsVisibleInLegend = false;
            }
            else
                chartSpectrum.RemoveSeries("DisplayAll");
        }

        // A handy function to use to get the same spectra display as the chart
        public Sequence ProcessSequence(Sequence seq)
        {
            // The output starts as a copy with its spectra removed, so background and metadata are
            // kept while the spectra are replaced by filtered ones.
            Sequence output = seq.DeepCopy();
            output.m_spectraData.Clear();

            // The working copy is only a one-spectrum container. Its background and metadata match
            // the input for every filter run.
            Sequence working = seq.DeepCopy();

            // A new filter set is built for each spectrum and fed that spectrum alone, so no
            // filter state carries over between spectra. Only the last output spectrum of each run
            // is kept.
            foreach (Spectrum spec in seq.m_spectraData)
            {
                SpectralFilterSet filterSet = GetDisplaySpectralFilterSet();

                // Reset the filters and sequence then add working spectrum
                working.m_spectraData.Clear();
                working.m_spectraData.Add(spec);

                // Run the filters
                filterSet.Process(working);

                // Add the spectrum and continue
                output.m_spectraData.Add(filterSet.output.m_spectraData.Last());
                // Wavenumbers come from the filter output, because filters may change the axis.
                // After the loop they reflect the last spectrum processed.
                output.m_nWavenumbers = filterSet.output.m_nWavenumbers;
            }

            // For an empty input the result is a copy without spectra that keeps the input's
            // wavenumbers.
            return output;
        }

        /// <summary>
        /// A left click on an overlay button opens its delete menu.
        /// </summary>
        private void toolStripOverlayButton_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripItem strip))
                return;

            ShowOverlayContextMenuStrip(strip.Text);
        }

        /// <summary>
        /// The menu stores the button text. The remove handler uses it to find both the chart
        /// series and the button.
        /// </summary>
        private void ShowOverlayContextMenuStrip(string strText)
        {
            OverlayContextMenuStrip cmStrip = new OverlayContextMenuStrip
            {
                AutoSize = true,
                m_strName = strText
            };

            cmStrip.Add(new ToolStripButton(text: "DEL",
                image: Resources.Images.DeleteSpectrumIcon,
                onClick: toolStripOverlayContextMenuStripRemove_Click));

            // The menu is shown at the current mouse position in screen coordinates.
            cmStrip.Show(MousePosition);
        }

        private void toolStripOverlayButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (!(sender is ToolStripItem strip))
                    return;

                ShowOverlayContextMenuStrip(strip.Text);
            }
        }

        /// <summary>
        /// Removes an overlay's chart series and its tool-strip button, both found by the name
        /// stored on the menu.
        /// </summary>
        private void toolStripOverlayContextMenuStripRemove_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripItem tsmi))
                return;

            if (!(tsmi.Owner is OverlayContextMenuStrip strip))
                return;

            // remove the chart series
            chartSpectrum.RemoveSeries(strip.m_strName + "_");

            // Find the item and remove it from the toolstrip
            int nIdx = -1;
            for (int i = 0; i < toolSpectraStrip.Items.Count; i++)
            {
                if (toolSpectraStrip.Items[i].Text == strip.m_strName)
                    nIdx = i;
            }

            // The match is tested with > 0, so the first item on the strip is never removed. That
            // first item is the designer separator. If several buttons share the name, the last
            // matching one is removed.
            if (nIdx > 0)
                toolSpectraStrip.Items.RemoveAt(nIdx);
        }

        protected override void ResetSpectrometerUI()
        {
            base.ResetSpectrometerUI();
        }

        protected override void cbContinuous_CheckedChanged(object sender, EventArgs e)
        {
            base.cbContinuous_CheckedChanged(sender, e);
        }

        protected override void m_ctrlIntTime_Validating(object sender, CancelEventArgs e)
        {
            base.m_ctrlIntTime_Validating(sender, e);
        }

        protected override void m_ctrlDelayTime_Validating(object sender, CancelEventArgs e)
        {
            base.m_ctrlDelayTime_Validating(sender, e);
        }

        protected override void m_ctrlSpectraCount_Validating(object sender, CancelEventArgs e)
        {
            base.m_ctrlSpectraCount_Validating(sender, e);
        }

        protected override void m_timerProgress_Tick(object sender, EventArgs e)
        {
            base.m_timerProgress_Tick(sender, e);
        }

        /// <summary>
        /// Ctrl+D starts the automated run, also when Shift or Alt is held, because HasFlag only
        /// requires Control. Every other key goes to the base handler.
        /// </summary>
        protected override async void BaseControllerForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in the constructor, so Ctrl+D reaches the form even when a child
            // control has focus.
            if (e.KeyValue == 'D' && ModifierKeys.HasFlag(Keys.Control))
                await AutomatedOperation();
            else
                base.BaseControllerForm_KeyDown(sender, e);
        }

        protected override void MainForm_LocationChanged(object sender, EventArgs e)
        {
            base.MainForm_LocationChanged(sender, e);
        }

        protected override void contaminantsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            base.contaminantsToolStripMenuItem_Click(sender, e);
        }

        private void ORC_DragEnter(object sender, DragEventArgs e)
        {
            // Any file drop is accepted here. Whether each file is an analyte or data is decided
            // in the drop handler.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.All : DragDropEffects.None;
        }

        private void ORC_DragDrop(object sender, DragEventArgs e)
        {
            // An analyte file is installed, added to the analyte menu and selected. Any other
            // dropped file is opened as data.
            foreach (string strFilename in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                // Each dropped file is tried as an analyte first. Only a null result makes it open
                // as data.
                Analyte an = Analyte.Load(strFilename);
                if (an != null)
                {
                    ApplicationSettings.InstallAnalyteFile(strFilename, false);
                    // The analyte menu is rebuilt for the current spectrometer type, so a newly
                    // installed analyte appears before it is selected.
                    AnalyteMenu.BuildAnalyteMenuItems(OrcApplicationSettings.LastAnalyte, CurrentSpectrometer.GetType().ToString(), null);
                    SetCurrentAnalyte(an);
                }
                else
                    OpenFile(strFilename);
            }
        }

        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Image logo = null;
            if (string.IsNullOrEmpty(OrcApplicationSettings.Logo) && File.Exists(OrcApplicationSettings.Logo))
                logo = Image.FromFile(OrcApplicationSettings.Logo);

            Image img = GetReportImage();
            e.HasMorePages = false;

            if (img != null)
                img.Dispose();
            if (logo != null)
                logo.Dispose();
        }

        /// <summary>
        /// Draws a 400 by 400 chart capture at the top-left of the page. The document always has a
        /// single page.
        /// </summary>
        private void printDocument_PrintSpectrum(object sender, PrintPageEventArgs e)
        {
            e.Graphics.DrawImage(GetReportImage(400, 400), 0, 0);
            e.HasMorePages = false;
        }

        #region --- Library --- 
        /// <summary>
        /// Saves the displayed processed spectrum as a one-spectrum reference sequence, normalized
        /// to the spectrometer's wavenumber range.
        /// </summary>
        private void saveReferenceSpectrumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_spectralDataSequence.m_spectraData.Count == 0) return;

            List<double> spectrum = GetProcessedDataForDisplay(m_spectralDataSequence, m_nDisplaySpectrum - 1);
            var newSeq = MakeReferenceSequenceFromList(spectrum);

            using (var save = new SaveFileDialog())
            {
                save.InitialDirectory = m_strCurrentDataPath;
                save.DefaultExt = "xml";
                save.Filter = BaseResources.WelnoRioXMLFileFilter;

                if (save.ShowDialog() == DialogResult.OK)
                {
                    string strFilename = save.FileName;
                    // The XML extension is appended when missing, so the file matches the filter
                    // used when opening.
                    if (Path.GetExtension(strFilename) != BaseResources.XmlFileExtension)
                        strFilename += BaseResources.XmlFileExtension;

                    newSeq.SerializeXml(strFilename);
                }
            }
        }

        /// <summary>
        /// Matches the displayed spectrum against a chosen library, shows the results and overlays
        /// the first matching spectrum.
        /// </summary>
        private void analyzeLibraryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_spectralDataSequence.Count == 0)
            {
                MessageBox.Show("Please take or load some data before trying a spectral library match");
                return;
            }

            using (var open = new OpenFileDialog())
            {
                open.InitialDirectory = BaseApplicationSettings.UserLibraryPath;
                open.Filter = CommonResources.WelnoRioLibraryXMLFile;

                if (open.ShowDialog() == DialogResult.OK)
                {
                    if (!File.Exists(open.FileName)) return;

                    LibraryMatching matchingManager = new LibraryMatching(Library.Load(open.FileName));
                    // The 0-based index of the displayed spectrum is passed, since
                    // m_nDisplaySpectrum counts from 1.
                    Sequence seqToMatch = m_spectralDataSequence.Take(m_nDisplaySpectrum - 1);

                    matchingManager.Match(seqToMatch);

                    matchingManager.Max(seqToMatch, out double dResult);
                    // An empty match list is reported as a library error before the results dialog
                    // opens, and nothing is drawn.
                    if (matchingManager.MatchingSpectra == null || matchingManager.MatchingSpectra.Count == 0)
                    {
                        MessageBox.Show(Messages.Error("There is an error with the library"));
                        return;
                    }

                    // The first matching spectrum is taken as the best match and drawn as the
                    // reference.
                    var correlatedSpectrum = matchingManager.MatchingSpectra.First();

                    using (LibraryMatchingResultsDialog match = new LibraryMatchingResultsDialog(matchingManager))
                    {
                        match.ShowDialog();
                    }

                    // The reference is drawn only after the results dialog has closed.
                    chartSpectrum.SetReferenceSequence(correlatedSpectrum.GetSequence());
                    chartSpectrum.ShowReferenceSpectrum(true);
                }
            }
        }

        /// <summary>
        /// Generates a sequence from list<double> and applies the same filters to it that are applied to spectra from the spectrometer
        /// </summary>
        /// <param name="p"></param>
        private Sequence MakeReferenceSequenceFromList(List<double> p)
        {
            // assume that all sequences have the right integration times, wavenumbers, etc.
            Sequence newSeq = m_spectralDataSequence.DeepCopy();

            // The timestamp and integration time come from the first spectrum. The caller returns
            // early on an empty sequence.
            Spectrum spec = new Spectrum
            {
                m_dtTimestamp = newSeq.m_spectraData[0].m_dtTimestamp,
                m_nIntegrationTime = newSeq.m_spectraData[0].m_nIntegrationTime
            };

            // The new spectrum holds values that were already processed for display, not raw
            // counts.
            spec.m_sData.AddRange(p);

            // The background is dropped and per-spectrum background data cleared below, so the
            // saved reference holds only the processed spectrum.
            newSeq.m_spectraBackground = null;
            newSeq.m_spectraData.Clear();
            newSeq.m_spectraData.Add(spec);

            // Add the normalization filter
            SpectralFilterSet spectralFilterSet = new SpectralFilterSet(newSeq);
            // The spectrum is normalized to the current spectrometer's wavenumber range so it
            // lines up with live spectra.
            spectralFilterSet.Add(new NormalizeWavenumbersSpectralFilter(CurrentSpectrometer.WavenumberStart,
                CurrentSpectrometer.WavenumberEnd));

            // Run and return the results
            spectralFilterSet.Process(null);

            newSeq = spectralFilterSet.output.DeepCopy();
            for (int i = 0; i < newSeq.m_spectraData.Count; i++)
                newSeq.m_spectraData[i].m_sBkg.Clear();

            return newSeq;
        }

        /// <summary>
        /// Builds a one-off print document that draws through printDocument_PrintSpectrum, and
        /// prints only when the dialog ends with OK.
        /// </summary>
        private void printSpectrumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintDocument printDocumentSpectrum = new PrintDocument();
            printDocumentSpectrum.PrintPage += printDocument_PrintSpectrum;

            using (PrintDialog pd = new PrintDialog())
            {
                pd.Document = printDocumentSpectrum;

                if (pd.ShowDialog() == DialogResult.OK)
                    printDocumentSpectrum.Print();
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. The table panel places the results, data, advanced and notes groups
        /// around the chart. Load, KeyDown, drag and menu handlers are wired here. Menu item names
        /// do not always match their handlers: Print calls the report handler and Options calls the
        /// settings handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedORCFormNew));
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveRawToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveRawDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.overlayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contaminantToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.libraryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveReferenceSpectrumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.analyzeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buildCurveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutWelnoRioRamanControllerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ctrlIntTime = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_cbContinuous = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_buttonFocus = new System.Windows.Forms.Button();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.m_ctrlSpectraCount = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.m_buttonTakeData = new System.Windows.Forms.Button();
            this.m_cbTakeBackground = new System.Windows.Forms.CheckBox();
            this.m_ctrlNotes = new System.Windows.Forms.RichTextBox();
            this.m_udSequenceCount = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.toolSpectraStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripRawButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripBkgButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.m_gbData = new System.Windows.Forms.GroupBox();
            this.m_ctrlKnownConcentration = new System.Windows.Forms.TextBox();
            this.label_known_conc = new System.Windows.Forms.Label();
            this.m_cbTarget = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_cbTestType = new System.Windows.Forms.ComboBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripLaserStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripFileLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.chartSpectrum = new WelnoRio.UI.Charts.RamanSpectrumChart();
            this.spectrumContextMenuStrip = new WelnoRio.UI.SpectrumContextMenuStrip(this.components);
            this.m_gbAdvancedSpectrometerControls = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.m_ctrlDelayTime = new System.Windows.Forms.TextBox();
            this.m_resultsView = new WelnoRio.UI.ResultsView();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.m_timerProgress = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.menuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udSequenceCount)).BeginInit();
            this.toolSpectraStrip.SuspendLayout();
            this.m_gbData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartSpectrum)).BeginInit();
            this.m_gbAdvancedSpectrometerControls.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.libraryToolStripMenuItem,
            this.buildCurveToolStripMenuItem,
            this.windowsToolStripMenuItem,
            this.aboutToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveRawToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.overlayToolStripMenuItem,
            this.printToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // saveRawToolStripMenuItem
            // 
            this.saveRawToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveRawDataToolStripMenuItem});
            this.saveRawToolStripMenuItem.Name = "saveRawToolStripMenuItem";
            resources.ApplyResources(this.saveRawToolStripMenuItem, "saveRawToolStripMenuItem");
            // 
            // saveRawDataToolStripMenuItem
            // 
            this.saveRawDataToolStripMenuItem.Name = "saveRawDataToolStripMenuItem";
            resources.ApplyResources(this.saveRawDataToolStripMenuItem, "saveRawDataToolStripMenuItem");
            this.saveRawDataToolStripMenuItem.Click += new System.EventHandler(this.saveRawDatatoolStripMenuItem_Click);
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            resources.ApplyResources(this.loadToolStripMenuItem, "loadToolStripMenuItem");
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // overlayToolStripMenuItem
            // 
            this.overlayToolStripMenuItem.Name = "overlayToolStripMenuItem";
            resources.ApplyResources(this.overlayToolStripMenuItem, "overlayToolStripMenuItem");
            this.overlayToolStripMenuItem.Click += new System.EventHandler(this.overlayToolStripMenuItem_Click);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Click += new System.EventHandler(this.generateReportToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contaminantToolStripMenuItem,
            this.optionsToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
            // 
            // contaminantToolStripMenuItem
            // 
            this.contaminantToolStripMenuItem.Name = "contaminantToolStripMenuItem";
            resources.ApplyResources(this.contaminantToolStripMenuItem, "contaminantToolStripMenuItem");
            this.contaminantToolStripMenuItem.Click += new System.EventHandler(this.contaminantsToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            resources.ApplyResources(this.optionsToolStripMenuItem, "optionsToolStripMenuItem");
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // libraryToolStripMenuItem
            // 
            this.libraryToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createToolStripMenuItem,
            this.saveReferenceSpectrumToolStripMenuItem,
            this.analyzeToolStripMenuItem});
            this.libraryToolStripMenuItem.Name = "libraryToolStripMenuItem";
            resources.ApplyResources(this.libraryToolStripMenuItem, "libraryToolStripMenuItem");
            // 
            // createToolStripMenuItem
            // 
            this.createToolStripMenuItem.Name = "createToolStripMenuItem";
            resources.ApplyResources(this.createToolStripMenuItem, "createToolStripMenuItem");
            this.createToolStripMenuItem.Click += new System.EventHandler(this.createLibraryToolStripMenuItem_Click);
            // 
            // saveReferenceSpectrumToolStripMenuItem
            // 
            this.saveReferenceSpectrumToolStripMenuItem.Name = "saveReferenceSpectrumToolStripMenuItem";
            resources.ApplyResources(this.saveReferenceSpectrumToolStripMenuItem, "saveReferenceSpectrumToolStripMenuItem");
            this.saveReferenceSpectrumToolStripMenuItem.Click += new System.EventHandler(this.saveReferenceSpectrumToolStripMenuItem_Click);
            // 
            // analyzeToolStripMenuItem
            // 
            this.analyzeToolStripMenuItem.Name = "analyzeToolStripMenuItem";
            resources.ApplyResources(this.analyzeToolStripMenuItem, "analyzeToolStripMenuItem");
            this.analyzeToolStripMenuItem.Click += new System.EventHandler(this.analyzeLibraryToolStripMenuItem_Click);
            // 
            // buildCurveToolStripMenuItem
            // 
            this.buildCurveToolStripMenuItem.Name = "buildCurveToolStripMenuItem";
            resources.ApplyResources(this.buildCurveToolStripMenuItem, "buildCurveToolStripMenuItem");
            this.buildCurveToolStripMenuItem.Click += new System.EventHandler(this.buildCurveToolStripMenuItem_Click);
            // 
            // windowsToolStripMenuItem
            // 
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            resources.ApplyResources(this.windowsToolStripMenuItem, "windowsToolStripMenuItem");
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutWelnoRioRamanControllerToolStripMenuItem});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            // 
            // aboutWelnoRioRamanControllerToolStripMenuItem
            // 
            this.aboutWelnoRioRamanControllerToolStripMenuItem.Name = "aboutWelnoRioRamanControllerToolStripMenuItem";
            resources.ApplyResources(this.aboutWelnoRioRamanControllerToolStripMenuItem, "aboutWelnoRioRamanControllerToolStripMenuItem");
            this.aboutWelnoRioRamanControllerToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            resources.ApplyResources(this.connectToolStripMenuItem, "connectToolStripMenuItem");
            // 
            // m_ctrlIntTime
            // 
            resources.ApplyResources(this.m_ctrlIntTime, "m_ctrlIntTime");
            this.m_ctrlIntTime.Name = "m_ctrlIntTime";
            this.toolTips.SetToolTip(this.m_ctrlIntTime, resources.GetString("m_ctrlIntTime.ToolTip"));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_cbContinuous
            // 
            resources.ApplyResources(this.m_cbContinuous, "m_cbContinuous");
            this.m_cbContinuous.Name = "m_cbContinuous";
            this.toolTips.SetToolTip(this.m_cbContinuous, resources.GetString("m_cbContinuous.ToolTip"));
            this.m_cbContinuous.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.tableLayoutPanelMain.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.m_buttonFocus);
            this.groupBox1.Controls.Add(this.buttonAbort);
            this.groupBox1.Controls.Add(this.m_ctrlSpectraCount);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.m_buttonTakeData);
            this.groupBox1.Controls.Add(this.m_ctrlIntTime);
            this.groupBox1.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_buttonFocus
            // 
            resources.ApplyResources(this.m_buttonFocus, "m_buttonFocus");
            this.m_buttonFocus.Name = "m_buttonFocus";
            this.toolTips.SetToolTip(this.m_buttonFocus, resources.GetString("m_buttonFocus.ToolTip"));
            this.m_buttonFocus.UseVisualStyleBackColor = true;
            this.m_buttonFocus.Click += new System.EventHandler(this.m_buttonFocus_Click);
            // 
            // buttonAbort
            // 
            resources.ApplyResources(this.buttonAbort, "buttonAbort");
            this.buttonAbort.Name = "buttonAbort";
            this.toolTips.SetToolTip(this.buttonAbort, resources.GetString("buttonAbort.ToolTip"));
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // m_ctrlSpectraCount
            // 
            resources.ApplyResources(this.m_ctrlSpectraCount, "m_ctrlSpectraCount");
            this.m_ctrlSpectraCount.Name = "m_ctrlSpectraCount";
            this.toolTips.SetToolTip(this.m_ctrlSpectraCount, resources.GetString("m_ctrlSpectraCount.ToolTip"));
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // m_buttonTakeData
            // 
            resources.ApplyResources(this.m_buttonTakeData, "m_buttonTakeData");
            this.m_buttonTakeData.Name = "m_buttonTakeData";
            this.toolTips.SetToolTip(this.m_buttonTakeData, resources.GetString("m_buttonTakeData.ToolTip"));
            this.m_buttonTakeData.UseVisualStyleBackColor = true;
            this.m_buttonTakeData.Click += new System.EventHandler(this.buttonTakeData_Click);
            // 
            // m_cbTakeBackground
            // 
            resources.ApplyResources(this.m_cbTakeBackground, "m_cbTakeBackground");
            this.m_cbTakeBackground.Checked = true;
            this.m_cbTakeBackground.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbTakeBackground.Name = "m_cbTakeBackground";
            this.toolTips.SetToolTip(this.m_cbTakeBackground, resources.GetString("m_cbTakeBackground.ToolTip"));
            this.m_cbTakeBackground.UseVisualStyleBackColor = true;
            // 
            // m_ctrlNotes
            // 
            resources.ApplyResources(this.m_ctrlNotes, "m_ctrlNotes");
            this.m_ctrlNotes.Name = "m_ctrlNotes";
            this.toolTips.SetToolTip(this.m_ctrlNotes, resources.GetString("m_ctrlNotes.ToolTip"));
            // 
            // m_udSequenceCount
            // 
            this.m_udSequenceCount.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.m_udSequenceCount, "m_udSequenceCount");
            this.m_udSequenceCount.Name = "m_udSequenceCount";
            this.m_udSequenceCount.ReadOnly = true;
            this.toolTips.SetToolTip(this.m_udSequenceCount, resources.GetString("m_udSequenceCount.ToolTip"));
            this.m_udSequenceCount.ValueChanged += new System.EventHandler(this.m_udSequenceCount_ValueChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.BackColor = System.Drawing.SystemColors.Control;
            this.label9.Name = "label9";
            // 
            // toolSpectraStrip
            // 
            resources.ApplyResources(this.toolSpectraStrip, "toolSpectraStrip");
            this.toolSpectraStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolSpectraStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolSpectraStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator2,
            this.toolStripRawButton,
            this.toolStripBkgButton,
            this.toolStripSeparator3});
            this.toolSpectraStrip.Name = "toolSpectraStrip";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripRawButton
            // 
            this.toolStripRawButton.CheckOnClick = true;
            resources.ApplyResources(this.toolStripRawButton, "toolStripRawButton");
            this.toolStripRawButton.Name = "toolStripRawButton";
            this.toolStripRawButton.Tag = "";
            this.toolStripRawButton.Click += new System.EventHandler(this.toolStripRawButton_Click);
            // 
            // toolStripBkgButton
            // 
            this.toolStripBkgButton.CheckOnClick = true;
            resources.ApplyResources(this.toolStripBkgButton, "toolStripBkgButton");
            this.toolStripBkgButton.Name = "toolStripBkgButton";
            this.toolStripBkgButton.Click += new System.EventHandler(this.toolStripBkgButton_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // m_gbData
            // 
            this.m_gbData.Controls.Add(this.m_ctrlKnownConcentration);
            this.m_gbData.Controls.Add(this.label_known_conc);
            this.m_gbData.Controls.Add(this.m_cbTarget);
            this.m_gbData.Controls.Add(this.label4);
            this.m_gbData.Controls.Add(this.label3);
            this.m_gbData.Controls.Add(this.m_cbTestType);
            resources.ApplyResources(this.m_gbData, "m_gbData");
            this.m_gbData.Name = "m_gbData";
            this.m_gbData.TabStop = false;
            // 
            // m_ctrlKnownConcentration
            // 
            resources.ApplyResources(this.m_ctrlKnownConcentration, "m_ctrlKnownConcentration");
            this.m_ctrlKnownConcentration.Name = "m_ctrlKnownConcentration";
            // 
            // label_known_conc
            // 
            resources.ApplyResources(this.label_known_conc, "label_known_conc");
            this.label_known_conc.Name = "label_known_conc";
            // 
            // m_cbTarget
            // 
            this.m_cbTarget.FormattingEnabled = true;
            resources.ApplyResources(this.m_cbTarget, "m_cbTarget");
            this.m_cbTarget.Name = "m_cbTarget";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_cbTestType
            // 
            this.m_cbTestType.FormattingEnabled = true;
            this.m_cbTestType.Items.AddRange(new object[] {
            resources.GetString("m_cbTestType.Items"),
            resources.GetString("m_cbTestType.Items1"),
            resources.GetString("m_cbTestType.Items2")});
            resources.ApplyResources(this.m_cbTestType, "m_cbTestType");
            this.m_cbTestType.Name = "m_cbTestType";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // statusStrip
            // 
            this.statusStrip.BackColor = System.Drawing.Color.Transparent;
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLaserStatusLabel,
            this.toolStripStatusLabel,
            this.toolStripProgressBar,
            this.toolStripFileLabel});
            resources.ApplyResources(this.statusStrip, "statusStrip");
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.ShowItemToolTips = true;
            this.statusStrip.SizingGrip = false;
            this.toolTips.SetToolTip(this.statusStrip, resources.GetString("statusStrip.ToolTip"));
            // 
            // toolStripLaserStatusLabel
            // 
            resources.ApplyResources(this.toolStripLaserStatusLabel, "toolStripLaserStatusLabel");
            this.toolStripLaserStatusLabel.Name = "toolStripLaserStatusLabel";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            resources.ApplyResources(this.toolStripStatusLabel, "toolStripStatusLabel");
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            resources.ApplyResources(this.toolStripProgressBar, "toolStripProgressBar");
            // 
            // toolStripFileLabel
            // 
            this.toolStripFileLabel.Name = "toolStripFileLabel";
            resources.ApplyResources(this.toolStripFileLabel, "toolStripFileLabel");
            // 
            // chartSpectrum
            // 
            this.chartSpectrum.BackColor = System.Drawing.Color.Transparent;
            this.chartSpectrum.BorderlineColor = System.Drawing.Color.LightGray;
            this.chartSpectrum.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.BackColor = System.Drawing.Color.Transparent;
            chartArea1.Name = "ChartArea1";
            this.chartSpectrum.ChartAreas.Add(chartArea1);
            this.tableLayoutPanelMain.SetColumnSpan(this.chartSpectrum, 4);
            resources.ApplyResources(this.chartSpectrum, "chartSpectrum");
            this.chartSpectrum.EnableDoubleClick = false;
            this.chartSpectrum.EnablePopout = false;
            legend1.Enabled = false;
            legend1.Name = "Legend1";
            this.chartSpectrum.Legends.Add(legend1);
            this.chartSpectrum.Name = "chartSpectrum";
            this.chartSpectrum.PopoutButton = null;
            this.chartSpectrum.Wavenumbers = ((System.Collections.Generic.List<double>)(resources.GetObject("chartSpectrum.Wavenumbers")));
            // 
            // spectrumContextMenuStrip
            // 
            this.spectrumContextMenuStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.spectrumContextMenuStrip.Name = "spectrumContextMenuStrip";
            resources.ApplyResources(this.spectrumContextMenuStrip, "spectrumContextMenuStrip");
            // 
            // m_gbAdvancedSpectrometerControls
            // 
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.label10);
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.m_ctrlDelayTime);
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.m_cbTakeBackground);
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.m_cbContinuous);
            resources.ApplyResources(this.m_gbAdvancedSpectrometerControls, "m_gbAdvancedSpectrometerControls");
            this.m_gbAdvancedSpectrometerControls.Name = "m_gbAdvancedSpectrometerControls";
            this.m_gbAdvancedSpectrometerControls.TabStop = false;
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // m_ctrlDelayTime
            // 
            resources.ApplyResources(this.m_ctrlDelayTime, "m_ctrlDelayTime");
            this.m_ctrlDelayTime.Name = "m_ctrlDelayTime";
            // 
            // m_resultsView
            // 
            resources.ApplyResources(this.m_resultsView, "m_resultsView");
            this.tableLayoutPanelMain.SetColumnSpan(this.m_resultsView, 2);
            this.m_resultsView.Name = "m_resultsView";
            // 
            // m_timerProgress
            // 
            this.m_timerProgress.Interval = 1000;
            // 
            // tableLayoutPanelMain
            // 
            resources.ApplyResources(this.tableLayoutPanelMain, "tableLayoutPanelMain");
            this.tableLayoutPanelMain.Controls.Add(this.groupBox2, 2, 1);
            this.tableLayoutPanelMain.Controls.Add(this.m_resultsView, 2, 0);
            this.tableLayoutPanelMain.Controls.Add(this.m_gbAdvancedSpectrometerControls, 1, 1);
            this.tableLayoutPanelMain.Controls.Add(this.m_gbData, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.chartSpectrum, 0, 3);
            this.tableLayoutPanelMain.Controls.Add(this.groupBox1, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.m_udSequenceCount, 3, 2);
            this.tableLayoutPanelMain.Controls.Add(this.label9, 2, 2);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            // 
            // groupBox2
            // 
            this.tableLayoutPanelMain.SetColumnSpan(this.groupBox2, 2);
            this.groupBox2.Controls.Add(this.m_ctrlNotes);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // AdvancedORCFormNew
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.toolSpectraStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "AdvancedORCFormNew";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.AdvancedORCForm_Load);
            this.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ORC_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ORC_DragEnter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BaseControllerForm_KeyDown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udSequenceCount)).EndInit();
            this.toolSpectraStrip.ResumeLayout(false);
            this.toolSpectraStrip.PerformLayout();
            this.m_gbData.ResumeLayout(false);
            this.m_gbData.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartSpectrum)).EndInit();
            this.m_gbAdvancedSpectrometerControls.ResumeLayout(false);
            this.m_gbAdvancedSpectrometerControls.PerformLayout();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
