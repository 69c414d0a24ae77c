namespace WelnoRio.UI.Dialogs.Calibration
{
    partial class SpectrometerCalibrationDialog
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpectrometerCalibrationDialog));
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonTakeSpectrum = new System.Windows.Forms.Button();
            this.m_ctrlIntTime = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_buttonShowPolystyreneSpectrum = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.m_gpPeaks = new System.Windows.Forms.GroupBox();
            this.ctrlCal4 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ctrlCal3 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ctrlCal2 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ctrlCal1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chartSpectrum = new WelnoRio.UI.Charts.RamanSpectrumChart();
            this.m_cbAutocalibrate = new System.Windows.Forms.CheckBox();
            this.m_cbCalibrationMaterials = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.m_gpPeaks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartSpectrum)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonTakeSpectrum
            // 
            resources.ApplyResources(this.buttonTakeSpectrum, "buttonTakeSpectrum");
            this.buttonTakeSpectrum.Name = "buttonTakeSpectrum";
            this.buttonTakeSpectrum.UseVisualStyleBackColor = true;
            this.buttonTakeSpectrum.Click += new System.EventHandler(this.buttonTakeSpectrum_Click);
            // 
            // m_ctrlIntTime
            // 
            resources.ApplyResources(this.m_ctrlIntTime, "m_ctrlIntTime");
            this.m_ctrlIntTime.Name = "m_ctrlIntTime";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_buttonShowPolystyreneSpectrum
            // 
            this.m_buttonShowPolystyreneSpectrum.FlatAppearance.BorderSize = 0;
            this.m_buttonShowPolystyreneSpectrum.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.m_buttonShowPolystyreneSpectrum.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            resources.ApplyResources(this.m_buttonShowPolystyreneSpectrum, "m_buttonShowPolystyreneSpectrum");
            this.m_buttonShowPolystyreneSpectrum.Name = "m_buttonShowPolystyreneSpectrum";
            this.toolTip1.SetToolTip(this.m_buttonShowPolystyreneSpectrum, resources.GetString("m_buttonShowPolystyreneSpectrum.ToolTip"));
            this.m_buttonShowPolystyreneSpectrum.UseVisualStyleBackColor = true;
            this.m_buttonShowPolystyreneSpectrum.Click += new System.EventHandler(this.m_buttonShowReferenceSpectrum_Click);
            // 
            // m_gpPeaks
            // 
            this.m_gpPeaks.Controls.Add(this.ctrlCal4);
            this.m_gpPeaks.Controls.Add(this.label4);
            this.m_gpPeaks.Controls.Add(this.ctrlCal3);
            this.m_gpPeaks.Controls.Add(this.label3);
            this.m_gpPeaks.Controls.Add(this.ctrlCal2);
            this.m_gpPeaks.Controls.Add(this.label2);
            this.m_gpPeaks.Controls.Add(this.ctrlCal1);
            this.m_gpPeaks.Controls.Add(this.label1);
            resources.ApplyResources(this.m_gpPeaks, "m_gpPeaks");
            this.m_gpPeaks.Name = "m_gpPeaks";
            this.m_gpPeaks.TabStop = false;
            // 
            // ctrlCal4
            // 
            resources.ApplyResources(this.ctrlCal4, "ctrlCal4");
            this.ctrlCal4.Name = "ctrlCal4";
            this.ctrlCal4.TextChanged += new System.EventHandler(this.ctrlCal4_TextChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // ctrlCal3
            // 
            resources.ApplyResources(this.ctrlCal3, "ctrlCal3");
            this.ctrlCal3.Name = "ctrlCal3";
            this.ctrlCal3.TextChanged += new System.EventHandler(this.ctrlCal3_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // ctrlCal2
            // 
            resources.ApplyResources(this.ctrlCal2, "ctrlCal2");
            this.ctrlCal2.Name = "ctrlCal2";
            this.ctrlCal2.TextChanged += new System.EventHandler(this.ctrlCal2_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ctrlCal1
            // 
            resources.ApplyResources(this.ctrlCal1, "ctrlCal1");
            this.ctrlCal1.Name = "ctrlCal1";
            this.ctrlCal1.TextChanged += new System.EventHandler(this.ctrlCal1_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // chartSpectrum
            // 
            this.chartSpectrum.BorderlineColor = System.Drawing.Color.Black;
            this.chartSpectrum.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            this.chartSpectrum.BorderlineWidth = 2;
            chartArea1.Name = "ChartArea1";
            this.chartSpectrum.ChartAreas.Add(chartArea1);
            this.chartSpectrum.EnableDoubleClick = false;
            legend1.Enabled = false;
            legend1.Name = "Legend1";
            this.chartSpectrum.Legends.Add(legend1);
            resources.ApplyResources(this.chartSpectrum, "chartSpectrum");
            this.chartSpectrum.Name = "chartSpectrum";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            this.chartSpectrum.Series.Add(series1);
            this.chartSpectrum.Wavenumbers = ((System.Collections.Generic.List<double>)(resources.GetObject("chartSpectrum.Wavenumbers")));
            this.chartSpectrum.PostPaint += new System.EventHandler<System.Windows.Forms.DataVisualization.Charting.ChartPaintEventArgs>(this.chartSpectrum_PostPaint);
            this.chartSpectrum.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chartSpectrum_MouseClick);
            // 
            // m_cbAutocalibrate
            // 
            resources.ApplyResources(this.m_cbAutocalibrate, "m_cbAutocalibrate");
            this.m_cbAutocalibrate.Checked = true;
            this.m_cbAutocalibrate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_cbAutocalibrate.Name = "m_cbAutocalibrate";
            this.m_cbAutocalibrate.UseVisualStyleBackColor = true;
            // 
            // m_cbCalibrationMaterials
            // 
            this.m_cbCalibrationMaterials.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cbCalibrationMaterials.FormattingEnabled = true;
            resources.ApplyResources(this.m_cbCalibrationMaterials, "m_cbCalibrationMaterials");
            this.m_cbCalibrationMaterials.Name = "m_cbCalibrationMaterials";
            this.m_cbCalibrationMaterials.SelectedIndexChanged += new System.EventHandler(this.m_cbCalibrationMaterials_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // SpectrometerCalibrationDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.label6);
            this.Controls.Add(this.m_cbCalibrationMaterials);
            this.Controls.Add(this.m_cbAutocalibrate);
            this.Controls.Add(this.m_gpPeaks);
            this.Controls.Add(this.m_buttonShowPolystyreneSpectrum);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_ctrlIntTime);
            this.Controls.Add(this.buttonTakeSpectrum);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.chartSpectrum);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SpectrometerCalibrationDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SpectrometerCalibration_FormClosing);
            this.Load += new System.EventHandler(this.SpectrometerCalibration_Load);
            this.LocationChanged += new System.EventHandler(this.SpectrometerCalibration_LocationChanged);
            this.Move += new System.EventHandler(this.SpectrometerCalibration_Move);
            this.m_gpPeaks.ResumeLayout(false);
            this.m_gpPeaks.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartSpectrum)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private WelnoRio.UI.Charts.RamanSpectrumChart chartSpectrum;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonTakeSpectrum;
        private System.Windows.Forms.TextBox m_ctrlIntTime;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button m_buttonShowPolystyreneSpectrum;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox m_gpPeaks;
        private System.Windows.Forms.TextBox ctrlCal4;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox ctrlCal3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox ctrlCal2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox ctrlCal1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox m_cbAutocalibrate;
        private System.Windows.Forms.ComboBox m_cbCalibrationMaterials;
        private System.Windows.Forms.Label label6;
    }
}
