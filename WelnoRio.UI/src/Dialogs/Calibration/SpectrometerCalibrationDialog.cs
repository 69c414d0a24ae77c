/*
 * Runs a calibration dialog that takes a spectrum from the spectrometer, plots it against pixel
 * position, and lets the user set four peak pixels by typing, by clicking the chart or by
 * automatic prediction. Each entry is checked for range and order, refined by a quadratic peak fit
 * over the plotted intensities, and marked with a fit curve and a vertical line. The text-box
 * handlers, chart events and buttons share m_dblCalPoints, m_seq and the chart's first series, and
 * every fit reads whatever that series currently holds. On OK after a spectrum was taken, fitted
 * points go into the spectrometer's calibration, Calibrate runs, the user may reject a poor
 * result, and the raw spectrum is saved for the next opening; Cancel restores the points captured
 * at construction.
 */
using WelnoRio.Analysis;
using WelnoRio.Analysis.Calibration;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.Helpers;
using WelnoRio.Serialization.Application;
using WelnoRio.Spectrometers;
using WelnoRio.UI.Charts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WelnoRio.UI.Dialogs.Calibration
{
    public partial class SpectrometerCalibrationDialog : Form
    {
        /// <summary>
        /// Working copy of the peak pixel values, indexed like m_ctrlBoxes; only valid entries are
        /// written into it, by the text-box handlers, DrawLines and OK.
        /// </summary>
        public double[] m_dblCalPoints;
        public Spectrometer m_spectrometer;
        /// <summary>
        /// Snapshot of the spectrometer's points taken at construction, copied back at the end of
        /// the constructor and on Cancel.
        /// </summary>
        public double[] SavedCalibrationPoints { get; set; }
        private int m_nIntegrationTime { get; set; } = 1000;
        /// <summary>
        /// Order here fixes the index n used by GetValidNumber, FitData and the TextChanged
        /// handlers: ctrlCal1 is 0 through ctrlCal4 is 3.
        /// </summary>
        private List<TextBox> m_ctrlBoxes = new List<TextBox>();

        /// <summary>
        /// Unclipped, unfiltered copy of the last acquired spectrum; only this is serialized on OK.
        /// </summary>
        private Sequence StorageSequence;
        /// <summary>
        /// Sequence shown on the chart; updateSpectrumChart replaces it with the filtered output.
        /// </summary>
        private Sequence m_seq = new Sequence();

        /// <summary>
        /// Set only by Take Spectrum; without it OK writes nothing, even when a saved spectrum was
        /// loaded.
        /// </summary>
        private bool m_bSpectrumTaken;
        /// <summary>
        /// Reference image popup, created on first use of the show button and only hidden, never
        /// recreated, afterwards.
        /// </summary>
        private ReferenceSpectrumPopupDialog ppd;

        private string DataFolder { get; set; } 
        /// <summary>
        /// Same file name is used by Load to read the saved spectrum and by OK to write it, both
        /// under DataFolder.
        /// </summary>
        private string SpectrumFileName
        {
            get
            {
                return m_spectrometer.SpectrometerCalibrationFile();
            }
        }
        protected static string PeakLocationsText(string name)
        {
            return name + " " + CommonResources.PeakLocations;
        }

        /// <summary>
        /// Fills labels and boxes from the passed spectrometer, snapshots its points, and lists one
        /// instance per stored calibration type in the materials combo, preselecting the current
        /// type.
        /// </summary>
        public SpectrometerCalibrationDialog(ref Spectrometer spectro, string outputFolder)
        {

            InitializeComponent();

            DataFolder = outputFolder;

            SetLabels(spectro);

            m_gpPeaks.Text = PeakLocationsText(spectro.m_calibration.Name);

            ctrlCal1.Text = "";
            m_ctrlBoxes.Add(ctrlCal1);
            m_ctrlBoxes.Add(ctrlCal2);
            m_ctrlBoxes.Add(ctrlCal3);
            m_ctrlBoxes.Add(ctrlCal4);

            SetIntegrationTime(m_nIntegrationTime);

            // Both arrays take their length from the calibration's Points, while the rest of the
            // dialog assumes four boxes.
            m_dblCalPoints = new double[spectro.m_calibration.Points];
            SavedCalibrationPoints = new double[spectro.m_calibration.Points];
            spectro.m_calibration.m_dblCalibrationPoints.CopyTo(m_dblCalPoints, 0);
            spectro.m_calibration.m_dblCalibrationPoints.CopyTo(SavedCalibrationPoints, 0);

            // Must be assigned before the combo loop, because setting SelectedItem raises
            // m_cbCalibrationMaterials_SelectedIndexChanged, which reads m_spectrometer.
            m_spectrometer = spectro;

            foreach(var kv in m_spectrometer.CalibrationStorage)
            {
                Type t = kv.Key;
                // Each storage key is a Type; Activator.CreateInstance needs a public
                // parameterless constructor on it.
                CalibrationStandard c = (CalibrationStandard) Activator.CreateInstance(t);
                if(c != null)
                {
                    m_cbCalibrationMaterials.Items.Add(c);

                    if(t == m_spectrometer.m_calibration.CalibrationType)
                    {
                        m_cbCalibrationMaterials.SelectedItem = c;
                    }
                }
            }
            // Selecting the standard above cleared the spectrometer's points: they stay as they were until OK.
            SavedCalibrationPoints.CopyTo(m_spectrometer.m_calibration.m_dblCalibrationPoints, 0);
        }
        
        /// <summary>
        /// Reads indices 0 to 3 of CalibrationPeakLocations, so the standard must supply at least
        /// four locations.
        /// </summary>
        private void SetLabels(Spectrometer spectro)
        {
            label1.Text = GetWavenumberString(spectro.m_calibration.CalibrationPeakLocations[0]);
            label2.Text = GetWavenumberString(spectro.m_calibration.CalibrationPeakLocations[1]);
            label3.Text = GetWavenumberString(spectro.m_calibration.CalibrationPeakLocations[2]);
            label4.Text = GetWavenumberString(spectro.m_calibration.CalibrationPeakLocations[3]);
        }
        private string GetWavenumberString(double d)
        {
            return string.Format("Pixel number @ {0} {1}", d, BaseResources.Wavenumber);
        }
        /// <summary>
        /// Builds the chart, shows the current points, then checks the spectrometer; on any failed
        /// check Take Spectrum and OK are disabled so no new calibration can be committed.
        /// </summary>
        private void SpectrometerCalibration_Load(object sender, EventArgs e)
        {
            InitializeChart();

            // Each assignment raises TextChanged, so boxes are validated one by one while their
            // right-hand neighbours may still hold older text.
            foreach (TextBox box in m_ctrlBoxes)
            {
                box.Text = m_dblCalPoints[m_ctrlBoxes.IndexOf(box)].ToString("0.0");
            }
            DrawLines();

            SetPopupDialogLocation();

            chartSpectrum.EnableDoubleClick = false;

            // Initialization is tried once; the second test catches a failed attempt.
            if (m_spectrometer.IsInitialized == false) m_spectrometer.Initialize();
            if (m_spectrometer.IsInitialized == false)
            {
                MessageBox.Show(Messages.Error(CommonResources.CannotInitializeSpectrometer));
                buttonTakeSpectrum.Enabled = false;
                buttonOK.Enabled = false;
                return;
            }
            if (m_spectrometer.m_bIsRunning == true)
            {
                MessageBox.Show(Spectrometers.CommonResources.CancelActiveSpectrometer);
                buttonTakeSpectrum.Enabled = false;
                buttonOK.Enabled = false;
                return;
            }
            if (m_spectrometer is FileSpectrometer)
            {
                MessageBox.Show(Messages.Error(Spectrometers.CommonResources.CalibrateFileSpectrometer));
                buttonTakeSpectrum.Enabled = false;
                buttonOK.Enabled = false;
                return;
            }

            // A previously saved spectrum is redisplayed with its ends zeroed and filtered, but
            // StorageSequence stays unset.
            string filePath = Path.Combine(DataFolder, SpectrumFileName);
            if (File.Exists(filePath))
            {
                Sequence seqRaw = Sequence.Deserialize(filePath);
                ClearStartAndEnd(seqRaw);
                m_seq = seqRaw.DeepCopy();
                updateSpectrumChart();
            }
        }
        /// <summary>
        /// Sets a pixel x-axis from 0 to HardwarePixelCount - 1, adds one black "fitN" series per
        /// calibration point for DrawFitData, and seeds series 0.
        /// </summary>
        private void InitializeChart()
        {
            chartSpectrum.ChartAreas[0].AxisX.Minimum = 0;
            chartSpectrum.ChartAreas[0].AxisX.Maximum = m_spectrometer.HardwarePixelCount - 1;

            chartSpectrum.ChartAreas[0].AxisX.Title = CommonResources.CalibrationPixelsAxisTitle;

            chartSpectrum.ChartAreas[0].AxisX.MajorGrid.Enabled = false;
            chartSpectrum.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            chartSpectrum.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
            chartSpectrum.ChartAreas[0].AxisX.LabelStyle.Format = "{0:0}";

            chartSpectrum.ChartAreas[0].AxisY.MajorGrid.Enabled = false;
            chartSpectrum.ChartAreas[0].AxisY.ScaleView.Zoomable = true;
            chartSpectrum.ChartAreas[0].AxisY.ScrollBar.IsPositionedInside = true;

            chartSpectrum.ChartAreas[0].CursorX.IsUserEnabled = true;
            chartSpectrum.ChartAreas[0].CursorX.IsUserSelectionEnabled = true;

            chartSpectrum.ChartAreas[0].CursorY.IsUserEnabled = true;
            chartSpectrum.ChartAreas[0].CursorY.IsUserSelectionEnabled = true;

            chartSpectrum.Series[0].Points.Clear();
            chartSpectrum.Series[0].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;

            for (int i = 0; i < m_spectrometer.m_calibration.Points; i++)
            {
                string name = string.Format("fit{0}", i);
                chartSpectrum.Series.Add(name);
                chartSpectrum.Series[name].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
                chartSpectrum.Series[name].Color = Color.Black;
                chartSpectrum.Series[name].BorderWidth = 2;
            }

            chartSpectrum.Series.Add("points");
            chartSpectrum.Series["points"].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Point;
            chartSpectrum.Series["points"].MarkerColor = Color.DarkRed;

            // The loop stops below Maximum: with 1024 hardware pixels, Maximum is 1023 and pixels
            // 0 to 1022 get zero intensity. These placeholders let FitData's range check pass
            // before any spectrum exists.
            for (int pixel = (int)chartSpectrum.ChartAreas[0].AxisX.Minimum; pixel < chartSpectrum.ChartAreas[0].AxisX.Maximum; pixel++)
            {
                chartSpectrum.Series[0].Points.AddXY(pixel, 0);
            }
        }
        /// <summary>
        /// Acquires a calibration spectrum, keeps a raw copy for saving, zeroes the ends, plots the
        /// filtered result and, with autocalibrate checked, fills the four boxes from the predicted
        /// peaks.
        /// </summary>
        private void buttonTakeSpectrum_Click(object sender, EventArgs e)
        {
            if (m_spectrometer == null) return;
            int integrationTime;
            if (int.TryParse(m_ctrlIntTime.Text, out integrationTime) == false)
            {
                MessageBox.Show(String.Format(Spectrometers.CommonResources.ValidationIntegrationTime, 0, 10000));
                return;
            }
            m_nIntegrationTime = integrationTime;

            buttonCancel.Enabled = false;
            buttonOK.Enabled = false;
            this.Cursor = Cursors.WaitCursor;

            // Autocalibration averages three acquisitions instead of one.
            int repeats = m_cbAutocalibrate.Checked ? 3 : 1;

            // The typed time is scaled by RelativePower, truncated to int: 1000 at 0.5 becomes
            // 500.
            Sequence seqRaw = m_spectrometer.TakeCalibrationSpectrum((int)(m_nIntegrationTime * m_spectrometer.RelativePower), 5, repeats);
            // Copied before ClearStartAndEnd so the saved file keeps the edge pixels.
            StorageSequence = seqRaw.DeepCopy();

            ClearStartAndEnd(seqRaw);
            m_seq = seqRaw.DeepCopy();

            updateSpectrumChart();
            buttonCancel.Enabled = true;
            buttonOK.Enabled = true;
            m_bSpectrumTaken = true;

            if(m_cbAutocalibrate.Checked == true)
            {
                // Prediction runs on m_seq after updateSpectrumChart has replaced it with the
                // filtered, averaged sequence.
                double[] wave_number_peaks = m_spectrometer.m_calibration.PredictCalibration(m_seq, m_spectrometer.m_dblCalibrationPixelSpacing);
                foreach (TextBox box in m_ctrlBoxes)
                {
                    box.Text = wave_number_peaks[m_ctrlBoxes.IndexOf(box)].ToString("0.0");
                }

                // Second pass re-checks every box once all four hold new text; during the first
                // pass each box was compared with its neighbour's old value.
                int n = 0;
                foreach(TextBox t in m_ctrlBoxes)
                {
                    TextBoxChanged(t, n++);
                }
            }
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Zeroes data and background in the first ten and last ten pixels of each spectrum, in
        /// place; for 1024 pixels that is indices 0 to 9 and 1014 to 1023.
        /// </summary>
        private static void ClearStartAndEnd(Sequence seqRaw)
        {
            int CLEAR_POINTS = 10;
            for (int i = 0; i < seqRaw.Count; i++)
            {
                int nPixelCount = seqRaw.m_spectraData[i].m_sData.Count;
                // A spectrum under twenty pixels ends the whole method, so spectra after it are
                // left untouched as well.
                if (nPixelCount < CLEAR_POINTS * 2) return;

                for (int j = 0; j < CLEAR_POINTS; j++)
                {
                    seqRaw.m_spectraData[i].m_sData[j] = seqRaw.m_spectraData[i].m_sBkg[j] = 0;
                    seqRaw.m_spectraData[i].m_sData[nPixelCount - 1 - j] = seqRaw.m_spectraData[i].m_sBkg[nPixelCount - 1 - j] = 0;
                }
            }
        }
        /// <summary>
        /// Plots the last acquired sequence after background subtraction, Savitzky-Golay smoothing
        /// and averaging, then redraws the peak markers.
        /// </summary>
        public void updateSpectrumChart()
        {
            if (m_spectrometer == null) return;
            if (m_seq == null) return;
            if (m_seq.m_spectraData.Count == 0) return;

            // Nothing is plotted unless the wavenumber, data and background lengths of the last
            // spectrum all agree.
            if (m_seq.m_nWavenumbers.Count != m_seq.m_spectraData.Last().m_sData.Count) return;
            if (m_seq.m_spectraData.Last().m_sBkg.Count != m_seq.m_spectraData.Last().m_sData.Count) return;
            int nSamples = m_seq.m_spectraData.Last().m_sBkg.Count;

            if (nSamples > 0)
            {
                if (chartSpectrum.Series[0] == null) return;
                chartSpectrum.Series[0].Points.Clear();

                SpectralFilterSet SpectralFilterSet = new SpectralFilterSet(m_seq);
                SpectralFilterSet.Add(new BackgroundSubtractionFilter());
                SpectralFilterSet.Add(new SavitskyGolayFilter(0, 4, 15));
                SpectralFilterSet.Add(new AveragingSpectralFilter());
                SpectralFilterSet.Process(null);

                // From here m_seq holds the processed sequence, and index 0 of its spectra is what
                // gets plotted.
                m_seq = SpectralFilterSet.output;

                for (int j = 0; j < nSamples; j++)
                {
                    // The x value is taken from m_nWavenumbers; chart clicks copy this x value
                    // into the focused box.
                    chartSpectrum.Series[0].Points.AddXY(m_seq.m_nWavenumbers[j], m_seq.m_spectraData[0].m_sData[j]);
                }

                DrawLines();
            }
        }
        /// <summary>
        /// Copies the x value of a clicked spectrum point into whichever peak box has focus,
        /// shifted left by half a peak width.
        /// </summary>
        private void chartSpectrum_MouseClick(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.DataVisualization.Charting.HitTestResult result = chartSpectrum.HitTest(e.X, e.Y);
            chartSpectrum.Annotations.Clear();
            if (result.ChartElementType == System.Windows.Forms.DataVisualization.Charting.ChartElementType.DataPoint)
            {
                // Half of PeakWidths[0] when more than one width exists, otherwise 2. With
                // PeakWidths[0] = 10, a click at index 300 gives 295; a click at index 3 stays at
                // 3.
                int halfwidth = (m_spectrometer.m_calibration.PeakWidths != null && m_spectrometer.m_calibration.PeakWidths.Count() > 1) ? m_spectrometer.m_calibration.PeakWidths[0] / 2 : 2;
                int p = (result.PointIndex > halfwidth) ? result.PointIndex - halfwidth : result.PointIndex;
                System.Windows.Forms.DataVisualization.Charting.DataPoint pt = chartSpectrum.Series[0].Points[p];
                foreach (TextBox c in m_ctrlBoxes)
                {
                    if (c.Focused == true)
                    {
                        c.Text = pt.XValue.ToString("0.0");
                        return;
                    }
                }
            }
        }
        public void SetIntegrationTime(int intTime)
        {
            m_nIntegrationTime = intTime;
            m_ctrlIntTime.Text = intTime.ToString();
        }
        /// <summary>
        /// After a spectrum was taken, fits each valid box, writes accepted results into the
        /// calibration and recalibrates; a rejected result keeps the dialog open with the old
        /// points restored.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (m_bSpectrumTaken == true)
            {
                int points = m_spectrometer.m_calibration.Points;
                double[] oldCalPoints = new double[points];
                m_spectrometer.m_calibration.m_dblCalibrationPoints.CopyTo(oldCalPoints, 0);

                for (int i = 0; i < points; i++)
                {
                    double d;
                    // Entries that fail GetValidNumber, or whose peak fit is rejected, keep their
                    // previous calibration value.
                    if (GetValidNumber(i, out d) == true)
                    {
                        // The pixel is truncated before fitting, so 512.7 is fitted from 512, and
                        // the returned fit value replaces the point.
                        d = FitData((int)d, i);
                        if (double.IsNaN(d))
                        {
                            continue;
                        }
                        m_spectrometer.m_calibration.m_dblCalibrationPoints[i] = d;
                        m_dblCalPoints[i] = d;
                    }
                }
                m_spectrometer.m_bCalibrationUpdated = true;

                m_spectrometer.Calibrate();
                // A declined calibration keeps the old points and saves no spectrum.
                CheckCalibrationQuality(oldCalPoints);
                // CheckCalibrationQuality clears this flag when the user declines.
                if (m_spectrometer.m_bCalibrationUpdated == false)
                {
                    return;
                }
                m_spectrometer.CalibrationTime = DateTime.Now;

                if(string.IsNullOrEmpty(DataFolder) == false)
                {
                    // Commas in the calibration string become spaces before it is stored with the
                    // raw spectrum.
                    StorageSequence.m_strCalPeaks = m_spectrometer.m_calibration.Calibration.Replace(',', ' ');

                    string filePath = Path.Combine(DataFolder, SpectrumFileName);
                    StorageSequence.SerializeXml(filePath);
                }
            }
        }
        /// <summary>
        /// Checks the new points against the standard, then, only if that passes, checks the whole
        /// spectrum's match; declining either prompt restores the given points and recalibrates.
        /// </summary>
        private void CheckCalibrationQuality(double[] points)
        {
            double d;
            int n;
            if (m_spectrometer.m_calibration.HasCalibrationError(m_spectrometer.m_calibration.m_dblCalibrationPoints, out d, out n))
            {
                // n is zero-based, so the first peak is reported as Peak 1.
                string s = string.Format("Peak {0} does not match the expected value ({1}). Do you wish to use these values?", n + 1, d.ToString("0.00"));
                if (MessageBox.Show(s, "Poor calibration fit", MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                {
                    // Setting None during the OK click stops the form from closing with OK.
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    m_spectrometer.m_bCalibrationUpdated = false;
                    points.CopyTo(m_spectrometer.m_calibration.m_dblCalibrationPoints, 0);
                    m_spectrometer.Calibrate();
                    return;
                }
            }
            else
            {
                double indexMatch;
                if (m_spectrometer.m_calibration.HasHqiError(PixelArrayToWavenumber(), out indexMatch))
                {
                    // The match is a fraction: 0.87 shows as 87%.
                    string message = "The index quality (" + (indexMatch * 100).ToString("0") + "%) does not match " + m_spectrometer.m_calibration.Name + ". Do you wish to use these values?";
                    string title = "Poor reference quality match";
                    if (MessageBox.Show(message, title, MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                    {
                        this.DialogResult = System.Windows.Forms.DialogResult.None;
                        m_spectrometer.m_bCalibrationUpdated = false;
                        points.CopyTo(m_spectrometer.m_calibration.m_dblCalibrationPoints, 0);
                        m_spectrometer.Calibrate();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Fits the peak n near the given pixel on series 0's current intensities and returns the
        /// fitted position, or NaN when inputs are out of range or the fit is rejected; accepted
        /// fits are drawn.
        /// </summary>
        private double FitData(double pixel, int n)
        {
            // A pixel equal to the point count still passes this check.
            if (double.IsNaN(pixel) == true || pixel < 0 || pixel > chartSpectrum.Series[0].Points.Count)
            {
                return double.NaN;
            }

            if (n < 0 || n > m_spectrometer.m_calibration.Points - 1)
            {
                return double.NaN;
            }

            double[] intensities = new double[chartSpectrum.Series[0].Points.Count()];
            int i = 0;
            foreach (System.Windows.Forms.DataVisualization.Charting.DataPoint p in chartSpectrum.Series[0].Points)
            {
                intensities[i++] = p.YValues[0];
            }

            double[] coefficients;
            // coefficients holds the quadratic a0 + a1*x + a2*x*x, as drawn by DrawFitData.
            double adjustment = m_spectrometer.m_calibration.m_peakFunction(ref intensities, pixel, m_spectrometer.m_calibration.PeakWidths[n], out coefficients);

            // A positive x² coefficient is a parabola with a minimum, not a peak, so the fit is
            // rejected.
            if (coefficients[2] > 0)
            {
                adjustment = double.NaN;
            }

            if (double.IsNaN(adjustment) == false)
            {
                DrawFitData(coefficients, pixel, n);
            }

            return adjustment;
        }
        /// <summary>
        /// Plots the quadratic a0 + a1·x + a2·x² into series "fitN" around the given pixel.
        /// </summary>
        private void DrawFitData(double[] a, double pixel, int n)
        {
            if (m_spectrometer == null) return;
            if (n < 0 || n + 1 > m_spectrometer.m_calibration.Points) return;
            if (a == null) return;
            if (a.Length < 3) return;

            int halfwidth = m_spectrometer.m_calibration.PeakWidths[n];

            string strSeries = string.Format("fit{0}", n);
            chartSpectrum.Series[strSeries].Points.Clear();
            // x steps by 0.1 from pixel − halfwidth − 1 upward; with PeakWidths[n] = 5 and pixel
            // 300 the curve spans about 294 to 306.
            for (int i = -halfwidth - 1; i <= halfwidth; i++)
            {
                for (double j = 0; j < 1; j += 0.1)
                {
                    double x = (double)i + pixel + j;
                    double y = (a[2] * x * x) + (a[1] * x) + a[0];
                    chartSpectrum.Series[strSeries].Points.AddXY(x, y);
                }
            }
        }
        /// <summary>
        /// Refits all four boxes and draws a vertical line for each valid, accepted peak; it runs
        /// after every chart paint, so fit curves are rebuilt on each repaint.
        /// </summary>
        private void DrawLines()
        {
            for (int i = 0; i < 4; i++)
            {
                double d;
                if (GetValidNumber(i, out d) == true)
                {
                    m_dblCalPoints[i] = d;
                    if (double.IsNaN(FitData((int)d, i)) == false)
                    {
                        chartSpectrum.DrawVerticalLine(m_dblCalPoints[i], string.Format("line{0}", i));
                    }
                }
            }
        }
        /// <summary>
        /// Accepts box n only if it parses, lies in 100 to 1800 and keeps ascending order against
        /// its neighbours; equal values pass.
        /// </summary>
        private bool GetValidNumber(int n, out double d)
        {
            double d2 = 0;
            if (double.TryParse(m_ctrlBoxes[n].Text, out d) == false) return false;
            if (double.IsNaN(d) == true) return false;
            if (d < 100 || d > 1800) return false;

            double d0;
            // A neighbour that does not parse reads as 0, so box 0 fails while box 1 is empty, but
            // box 3 passes while box 2 is empty. With 400, 600, 550, 900, both box 1 and box 2
            // fail.
            if (n == 0)
            {
                double.TryParse(m_ctrlBoxes[n + 1].Text, out d2);
                if (d > d2) return false;
            }
            else if (n == 3)
            {
                double.TryParse(m_ctrlBoxes[n - 1].Text, out d0);
                if (d < d0) return false;
            }
            else if (n == 1 || n == 2)
            {
                double.TryParse(m_ctrlBoxes[n - 1].Text, out d0);
                double.TryParse(m_ctrlBoxes[n + 1].Text, out d2);
                if (d < d0) return false;
                if (d > d2) return false;
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Keeps the peak lines and fit curves in step with every repaint.
        /// </summary>
        private void chartSpectrum_PostPaint(object sender, System.Windows.Forms.DataVisualization.Charting.ChartPaintEventArgs e)
        {
            DrawLines();
        }
        private void ctrlCal1_TextChanged(object sender, EventArgs e)
        {
            TextBoxChanged(sender, 0);
        }
        private void ctrlCal4_TextChanged(object sender, EventArgs e)
        {
            TextBoxChanged(sender, 3);
        }
        private void ctrlCal3_TextChanged(object sender, EventArgs e)
        {
            TextBoxChanged(sender, 2);
        }
        private void ctrlCal2_TextChanged(object sender, EventArgs e)
        {
            TextBoxChanged(sender, 1);
        }
        /// <summary>
        /// Stores a valid entry, refits it and redraws all lines; the box turns salmon when the
        /// entry is invalid or its fit is rejected, white otherwise.
        /// </summary>
        private void TextBoxChanged(object sender, int n)
        {
            TextBox t = sender as TextBox;
            if (t != null)
            {
                double d;
                if (GetValidNumber(n, out d) == true)
                {
                    m_dblCalPoints[n] = d;
                    double dxy = FitData((int)d, n);
                    DrawLines();
                    t.BackColor = double.IsNaN(dxy) ? Color.LightSalmon : Color.White;
                }
                else
                {
                    t.BackColor = Color.LightSalmon;
                }
            }
        }
        /// <summary>
        /// Toggles the reference image popup next to the chart, creating it on first use; the
        /// button text shows "&gt;" when hidden and "&lt;" when shown.
        /// </summary>
        private void m_buttonShowReferenceSpectrum_Click(object sender, EventArgs e)
        {
            if (ppd == null)
                ppd = new ReferenceSpectrumPopupDialog(CommonResources.polystyrene);

            SetPopupDialogLocation();

            if (ppd.Visible == true)
            {
                ppd.Hide();
                m_buttonShowPolystyreneSpectrum.Text = ">";
                return;
            }

            ppd.SetImage(CommonResources.polystyrene);
            ppd.Show();
            m_buttonShowPolystyreneSpectrum.Text = "<";
        }
        /// <summary>
        /// The popup is only hidden; its instance stays in ppd.
        /// </summary>
        private void SpectrometerCalibration_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (ppd != null) ppd.Hide();
        }
        private void SpectrometerCalibration_Move(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Places the popup at the chart's right edge, 20 pixels below its top: form at (100, 50)
        /// with the chart at (10, 40) and width 600 gives (710, 110).
        /// </summary>
        private void SetPopupDialogLocation()
        {
            if (ppd != null)
            {
                ppd.Location = new Point(this.Location.X + chartSpectrum.Location.X + chartSpectrum.Width, this.Location.Y + chartSpectrum.Location.Y + 20);
                ppd.SetImage(CommonResources.polystyrene);
            }
        }
        private void SpectrometerCalibration_LocationChanged(object sender, EventArgs e)
        {
            SetPopupDialogLocation();
        }

        /// <summary>
        /// Restores the snapshot so that changes from selecting a standard are undone before
        /// closing.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            SavedCalibrationPoints.CopyTo(m_spectrometer.m_calibration.m_dblCalibrationPoints, 0);
            this.Close();
        }

        /// <summary>
        /// Builds a one-spectrum sequence from the first spectrum of m_seq, taking m_nPixelLength
        /// entries from m_nPixelStart, e.g. indices 50 to 949 for start 50 and length 900, paired
        /// with the spectrometer's wavenumbers.
        /// </summary>
        private Sequence PixelArrayToWavenumber()
        {
            Sequence seq = new Sequence
            {
                m_nWavenumbers = m_spectrometer.Wavenumbers
            };
            Spectrum spec = new Spectrum();
            for (int i = 0; i < m_spectrometer.m_nPixelLength; i++)
            {
                spec.m_sData.Add(m_seq.m_spectraData[0].m_sData[i + m_spectrometer.m_nPixelStart]);
                spec.m_sBkg.Add(m_seq.m_spectraData[0].m_sBkg[i + m_spectrometer.m_nPixelStart]);
            }
            seq.m_spectraData.Add(spec);
            return seq;
        }

        /// <summary>
        /// Applies the chosen standard to the calibration and refreshes the peak labels, group
        /// title and integration time from it.
        /// </summary>
        private void m_cbCalibrationMaterials_SelectedIndexChanged(object sender, EventArgs e)
        {
            CalibrationStandard c = m_cbCalibrationMaterials.SelectedItem as CalibrationStandard;
            if(c == null)
            {
                return;
            }
            m_spectrometer.m_calibration.SetCalibrationStandard(c);

            if(ppd != null)
                ppd.SetImage(CommonResources.polystyrene);

            SetLabels(m_spectrometer);
            m_gpPeaks.Text = PeakLocationsText(m_spectrometer.m_calibration.Name);
            // Replaces the default time set in the constructor with the standard's suggested
            // value.
            SetIntegrationTime(c.SuggestedIntegrationTime);
        }
    }
}
