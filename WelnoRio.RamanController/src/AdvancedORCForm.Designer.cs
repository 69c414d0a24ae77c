namespace WelnoRio.RamanController {
    partial class AdvancedORCForm {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private WelnoRio.UI.Charts.RamanSpectrumChart chartSpectrum;
        private System.Windows.Forms.TextBox m_ctrlIntTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox m_cbContinuous;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolStrip toolSpectraStrip;
        private System.Windows.Forms.ToolStripButton toolStripBkgButton;
        private System.Windows.Forms.ToolStripButton toolStripRawButton;
        private System.Windows.Forms.CheckBox m_cbTakeBackground;
        private System.Windows.Forms.TextBox m_ctrlSpectraCount;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown m_udSequenceCount;
        private System.Windows.Forms.Button buttonAbort;
        private System.Windows.Forms.Button m_buttonTakeData;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private WelnoRio.UI.SpectrumContextMenuStrip spectrumContextMenuStrip;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RichTextBox m_ctrlNotes;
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
        private System.Windows.Forms.Timer m_timerProgress;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem buildCurveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
        private System.Windows.Forms.GroupBox m_gbAdvancedSpectrometerControls;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox m_ctrlDelayTime;
        private System.Windows.Forms.ToolStripMenuItem saveRawToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveRawDataToolStripMenuItem;
        private WelnoRio.UI.ResultsView m_resultsView;

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedORCForm));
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
            this.label2 = new System.Windows.Forms.Label();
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
            this.menuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_udSequenceCount)).BeginInit();
            this.toolSpectraStrip.SuspendLayout();
            this.m_gbData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartSpectrum)).BeginInit();
            this.m_gbAdvancedSpectrometerControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.errorProvider.SetError(this.menuStrip1, resources.GetString("menuStrip1.Error"));
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this.errorProvider.SetIconAlignment(this.menuStrip1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("menuStrip1.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.menuStrip1, ((int)(resources.GetObject("menuStrip1.IconPadding"))));
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.libraryToolStripMenuItem,
            this.buildCurveToolStripMenuItem,
            this.windowsToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            this.toolTips.SetToolTip(this.menuStrip1, resources.GetString("menuStrip1.ToolTip"));
            this.menuStrip1.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            // 
            // fileToolStripMenuItem
            // 
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveRawToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.overlayToolStripMenuItem,
            this.printToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            // 
            // saveRawToolStripMenuItem
            // 
            resources.ApplyResources(this.saveRawToolStripMenuItem, "saveRawToolStripMenuItem");
            this.saveRawToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveRawDataToolStripMenuItem});
            this.saveRawToolStripMenuItem.Name = "saveRawToolStripMenuItem";
            // 
            // saveRawDataToolStripMenuItem
            // 
            resources.ApplyResources(this.saveRawDataToolStripMenuItem, "saveRawDataToolStripMenuItem");
            this.saveRawDataToolStripMenuItem.Name = "saveRawDataToolStripMenuItem";
            this.saveRawDataToolStripMenuItem.Click += new System.EventHandler(this.saveRawDatatoolStripMenuItem_Click);
            // 
            // loadToolStripMenuItem
            // 
            resources.ApplyResources(this.loadToolStripMenuItem, "loadToolStripMenuItem");
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // overlayToolStripMenuItem
            // 
            resources.ApplyResources(this.overlayToolStripMenuItem, "overlayToolStripMenuItem");
            this.overlayToolStripMenuItem.Name = "overlayToolStripMenuItem";
            this.overlayToolStripMenuItem.Click += new System.EventHandler(this.overlayToolStripMenuItem_Click);
            // 
            // printToolStripMenuItem
            // 
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.generateReportToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contaminantToolStripMenuItem,
            this.optionsToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            // 
            // contaminantToolStripMenuItem
            // 
            resources.ApplyResources(this.contaminantToolStripMenuItem, "contaminantToolStripMenuItem");
            this.contaminantToolStripMenuItem.Name = "contaminantToolStripMenuItem";
            this.contaminantToolStripMenuItem.Click += new System.EventHandler(this.contaminantsToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            resources.ApplyResources(this.optionsToolStripMenuItem, "optionsToolStripMenuItem");
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // libraryToolStripMenuItem
            // 
            resources.ApplyResources(this.libraryToolStripMenuItem, "libraryToolStripMenuItem");
            this.libraryToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createToolStripMenuItem,
            this.saveReferenceSpectrumToolStripMenuItem,
            this.analyzeToolStripMenuItem});
            this.libraryToolStripMenuItem.Name = "libraryToolStripMenuItem";
            // 
            // createToolStripMenuItem
            // 
            resources.ApplyResources(this.createToolStripMenuItem, "createToolStripMenuItem");
            this.createToolStripMenuItem.Name = "createToolStripMenuItem";
            this.createToolStripMenuItem.Click += new System.EventHandler(this.createLibraryToolStripMenuItem_Click);
            // 
            // saveReferenceSpectrumToolStripMenuItem
            // 
            resources.ApplyResources(this.saveReferenceSpectrumToolStripMenuItem, "saveReferenceSpectrumToolStripMenuItem");
            this.saveReferenceSpectrumToolStripMenuItem.Name = "saveReferenceSpectrumToolStripMenuItem";
            this.saveReferenceSpectrumToolStripMenuItem.Click += new System.EventHandler(this.saveReferenceSpectrumToolStripMenuItem_Click);
            // 
            // analyzeToolStripMenuItem
            // 
            resources.ApplyResources(this.analyzeToolStripMenuItem, "analyzeToolStripMenuItem");
            this.analyzeToolStripMenuItem.Name = "analyzeToolStripMenuItem";
            this.analyzeToolStripMenuItem.Click += new System.EventHandler(this.analyzeLibraryToolStripMenuItem_Click);
            // 
            // buildCurveToolStripMenuItem
            // 
            resources.ApplyResources(this.buildCurveToolStripMenuItem, "buildCurveToolStripMenuItem");
            this.buildCurveToolStripMenuItem.Name = "buildCurveToolStripMenuItem";
            this.buildCurveToolStripMenuItem.Click += new System.EventHandler(this.buildCurveToolStripMenuItem_Click);
            // 
            // windowsToolStripMenuItem
            // 
            resources.ApplyResources(this.windowsToolStripMenuItem, "windowsToolStripMenuItem");
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            // 
            // aboutToolStripMenuItem
            // 
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutWelnoRioRamanControllerToolStripMenuItem});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            // 
            // aboutWelnoRioRamanControllerToolStripMenuItem
            // 
            resources.ApplyResources(this.aboutWelnoRioRamanControllerToolStripMenuItem, "aboutWelnoRioRamanControllerToolStripMenuItem");
            this.aboutWelnoRioRamanControllerToolStripMenuItem.Name = "aboutWelnoRioRamanControllerToolStripMenuItem";
            this.aboutWelnoRioRamanControllerToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // connectToolStripMenuItem
            // 
            resources.ApplyResources(this.connectToolStripMenuItem, "connectToolStripMenuItem");
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            // 
            // m_ctrlIntTime
            // 
            resources.ApplyResources(this.m_ctrlIntTime, "m_ctrlIntTime");
            this.errorProvider.SetError(this.m_ctrlIntTime, resources.GetString("m_ctrlIntTime.Error"));
            this.errorProvider.SetIconAlignment(this.m_ctrlIntTime, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_ctrlIntTime.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_ctrlIntTime, ((int)(resources.GetObject("m_ctrlIntTime.IconPadding"))));
            this.m_ctrlIntTime.Name = "m_ctrlIntTime";
            this.toolTips.SetToolTip(this.m_ctrlIntTime, resources.GetString("m_ctrlIntTime.ToolTip"));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.errorProvider.SetError(this.label1, resources.GetString("label1.Error"));
            this.errorProvider.SetIconAlignment(this.label1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label1.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label1, ((int)(resources.GetObject("label1.IconPadding"))));
            this.label1.Name = "label1";
            this.toolTips.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // m_cbContinuous
            // 
            resources.ApplyResources(this.m_cbContinuous, "m_cbContinuous");
            this.errorProvider.SetError(this.m_cbContinuous, resources.GetString("m_cbContinuous.Error"));
            this.errorProvider.SetIconAlignment(this.m_cbContinuous, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_cbContinuous.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_cbContinuous, ((int)(resources.GetObject("m_cbContinuous.IconPadding"))));
            this.m_cbContinuous.Name = "m_cbContinuous";
            this.toolTips.SetToolTip(this.m_cbContinuous, resources.GetString("m_cbContinuous.ToolTip"));
            this.m_cbContinuous.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.m_buttonFocus);
            this.groupBox1.Controls.Add(this.buttonAbort);
            this.groupBox1.Controls.Add(this.m_ctrlSpectraCount);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.m_buttonTakeData);
            this.groupBox1.Controls.Add(this.m_ctrlIntTime);
            this.groupBox1.Controls.Add(this.label1);
            this.errorProvider.SetError(this.groupBox1, resources.GetString("groupBox1.Error"));
            this.errorProvider.SetIconAlignment(this.groupBox1, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupBox1.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.groupBox1, ((int)(resources.GetObject("groupBox1.IconPadding"))));
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            this.toolTips.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            // 
            // m_buttonFocus
            // 
            resources.ApplyResources(this.m_buttonFocus, "m_buttonFocus");
            this.errorProvider.SetError(this.m_buttonFocus, resources.GetString("m_buttonFocus.Error"));
            this.errorProvider.SetIconAlignment(this.m_buttonFocus, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_buttonFocus.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_buttonFocus, ((int)(resources.GetObject("m_buttonFocus.IconPadding"))));
            this.m_buttonFocus.Name = "m_buttonFocus";
            this.toolTips.SetToolTip(this.m_buttonFocus, resources.GetString("m_buttonFocus.ToolTip"));
            this.m_buttonFocus.UseVisualStyleBackColor = true;
            this.m_buttonFocus.Click += new System.EventHandler(this.m_buttonFocus_Click);
            // 
            // buttonAbort
            // 
            resources.ApplyResources(this.buttonAbort, "buttonAbort");
            this.buttonAbort.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.errorProvider.SetError(this.buttonAbort, resources.GetString("buttonAbort.Error"));
            this.errorProvider.SetIconAlignment(this.buttonAbort, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("buttonAbort.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.buttonAbort, ((int)(resources.GetObject("buttonAbort.IconPadding"))));
            this.buttonAbort.Name = "buttonAbort";
            this.toolTips.SetToolTip(this.buttonAbort, resources.GetString("buttonAbort.ToolTip"));
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // m_ctrlSpectraCount
            // 
            resources.ApplyResources(this.m_ctrlSpectraCount, "m_ctrlSpectraCount");
            this.errorProvider.SetError(this.m_ctrlSpectraCount, resources.GetString("m_ctrlSpectraCount.Error"));
            this.errorProvider.SetIconAlignment(this.m_ctrlSpectraCount, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_ctrlSpectraCount.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_ctrlSpectraCount, ((int)(resources.GetObject("m_ctrlSpectraCount.IconPadding"))));
            this.m_ctrlSpectraCount.Name = "m_ctrlSpectraCount";
            this.toolTips.SetToolTip(this.m_ctrlSpectraCount, resources.GetString("m_ctrlSpectraCount.ToolTip"));
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.errorProvider.SetError(this.label8, resources.GetString("label8.Error"));
            this.errorProvider.SetIconAlignment(this.label8, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label8.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label8, ((int)(resources.GetObject("label8.IconPadding"))));
            this.label8.Name = "label8";
            this.toolTips.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
            // 
            // m_buttonTakeData
            // 
            resources.ApplyResources(this.m_buttonTakeData, "m_buttonTakeData");
            this.errorProvider.SetError(this.m_buttonTakeData, resources.GetString("m_buttonTakeData.Error"));
            this.errorProvider.SetIconAlignment(this.m_buttonTakeData, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_buttonTakeData.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_buttonTakeData, ((int)(resources.GetObject("m_buttonTakeData.IconPadding"))));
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
            this.errorProvider.SetError(this.m_cbTakeBackground, resources.GetString("m_cbTakeBackground.Error"));
            this.errorProvider.SetIconAlignment(this.m_cbTakeBackground, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_cbTakeBackground.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_cbTakeBackground, ((int)(resources.GetObject("m_cbTakeBackground.IconPadding"))));
            this.m_cbTakeBackground.Name = "m_cbTakeBackground";
            this.toolTips.SetToolTip(this.m_cbTakeBackground, resources.GetString("m_cbTakeBackground.ToolTip"));
            this.m_cbTakeBackground.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.errorProvider.SetError(this.label2, resources.GetString("label2.Error"));
            this.errorProvider.SetIconAlignment(this.label2, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label2.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label2, ((int)(resources.GetObject("label2.IconPadding"))));
            this.label2.Name = "label2";
            this.toolTips.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            // 
            // m_ctrlNotes
            // 
            resources.ApplyResources(this.m_ctrlNotes, "m_ctrlNotes");
            this.errorProvider.SetError(this.m_ctrlNotes, resources.GetString("m_ctrlNotes.Error"));
            this.errorProvider.SetIconAlignment(this.m_ctrlNotes, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_ctrlNotes.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_ctrlNotes, ((int)(resources.GetObject("m_ctrlNotes.IconPadding"))));
            this.m_ctrlNotes.Name = "m_ctrlNotes";
            this.toolTips.SetToolTip(this.m_ctrlNotes, resources.GetString("m_ctrlNotes.ToolTip"));
            // 
            // m_udSequenceCount
            // 
            resources.ApplyResources(this.m_udSequenceCount, "m_udSequenceCount");
            this.m_udSequenceCount.BackColor = System.Drawing.Color.White;
            this.errorProvider.SetError(this.m_udSequenceCount, resources.GetString("m_udSequenceCount.Error"));
            this.errorProvider.SetIconAlignment(this.m_udSequenceCount, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_udSequenceCount.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_udSequenceCount, ((int)(resources.GetObject("m_udSequenceCount.IconPadding"))));
            this.m_udSequenceCount.Name = "m_udSequenceCount";
            this.m_udSequenceCount.ReadOnly = true;
            this.toolTips.SetToolTip(this.m_udSequenceCount, resources.GetString("m_udSequenceCount.ToolTip"));
            this.m_udSequenceCount.ValueChanged += new System.EventHandler(this.m_udSequenceCount_ValueChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.BackColor = System.Drawing.SystemColors.Control;
            this.errorProvider.SetError(this.label9, resources.GetString("label9.Error"));
            this.errorProvider.SetIconAlignment(this.label9, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label9.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label9, ((int)(resources.GetObject("label9.IconPadding"))));
            this.label9.Name = "label9";
            this.toolTips.SetToolTip(this.label9, resources.GetString("label9.ToolTip"));
            // 
            // toolSpectraStrip
            // 
            resources.ApplyResources(this.toolSpectraStrip, "toolSpectraStrip");
            this.errorProvider.SetError(this.toolSpectraStrip, resources.GetString("toolSpectraStrip.Error"));
            this.toolSpectraStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.errorProvider.SetIconAlignment(this.toolSpectraStrip, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("toolSpectraStrip.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.toolSpectraStrip, ((int)(resources.GetObject("toolSpectraStrip.IconPadding"))));
            this.toolSpectraStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolSpectraStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator2,
            this.toolStripRawButton,
            this.toolStripBkgButton,
            this.toolStripSeparator3});
            this.toolSpectraStrip.Name = "toolSpectraStrip";
            this.toolTips.SetToolTip(this.toolSpectraStrip, resources.GetString("toolSpectraStrip.ToolTip"));
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // toolStripRawButton
            // 
            resources.ApplyResources(this.toolStripRawButton, "toolStripRawButton");
            this.toolStripRawButton.CheckOnClick = true;
            this.toolStripRawButton.Name = "toolStripRawButton";
            this.toolStripRawButton.Tag = "";
            this.toolStripRawButton.Click += new System.EventHandler(this.toolStripRawButton_Click);
            // 
            // toolStripBkgButton
            // 
            resources.ApplyResources(this.toolStripBkgButton, "toolStripBkgButton");
            this.toolStripBkgButton.CheckOnClick = true;
            this.toolStripBkgButton.Name = "toolStripBkgButton";
            this.toolStripBkgButton.Click += new System.EventHandler(this.toolStripBkgButton_Click);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // folderBrowserDialog1
            // 
            resources.ApplyResources(this.folderBrowserDialog1, "folderBrowserDialog1");
            // 
            // m_gbData
            // 
            resources.ApplyResources(this.m_gbData, "m_gbData");
            this.m_gbData.Controls.Add(this.m_ctrlKnownConcentration);
            this.m_gbData.Controls.Add(this.label_known_conc);
            this.m_gbData.Controls.Add(this.m_cbTarget);
            this.m_gbData.Controls.Add(this.label4);
            this.m_gbData.Controls.Add(this.label3);
            this.m_gbData.Controls.Add(this.m_cbTestType);
            this.errorProvider.SetError(this.m_gbData, resources.GetString("m_gbData.Error"));
            this.errorProvider.SetIconAlignment(this.m_gbData, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_gbData.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_gbData, ((int)(resources.GetObject("m_gbData.IconPadding"))));
            this.m_gbData.Name = "m_gbData";
            this.m_gbData.TabStop = false;
            this.toolTips.SetToolTip(this.m_gbData, resources.GetString("m_gbData.ToolTip"));
            // 
            // m_ctrlKnownConcentration
            // 
            resources.ApplyResources(this.m_ctrlKnownConcentration, "m_ctrlKnownConcentration");
            this.errorProvider.SetError(this.m_ctrlKnownConcentration, resources.GetString("m_ctrlKnownConcentration.Error"));
            this.errorProvider.SetIconAlignment(this.m_ctrlKnownConcentration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_ctrlKnownConcentration.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_ctrlKnownConcentration, ((int)(resources.GetObject("m_ctrlKnownConcentration.IconPadding"))));
            this.m_ctrlKnownConcentration.Name = "m_ctrlKnownConcentration";
            this.toolTips.SetToolTip(this.m_ctrlKnownConcentration, resources.GetString("m_ctrlKnownConcentration.ToolTip"));
            // 
            // label_known_conc
            // 
            resources.ApplyResources(this.label_known_conc, "label_known_conc");
            this.errorProvider.SetError(this.label_known_conc, resources.GetString("label_known_conc.Error"));
            this.errorProvider.SetIconAlignment(this.label_known_conc, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label_known_conc.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label_known_conc, ((int)(resources.GetObject("label_known_conc.IconPadding"))));
            this.label_known_conc.Name = "label_known_conc";
            this.toolTips.SetToolTip(this.label_known_conc, resources.GetString("label_known_conc.ToolTip"));
            // 
            // m_cbTarget
            // 
            resources.ApplyResources(this.m_cbTarget, "m_cbTarget");
            this.errorProvider.SetError(this.m_cbTarget, resources.GetString("m_cbTarget.Error"));
            this.m_cbTarget.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.m_cbTarget, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_cbTarget.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_cbTarget, ((int)(resources.GetObject("m_cbTarget.IconPadding"))));
            this.m_cbTarget.Name = "m_cbTarget";
            this.toolTips.SetToolTip(this.m_cbTarget, resources.GetString("m_cbTarget.ToolTip"));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.errorProvider.SetError(this.label4, resources.GetString("label4.Error"));
            this.errorProvider.SetIconAlignment(this.label4, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label4.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label4, ((int)(resources.GetObject("label4.IconPadding"))));
            this.label4.Name = "label4";
            this.toolTips.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.errorProvider.SetError(this.label3, resources.GetString("label3.Error"));
            this.errorProvider.SetIconAlignment(this.label3, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label3.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label3, ((int)(resources.GetObject("label3.IconPadding"))));
            this.label3.Name = "label3";
            this.toolTips.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // m_cbTestType
            // 
            resources.ApplyResources(this.m_cbTestType, "m_cbTestType");
            this.errorProvider.SetError(this.m_cbTestType, resources.GetString("m_cbTestType.Error"));
            this.m_cbTestType.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.m_cbTestType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_cbTestType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_cbTestType, ((int)(resources.GetObject("m_cbTestType.IconPadding"))));
            this.m_cbTestType.Items.AddRange(new object[] {
            resources.GetString("m_cbTestType.Items"),
            resources.GetString("m_cbTestType.Items1"),
            resources.GetString("m_cbTestType.Items2")});
            this.m_cbTestType.Name = "m_cbTestType";
            this.toolTips.SetToolTip(this.m_cbTestType, resources.GetString("m_cbTestType.ToolTip"));
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            resources.ApplyResources(this.errorProvider, "errorProvider");
            // 
            // statusStrip
            // 
            resources.ApplyResources(this.statusStrip, "statusStrip");
            this.statusStrip.BackColor = System.Drawing.Color.Transparent;
            this.errorProvider.SetError(this.statusStrip, resources.GetString("statusStrip.Error"));
            this.errorProvider.SetIconAlignment(this.statusStrip, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("statusStrip.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.statusStrip, ((int)(resources.GetObject("statusStrip.IconPadding"))));
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLaserStatusLabel,
            this.toolStripStatusLabel,
            this.toolStripProgressBar,
            this.toolStripFileLabel});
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
            resources.ApplyResources(this.toolStripStatusLabel, "toolStripStatusLabel");
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            // 
            // toolStripProgressBar
            // 
            resources.ApplyResources(this.toolStripProgressBar, "toolStripProgressBar");
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            // 
            // toolStripFileLabel
            // 
            resources.ApplyResources(this.toolStripFileLabel, "toolStripFileLabel");
            this.toolStripFileLabel.Name = "toolStripFileLabel";
            // 
            // chartSpectrum
            // 
            resources.ApplyResources(this.chartSpectrum, "chartSpectrum");
            this.chartSpectrum.BackColor = System.Drawing.Color.Transparent;
            this.chartSpectrum.BorderlineColor = System.Drawing.Color.LightGray;
            this.chartSpectrum.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.BackColor = System.Drawing.Color.Transparent;
            chartArea1.Name = "ChartArea1";
            this.chartSpectrum.ChartAreas.Add(chartArea1);
            this.chartSpectrum.EnableDoubleClick = false;
            this.chartSpectrum.EnablePopout = false;
            this.errorProvider.SetError(this.chartSpectrum, resources.GetString("chartSpectrum.Error"));
            this.errorProvider.SetIconAlignment(this.chartSpectrum, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chartSpectrum.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chartSpectrum, ((int)(resources.GetObject("chartSpectrum.IconPadding"))));
            legend1.Enabled = false;
            legend1.Name = "Legend1";
            this.chartSpectrum.Legends.Add(legend1);
            this.chartSpectrum.Name = "chartSpectrum";
            this.chartSpectrum.PopoutButton = null;
            this.chartSpectrum.PopoutTitle = null;
            this.toolTips.SetToolTip(this.chartSpectrum, resources.GetString("chartSpectrum.ToolTip"));
            this.chartSpectrum.Wavenumbers = ((System.Collections.Generic.List<double>)(resources.GetObject("chartSpectrum.Wavenumbers")));
            // 
            // spectrumContextMenuStrip
            // 
            resources.ApplyResources(this.spectrumContextMenuStrip, "spectrumContextMenuStrip");
            this.errorProvider.SetError(this.spectrumContextMenuStrip, resources.GetString("spectrumContextMenuStrip.Error"));
            this.errorProvider.SetIconAlignment(this.spectrumContextMenuStrip, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("spectrumContextMenuStrip.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.spectrumContextMenuStrip, ((int)(resources.GetObject("spectrumContextMenuStrip.IconPadding"))));
            this.spectrumContextMenuStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.spectrumContextMenuStrip.Name = "spectrumContextMenuStrip";
            this.toolTips.SetToolTip(this.spectrumContextMenuStrip, resources.GetString("spectrumContextMenuStrip.ToolTip"));
            // 
            // m_gbAdvancedSpectrometerControls
            // 
            resources.ApplyResources(this.m_gbAdvancedSpectrometerControls, "m_gbAdvancedSpectrometerControls");
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.label10);
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.m_ctrlDelayTime);
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.m_cbTakeBackground);
            this.m_gbAdvancedSpectrometerControls.Controls.Add(this.m_cbContinuous);
            this.errorProvider.SetError(this.m_gbAdvancedSpectrometerControls, resources.GetString("m_gbAdvancedSpectrometerControls.Error"));
            this.errorProvider.SetIconAlignment(this.m_gbAdvancedSpectrometerControls, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_gbAdvancedSpectrometerControls.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_gbAdvancedSpectrometerControls, ((int)(resources.GetObject("m_gbAdvancedSpectrometerControls.IconPadding"))));
            this.m_gbAdvancedSpectrometerControls.Name = "m_gbAdvancedSpectrometerControls";
            this.m_gbAdvancedSpectrometerControls.TabStop = false;
            this.toolTips.SetToolTip(this.m_gbAdvancedSpectrometerControls, resources.GetString("m_gbAdvancedSpectrometerControls.ToolTip"));
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.errorProvider.SetError(this.label10, resources.GetString("label10.Error"));
            this.errorProvider.SetIconAlignment(this.label10, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("label10.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.label10, ((int)(resources.GetObject("label10.IconPadding"))));
            this.label10.Name = "label10";
            this.toolTips.SetToolTip(this.label10, resources.GetString("label10.ToolTip"));
            // 
            // m_ctrlDelayTime
            // 
            resources.ApplyResources(this.m_ctrlDelayTime, "m_ctrlDelayTime");
            this.errorProvider.SetError(this.m_ctrlDelayTime, resources.GetString("m_ctrlDelayTime.Error"));
            this.errorProvider.SetIconAlignment(this.m_ctrlDelayTime, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_ctrlDelayTime.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_ctrlDelayTime, ((int)(resources.GetObject("m_ctrlDelayTime.IconPadding"))));
            this.m_ctrlDelayTime.Name = "m_ctrlDelayTime";
            this.toolTips.SetToolTip(this.m_ctrlDelayTime, resources.GetString("m_ctrlDelayTime.ToolTip"));
            // 
            // m_resultsView
            // 
            resources.ApplyResources(this.m_resultsView, "m_resultsView");
            this.errorProvider.SetError(this.m_resultsView, resources.GetString("m_resultsView.Error"));
            this.errorProvider.SetIconAlignment(this.m_resultsView, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("m_resultsView.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.m_resultsView, ((int)(resources.GetObject("m_resultsView.IconPadding"))));
            this.m_resultsView.Name = "m_resultsView";
            this.toolTips.SetToolTip(this.m_resultsView, resources.GetString("m_resultsView.ToolTip"));
            // 
            // m_timerProgress
            // 
            this.m_timerProgress.Interval = 1000;
            // 
            // AdvancedORCForm
            // 
            this.AcceptButton = this.buttonAbort;
            resources.ApplyResources(this, "$this");
            this.AllowDrop = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.buttonAbort;
            this.Controls.Add(this.m_resultsView);
            this.Controls.Add(this.m_gbAdvancedSpectrometerControls);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_ctrlNotes);
            this.Controls.Add(this.m_udSequenceCount);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.m_gbData);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.chartSpectrum);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.toolSpectraStrip);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "AdvancedORCForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.toolTips.SetToolTip(this, resources.GetString("$this.ToolTip"));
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
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
