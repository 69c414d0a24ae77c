/*
 * Plots the calibration curve from saved measurements when the dialog loads. LoadMeasurements
 * clears the chart, then reads every file with the program's XML extension in the data folder and
 * all its subfolders. It plots known against fitted concentration for each file that deserializes
 * and holds both values as numbers, and skips any other file. The linear fit is added only when
 * more than one point was plotted.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using WelnoRio.Base;
using WelnoRio.UI.Charts;

namespace WelnoRio.RamanController {
    /// <summary>
    /// Build Curve: the saved measurements of the data folder that have a known concentration,
    /// plotted as the measured concentration against the known one, with the straight line fitted
    /// to them (slope, intercept and R² in the chart's note).
    /// </summary>
    public class AnalyteCalibrationDialog : Form {
        private readonly string m_strDataPath;
        private LineChart m_chartCurve;
        private Button m_buttonClose;

        public AnalyteCalibrationDialog(string strDataPath) {
            m_strDataPath = strDataPath;
            InitializeComponent();
            m_chartCurve.Initialize();
            m_chartCurve.ChartAreas[0].AxisX.Title = "Known concentration";
            m_chartCurve.ChartAreas[0].AxisY.Title = "Measured concentration";
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            LoadMeasurements();
        }

        private void LoadMeasurements() {
            m_chartCurve.ClearPoints();
            int nMeasurements = 0;
            // A missing folder returns here with the chart cleared, before UpdateChart runs.
            if (!Directory.Exists(m_strDataPath)) {
                return;
            }

            foreach (var strFile in Directory.GetFiles(m_strDataPath, "*" + BaseResources.XmlFileExtension, SearchOption.AllDirectories)) {
                var seq = Sequence.Deserialize(strFile);
                // Both strings parse with the current culture, so "2,5" reads as 2.5 only where
                // the comma is the decimal separator. A file whose string fails either parse adds
                // no point.
                if (seq != null
                    && double.TryParse(seq.m_strKnownConc, NumberStyles.Float, CultureInfo.CurrentCulture, out double dblKnown)
                    && double.TryParse(seq.m_strFitConc, NumberStyles.Float, CultureInfo.CurrentCulture, out double dblMeasured)) {
                    m_chartCurve.AddPoint(dblKnown, dblMeasured, Color.DarkBlue);
                    nMeasurements++;
                }
            }

            m_chartCurve.UpdateChart();
            if (nMeasurements > 1) {
                m_chartCurve.AddLinearFit();
            }
        }

        private void InitializeComponent() {
            ChartArea chartArea1 = new ChartArea();
            Series series1 = new Series();
            this.m_chartCurve = new LineChart();
            this.m_buttonClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_chartCurve)).BeginInit();
            this.SuspendLayout();
            // 
            // m_chartCurve
            // 
            this.m_chartCurve.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            chartArea1.Name = "ChartArea1";
            this.m_chartCurve.ChartAreas.Add(chartArea1);
            this.m_chartCurve.Location = new Point(12, 12);
            this.m_chartCurve.Name = "m_chartCurve";
            series1.ChartArea = "ChartArea1";
            series1.Name = "Series1";
            this.m_chartCurve.Series.Add(series1);
            this.m_chartCurve.Size = new Size(560, 380);
            // 
            // m_buttonClose
            // 
            this.m_buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_buttonClose.DialogResult = DialogResult.OK;
            this.m_buttonClose.Location = new Point(497, 402);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Size = new Size(75, 28);
            this.m_buttonClose.Text = "&Close";
            this.m_buttonClose.UseVisualStyleBackColor = true;
            // 
            // AnalyteCalibrationDialog
            // 
            this.AcceptButton = this.m_buttonClose;
            this.ClientSize = new Size(584, 442);
            this.Controls.Add(this.m_chartCurve);
            this.Controls.Add(this.m_buttonClose);
            this.Name = "AnalyteCalibrationDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Calibration Curve";
            ((System.ComponentModel.ISupportInitialize)(this.m_chartCurve)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
