namespace WelnoRio.UI.Dialogs
{
    partial class GenericSettingsDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.Button m_buttonOK;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.TextBox m_ctrlFocusIntegrationTime;
        protected System.Windows.Forms.ErrorProvider errorProvider;
        protected System.Windows.Forms.TabControl m_tabConfiguration;
        protected System.Windows.Forms.TabPage tabPageAnalysis;
        protected System.Windows.Forms.TabPage tabPageReports;
        protected System.Windows.Forms.TabPage tabPageDatabase;
        protected System.Windows.Forms.TextBox m_ctrlDatabaseServer;
        protected System.Windows.Forms.TextBox m_ctrlDatabasePassword;
        protected System.Windows.Forms.TextBox m_ctrlDatabaseUsername;
        protected System.Windows.Forms.Label label7;
        protected System.Windows.Forms.Label label6;
        protected System.Windows.Forms.Label label5;
        protected System.Windows.Forms.TextBox m_ctrlDatabaseDatabase;
        protected System.Windows.Forms.Label label4;
        protected System.Windows.Forms.CheckBox m_cbDatabaseEnable;
        protected System.Windows.Forms.CheckBox m_cbFocusEnable;
        protected System.Windows.Forms.Button m_buttonCancel;
        protected System.Windows.Forms.Label label9;
        protected System.Windows.Forms.ComboBox m_comboFocusPower;
        protected System.Windows.Forms.GroupBox groupBox2;
        protected System.Windows.Forms.CheckBox m_cbFailNotifications;
        protected System.Windows.Forms.GroupBox m_gpFocusSettings;
        protected System.Windows.Forms.TabPage tabPageSpectrometer;
        protected System.Windows.Forms.Label label10;
        protected System.Windows.Forms.ComboBox m_cbSpectrometerPower;
        protected System.Windows.Forms.Button m_buttonCalibrate;
        protected System.Windows.Forms.Label label12;
        protected System.Windows.Forms.ComboBox m_cbSpectrometerSerialNumber;
        protected System.Windows.Forms.CheckBox m_cbFocusDisplayResults;
        protected System.Windows.Forms.Button m_buttonSpectrometerStatusReport;
        protected System.Windows.Forms.CheckBox m_cbFocusOverrideAnalyte;
        private System.Windows.Forms.TabPage tabPageAutomation;        
        private System.Windows.Forms.CheckBox m_cbAutomationEnableExternal;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown m_nudSignificantDigits;
        protected System.Windows.Forms.CheckBox m_cbOverlaySpectrum;        
        protected System.Windows.Forms.CheckBox m_cbAutoscale;        
        protected System.Windows.Forms.CheckBox m_cbSpectrometersFile;
        private System.Windows.Forms.TabPage tabPageConfiguration;
        private System.Windows.Forms.Button m_buttonCopyConfiguration;
        private Internal.ApplicationSettingsTreeView m_tvApplicationSettings;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button m_buttonInstallConfiguration;
        private System.Windows.Forms.Button m_buttonReset;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckBox m_checkDataFormatCsv;
        private System.Windows.Forms.GroupBox groupBox3;
        protected System.Windows.Forms.Button m_buttonReportsLoadLogo;
        protected System.Windows.Forms.Label label2;
        protected System.Windows.Forms.TextBox m_ctrlReportsLogo;
        protected System.Windows.Forms.CheckBox m_cbReportsGenerate;
        private System.Windows.Forms.CheckBox m_checkDataFormatOds;
        private System.Windows.Forms.Button m_buttonReportsDataFolder;
        private System.Windows.Forms.Label m_labelFolderSize;
        private System.Windows.Forms.Button m_buttonRefreshSpectrometers;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenericSettingsDialog));
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_ctrlFocusIntegrationTime = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_tabConfiguration = new System.Windows.Forms.TabControl();
            this.tabPageSpectrometer = new System.Windows.Forms.TabPage();
            this.m_buttonRefreshSpectrometers = new System.Windows.Forms.Button();
            this.m_cbSpectrometersFile = new System.Windows.Forms.CheckBox();
            this.m_cbAutoscale = new System.Windows.Forms.CheckBox();
            this.m_buttonSpectrometerStatusReport = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.m_cbSpectrometerPower = new System.Windows.Forms.ComboBox();
            this.m_buttonCalibrate = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.m_cbSpectrometerSerialNumber = new System.Windows.Forms.ComboBox();
            this.tabPageAnalysis = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_cbFailNotifications = new System.Windows.Forms.CheckBox();
            this.m_gpFocusSettings = new System.Windows.Forms.GroupBox();
            this.m_cbOverlaySpectrum = new System.Windows.Forms.CheckBox();
            this.m_nudSignificantDigits = new System.Windows.Forms.NumericUpDown();
            this.m_cbFocusOverrideAnalyte = new System.Windows.Forms.CheckBox();
            this.m_cbFocusDisplayResults = new System.Windows.Forms.CheckBox();
            this.m_cbFocusEnable = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.m_comboFocusPower = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tabPageConfiguration = new System.Windows.Forms.TabPage();
            this.m_buttonReset = new System.Windows.Forms.Button();
            this.m_buttonInstallConfiguration = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.m_tvApplicationSettings = new WelnoRio.UI.Internal.ApplicationSettingsTreeView();
            this.m_buttonCopyConfiguration = new System.Windows.Forms.Button();
            this.tabPageReports = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_buttonReportsDataFolder = new System.Windows.Forms.Button();
            this.m_checkDataFormatOds = new System.Windows.Forms.CheckBox();
            this.m_checkDataFormatCsv = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_buttonReportsLoadLogo = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.m_ctrlReportsLogo = new System.Windows.Forms.TextBox();
            this.m_cbReportsGenerate = new System.Windows.Forms.CheckBox();
            this.tabPageDatabase = new System.Windows.Forms.TabPage();
            this.m_cbDatabaseEnable = new System.Windows.Forms.CheckBox();
            this.m_ctrlDatabaseServer = new System.Windows.Forms.TextBox();
            this.m_ctrlDatabasePassword = new System.Windows.Forms.TextBox();
            this.m_ctrlDatabaseUsername = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.m_ctrlDatabaseDatabase = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tabPageAutomation = new System.Windows.Forms.TabPage();
            this.m_cbAutomationEnableExternal = new System.Windows.Forms.CheckBox();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_labelFolderSize = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.m_tabConfiguration.SuspendLayout();
            this.tabPageSpectrometer.SuspendLayout();
            this.tabPageAnalysis.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.m_gpFocusSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nudSignificantDigits)).BeginInit();
            this.tabPageConfiguration.SuspendLayout();
            this.tabPageReports.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabPageDatabase.SuspendLayout();
            this.tabPageAutomation.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonOK.Location = new System.Drawing.Point(144, 230);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(100, 40);
            this.m_buttonOK.TabIndex = 0;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(105, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Integration Time (ms)";
            // 
            // m_ctrlFocusIntegrationTime
            // 
            this.m_ctrlFocusIntegrationTime.Location = new System.Drawing.Point(129, 65);
            this.m_ctrlFocusIntegrationTime.Name = "m_ctrlFocusIntegrationTime";
            this.m_ctrlFocusIntegrationTime.Size = new System.Drawing.Size(74, 20);
            this.m_ctrlFocusIntegrationTime.TabIndex = 2;
            this.m_ctrlFocusIntegrationTime.Validating += new System.ComponentModel.CancelEventHandler(this.m_ctrlIntegrationTime_Validating);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // m_tabConfiguration
            // 
            this.m_tabConfiguration.Controls.Add(this.tabPageSpectrometer);
            this.m_tabConfiguration.Controls.Add(this.tabPageAnalysis);
            this.m_tabConfiguration.Controls.Add(this.tabPageConfiguration);
            this.m_tabConfiguration.Controls.Add(this.tabPageReports);
            this.m_tabConfiguration.Controls.Add(this.tabPageDatabase);
            this.m_tabConfiguration.Controls.Add(this.tabPageAutomation);
            this.m_tabConfiguration.Location = new System.Drawing.Point(12, 16);
            this.m_tabConfiguration.Name = "m_tabConfiguration";
            this.m_tabConfiguration.SelectedIndex = 0;
            this.m_tabConfiguration.Size = new System.Drawing.Size(343, 208);
            this.m_tabConfiguration.TabIndex = 3;
            // 
            // tabPageSpectrometer
            // 
            this.tabPageSpectrometer.Controls.Add(this.m_buttonRefreshSpectrometers);
            this.tabPageSpectrometer.Controls.Add(this.m_cbSpectrometersFile);
            this.tabPageSpectrometer.Controls.Add(this.m_cbAutoscale);
            this.tabPageSpectrometer.Controls.Add(this.m_buttonSpectrometerStatusReport);
            this.tabPageSpectrometer.Controls.Add(this.label10);
            this.tabPageSpectrometer.Controls.Add(this.m_cbSpectrometerPower);
            this.tabPageSpectrometer.Controls.Add(this.m_buttonCalibrate);
            this.tabPageSpectrometer.Controls.Add(this.label12);
            this.tabPageSpectrometer.Controls.Add(this.m_cbSpectrometerSerialNumber);
            this.tabPageSpectrometer.Location = new System.Drawing.Point(4, 22);
            this.tabPageSpectrometer.Name = "tabPageSpectrometer";
            this.tabPageSpectrometer.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSpectrometer.Size = new System.Drawing.Size(335, 182);
            this.tabPageSpectrometer.TabIndex = 4;
            this.tabPageSpectrometer.Text = "Spectrometer";
            this.tabPageSpectrometer.UseVisualStyleBackColor = true;
            this.tabPageSpectrometer.Enter += new System.EventHandler(this.tabPageSpectrometer_Enter);
            // 
            // m_buttonRefreshSpectrometers
            // 
            this.m_buttonRefreshSpectrometers.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_buttonRefreshSpectrometers.BackgroundImage")));
            this.m_buttonRefreshSpectrometers.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_buttonRefreshSpectrometers.Location = new System.Drawing.Point(291, 18);
            this.m_buttonRefreshSpectrometers.Margin = new System.Windows.Forms.Padding(2);
            this.m_buttonRefreshSpectrometers.Name = "m_buttonRefreshSpectrometers";
            this.m_buttonRefreshSpectrometers.Size = new System.Drawing.Size(23, 23);
            this.m_buttonRefreshSpectrometers.TabIndex = 19;
            this.m_buttonRefreshSpectrometers.UseVisualStyleBackColor = true;
            this.m_buttonRefreshSpectrometers.Click += new System.EventHandler(this.m_buttonRefreshSpectrometers_Click);
            // 
            // m_cbSpectrometersFile
            // 
            this.m_cbSpectrometersFile.AutoSize = true;
            this.m_cbSpectrometersFile.Location = new System.Drawing.Point(186, 84);
            this.m_cbSpectrometersFile.Name = "m_cbSpectrometersFile";
            this.m_cbSpectrometersFile.Size = new System.Drawing.Size(135, 17);
            this.m_cbSpectrometersFile.TabIndex = 18;
            this.m_cbSpectrometersFile.Text = "Use Spectrometers File";
            this.m_cbSpectrometersFile.UseVisualStyleBackColor = true;
            // 
            // m_cbAutoscale
            // 
            this.m_cbAutoscale.AutoSize = true;
            this.m_cbAutoscale.Location = new System.Drawing.Point(18, 84);
            this.m_cbAutoscale.Name = "m_cbAutoscale";
            this.m_cbAutoscale.Size = new System.Drawing.Size(152, 17);
            this.m_cbAutoscale.TabIndex = 17;
            this.m_cbAutoscale.Text = "Autoscale Integration Time";
            this.m_cbAutoscale.UseVisualStyleBackColor = true;
            // 
            // m_buttonSpectrometerStatusReport
            // 
            this.m_buttonSpectrometerStatusReport.Location = new System.Drawing.Point(172, 113);
            this.m_buttonSpectrometerStatusReport.Name = "m_buttonSpectrometerStatusReport";
            this.m_buttonSpectrometerStatusReport.Size = new System.Drawing.Size(141, 49);
            this.m_buttonSpectrometerStatusReport.TabIndex = 16;
            this.m_buttonSpectrometerStatusReport.Text = "Create Status Report";
            this.m_buttonSpectrometerStatusReport.UseVisualStyleBackColor = true;
            this.m_buttonSpectrometerStatusReport.Click += new System.EventHandler(this.m_buttonSpectrometerStatusReport_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(15, 54);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(37, 13);
            this.label10.TabIndex = 15;
            this.label10.Text = "Power";
            // 
            // m_cbSpectrometerPower
            // 
            this.m_cbSpectrometerPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbSpectrometerPower.FormattingEnabled = true;
            this.m_cbSpectrometerPower.Items.AddRange(new object[] {
            "Off - No laser power",
            "Low",
            "Low-Medium",
            "Medium",
            "Medium-High",
            "High"});
            this.m_cbSpectrometerPower.Location = new System.Drawing.Point(118, 51);
            this.m_cbSpectrometerPower.Name = "m_cbSpectrometerPower";
            this.m_cbSpectrometerPower.Size = new System.Drawing.Size(195, 21);
            this.m_cbSpectrometerPower.TabIndex = 14;
            // 
            // m_buttonCalibrate
            // 
            this.m_buttonCalibrate.Location = new System.Drawing.Point(19, 113);
            this.m_buttonCalibrate.Name = "m_buttonCalibrate";
            this.m_buttonCalibrate.Size = new System.Drawing.Size(140, 49);
            this.m_buttonCalibrate.TabIndex = 11;
            this.m_buttonCalibrate.Text = "Hardware Calibration";
            this.m_buttonCalibrate.UseVisualStyleBackColor = true;
            this.m_buttonCalibrate.Click += new System.EventHandler(this.m_buttonSpectrometerCalibrate_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(15, 24);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(73, 13);
            this.label12.TabIndex = 10;
            this.label12.Text = "Serial Number";
            // 
            // m_cbSpectrometerSerialNumber
            // 
            this.m_cbSpectrometerSerialNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbSpectrometerSerialNumber.FormattingEnabled = true;
            this.m_cbSpectrometerSerialNumber.Location = new System.Drawing.Point(118, 19);
            this.m_cbSpectrometerSerialNumber.Name = "m_cbSpectrometerSerialNumber";
            this.m_cbSpectrometerSerialNumber.Size = new System.Drawing.Size(168, 21);
            this.m_cbSpectrometerSerialNumber.TabIndex = 9;
            this.m_cbSpectrometerSerialNumber.SelectedIndexChanged += new System.EventHandler(this.comboPort_SelectedIndexChanged);
            // 
            // tabPageAnalysis
            // 
            this.tabPageAnalysis.Controls.Add(this.groupBox2);
            this.tabPageAnalysis.Controls.Add(this.m_gpFocusSettings);
            this.tabPageAnalysis.Location = new System.Drawing.Point(4, 22);
            this.tabPageAnalysis.Name = "tabPageAnalysis";
            this.tabPageAnalysis.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAnalysis.Size = new System.Drawing.Size(335, 182);
            this.tabPageAnalysis.TabIndex = 0;
            this.tabPageAnalysis.Text = "Analysis";
            this.tabPageAnalysis.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_cbFailNotifications);
            this.groupBox2.Location = new System.Drawing.Point(6, 127);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(314, 47);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Fail Notifications";
            // 
            // m_cbFailNotifications
            // 
            this.m_cbFailNotifications.AutoSize = true;
            this.m_cbFailNotifications.Checked = true;
            this.m_cbFailNotifications.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbFailNotifications.Location = new System.Drawing.Point(21, 19);
            this.m_cbFailNotifications.Name = "m_cbFailNotifications";
            this.m_cbFailNotifications.Size = new System.Drawing.Size(139, 17);
            this.m_cbFailNotifications.TabIndex = 11;
            this.m_cbFailNotifications.Text = "Enable Fail Notifications";
            this.m_cbFailNotifications.UseVisualStyleBackColor = true;
            // 
            // m_gpFocusSettings
            // 
            this.m_gpFocusSettings.Controls.Add(this.m_cbOverlaySpectrum);
            this.m_gpFocusSettings.Controls.Add(this.m_nudSignificantDigits);
            this.m_gpFocusSettings.Controls.Add(this.m_cbFocusOverrideAnalyte);
            this.m_gpFocusSettings.Controls.Add(this.m_cbFocusDisplayResults);
            this.m_gpFocusSettings.Controls.Add(this.m_cbFocusEnable);
            this.m_gpFocusSettings.Controls.Add(this.label9);
            this.m_gpFocusSettings.Controls.Add(this.m_ctrlFocusIntegrationTime);
            this.m_gpFocusSettings.Controls.Add(this.m_comboFocusPower);
            this.m_gpFocusSettings.Controls.Add(this.label1);
            this.m_gpFocusSettings.Controls.Add(this.label8);
            this.m_gpFocusSettings.Location = new System.Drawing.Point(6, 6);
            this.m_gpFocusSettings.Name = "m_gpFocusSettings";
            this.m_gpFocusSettings.Size = new System.Drawing.Size(314, 115);
            this.m_gpFocusSettings.TabIndex = 11;
            this.m_gpFocusSettings.TabStop = false;
            this.m_gpFocusSettings.Text = "Focus";
            // 
            // m_cbOverlaySpectrum
            // 
            this.m_cbOverlaySpectrum.AutoSize = true;
            this.m_cbOverlaySpectrum.Location = new System.Drawing.Point(151, 42);
            this.m_cbOverlaySpectrum.Name = "m_cbOverlaySpectrum";
            this.m_cbOverlaySpectrum.Size = new System.Drawing.Size(110, 17);
            this.m_cbOverlaySpectrum.TabIndex = 15;
            this.m_cbOverlaySpectrum.Text = "Overlay Spectrum";
            this.m_cbOverlaySpectrum.UseVisualStyleBackColor = true;
            // 
            // m_nudSignificantDigits
            // 
            this.m_nudSignificantDigits.Location = new System.Drawing.Point(222, 89);
            this.m_nudSignificantDigits.Name = "m_nudSignificantDigits";
            this.m_nudSignificantDigits.ReadOnly = true;
            this.m_nudSignificantDigits.Size = new System.Drawing.Size(82, 20);
            this.m_nudSignificantDigits.TabIndex = 13;
            this.m_nudSignificantDigits.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.m_nudSignificantDigits.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.m_nudSignificantDigits.Validating += new System.ComponentModel.CancelEventHandler(this.m_nudSignificantDigits_Validating);
            // 
            // m_cbFocusOverrideAnalyte
            // 
            this.m_cbFocusOverrideAnalyte.AutoSize = true;
            this.m_cbFocusOverrideAnalyte.Checked = true;
            this.m_cbFocusOverrideAnalyte.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbFocusOverrideAnalyte.Location = new System.Drawing.Point(151, 19);
            this.m_cbFocusOverrideAnalyte.Name = "m_cbFocusOverrideAnalyte";
            this.m_cbFocusOverrideAnalyte.Size = new System.Drawing.Size(145, 17);
            this.m_cbFocusOverrideAnalyte.TabIndex = 12;
            this.m_cbFocusOverrideAnalyte.Text = "Override Analyte Settings";
            this.m_cbFocusOverrideAnalyte.UseVisualStyleBackColor = true;
            // 
            // m_cbFocusDisplayResults
            // 
            this.m_cbFocusDisplayResults.AutoSize = true;
            this.m_cbFocusDisplayResults.Checked = true;
            this.m_cbFocusDisplayResults.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbFocusDisplayResults.Location = new System.Drawing.Point(20, 42);
            this.m_cbFocusDisplayResults.Name = "m_cbFocusDisplayResults";
            this.m_cbFocusDisplayResults.Size = new System.Drawing.Size(98, 17);
            this.m_cbFocusDisplayResults.TabIndex = 11;
            this.m_cbFocusDisplayResults.Text = "Display Results";
            this.m_cbFocusDisplayResults.UseVisualStyleBackColor = true;
            // 
            // m_cbFocusEnable
            // 
            this.m_cbFocusEnable.AutoSize = true;
            this.m_cbFocusEnable.Checked = true;
            this.m_cbFocusEnable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbFocusEnable.Location = new System.Drawing.Point(20, 19);
            this.m_cbFocusEnable.Name = "m_cbFocusEnable";
            this.m_cbFocusEnable.Size = new System.Drawing.Size(125, 17);
            this.m_cbFocusEnable.TabIndex = 3;
            this.m_cbFocusEnable.Text = "Enable Focus Button";
            this.m_cbFocusEnable.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(18, 92);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(37, 13);
            this.label9.TabIndex = 10;
            this.label9.Text = "Power";
            // 
            // m_comboFocusPower
            // 
            this.m_comboFocusPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboFocusPower.FormattingEnabled = true;
            this.m_comboFocusPower.Items.AddRange(new object[] {
            "Off - No laser power",
            "Low",
            "Low-Medium",
            "Medium",
            "Medium-High",
            "High"});
            this.m_comboFocusPower.Location = new System.Drawing.Point(71, 88);
            this.m_comboFocusPower.Name = "m_comboFocusPower";
            this.m_comboFocusPower.Size = new System.Drawing.Size(132, 21);
            this.m_comboFocusPower.TabIndex = 9;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(219, 68);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(85, 13);
            this.label8.TabIndex = 14;
            this.label8.Text = "Significant Digits";
            // 
            // tabPageConfiguration
            // 
            this.tabPageConfiguration.Controls.Add(this.m_buttonReset);
            this.tabPageConfiguration.Controls.Add(this.m_buttonInstallConfiguration);
            this.tabPageConfiguration.Controls.Add(this.label11);
            this.tabPageConfiguration.Controls.Add(this.m_tvApplicationSettings);
            this.tabPageConfiguration.Controls.Add(this.m_buttonCopyConfiguration);
            this.tabPageConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tabPageConfiguration.Name = "tabPageConfiguration";
            this.tabPageConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConfiguration.Size = new System.Drawing.Size(335, 182);
            this.tabPageConfiguration.TabIndex = 6;
            this.tabPageConfiguration.Text = "Configuration";
            this.tabPageConfiguration.UseVisualStyleBackColor = true;
            // 
            // m_buttonReset
            // 
            this.m_buttonReset.Location = new System.Drawing.Point(276, 82);
            this.m_buttonReset.Name = "m_buttonReset";
            this.m_buttonReset.Size = new System.Drawing.Size(53, 23);
            this.m_buttonReset.TabIndex = 4;
            this.m_buttonReset.Text = "Reset";
            this.m_buttonReset.UseVisualStyleBackColor = true;
            this.m_buttonReset.Click += new System.EventHandler(this.m_buttonReset_Click);
            // 
            // m_buttonInstallConfiguration
            // 
            this.m_buttonInstallConfiguration.Location = new System.Drawing.Point(276, 24);
            this.m_buttonInstallConfiguration.Name = "m_buttonInstallConfiguration";
            this.m_buttonInstallConfiguration.Size = new System.Drawing.Size(53, 23);
            this.m_buttonInstallConfiguration.TabIndex = 3;
            this.m_buttonInstallConfiguration.Text = "Install";
            this.m_buttonInstallConfiguration.UseVisualStyleBackColor = true;
            this.m_buttonInstallConfiguration.Click += new System.EventHandler(this.m_buttonInstallConfiguration_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 7);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(95, 13);
            this.label11.TabIndex = 2;
            this.label11.Text = "Configuration Data";
            // 
            // m_tvApplicationSettings
            // 
            this.m_tvApplicationSettings.AppSettings = null;
            this.m_tvApplicationSettings.Location = new System.Drawing.Point(7, 24);
            this.m_tvApplicationSettings.Name = "m_tvApplicationSettings";
            this.m_tvApplicationSettings.Size = new System.Drawing.Size(263, 152);
            this.m_tvApplicationSettings.TabIndex = 1;
            // 
            // m_buttonCopyConfiguration
            // 
            this.m_buttonCopyConfiguration.Location = new System.Drawing.Point(276, 53);
            this.m_buttonCopyConfiguration.Name = "m_buttonCopyConfiguration";
            this.m_buttonCopyConfiguration.Size = new System.Drawing.Size(53, 23);
            this.m_buttonCopyConfiguration.TabIndex = 0;
            this.m_buttonCopyConfiguration.Text = "Copy";
            this.m_buttonCopyConfiguration.UseVisualStyleBackColor = true;
            this.m_buttonCopyConfiguration.Click += new System.EventHandler(this.m_buttonCopyConfiguration_Click);
            // 
            // tabPageReports
            // 
            this.tabPageReports.Controls.Add(this.groupBox4);
            this.tabPageReports.Controls.Add(this.groupBox3);
            this.tabPageReports.Location = new System.Drawing.Point(4, 22);
            this.tabPageReports.Name = "tabPageReports";
            this.tabPageReports.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageReports.Size = new System.Drawing.Size(335, 182);
            this.tabPageReports.TabIndex = 1;
            this.tabPageReports.Text = "Reports";
            this.tabPageReports.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.m_buttonReportsDataFolder);
            this.groupBox4.Controls.Add(this.m_checkDataFormatOds);
            this.groupBox4.Controls.Add(this.m_checkDataFormatCsv);
            this.groupBox4.Location = new System.Drawing.Point(11, 103);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox4.Size = new System.Drawing.Size(313, 72);
            this.groupBox4.TabIndex = 5;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Data Formats";
            // 
            // m_buttonReportsDataFolder
            // 
            this.m_buttonReportsDataFolder.Enabled = false;
            this.m_buttonReportsDataFolder.Location = new System.Drawing.Point(226, 17);
            this.m_buttonReportsDataFolder.Margin = new System.Windows.Forms.Padding(2);
            this.m_buttonReportsDataFolder.Name = "m_buttonReportsDataFolder";
            this.m_buttonReportsDataFolder.Size = new System.Drawing.Size(75, 46);
            this.m_buttonReportsDataFolder.TabIndex = 2;
            this.m_buttonReportsDataFolder.Text = "Config";
            this.m_buttonReportsDataFolder.UseVisualStyleBackColor = true;
            // 
            // m_checkDataFormatOds
            // 
            this.m_checkDataFormatOds.AutoSize = true;
            this.m_checkDataFormatOds.Enabled = false;
            this.m_checkDataFormatOds.Location = new System.Drawing.Point(20, 48);
            this.m_checkDataFormatOds.Margin = new System.Windows.Forms.Padding(2);
            this.m_checkDataFormatOds.Name = "m_checkDataFormatOds";
            this.m_checkDataFormatOds.Size = new System.Drawing.Size(196, 17);
            this.m_checkDataFormatOds.TabIndex = 1;
            this.m_checkDataFormatOds.Text = "OpenDocument Spreadsheet (ODS)";
            this.m_checkDataFormatOds.UseVisualStyleBackColor = true;
            // 
            // m_checkDataFormatCsv
            // 
            this.m_checkDataFormatCsv.AutoSize = true;
            this.m_checkDataFormatCsv.Location = new System.Drawing.Point(20, 22);
            this.m_checkDataFormatCsv.Margin = new System.Windows.Forms.Padding(2);
            this.m_checkDataFormatCsv.Name = "m_checkDataFormatCsv";
            this.m_checkDataFormatCsv.Size = new System.Drawing.Size(178, 17);
            this.m_checkDataFormatCsv.TabIndex = 0;
            this.m_checkDataFormatCsv.Text = "Comma Separated Values (CSV)";
            this.m_checkDataFormatCsv.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.m_buttonReportsLoadLogo);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.m_ctrlReportsLogo);
            this.groupBox3.Controls.Add(this.m_cbReportsGenerate);
            this.groupBox3.Location = new System.Drawing.Point(11, 12);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox3.Size = new System.Drawing.Size(313, 79);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Pdf Reports";
            // 
            // m_buttonReportsLoadLogo
            // 
            this.m_buttonReportsLoadLogo.Location = new System.Drawing.Point(226, 45);
            this.m_buttonReportsLoadLogo.Name = "m_buttonReportsLoadLogo";
            this.m_buttonReportsLoadLogo.Size = new System.Drawing.Size(75, 23);
            this.m_buttonReportsLoadLogo.TabIndex = 7;
            this.m_buttonReportsLoadLogo.Text = "Select";
            this.m_buttonReportsLoadLogo.UseVisualStyleBackColor = true;
            this.m_buttonReportsLoadLogo.Click += new System.EventHandler(this.m_buttonReportsLoadLogo_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(31, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Logo";
            // 
            // m_ctrlReportsLogo
            // 
            this.m_ctrlReportsLogo.Location = new System.Drawing.Point(63, 47);
            this.m_ctrlReportsLogo.Name = "m_ctrlReportsLogo";
            this.m_ctrlReportsLogo.ReadOnly = true;
            this.m_ctrlReportsLogo.Size = new System.Drawing.Size(152, 20);
            this.m_ctrlReportsLogo.TabIndex = 5;
            // 
            // m_cbReportsGenerate
            // 
            this.m_cbReportsGenerate.AutoSize = true;
            this.m_cbReportsGenerate.Checked = true;
            this.m_cbReportsGenerate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbReportsGenerate.Location = new System.Drawing.Point(20, 22);
            this.m_cbReportsGenerate.Name = "m_cbReportsGenerate";
            this.m_cbReportsGenerate.Size = new System.Drawing.Size(129, 17);
            this.m_cbReportsGenerate.TabIndex = 4;
            this.m_cbReportsGenerate.Text = "Generate PDF Report";
            this.m_cbReportsGenerate.UseVisualStyleBackColor = true;
            // 
            // tabPageDatabase
            // 
            this.tabPageDatabase.Controls.Add(this.m_cbDatabaseEnable);
            this.tabPageDatabase.Controls.Add(this.m_ctrlDatabaseServer);
            this.tabPageDatabase.Controls.Add(this.m_ctrlDatabasePassword);
            this.tabPageDatabase.Controls.Add(this.m_ctrlDatabaseUsername);
            this.tabPageDatabase.Controls.Add(this.label7);
            this.tabPageDatabase.Controls.Add(this.label6);
            this.tabPageDatabase.Controls.Add(this.label5);
            this.tabPageDatabase.Controls.Add(this.m_ctrlDatabaseDatabase);
            this.tabPageDatabase.Controls.Add(this.label4);
            this.tabPageDatabase.Location = new System.Drawing.Point(4, 22);
            this.tabPageDatabase.Name = "tabPageDatabase";
            this.tabPageDatabase.Size = new System.Drawing.Size(335, 182);
            this.tabPageDatabase.TabIndex = 2;
            this.tabPageDatabase.Text = "Database";
            this.tabPageDatabase.UseVisualStyleBackColor = true;
            // 
            // m_cbDatabaseEnable
            // 
            this.m_cbDatabaseEnable.AutoSize = true;
            this.m_cbDatabaseEnable.Checked = true;
            this.m_cbDatabaseEnable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbDatabaseEnable.Enabled = false;
            this.m_cbDatabaseEnable.Location = new System.Drawing.Point(22, 17);
            this.m_cbDatabaseEnable.Name = "m_cbDatabaseEnable";
            this.m_cbDatabaseEnable.Size = new System.Drawing.Size(108, 17);
            this.m_cbDatabaseEnable.TabIndex = 5;
            this.m_cbDatabaseEnable.Text = "Enable Database";
            this.m_cbDatabaseEnable.UseVisualStyleBackColor = true;
            // 
            // m_ctrlDatabaseServer
            // 
            this.m_ctrlDatabaseServer.Location = new System.Drawing.Point(78, 49);
            this.m_ctrlDatabaseServer.Name = "m_ctrlDatabaseServer";
            this.m_ctrlDatabaseServer.ReadOnly = true;
            this.m_ctrlDatabaseServer.Size = new System.Drawing.Size(165, 20);
            this.m_ctrlDatabaseServer.TabIndex = 1;
            // 
            // m_ctrlDatabasePassword
            // 
            this.m_ctrlDatabasePassword.Location = new System.Drawing.Point(78, 142);
            this.m_ctrlDatabasePassword.Name = "m_ctrlDatabasePassword";
            this.m_ctrlDatabasePassword.ReadOnly = true;
            this.m_ctrlDatabasePassword.Size = new System.Drawing.Size(165, 20);
            this.m_ctrlDatabasePassword.TabIndex = 4;
            this.m_ctrlDatabasePassword.UseSystemPasswordChar = true;
            // 
            // m_ctrlDatabaseUsername
            // 
            this.m_ctrlDatabaseUsername.Location = new System.Drawing.Point(78, 111);
            this.m_ctrlDatabaseUsername.Name = "m_ctrlDatabaseUsername";
            this.m_ctrlDatabaseUsername.ReadOnly = true;
            this.m_ctrlDatabaseUsername.Size = new System.Drawing.Size(165, 20);
            this.m_ctrlDatabaseUsername.TabIndex = 3;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(19, 145);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(53, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "Password";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(19, 114);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(55, 13);
            this.label6.TabIndex = 3;
            this.label6.Text = "Username";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(19, 52);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(38, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Server";
            // 
            // m_ctrlDatabaseDatabase
            // 
            this.m_ctrlDatabaseDatabase.Location = new System.Drawing.Point(78, 80);
            this.m_ctrlDatabaseDatabase.Name = "m_ctrlDatabaseDatabase";
            this.m_ctrlDatabaseDatabase.ReadOnly = true;
            this.m_ctrlDatabaseDatabase.Size = new System.Drawing.Size(165, 20);
            this.m_ctrlDatabaseDatabase.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(19, 83);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Database";
            // 
            // tabPageAutomation
            // 
            this.tabPageAutomation.Controls.Add(this.m_cbAutomationEnableExternal);
            this.tabPageAutomation.Location = new System.Drawing.Point(4, 22);
            this.tabPageAutomation.Name = "tabPageAutomation";
            this.tabPageAutomation.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAutomation.Size = new System.Drawing.Size(335, 182);
            this.tabPageAutomation.TabIndex = 5;
            this.tabPageAutomation.Text = "Automation";
            this.tabPageAutomation.UseVisualStyleBackColor = true;
            // 
            // m_cbAutomationEnableExternal
            // 
            this.m_cbAutomationEnableExternal.AutoSize = true;
            this.m_cbAutomationEnableExternal.Location = new System.Drawing.Point(27, 25);
            this.m_cbAutomationEnableExternal.Name = "m_cbAutomationEnableExternal";
            this.m_cbAutomationEnableExternal.Size = new System.Drawing.Size(136, 17);
            this.m_cbAutomationEnableExternal.TabIndex = 0;
            this.m_cbAutomationEnableExternal.Text = "Enable External Control";
            this.m_cbAutomationEnableExternal.UseVisualStyleBackColor = true;
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(250, 230);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(100, 40);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_labelFolderSize
            // 
            this.m_labelFolderSize.AutoSize = true;
            this.m_labelFolderSize.Location = new System.Drawing.Point(14, 230);
            this.m_labelFolderSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_labelFolderSize.Name = "m_labelFolderSize";
            this.m_labelFolderSize.Size = new System.Drawing.Size(35, 13);
            this.m_labelFolderSize.TabIndex = 5;
            this.m_labelFolderSize.Text = "label3";
            // 
            // GenericSettingsDialog
            // 
            this.AcceptButton = this.m_buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 292);
            this.Controls.Add(this.m_labelFolderSize);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_tabConfiguration);
            this.Controls.Add(this.m_buttonOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(378, 331);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(378, 331);
            this.Name = "GenericSettingsDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Program Settings";
            this.Load += new System.EventHandler(this.GenericSettingsDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.m_tabConfiguration.ResumeLayout(false);
            this.tabPageSpectrometer.ResumeLayout(false);
            this.tabPageSpectrometer.PerformLayout();
            this.tabPageAnalysis.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.m_gpFocusSettings.ResumeLayout(false);
            this.m_gpFocusSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nudSignificantDigits)).EndInit();
            this.tabPageConfiguration.ResumeLayout(false);
            this.tabPageConfiguration.PerformLayout();
            this.tabPageReports.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.tabPageDatabase.ResumeLayout(false);
            this.tabPageDatabase.PerformLayout();
            this.tabPageAutomation.ResumeLayout(false);
            this.tabPageAutomation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
