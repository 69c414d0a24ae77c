/*
 * Provides a tabbed settings dialog that copies an ApplicationSettings object into controls, lets
 * the user pick and calibrate a spectrometer, and writes the control values back into the same
 * object when OK is clicked. m_appSettings is the shared state that every handler reads or
 * changes. The settings constructor runs InitializeComponent, stores the object, then calls
 * InitializeTabPages. That step enumerates spectrometers into the serial number combo and then
 * selects one, which in turn fires comboPort_SelectedIndexChanged. Install and Reset swap in a
 * deserialized object and run the same initialization again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Timers;

using WelnoRio.Analysis.Calibration;
using WelnoRio.Base;
using WelnoRio.Spectrometers;
using WelnoRio.Helpers;
using WelnoRio.UI.Dialogs.Calibration;
using WelnoRio.Spectrometers.Serialization;
using WelnoRio.Serialization.Application;

namespace WelnoRio.UI.Dialogs
{
    public partial class GenericSettingsDialog : Form
    {
        /// <summary>
        /// The object shown and edited by the dialog; LoadSettings replaces it with a new instance,
        /// so GetApplicationSettings may return a different object than the one passed in.
        /// </summary>
        protected ApplicationSettings m_appSettings;

        // CTOR 
        //
        //
        public GenericSettingsDialog()
        {
            // Leaves m_appSettings null and skips InitializeTabPages, so controls keep their
            // designer defaults until the field is set elsewhere.
            InitializeComponent();
        }

        /// <summary>
        /// Only the reference is stored, so OK edits the caller's object in place; a later Install
        /// or Reset assigns a new object to the field and does not update the caller's variable.
        /// </summary>
        public GenericSettingsDialog(ref ApplicationSettings appSettings)
        {
            // Must run first because InitializeTabPages writes to the controls it creates.
            InitializeComponent();

            m_appSettings = appSettings;

            InitializeTabPages();
        }

        // Set up the dialog based on the application settings object passed in the constructor
        //
        //
        protected virtual void InitializeTabPages()
        {
            m_cbReportsGenerate.Checked = m_appSettings.GenerateReport;
            m_ctrlReportsLogo.Text = m_appSettings.Logo;

            m_checkDataFormatCsv.Checked = m_appSettings.WriteCsv;
            m_checkDataFormatOds.Checked = m_appSettings.WriteOds;

            if (!string.IsNullOrEmpty(m_appSettings?.UserDataFolder))
            {                
                long totalBytes = new DirectoryInfo(m_appSettings.UserDataFolder).GetDirectorySize(true);
                // Converts bytes to megabytes with one decimal, e.g. 3,670,016 bytes / 1,048,576 =
                // 3.5 MB; when the folder setting is null or empty, the label keeps its previous
                // text.
                m_labelFolderSize.Text = $"Data folder size:{Environment.NewLine}{Math.Round(totalBytes / (1024.0 * 1024.0), 1)} MB";
            }            

            m_cbFocusEnable.Checked = m_appSettings.EnableFocus;
            m_ctrlFocusIntegrationTime.Text = m_appSettings.FocusIntegrationTime.ToString();
            // ComboBox.SelectedIndex throws ArgumentOutOfRangeException outside -1..5 for this
            // six-item list, so the stored power level must stay in that range.
            m_comboFocusPower.SelectedIndex = m_appSettings.FocusPowerLevel;
            m_cbFailNotifications.Checked = m_appSettings.m_bFailNotifications;
            m_cbFocusDisplayResults.Checked = m_appSettings.DisplayResultsDuringFocus;
            m_cbFocusOverrideAnalyte.Checked = m_appSettings.OverrideAnalyteFocusSettings;
            // NumericUpDown.Value throws if outside Minimum/Maximum, which the designer leaves at
            // the defaults 0 and 100.
            m_nudSignificantDigits.Value = m_appSettings.SignificantDigits;
            m_cbOverlaySpectrum.Checked = m_appSettings.OverlaySpectrumDuringFocus;

            m_cbDatabaseEnable.Checked = m_appSettings.EnableDatabase;
            // The database tab is disabled whatever EnableDatabase holds, so its fields are
            // display only.
            tabPageDatabase.Enabled = false;

            // Enumeration must fill the combo before InitializeSpectrometerInformation, because
            // SelectSpectrometer searches the combo's items for the configured device.
            PopulateSpectrometerComboBox(ref m_cbSpectrometerSerialNumber);
            InitializeSpectrometerInformation();

            m_cbAutoscale.Checked = m_appSettings.AutoscaleIntegrationTime;

            // Only a Permissions value of exactly 255 leaves this checkbox editable; otherwise it
            // still shows the stored value but cannot be changed.
            if (m_appSettings.Permissions != 255)
            {
                m_cbSpectrometersFile.Enabled = false;
            }

            m_cbSpectrometersFile.Checked = m_appSettings.UseSpectrometersFile;

            InitializeExternalController();

            m_tvApplicationSettings.Set(m_appSettings);            
        }

        // Update the application settings object to reflect what is in the dialog
        //
        //
        protected virtual void m_buttonOK_Click(object sender, EventArgs e)
        {
            m_appSettings.GenerateReport = m_cbReportsGenerate.Checked;
            m_appSettings.Logo = m_ctrlReportsLogo.Text;   
            
            m_appSettings.WriteCsv = m_checkDataFormatCsv.Checked;
            m_appSettings.WriteOds = m_checkDataFormatOds.Checked;

            m_appSettings.EnableFocus = m_cbFocusEnable.Checked;

            int value;
            // Unparsable text such as "" or "abc" is stored as 100; parsable text is stored
            // without rechecking the spectrometer range here.
            if (!Int32.TryParse(m_ctrlFocusIntegrationTime.Text, out value))
            {
                value = 100;
            }            
            m_appSettings.FocusIntegrationTime = value;
            m_appSettings.FocusPowerLevel = m_comboFocusPower.SelectedIndex;
            m_appSettings.DisplayResultsDuringFocus = m_cbFocusDisplayResults.Checked;
            m_appSettings.OverrideAnalyteFocusSettings = m_cbFocusOverrideAnalyte.Checked;
            m_appSettings.SignificantDigits = (int)m_nudSignificantDigits.Value;
            m_appSettings.OverlaySpectrumDuringFocus = m_cbOverlaySpectrum.Checked;

            m_appSettings.EnableDatabase = m_cbDatabaseEnable.Checked;

            // A null SelectedItem stores a null spectrometer, so the power level is applied only
            // when a device is selected.
            m_appSettings.Spectrometer = (Spectrometer)m_cbSpectrometerSerialNumber.SelectedItem;
            if (m_appSettings.Spectrometer != null)
                m_appSettings.Spectrometer.PowerLevel = m_cbSpectrometerPower.SelectedIndex;
            m_appSettings.AutoscaleIntegrationTime = m_cbAutoscale.Checked;
            m_appSettings.UseSpectrometersFile = m_cbSpectrometersFile.Checked;
        }

        // Returns the application settings object maintained by this dialog
        //
        //
        public ApplicationSettings GetApplicationSettings()
        {
            // Returns whichever object the field currently holds, including one loaded by Install
            // or Reset even if the dialog was cancelled.
            return m_appSettings;
        }

        // Ensure the valid range of integration time is entered for this spectrometer.
        //
        //
        protected virtual void m_ctrlIntegrationTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The range check is skipped when no spectrometer is set, and the limits come from
            // whichever spectrometer the serial number handler last stored.
            var ctrl = sender as TextBox;
            if (ctrl != null && m_appSettings.Spectrometer != null)
            {
                DataValidation.Integer(ctrl, e, m_appSettings.Spectrometer.MinIntegrationTime, m_appSettings.Spectrometer.MaxIntegrationTime, CommonResources.IntegrationTimeFormat, errorProvider);
            }
        }

        // Ensure a valid value (1-4) is entered for significant digits
        //
        //
        private void m_nudSignificantDigits_Validating(object sender, CancelEventArgs e)
        {      
            // The control is read-only so only the arrows change it; values are clamped to 1..4,
            // e.g. 0 becomes 1 and 7 becomes 4.
            if (m_nudSignificantDigits.Value < (Decimal)1) m_nudSignificantDigits.Value = (Decimal)1;
            if (m_nudSignificantDigits.Value > (Decimal)4) m_nudSignificantDigits.Value = (Decimal)4;
        }

        // Select the logo picture file.
        //
        //
        protected virtual void m_buttonReportsLoadLogo_Click(object sender, EventArgs e)
        {
            // Cancelling the file dialog returns an empty string, which clears the logo path.
            m_ctrlReportsLogo.Text = OpenFileDialogHandler("Portable Network Graphics (png) image|*.png", "Select Report Logo");
        }

        protected virtual string OpenFileDialogHandler(string filter, string title)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = filter;
            openFileDialog.Multiselect = false;
            openFileDialog.Title = title;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                return openFileDialog.FileName;
            }

            return string.Empty;
        }

        // Load up Spectrometer data into dialog
        //
        //
        protected virtual void InitializeSpectrometerInformation()
        {
            // With no settings object the calibration and status buttons are disabled and power
            // shows index 0.
            if (m_appSettings == null)
            {
                DisableButtons();
                m_cbSpectrometerPower.SelectedIndex = 0;
                return;
            }

            SelectSpectrometer();
            m_cbSpectrometerPower.SelectedIndex = m_appSettings.Spectrometer != null ? m_appSettings.Spectrometer.PowerLevel : 0;
        }

        protected void SelectSpectrometer()
        {
            // A file spectrometer is handled like no selection: the first enumerated device is
            // chosen, and assigning SelectedItem raises comboPort_SelectedIndexChanged, which
            // replaces m_appSettings.Spectrometer.
            if (m_appSettings.Spectrometer == null || m_appSettings.Spectrometer is FileSpectrometer)
            {
                if (m_cbSpectrometerSerialNumber.Items.Count == 0)
                {
                    DisableButtons();
                    m_cbSpectrometerPower.SelectedIndex = 0;
                    return;
                }
                else
                {
                    m_cbSpectrometerSerialNumber.SelectedItem = m_cbSpectrometerSerialNumber.Items[0];
                }
            }
            else
            {
                // Finds the enumerated entry that Equals the configured device and swaps in the
                // settings instance, so the selected item keeps its stored calibration and power;
                // if none matches, nothing is selected.
                for (int i = 0;i<m_cbSpectrometerSerialNumber.Items.Count;i++)
                {
                    if ((m_cbSpectrometerSerialNumber.Items[i] as Spectrometer).Equals(m_appSettings.Spectrometer))
                    {
                        m_cbSpectrometerSerialNumber.Items[i] = m_appSettings.Spectrometer;
                        m_cbSpectrometerSerialNumber.SelectedItem = m_cbSpectrometerSerialNumber.Items[i];                        
                        break;
                    }
                }
            }            
        }

        /// <summary>
        /// Passing false re-enables both buttons.
        /// </summary>
        protected virtual void DisableButtons(bool disable=true)
        {
            m_buttonCalibrate.Enabled = !disable;
            m_buttonSpectrometerStatusReport.Enabled = !disable;
        }

        protected virtual void m_buttonSpectrometerCalibrate_Click(object sender, EventArgs e)
        {
            if (m_appSettings.Spectrometer == null)
            {
                MessageBox.Show(Messages.Error("no spectrometer selected for calibration"));
                return;
            }

            if (m_appSettings.Spectrometer is FileSpectrometer)
            {
                MessageBox.Show(Messages.Error("cannot calibrate a File Spectrometer"));
                return;
            }

            // The local copy is passed by ref so the calibration dialog can replace it; the
            // settings take the result only when that dialog returns OK.
            var spectrometer = m_appSettings.Spectrometer;
            using (SpectrometerCalibrationDialog dialog = new SpectrometerCalibrationDialog(ref spectrometer, BaseApplicationSettings.ApplicationSettingsPath))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_appSettings.Spectrometer = spectrometer;
                }
            }
            // The calibration dialog connects the device; it is not left connected while this dialog is open.
            spectrometer.Disconnect();
        }

        // When the Spectrometer serial number combo box selection changes,
        // update all dependent controls.
        //
        //
        protected virtual void comboPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs for every selection change, including those made by SelectSpectrometer.
            Spectrometer spec = m_cbSpectrometerSerialNumber.SelectedItem as Spectrometer;
            if (spec != null)
            {
                if (spec.Initialize())
                {
                    if (m_appSettings.Spectrometer != null)
                    {                        
                        // Takes the power level from the previously stored spectrometer, or index
                        // 4 when there is none.
                        m_cbSpectrometerPower.SelectedIndex = m_appSettings.Spectrometer.PowerLevel;
                    }
                    else
                    {
                        m_cbSpectrometerPower.SelectedIndex = 4;
                    }

                    // Calibration is looked up before m_appSettings.Spectrometer is overwritten,
                    // so reselecting the same serial number keeps the calibration already held in
                    // memory.
                    var (Calibration, CalibrationTime, CalibrationStandard) = FindCalibrationData(spec.SerialNumber);
                    spec.Calibration = Calibration;
                    spec.CalibrationTime = CalibrationTime;
                    spec.CalibrationStandard = CalibrationStandard;

                    m_appSettings.Spectrometer = spec;

                    m_buttonCalibrate.Enabled = true;
                }
                else
                {
                    m_buttonCalibrate.Enabled = false;
                }
                // The device is disconnected whether or not Initialize succeeded, and the focus
                // group is enabled only for focusable devices even when initialization failed.
                spec.Disconnect();
                m_gpFocusSettings.Enabled = spec is IFocusableSpectrometer;
            }
        }

        /// <summary>
        /// Resolves calibration in order: the current settings spectrometer if its serial matches,
        /// then the spectrometers file entry, then defaults of four zero coefficients,
        /// DateTime.MinValue and PolystyreneFourPoint; e.g. a serial absent from the file gets the
        /// defaults.
        /// </summary>
        protected Tuple<string, DateTime, CalibrationStandard> FindCalibrationData(string strSerialNumber)
        {
            if (m_appSettings.Spectrometer?.SerialNumber == strSerialNumber)
            {
                return new Tuple<string, DateTime, CalibrationStandard>(m_appSettings.Spectrometer.Calibration, m_appSettings.Spectrometer.CalibrationTime, m_appSettings.Spectrometer.CalibrationStandard);
            }

            var spectrometersFile = BaseApplicationSettings.SpectrometersFile;
            var calibration = "0.00,0.00,0.00,0.00,";
            var calibrationTime = new DateTime();
            CalibrationStandard calibrationStandard = new PolystyreneFourPoint();

            if (File.Exists(spectrometersFile))
            {
                var sl = SpectrometerList.DeserializeOrCreate(spectrometersFile);

                if (sl.Exists(strSerialNumber))
                {
                    calibration = sl[strSerialNumber].Calibration;
                    calibrationTime = sl[strSerialNumber].CalibrationTime;
                    calibrationStandard = sl[strSerialNumber].CalibrationStandard;
                }
            }

            return new Tuple<string, DateTime, CalibrationStandard>(calibration, calibrationTime, calibrationStandard);
        }

        protected virtual void tabPageSpectrometer_Enter(object sender, EventArgs e)
        {
        }

        protected void PopulateSpectrometerComboBox(ref ComboBox cb)
        {
            Cursor.Current = Cursors.WaitCursor;

            // Disconnects the current device and blocks the UI thread for two seconds before
            // enumerating.
            if (m_appSettings.Spectrometer != null)
            {
                m_appSettings.Spectrometer.Disconnect();
                Thread.Sleep(2000);
            }

            var specs = Spectrometer.EnumerateSpectrometers(null).ToList();

            // Clearing drops the current selection, so callers follow with SelectSpectrometer or
            // InitializeSpectrometerInformation.
            cb.Items.Clear();

            foreach (var spec in specs)
            {
                cb.Items.Add(spec);
            }

            Cursor.Current = Cursors.Default;
        }

        protected virtual void m_buttonSpectrometerStatusReport_Click(object sender, EventArgs e)
        {
            var cursor = this.Cursor;
            // The report runs synchronously on the UI thread; the cursor and button text are
            // restored afterwards.
            this.Cursor = Cursors.WaitCursor;

            var strOldButtonText = m_buttonSpectrometerStatusReport.Text;
            m_buttonSpectrometerStatusReport.Text = "Taking data...";

            GetPerformanceReport();

            m_buttonSpectrometerStatusReport.Text = strOldButtonText;

            this.Cursor = cursor;
        }

        protected virtual void GetPerformanceReport()
        {
            // Returns silently with no spectrometer or no performance sequence, so no file is
            // written and no message shown.
            if (m_appSettings.Spectrometer == null)
            {
                return;
            }

            var sequence = m_appSettings.Spectrometer.GetSpectrometerPerformanceSequence();

            if (sequence == null)
            {
                return;
            }

            var strReportFilename = "spectrometer_report.xml";
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // The XML report is written to the user's desktop under a fixed file name.
            sequence.SerializeXml(Path.Combine(desktop, strReportFilename));            
        }

        // Disable the external control option
        //
        //
        protected void InitializeExternalController()
        {
            // The external control checkbox is always disabled, and its value is neither loaded
            // from nor saved to the settings in this dialog.
            m_cbAutomationEnableExternal.Enabled = false;
        }

        private void m_buttonCopyConfiguration_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(m_appSettings.Serialize(false));
            MessageBox.Show("Configuration copied to the clipboard");
        }

        private void GenericSettingsDialog_Load(object sender, EventArgs e)
        {

        }

        private void m_buttonInstallConfiguration_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog()
            {
                DefaultExt = ".xml",
                CheckFileExists = true,
                Filter = "Configuration Files (*.xml)|*.xml"
            })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // CheckFileExists makes the dialog accept only an existing file, so
                    // LoadSettings gets a real path.
                    LoadSettings(dialog.FileName, "invalid configuration file");
                }
            }
        }

        private void m_buttonReset_Click(object sender, EventArgs e)
        {
            // Reset reads default.xml from the application settings folder and reports when it is
            // missing.
            var appSettingsFile = Path.Combine(BaseApplicationSettings.ApplicationSettingsPath, "default.xml");

            if (!File.Exists(appSettingsFile))
            {
                MessageBox.Show("no default configuration file available");
                return;
            }

            LoadSettings(appSettingsFile, "invalid default configuration file");
        }

        private void LoadSettings(string strFilename, string error)
        {
            // A null result means the file could not be turned into settings; the current object
            // and controls are then left unchanged.
            var appSettings = XmlFileSerialization.Deserialize<ApplicationSettings>(strFilename);

            if (appSettings == null)
            {
                MessageBox.Show(error);
                return;
            }

            // The new object replaces the field immediately, before OK or Cancel, and
            // InitializeTabPages re-enumerates spectrometers and rebuilds every tab from it.
            m_appSettings = appSettings;            
            InitializeTabPages();            
        }

        private void m_buttonRefreshSpectrometers_Click(object sender, EventArgs e)
        {
            // Re-enumerates devices, then reselects the configured one, since repopulating clears
            // the selection.
            PopulateSpectrometerComboBox(ref m_cbSpectrometerSerialNumber);
            SelectSpectrometer();
        }

        public int FocusIntegrationTime
        {
            get;
            set;
        }
    }
}
