/*
 * Plots Raman spectra as line series against wavenumber in a single chart area, with one shared
 * legend, overlay sequences, reference and interference overlays, an analyte label chosen from a
 * dropdown, and point-of-interest labels drawn after each paint. Initialize reads Wavenumbers for
 * its axis range and creates the legend every series points at. SetupSpectraForAnalysis or
 * SetupSpectraForORC then create the raw and processed series before data arrives through
 * UpdateSeries or AddSequence. Each overlay sequence is tracked three ways at once: chart series
 * named prefix plus spectrum index, OverlaySeries keyed by prefix, and SeriesData items whose
 * DisplayName is the prefix, and the removal methods act on all three. Printable PNG and EMF
 * output comes from serializing this chart into a hidden copy and restyling that copy, so the
 * on-screen chart keeps its look.
 */
using WelnoRio.Analysis;
using WelnoRio.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using AxisScaleMinMaxAuto = WelnoRio.Base.AxisScaleMinMaxAuto;
using CompressedSpectrum = WelnoRio.Base.CompressedSpectrum;
using Sequence = WelnoRio.Base.Sequence;
using Spectrum = WelnoRio.Base.Spectrum;
using SpectrumPoint = WelnoRio.Base.SpectrumPoint;

namespace WelnoRio.UI.Charts
{
    /// <summary>
    /// Chart control for Raman spectra. Every series it creates is attached to the legend named
    /// after the processed series. Initialize adds that legend, and ConfigureLegend, the print
    /// paths and the legend menu item look it up by that name.
    /// </summary>
    [Serializable]
    [DesignerCategory(category: "Code")]
    public class RamanSpectrumChart : PopoutableChart
    {
        /// <summary>
        /// Folder the EMF save dialog starts in; Initialize sets it.
        /// </summary>
        public string m_strDataPath;
        /// <summary>
        /// Colour source for new series: the default first colour, palette colours for auto-named
        /// overlays, and related shades for the spectra inside one overlay.
        /// </summary>
        public SpectrumChartColors ColorData;
        /// <summary>
        /// Hidden list shown over the analyte label when it is clicked. Its selection sets the
        /// label text, and outside handlers can subscribe through
        /// RegisterAnalyteChangeEventHandler.
        /// </summary>
        public ComboBox m_cbAnalyteAnnotationDropdown;
        private bool m_bEnableDoubleClickSave;
        /// <summary>
        /// Text annotation at 85% across and 15% down. Initialize adds it hidden, and MouseMove2
        /// hides it again on every move.
        /// </summary>
        private readonly TextAnnotation m_locationAnnotation = new();
        /// <summary>
        /// Red note at the lower left, shown by SetScaleAnnotation when a scaling factor other than
        /// 1 is set.
        /// </summary>
        private readonly TextAnnotation m_scaleAnnotation = new();
        /// <summary>
        /// X values used whenever UpdateSeries gets no explicit X list; Initialize also takes its
        /// axis range from them.
        /// </summary>
        private List<double> m_dblXValues = new();
        /// <summary>
        /// Tooltip that shows the series name, wavenumber and intensity of the point under the
        /// cursor.
        /// </summary>
        private ToolTip m_ttSeriesName = new();
        /// <summary>
        /// One dialog instance is shared by both axes. SetChartRange stores the spectrometer limits
        /// in it, and each double-click on axis labels loads that axis's current range into it
        /// before showing it.
        /// </summary>
        private AxisScaleDialog m_dialogAxisScale = new();
        /// <summary>
        /// Names of series toggled by left clicks on their points. A selected series shows square
        /// markers until it is clicked again or a click lands on neither a point nor an annotation.
        /// </summary>
        private List<string> m_strSelectedSeries = new();
        /// <summary>
        /// Background-subtraction points in chart units truncated to whole numbers, re-sorted with
        /// PointComparer after every Alt-click edit.
        /// </summary>
        public List<Point> m_ptBackgroundSubtractionPoints = new();
        /// <summary>
        /// Name of the series that Alt+left clicks take background points from;
        /// SetupSpectraForAnalysis creates a series with this name.
        /// </summary>
        public string m_strSplineSeries = "raw";
        /// <summary>
        /// Name of the processed series, which also names the shared legend. The context menu
        /// refuses to hide or remove it, and point-of-interest labels are drawn only while it has
        /// points.
        /// </summary>
        public string m_strDefaultSeriesName = "processed";
        /// <summary>
        /// One display item per AddOverlaySequence call, holding that overlay's colour, prefix and
        /// stored sequence.
        /// </summary>
        public List<SequenceDisplayListItem> SeriesData = new();
        /// <summary>
        /// Overlay sequences keyed by prefix; the chart series of one overlay are named key plus 0,
        /// 1, and so on.
        /// </summary>
        public WelnoRio.Base.SerializableDictionary<string, Sequence> OverlaySeries = new();
        /// <summary>
        /// Wavenumbers labelled near the top of the plot on each paint, each with a leader line
        /// toward the local peak while the X axis is not zoomed.
        /// </summary>
        private List<double> PointsOfInterest = new();
        private readonly TextAnnotation m_analyteAnnotation = new();
        /// <summary>
        /// Starting position of the analyte label, in percent of chart width and height.
        /// </summary>
        private Point m_ptAnalyteAnnotationLocation = new(77, 8);
        /// <summary>
        /// Shared by the analyte label and its dropdown, so the list shows the same type as the
        /// label.
        /// </summary>
        private Font m_fontAnalyteAnnotation = new(familyName: "Arial", emSize: 10, FontStyle.Regular);
        /// <summary>
        /// Reference overlay; InitializeReferenceSpectrum puts it on the chart and the SetReference
        /// methods feed it.
        /// </summary>
        public ReferenceSpectralDataVisualizationSeries ReferenceOverlaySeries = new();
        /// <summary>
        /// Interference overlay; InitializeInterferenceSpectrum puts it on the chart, and
        /// ShowInterferenceSpectrum also adds its name annotation.
        /// </summary>
        private InterferenceSpectralDataVisualizationSeries InterferenceOverlaySeries = new();

        /// <summary>
        /// Hooks the input and paint handlers and adds the hidden analyte dropdown as a child
        /// control. Axes, annotations and the legend are set up later in Initialize.
        /// </summary>
        public RamanSpectrumChart()
        {
            AxisViewChanged += AxisViewChanged2;
            MouseDoubleClick += MouseDoubleClickAxis;
            MouseDown += MouseDown2;
            MouseMove += MouseMove2;
            KeyPress += RamanSpectrumChart_KeyPress;
            PostPaint += RamanSpectrumChart_PostPaint;

            ColorData = new SpectrumChartColors(this);
            m_cbAnalyteAnnotationDropdown = new ComboBox
            {
                Name = "m_cbAnalyteAnnotationDropdown",
                Size = new System.Drawing.Size(127, 21),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = m_fontAnalyteAnnotation,
                ForeColor = System.Drawing.Color.Gray,
                BackColor = System.Drawing.Color.White,
                Visible = false,
                FlatStyle = FlatStyle.Flat
            };
            // The internal handler is attached here, before any handler added through
            // RegisterAnalyteChangeEventHandler, so it runs first when the selection changes.
            m_cbAnalyteAnnotationDropdown.SelectedIndexChanged += new EventHandler(this.AnalyteAnnotationComboBox_SelectedIndexChanged);
            Controls.Add(m_cbAnalyteAnnotationDropdown);
        }
        public string DefaultSeriesName => m_strDefaultSeriesName;
        public string RawDataSeriesName => m_strSplineSeries;
        /// <summary>
        /// Same name SetupSpectraForORC uses for the red background series.
        /// </summary>
        public string DefaultBackgroundSeriesName => "bkg";

        /// <summary>
        /// Getter and setter pass the list reference itself, so later changes the caller makes to
        /// that list are seen by the next UpdateSeries call that passes no X list.
        /// </summary>
        public List<double> Wavenumbers
        {
            get => m_dblXValues;
            set => m_dblXValues = value;
        }

        /// <summary>
        /// Keeps the list reference; RamanSpectrumChart_PostPaint reads it on every paint.
        /// </summary>
        public void SetPointsOfInterest(List<double> list) => PointsOfInterest = list;

        /// <summary>
        /// Setting this to false detaches the axis double-click handler and setting it to true
        /// attaches it again, once.
        /// </summary>
        public bool EnableDoubleClick
        {
            get => m_bEnableDoubleClickSave;
            set
            {
                m_bEnableDoubleClickSave = value;
                // Removing before adding means a true value leaves one subscription from this
                // handler instead of stacking a second one on the one the constructor attached.
                MouseDoubleClick -= MouseDoubleClickAxis;
                if (!m_bEnableDoubleClickSave)
                {
                    return;
                }
                MouseDoubleClick += MouseDoubleClickAxis;
            }
        }

        /// <summary>
        /// Sets up the single chart area, the three text annotations and the shared legend. Each
        /// call adds the annotations and a legend with the processed-series name again, so it is
        /// meant to run once.
        /// </summary>
        public void Initialize(string strPath)
        {
            m_strDataPath = strPath;

            var boldAxisTitleFont = new Font(ChartAreas[0].AxisX.TitleFont, FontStyle.Bold);

            // Range used when no wavenumbers are stored yet.
            var xLow = 300;
            var xHigh = 2000;

            // The range is truncated to whole numbers. For example, wavenumbers from 150.8 to
            // 3200.4 give an axis from 150 to 3200.
            if (m_dblXValues?.Count > 0)
            {
                xLow = (int)m_dblXValues.Min();
                xHigh = (int)m_dblXValues.Max();
            }

            ChartAreas[0].AxisX.Minimum = xLow;
            ChartAreas[0].AxisX.Maximum = xHigh;
            ChartAreas[0].AxisX.Title = "Wavenumber (cmˉ¹)";
            ChartAreas[0].AxisX.TitleFont = boldAxisTitleFont;
            ChartAreas[0].AxisX.MajorGrid.Enabled = false;
            ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
            ChartAreas[0].AxisX.LabelStyle.Format = "{0:0}";
            ChartAreas[0].AxisX.IsLabelAutoFit = true;
            ChartAreas[0].AxisX.LabelAutoFitStyle = LabelAutoFitStyles.DecreaseFont;
            // FixedCount lets the chart pick the interval. AxisViewChanged2 sets an explicit
            // interval once the user changes the view.
            ChartAreas[0].AxisX.IntervalAutoMode = IntervalAutoMode.FixedCount;

            ChartAreas[0].AxisY.MajorGrid.Enabled = false;
            ChartAreas[0].AxisY.ScaleView.Zoomable = true;
            ChartAreas[0].AxisY.ScrollBar.IsPositionedInside = true;

            // User cursors with selection enabled on both axes let the user drag out a zoom range,
            // which raises AxisViewChanged.
            ChartAreas[0].CursorX.IsUserEnabled = true;
            ChartAreas[0].CursorX.IsUserSelectionEnabled = true;
            ChartAreas[0].CursorY.IsUserEnabled = true;
            ChartAreas[0].CursorY.IsUserSelectionEnabled = true;

            ChartAreas[0].BackColor = System.Drawing.Color.Transparent;
            ChartAreas[0].BorderColor = System.Drawing.Color.LightGray;
            ChartAreas[0].BorderWidth = 1;
            ChartAreas[0].BorderDashStyle = ChartDashStyle.Solid;
            BackColor = System.Drawing.Color.White;

            // Annotation X and Y are percentages of the chart size, so 85 and 15 sit near the top
            // right.
            m_locationAnnotation.X = 85;
            m_locationAnnotation.Y = 15;
            m_locationAnnotation.Text = "";
            m_locationAnnotation.ForeColor = System.Drawing.Color.Black;
            m_locationAnnotation.Font = new Font(familyName: "Arial", emSize: 14, FontStyle.Bold);
            m_locationAnnotation.Visible = false;
            Annotations.Add(m_locationAnnotation);

            m_scaleAnnotation.X = 5;
            m_scaleAnnotation.Y = 90;
            m_scaleAnnotation.Text = "";
            m_scaleAnnotation.ForeColor = System.Drawing.Color.Red;
            m_scaleAnnotation.Font = new Font(familyName: "Arial", emSize: 10, FontStyle.Regular);
            m_scaleAnnotation.Visible = false;
            Annotations.Add(m_scaleAnnotation);

            // The analyte label starts at the stored location. Its X is moved later so the text
            // ends near 92% of the width.
            m_analyteAnnotation.X = m_ptAnalyteAnnotationLocation.X;
            m_analyteAnnotation.Y = m_ptAnalyteAnnotationLocation.Y;
            m_analyteAnnotation.SmartLabelStyle.Enabled = true;
            m_analyteAnnotation.Text = "";
            m_analyteAnnotation.ForeColor = System.Drawing.Color.Gray;
            m_analyteAnnotation.Font = m_fontAnalyteAnnotation;
            m_analyteAnnotation.Visible = false;
            Annotations.Add(m_analyteAnnotation);

            // Every series created in this class points at this legend. It starts disabled and is
            // toggled from the context menu.
            Legends.Add(new Legend(m_strDefaultSeriesName));
            Legends[m_strDefaultSeriesName].Enabled = false;
        }

        /// <summary>
        /// Sets the X range and seeds the axis dialog with both the spectrometer limits and the
        /// current range, so the dialog opens showing these numbers.
        /// </summary>
        public void SetChartRange(int nLow, int nHigh)
        {
            ChartAreas[0].AxisX.Minimum = nLow;
            ChartAreas[0].AxisX.Maximum = nHigh;

            m_dialogAxisScale.m_nSpectrometerMin = nLow;
            m_dialogAxisScale.m_nSpectrometerMax = nHigh;
            m_dialogAxisScale.m_nMin = nLow;
            m_dialogAxisScale.m_nMax = nHigh;
        }

        /// <summary>
        /// Creates the raw and processed series through SetupSpectraForAnalysis, then a red
        /// background series, then makes green the default first colour for series added
        /// afterwards.
        /// </summary>
        public void SetupSpectraForORC()
        {
            SetupSpectraForAnalysis();

            // Guarded so repeated calls do not add a second series with the same name.
            if (Series.FindByName("bkg") is null)
            {
                Series.Add("bkg");
                Series["bkg"].Color = System.Drawing.Color.Red;
                Series["bkg"].ChartType = SeriesChartType.Line;
                Series["bkg"].Legend = m_strDefaultSeriesName;
                Series["bkg"].IsVisibleInLegend = false;
            }

            ColorData.DefaultFirstSpectrumColor = System.Drawing.Color.Green;
        }

        /// <summary>
        /// Appends one zero point per whole wavenumber to the raw series, from the axis minimum up
        /// to but not including the maximum. A range of 300 to 2000 gives 1700 points at 300
        /// through 1999. Points already in the series stay. The raw series must already exist.
        /// </summary>
        private void AddEmptyChartData()
        {
            for (var i = (int)ChartAreas[0].AxisX.Minimum; i < ChartAreas[0].AxisX.Maximum; i++)
            {
                Series["raw"].Points.AddXY(i, 0);
            }

            // The processed series is created once, drawn dark blue with a grey shadow. Its labels
            // use smart placement that moves them upward, keeps them apart and lets them extend
            // partly outside the plot.
            if (Series.FindByName(m_strDefaultSeriesName) is null)
            {
                Series.Add(m_strDefaultSeriesName);
                Series[m_strDefaultSeriesName].Color = System.Drawing.Color.DarkBlue;
                Series[m_strDefaultSeriesName].ChartType = SeriesChartType.Line;
                Series[m_strDefaultSeriesName].ShadowOffset = 3;
                Series[m_strDefaultSeriesName].ShadowColor = System.Drawing.Color.LightGray;
                Series[m_strDefaultSeriesName].BorderWidth = 2;
                Series[m_strDefaultSeriesName].Enabled = true;
                Series[m_strDefaultSeriesName].Legend = m_strDefaultSeriesName;
                Series[m_strDefaultSeriesName].IsVisibleInLegend = true;
                Series[m_strDefaultSeriesName].LegendText = m_strDefaultSeriesName;
                Series[m_strDefaultSeriesName].SmartLabelStyle.Enabled = true;
                Series[m_strDefaultSeriesName].SmartLabelStyle.CalloutLineWidth = 1;
                // The callout line and label text take the series colour, which is read after it
                // was set above.
                Series[m_strDefaultSeriesName].SmartLabelStyle.CalloutLineColor = Series[m_strDefaultSeriesName].Color;
                Series[m_strDefaultSeriesName].SmartLabelStyle.MovingDirection = LabelAlignmentStyles.Top;
                Series[m_strDefaultSeriesName].SmartLabelStyle.IsMarkerOverlappingAllowed = false;
                Series[m_strDefaultSeriesName].SmartLabelStyle.IsOverlappedHidden = false;
                Series[m_strDefaultSeriesName].SmartLabelStyle.AllowOutsidePlotArea = LabelOutsidePlotAreaStyle.Partial;
                Series[m_strDefaultSeriesName].LabelForeColor = Series[m_strDefaultSeriesName].Color;
                Series[m_strDefaultSeriesName].Font = new Font(familyName: "Arial", emSize: 8, FontStyle.Italic);
                Series[m_strDefaultSeriesName].LabelBackColor = System.Drawing.Color.FromArgb(alpha: 128, red: 255, green: 255, blue: 255);
            }
        }

        /// <summary>
        /// Creates the hidden raw series once and then appends the zero baseline. The baseline
        /// spans the axis range set by Initialize or SetChartRange.
        /// </summary>
        public void SetupSpectraForAnalysis()
        {
            if (Series.FindByName("raw") is null)
            {
                Series.Add("raw");
                Series["raw"].Color = System.Drawing.Color.DarkGreen;
                Series["raw"].ChartType = SeriesChartType.Line;
                Series["raw"].Enabled = false;
                Series["raw"].BorderWidth = 2;
                Series["raw"].Legend = m_strDefaultSeriesName;
            }

            AddEmptyChartData();
        }

        /// <summary>
        /// Makes the shared legend transparent and docks it inside the plot at the bottom, with
        /// text in the given colour. Initialize must have created the legend.
        /// </summary>
        public void ConfigureLegend(System.Drawing.Color c)
        {
            Legends[m_strDefaultSeriesName].BackColor = System.Drawing.Color.Transparent;
            Legends[m_strDefaultSeriesName].BorderColor = System.Drawing.Color.Transparent;
            Legends[m_strDefaultSeriesName].ForeColor = c;
            Legends[m_strDefaultSeriesName].IsDockedInsideChartArea = true;
            Legends[m_strDefaultSeriesName].Position.Auto = true;
            Legends[m_strDefaultSeriesName].Docking = Docking.Bottom;
        }
        /// <summary>
        /// Writes a PNG of the chart as shown on screen. If the folder does not exist it returns
        /// without saving or reporting. This includes a bare file name, whose directory part is
        /// empty.
        /// </summary>
        public void SaveImage(string strFile)
        {
            if (!Directory.Exists(Path.GetDirectoryName(strFile)))
            {
                return;
            }
            SaveImage(strFile, ChartImageFormat.Png);
        }

        /// <summary>
        /// Puts a 1920 by 1080 printable PNG on the clipboard.
        /// </summary>
        public void CopyPrintableImage()
        {
            Clipboard.SetImage(GetPrintableImage(1920, 1080));
        }

        /// <summary>
        /// Builds a restyled copy for output. The chart is serialized into memory, loaded into a
        /// hidden new chart, recoloured for a white background, rendered to PNG and returned as a
        /// bitmap. The live chart's appearance is not touched. If either size argument is zero, the
        /// copy keeps its default size.
        /// </summary>
        public Image GetPrintableImage(int nWidth = 0, int nHeight = 0)
        {
            using (MemoryStream ms = new())
            {
                var printColor = Color.White;
                RamanSpectrumChart print = new();
                Serializer.Save(ms);
                // The copy has to read with the same format the live chart wrote.
                print.Serializer.Format = Serializer.Format;
                print.Serializer.Load(ms);
                print.Dock = DockStyle.None;
                print.Visible = false;
                if (nWidth != 0 && nHeight != 0)
                {
                    print.Size = new Size(nWidth, nHeight);
                }
                print.BackColor          = printColor;
                print.BackSecondaryColor = printColor;
                print.BackGradientStyle  = GradientStyle.None;
                print.BorderlineWidth    = 0;

                print.ChartAreas[0].BackColor                       = printColor;
                print.ChartAreas[0].IsSameFontSizeForAllAxes        = true;
                // Cursors are disabled and their lines turned white so they vanish against the
                // white background.
                print.ChartAreas[0].CursorX.IsUserEnabled           = false;
                print.ChartAreas[0].CursorX.IsUserSelectionEnabled  = false;
                print.ChartAreas[0].CursorX.LineColor               = Color.White;
                print.ChartAreas[0].CursorY.IsUserEnabled           = false;
                print.ChartAreas[0].CursorY.IsUserSelectionEnabled  = false;
                print.ChartAreas[0].CursorY.LineColor               = Color.White;

                // Printed X labels carry one decimal, unlike the whole-number labels on screen.
                print.ChartAreas[0].AxisX.LabelStyle.Format            = "{0:0.0}";
                print.ChartAreas[0].AxisX.LineColor                    = Color.Black;
                print.ChartAreas[0].AxisX.LabelStyle.ForeColor         = Color.Black;
                print.ChartAreas[0].AxisX.LabelStyle.Font              = new Font("Segoe UI", 12f);
                print.ChartAreas[0].AxisX.LabelAutoFitStyle            = LabelAutoFitStyles.DecreaseFont;
                print.ChartAreas[0].AxisX.TitleForeColor               = Color.Black;
                print.ChartAreas[0].AxisX.TitleFont                    = new Font("Segoe UI", emSize: 16f, FontStyle.Bold);
                print.ChartAreas[0].AxisX.IsLabelAutoFit               = true;
                print.ChartAreas[0].AxisX.LabelAutoFitStyle            = LabelAutoFitStyles.DecreaseFont;
                print.ChartAreas[0].AxisX.IntervalAutoMode             = IntervalAutoMode.VariableCount;
                // Axis limits are copied explicitly from the live chart.
                print.ChartAreas[0].AxisX.Minimum                      = ChartAreas[0].AxisX.Minimum;
                print.ChartAreas[0].AxisX.Maximum                      = ChartAreas[0].AxisX.Maximum;
                print.ChartAreas[0].AxisX.ScaleView.Zoomable           = false;
                print.ChartAreas[0].AxisX.ScrollBar.Enabled            = false;
                print.ChartAreas[0].AxisX.Title                        = "Wavenumber (cmˉ¹)";

                print.ChartAreas[0].AxisY.LabelStyle.Format    = "{0:0}";
                print.ChartAreas[0].AxisY.LineColor            = Color.Black;
                print.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Black;
                print.ChartAreas[0].AxisY.LabelStyle.Font      = new Font("Segoe UI", 12f);
                print.ChartAreas[0].AxisY.TitleFont            = new Font("Segoe UI", emSize: 16f, FontStyle.Bold);
                print.ChartAreas[0].AxisY.TitleForeColor       = Color.Black;
                print.ChartAreas[0].AxisY.Title                = "Intensity (arb. units)";
                print.ChartAreas[0].AxisY.Minimum              = ChartAreas[0].AxisY.Minimum;
                print.ChartAreas[0].AxisY.Maximum              = ChartAreas[0].AxisY.Maximum;
                print.ChartAreas[0].AxisY.ScaleView.Zoomable   = false;
                print.ChartAreas[0].AxisY.ScrollBar.Enabled    = false;

                // The processed series prints black without its shadow; this lookup needs the
                // processed series to exist in the copy.
                print.Series[m_strDefaultSeriesName].Color        = Color.Black;
                print.Series[m_strDefaultSeriesName].ShadowOffset = 0;

                foreach (var series in print.Series)
                {
                    series.BorderWidth = 2;
                    // Compared through ToArgb because Color equality also compares names, so a
                    // named Yellow and the same colour built from ARGB would not match. Yellow
                    // lines become black so they read on white.
                    if (series.Color.ToArgb() == Color.Yellow.ToArgb())
                    {
                        series.Color = Color.Black;
                    }
                }
                print.Legends[0].ForeColor = Color.Black;

                using (MemoryStream imageStream = new())
                {
                    print.SaveImage(imageStream, ChartImageFormat.Png);
                    imageStream.Position = 0;
                    // The copy keeps the image usable after the stream it was read from is closed.
                    using (Image image = Image.FromStream(imageStream))
                    {
                        return new Bitmap(image);
                    }
                }
            }
        }

        #region Chart methods

        /// <summary>
        /// Replaces the dropdown items with the given names and selects the first one. The
        /// selection raises SelectedIndexChanged, which sets and shows the label and also calls any
        /// handlers registered from outside. Null or empty input leaves the current items and label
        /// as they were.
        /// </summary>
        public void SetAnalyteAnnotation(string[] Analytes)
        {
            if (Analytes is null || Analytes.Length == 0)
            {
                return;
            }
            m_cbAnalyteAnnotationDropdown.Items.Clear();
            foreach (var analyte in Analytes)
            {
                _ = m_cbAnalyteAnnotationDropdown.Items.Add(analyte);
            }
            m_cbAnalyteAnnotationDropdown.SelectedIndex = 0;
            m_cbAnalyteAnnotationDropdown.Text = Analytes[0];
        }

        /// <summary>
        /// Shows the chosen name as the analyte label with its right edge near 92% of the chart
        /// width, then hides the dropdown. The text width in pixels becomes a percent of the chart
        /// width: 80 px of text on an 800 px chart is 10%, so X becomes 82.
        /// </summary>
        private void AnalyteAnnotationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedItem = (string)m_cbAnalyteAnnotationDropdown.SelectedItem;
            if (string.IsNullOrEmpty(selectedItem))
            {
                return;
            }
            var dblPercentOffset = 100 * AnalyteAnnotationWidth(selectedItem) / Width;

            m_analyteAnnotation.Text = selectedItem;
            m_analyteAnnotation.X = 92 - dblPercentOffset;
            m_analyteAnnotation.Visible = true;
            m_cbAnalyteAnnotationDropdown.Visible = false;
        }

        /// <summary>
        /// Width in pixels of the text drawn in the label's font, measured on a graphics object for
        /// this control.
        /// </summary>
        private double AnalyteAnnotationWidth(string s)
        {
            return CreateGraphics().MeasureString(s, m_analyteAnnotation.Font).Width;
        }

        /// <summary>
        /// Outside handlers receive the same event as the internal one and run after it; remove
        /// them with the matching Unregister call.
        /// </summary>
        public void RegisterAnalyteChangeEventHandler(EventHandler eh) => m_cbAnalyteAnnotationDropdown.SelectedIndexChanged += eh;
        public void UnregisterAnalyteChangeEventHandler(EventHandler eh) => m_cbAnalyteAnnotationDropdown.SelectedIndexChanged -= eh;

        /// <summary>
        /// Adds the reference overlay series to the chart once; until this runs, the reference data
        /// set below has no series on the chart to appear in.
        /// </summary>
        public void InitializeReferenceSpectrum()
        {
            if (!Series.Contains(ReferenceOverlaySeries))
            {
                Series.Add(ReferenceOverlaySeries);
            }
        }

        /// <summary>
        /// Shows only the first spectrum of the sequence, plotted against the sequence's own
        /// wavenumbers.
        /// </summary>
        public void SetReferenceSequence(Sequence seq) => ReferenceOverlaySeries.UpdateSeriesData(seq.m_nWavenumbers, seq.m_spectraData[0].m_sData);
        public void SetReferenceColor(double hqi, double lowWn, double highWn) => ReferenceOverlaySeries.UpdateSeriesColorArray(hqi, lowWn, highWn);
        /// <summary>
        /// Passes thresholds of 0.95 and 0.9 by default to the reference series; how they map to
        /// colours is decided there.
        /// </summary>
        public void SetReferenceLevels(double nGreen = 0.95, double nYellow = 0.9) => ReferenceOverlaySeries.SetReferenceLevels(nGreen, nYellow);
        public void ShowReferenceSpectrum(bool b = true) => ReferenceOverlaySeries.Enabled = b;

        /// <summary>
        /// Adds the interference overlay series to the chart once.
        /// </summary>
        public void InitializeInterferenceSpectrum()
        {
            if (!Series.Contains(InterferenceOverlaySeries))
            {
                Series.Add(InterferenceOverlaySeries);
            }
        }

        public void SetInterferenceSequence(Sequence seq) => InterferenceOverlaySeries.UpdateSeriesData(seq.m_nWavenumbers, seq.m_spectraData[0].m_sData);
        /// <summary>
        /// Enables the interference series, adds its name annotation once, and anchors the
        /// annotation to the first point. First throws when the series has no points, so
        /// SetInterferenceSequence must run before this.
        /// </summary>
        public void ShowInterferenceSpectrum()
        {
            InterferenceOverlaySeries.Enabled = true;
            if (!Annotations.Contains(InterferenceOverlaySeries.DisplayNameAnnotation))
            {
                Annotations.Add(InterferenceOverlaySeries.DisplayNameAnnotation);
            }
            InterferenceOverlaySeries.DisplayNameAnnotation.AnchorDataPoint = InterferenceOverlaySeries.Points.First();
        }
        /// <summary>
        /// Hides the series only; its name annotation stays in the annotation collection.
        /// </summary>
        public void HideInterferenceSpectrum() => InterferenceOverlaySeries.Enabled = false;

        /// <summary>
        /// Shows or hides the default (processed) series.
        /// </summary>
        public void ShowBaseSpectrum() => Series[m_strDefaultSeriesName].Enabled = true;
        public void HideBaseSpectrum() => Series[m_strDefaultSeriesName].Enabled = false;

        #endregion

        /// <summary>
        /// Branches on button and modifier. Alt+left adds a background point from the raw series.
        /// Alt+right removes one picked from the spline_points series. Right click opens the
        /// context menu. Left click handles the analyte label, series selection or clearing the
        /// selection. The Alt tests need Alt alone, so Ctrl+Alt+right falls through to the plain
        /// right-click branch.
        /// </summary>
        public void MouseDown2(object sender, MouseEventArgs e)
        {
            var htResult = HitTest(e.X, e.Y);

            // Every click closes the analyte dropdown first; the annotation branch below reopens
            // it.
            m_cbAnalyteAnnotationDropdown.Visible = false;

            if (e.Button == MouseButtons.Left && ModifierKeys == Keys.Alt)
            {
                if (htResult.Series is null) return;

                var idx = htResult.PointIndex;
                var splineSeriesName = m_strSplineSeries;
                // Only a hit on a point of the raw series counts, and the index has to fall inside
                // that series' point list.
                if (htResult.Series.Name == splineSeriesName && idx >= 0 && idx < Series[splineSeriesName].Points.Count())
                {
                    // Coordinates are truncated to int: a point at 1001.7, 523.9 becomes 1001,
                    // 523.
                    Point pt = new((int)Series[splineSeriesName].Points[idx].XValue, (int)Series[splineSeriesName].Points[idx].YValues[0]);
                    // List.Find returns a Point at 0,0 when no stored point has this X. The new
                    // point is added unless the comparer reports it equal to what Find returned.
                    if (new PointComparer().Compare(m_ptBackgroundSubtractionPoints.Find(item => item.X == pt.X), pt) != 0)
                    {
                        m_ptBackgroundSubtractionPoints.Add(pt);
                    }
                    // Re-sorted after each edit so the list stays in PointComparer order.
                    m_ptBackgroundSubtractionPoints.Sort(new PointComparer());
                }
            }
            else if (e.Button == MouseButtons.Right && ModifierKeys == Keys.Alt)
            {
                if (htResult.Series is null) return;

                var idx = htResult.PointIndex;
                // Removal hits are taken from the series named spline_points, not from the raw
                // series.
                var splineSeriesName = "spline_points";
                if (htResult.Series.Name == splineSeriesName && idx >= 0 && idx < Series[splineSeriesName].Points.Count())
                {
                    Point pt = new((int)Series[splineSeriesName].Points[idx].XValue, (int)Series[splineSeriesName].Points[idx].YValues[0]);
                    if (new PointComparer().Compare(m_ptBackgroundSubtractionPoints.Find(item => item.X == pt.X), pt) == 0)
                    {
                        // Remove matches by value, so only a stored point equal to the truncated
                        // coordinates is removed.
                        m_ptBackgroundSubtractionPoints.Remove(pt);
                    }
                    m_ptBackgroundSubtractionPoints.Sort(new PointComparer());
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Built anew on each right click. The legend item appears only while the shared
                // legend exists, and the remove item only when the click hit a data point.
                var menu = new ContextMenu();
                var imageMenu = new MenuItem(text: "Images");
                imageMenu.MenuItems.Add(new MenuItem(text: "Save EMF", ContextMenuSaveImage));
                imageMenu.MenuItems.Add(new MenuItem(text: "Copy PNG", ContextMenuCopyPngImage));
                menu.MenuItems.Add(imageMenu);

                if (Legends.FindByName(m_strDefaultSeriesName) is not null)
                {
                    menu.MenuItems.Add(new MenuItem(text: "Toggle legend", ContextMenuToggleLegend));
                }

                if (htResult.ChartElementType == ChartElementType.DataPoint)
                {
                    // The lambda captures the hit-test result, so the series removed is the one
                    // under the cursor when the menu was opened.
                    EventHandler eh = (object sender2, EventArgs e2) =>
                    {
                        ContextMenuRemoveSpectrum(sender, e, htResult.Series);
                    };
                    menu.MenuItems.Add(new MenuItem("Remove spectrum", eh));
                }
                menu.Show(this, new Point(e.X, e.Y));
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (htResult.ChartElementType == ChartElementType.Annotation)
                {

                    #region Dropdown

                    if (htResult.Object.Equals(m_analyteAnnotation))
                    {
                        // With only one analyte there is nothing to choose, so the list is not
                        // shown.
                        if (m_cbAnalyteAnnotationDropdown.Items.Count == 1)
                        {
                            return;
                        }

                        // Converts the label's percent position to pixels: X 82 on an 800 px wide
                        // chart puts the list at 656 px.
                        var labelX = m_analyteAnnotation.X * Width / 100;
                        var labelY = m_analyteAnnotation.Y * Height / 100;
                        m_cbAnalyteAnnotationDropdown.Location = new Point((int)labelX, (int)labelY);

                        var textSize = CreateGraphics().MeasureString(m_analyteAnnotation.Text, m_analyteAnnotation.Font);
                        // The list is 30 px wider than the current label text.
                        m_cbAnalyteAnnotationDropdown.Width = (int)(textSize.Width + 30);

                        m_cbAnalyteAnnotationDropdown.Visible = true;
                    }
                    #endregion

                }
                else if (htResult.ChartElementType == ChartElementType.DataPoint)
                {
                    // Clicks on the reference overlay do not change the selection.
                    if (htResult.Series.Name == "reference")
                    {
                        return;
                    }

                    // Each click toggles the series. The first click adds it and shows square
                    // markers; the next removes it and clears them.
                    if (!m_strSelectedSeries.Exists(element => element == htResult.Series.Name))
                    {
                        m_strSelectedSeries.Add(htResult.Series.Name);
                        htResult.Series.MarkerStyle = MarkerStyle.Square;
                    }
                    else
                    {
                        m_strSelectedSeries.Remove(htResult.Series.Name);
                        htResult.Series.MarkerStyle = MarkerStyle.None;
                    }

                }
                else
                {
                    // A click on anything else clears every selection. Names of series that have
                    // since been removed from the chart are skipped.
                    foreach (var name in m_strSelectedSeries)
                    {
                        if (Series.FindByName(name) is not null)
                        {
                            Series[name].MarkerStyle = MarkerStyle.None;
                        }
                    }
                    m_strSelectedSeries.Clear();
                }

            }
        }
        /// <summary>
        /// A double-click on axis labels opens the shared range dialog with that axis's current
        /// limits, truncated to int. The edited limits are applied only when the dialog returns OK.
        /// </summary>
        public void MouseDoubleClickAxis(object sender, MouseEventArgs e)
        {
            var htResult = HitTest(e.X, e.Y);
            if (htResult.ChartElementType == ChartElementType.AxisLabels)
            {
                if (htResult.Axis == ChartAreas[0].AxisX)
                {

                    m_dialogAxisScale.m_nMax = (int)ChartAreas[0].AxisX.Maximum;
                    m_dialogAxisScale.m_nMin = (int)ChartAreas[0].AxisX.Minimum;

                    if (m_dialogAxisScale.ShowDialog() == DialogResult.OK)
                    {
                        ChartAreas[0].AxisX.Minimum = m_dialogAxisScale.m_nMin;
                        ChartAreas[0].AxisX.Maximum = m_dialogAxisScale.m_nMax;
                    }
                }
                // Tested separately rather than with else, but one hit reports a single axis, so
                // at most one dialog opens.
                if (htResult.Axis == ChartAreas[0].AxisY)
                {
                    m_dialogAxisScale.m_nMax = (int)ChartAreas[0].AxisY.Maximum;
                    m_dialogAxisScale.m_nMin = (int)ChartAreas[0].AxisY.Minimum;

                    if (m_dialogAxisScale.ShowDialog() == DialogResult.OK)
                    {
                        ChartAreas[0].AxisY.Minimum = m_dialogAxisScale.m_nMin;
                        ChartAreas[0].AxisY.Maximum = m_dialogAxisScale.m_nMax;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a grey italic label for each point of interest just below the top of the visible Y
        /// range. A label moves down 10 px at a time while it overlaps the label drawn before it.
        /// While the X axis shows its full range, a faint line also runs from the label toward a
        /// spot 20 px above the local maximum near that wavenumber.
        /// </summary>
        private void RamanSpectrumChart_PostPaint(object? sender, ChartPaintEventArgs e)
        {
            // Processed data is required because GetMaximumYValue reads its points.
            if (Series.FindByName(m_strDefaultSeriesName) is null || Series[m_strDefaultSeriesName].Points.Count == 0)
            {
                return;
            }

            // Zoomed means the X view differs from the axis limits at either end; in that case
            // only labels are drawn.
            var isZoomed = (ChartAreas[0].AxisX.ScaleView.ViewMinimum != ChartAreas[0].AxisX.Minimum || ChartAreas[0].AxisX.ScaleView.ViewMaximum != ChartAreas[0].AxisX.Maximum);

            var canvas = e.ChartGraphics;

            var pointLabelColor = System.Drawing.Color.Gray;

            var labelFont = new Font(familyName: "Arial", emSize: 7, FontStyle.Italic);
            var format = new StringFormat
            {
                LineAlignment = StringAlignment.Center,
                Alignment = StringAlignment.Center
            };

            var prevLabelRectsList = new List<RectangleF>();

            foreach (var pointOfInterest in PointsOfInterest)
            {
                var yValue = GetMaximumYValue(pointOfInterest);

                // Chart-relative positions from the axis values, converted to pixels just below.
                var labelPoint = new PointF((float)canvas.GetPositionFromAxis(ChartAreas[0].Name, AxisName.X, pointOfInterest),
                                              (float)canvas.GetPositionFromAxis(ChartAreas[0].Name, AxisName.Y, ChartAreas[0].AxisY.ScaleView.ViewMaximum));
                labelPoint = canvas.GetAbsolutePoint(labelPoint);


                var pointLabel = $"{pointOfInterest}";
                var pointLabelSize = canvas.Graphics.MeasureString(pointLabel, labelFont);
                // The rectangle is centred on the wavenumber and sits one label height below the
                // top of the view.
                var pointLabelRect = new RectangleF(labelPoint.X - (pointLabelSize.Width / 2),
                                                      labelPoint.Y + pointLabelSize.Height,
                                                      pointLabelSize.Width,
                                                      pointLabelSize.Height);

                if (prevLabelRectsList.Count > 0)
                {
                    // Compares only against the most recently placed label. Each pass moves this
                    // label 10 px down until the two no longer intersect.
                    while (!RectangleF.Intersect(pointLabelRect, prevLabelRectsList.Last()).IsEmpty)
                    {
                        pointLabelRect.Y += 10;
                        labelPoint.Y += 10;
                    }
                }

                prevLabelRectsList.Add(pointLabelRect);

                canvas.Graphics.DrawString(pointLabel, labelFont, new SolidBrush(pointLabelColor), pointLabelRect, format);

                if (isZoomed)
                {
                    continue;
                }

                // The line ends 20 px above the local maximum.
                var lineLength = 20;

                var linePoint = PointF.Empty;
                linePoint.X = (float)canvas.GetPositionFromAxis(ChartAreas[0].Name, AxisName.X, pointOfInterest);
                linePoint.Y = (float)canvas.GetPositionFromAxis(ChartAreas[0].Name, AxisName.Y, yValue);
                linePoint = canvas.GetAbsolutePoint(linePoint);
                linePoint.Y = linePoint.Y - lineLength;


                // The line is drawn only when label point and line end are more than 40 px apart.
                // A label point at 100 px and a line end at 130 px on the same X are 30 px apart
                // and get no line.
                if (Math.Sqrt(((labelPoint.X - linePoint.X) * (labelPoint.X - linePoint.X)) + ((labelPoint.Y - linePoint.Y) * (labelPoint.Y - linePoint.Y))) > 40)
                {
                    // The pen is the label grey at alpha 64 of 255, so the line is faint. It
                    // starts 20 px below the top of the label rectangle.
                    canvas.Graphics.DrawLine(new Pen(Color.FromArgb(alpha: 64, pointLabelColor.R, pointLabelColor.G, pointLabelColor.B), width: 1),
                                               new PointF(labelPoint.X, labelPoint.Y + pointLabelSize.Height + lineLength), linePoint);
                }
            }
        }

        /// <summary>
        /// Returns the largest Y among three neighbouring points of the processed series near wn
        /// and the reference value at wn. The reference value is used only when that series is
        /// enabled and has points; otherwise 0 takes its place, so the result is never below 0.
        /// </summary>
        private double GetMaximumYValue(double wn)
        {
            var index = 0;
            // The scan stops one index past the first point whose X is at least wn, or at the last
            // index. With X values 100, 101, 102, 103, 104 and wn 101.5, index ends at 3.
            var lastPoint = Series[m_strDefaultSeriesName].Points.Count - 1;
            while (Series[m_strDefaultSeriesName].Points[index++].XValue < wn && index < lastPoint) ;

            var indexRef = 0;
            var yValueRef = 0.0;
            // The reference series is scanned the same way, and its single Y value at the stopping
            // index joins the comparison.
            if (Series.FindByName("reference") is Series seriesRef && seriesRef.Points.Count > 0 && seriesRef.Enabled)
            {
                var lastPointRef = seriesRef.Points.Count - 1;
                while (seriesRef.Points[indexRef++].XValue < wn && indexRef < lastPointRef) ;
                yValueRef = seriesRef.Points[indexRef].YValues[0];
            }

            List<double> yPoints = new()
            {
                yValueRef
            };

            // Three consecutive points around index are read, and the window shifts inward at the
            // ends. In the example above, index 3 reads the points at 102, 103 and 104.
            if (index == 0)
            {
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index].YValues[0]);
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index + 1].YValues[0]);
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index + 2].YValues[0]);
            }
            else if (index == lastPoint)
            {
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index - 2].YValues[0]);
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index - 1].YValues[0]);
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index].YValues[0]);
            }
            else
            {
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index - 1].YValues[0]);
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index].YValues[0]);
                yPoints.Add(Series[m_strDefaultSeriesName].Points[index + 1].YValues[0]);
            }

            return yPoints.Max();
        }
        /// <summary>
        /// Sets the X interval to one seventeenth of the visible width, so a view from 300 to 2000
        /// gets ticks every 100. The cursor moves in steps of 0.01.
        /// </summary>
        public void AxisViewChanged2(object sender, ViewEventArgs e)
        {
            ChartAreas[0].AxisX.Interval = (ChartAreas[0].AxisX.ScaleView.ViewMaximum - ChartAreas[0].AxisX.ScaleView.ViewMinimum) / 17;
            ChartAreas[0].CursorX.Interval = 0.01;
            ChartAreas[0].AxisX.RoundAxisValues();
        }

        #region MouseEvents
        /// <summary>
        /// Over a data point, shows a tooltip 30 px right of and 20 px below the cursor with the
        /// series name, the wavenumber to one decimal and the intensity to two, as in raw -
        /// Wavenumber: 1001.0 Intensity: 523.90. Over anything else the tooltip is hidden.
        /// </summary>
        public void MouseMove2(object sender, MouseEventArgs e)
        {
            m_locationAnnotation.Visible = false;
            var htResult = HitTest(e.X, e.Y);

            if (htResult.ChartElementType == ChartElementType.DataPoint)
            {
                var wavenumber = htResult.Series.Points[htResult.PointIndex].XValue;
                var intensity = htResult.Series.Points[htResult.PointIndex].YValues[0];

                var strTooltip = $"{htResult.Series.Name} - Wavenumber: {wavenumber:F1} Intensity: {intensity:F2}";
                m_ttSeriesName.Show(strTooltip, this, e.X + 30, e.Y + 20);
                return;
            }

            m_ttSeriesName.Hide(this);
            m_locationAnnotation.Visible = false;

        }
        #endregion 
        #region Context Menus

        private void RamanSpectrumChart_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Asks for a file name, starting in the data folder, and saves through SaveVectorImage,
        /// which also forces the .emf extension.
        /// </summary>
        public void ContextMenuSaveImage(object sender, EventArgs e)
        {
            using SaveFileDialog dlg = new();

            dlg.Filter = "Enhanced Metafile (*.emf)|*.emf";
            dlg.InitialDirectory = m_strDataPath;
            dlg.AddExtension = true;
            dlg.DefaultExt = ".emf";
            dlg.CheckPathExists = true;
            dlg.OverwritePrompt = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                SaveVectorImage(dlg.FileName);
            }
        }

        public void ContextMenuCopyPngImage(object sender, EventArgs e)
        {
            CopyPrintableImage();
        }

        public void ContextMenuCopyEmfImage(object sender, EventArgs e)
        {
            CopyPrintableImage();
        }

        /// <summary>
        /// Switches the shared legend on or off; does nothing when it does not exist.
        /// </summary>
        public void ContextMenuToggleLegend(object sender, EventArgs e)
        {
            if (Legends.FindByName(m_strDefaultSeriesName) is Legend legend)
            {
                legend.Enabled = !legend.Enabled;
            }
        }
        /// <summary>
        /// Disables a series, but refuses the processed series with a message.
        /// </summary>
        public void ContextMenuHideSpectrum(object sender, EventArgs e, Series series)
        {
            if (series.Name == m_strDefaultSeriesName)
            {
                MessageBox.Show("Cannot hide or remove the title series");
                return;
            }
            series.Enabled = false;
        }

        /// <summary>
        /// Removes the clicked series and the overlay records for its prefix. The prefix is the
        /// name up to and including the last underscore, so series C7 -- OV2_3 gives key C7 --
        /// OV2_, which is dropped from OverlaySeries and SeriesData. Only the clicked series leaves
        /// the chart. A name without an underscore gives an empty key.
        /// </summary>
        public void ContextMenuRemoveSpectrum(object sender, EventArgs e, Series series)
        {
            if (series.Name == m_strDefaultSeriesName)
            {
                MessageBox.Show("Cannot hide or remove the title series");
                return;
            }

            var foundSeries = Series.FindByName(series.Name);
            if (foundSeries is not null)
            {
                Series.Remove(foundSeries);

                var lastUnderscore = series.Name.LastIndexOf('_');
                var subname = series.Name.Remove(lastUnderscore + 1);

                _ = OverlaySeries.Remove(subname);
                _ = SeriesData.RemoveAll(sd1 => sd1.DisplayName == subname);
            }
        }

        public void ContextMenuSaveCompressedSequences(object sender, EventArgs e)
        {
            List<string> listAllSeries = new();
            foreach (var s in Series)
            {
                CompressedSpectrum cs = new();
                foreach (var p in s.Points)
                {
                    cs.Data.Add(new SpectrumPoint(p.XValue, p.YValues[0]));
                }
                listAllSeries.Add(cs.ToXml(false));
            }
            File.AppendAllLines("c:\\xml_test.xml", listAllSeries);
        }
        #endregion

        /// <summary>
        /// Adds every spectrum of a sequence as an overlay and returns the prefix its series names
        /// start with, or an empty string for null. Without a name, the prefix is the cartridge
        /// number plus OV and the first free counter from the current overlay count: with two
        /// overlays and OV2_ taken, the result is C7 -- OV3_. White means the default first colour.
        /// For an auto-named overlay, White or Transparent selects the palette colour at the
        /// overlay count instead.
        /// </summary>
        public string AddSequence(Sequence seq, System.Drawing.Color color, string strName = null)
        {
            if (seq == null)
            {
                return string.Empty;
            }

            var i = OverlaySeries.Count;
            var c = (color == System.Drawing.Color.White ? ColorData.DefaultFirstSpectrumColor : color);
            if (string.IsNullOrEmpty(strName))
            {
                while (OverlaySeries.ContainsKey(string.Format("{0} -- OV{1}_", seq.m_strCartridgeNum, i)))
                {
                    i++;
                }
                strName = string.Format("{0} -- OV{1}_", seq.m_strCartridgeNum, i);
                if (color == System.Drawing.Color.White || color == System.Drawing.Color.Transparent)
                {
                    c = ColorData.GetNextArrayColor(OverlaySeries.Count);
                }
            }
            // Overlays added here always use the sequence's own wavenumbers for X.
            AddOverlaySequence(seq, c, strName, true);
            return strName;
        }
        /// <summary>
        /// Stores a DeepCopy of the sequence under the prefix, replacing any earlier entry, and
        /// appends a display item. Each spectrum is drawn as series prefix plus index in a shade
        /// related to c. Without bUseSequenceWavenumbers the series use the stored Wavenumbers. A
        /// null prefix throws InvalidDataException.
        /// </summary>
        private void AddOverlaySequence(Sequence seq, System.Drawing.Color c, string strPrefix, bool bUseSequenceWavenumbers = false)
        {
            if (seq is null)
            {
                return;
            }

            var overlaySequence = seq.DeepCopy();
            if (strPrefix == null)
            {
                throw new InvalidDataException("sequence prefix cannot be null");
            }
            if (OverlaySeries.ContainsKey(strPrefix))
            {
                OverlaySeries[strPrefix] = overlaySequence;
            }
            else
            {
                OverlaySeries.Add(strPrefix, overlaySequence);
            }
            // A display item is appended on every call, even when the key was already present.
            SeriesData.Add(new SequenceDisplayListItem
            {
                Color = c,
                DisplayName = strPrefix,
                RawSequence = overlaySequence
            });
            for (var j = 0; j < overlaySequence.Count; j++)
            {
                var color = ColorData.GetNextRelatedColor(c, j);
                // Prefix C7 -- OV3_ with three spectra gives series C7 -- OV3_0, C7 -- OV3_1 and
                // C7 -- OV3_2.
                UpdateSeries(name: string.Format("{0}{1}", strPrefix, j), overlaySequence.m_spectraData[j], new List<System.Drawing.Color>
                {

                    color
                }, bUseSequenceWavenumbers ? overlaySequence.m_nWavenumbers : null, true);
            }

        }

        /// <summary>
        /// Removes every chart series, overlay entry and display item whose name contains strPrefix
        /// anywhere, not just at the start. Each query is copied with ToArray first because a
        /// collection cannot change while it is being enumerated.
        /// </summary>
        public void RemoveSeries(string strPrefix)
        {
            foreach (var series in Series.Where(series => series.Name.Contains(strPrefix)).ToArray())
            {
                _ = Series.Remove(series);
            }

            foreach (var name in OverlaySeries.Where(s => s.Key.Contains(strPrefix)).Select(s => s.Key).ToArray())
            {
                _ = OverlaySeries.Remove(name);
            }
            foreach (var seq in SeriesData.Where(s => s.DisplayName.Contains(strPrefix)).ToArray())
            {
                SeriesData.Remove(seq);
            }
        }
        /// <summary>
        /// Keeps only entries named exactly strKeep. Everything else, including the raw, background
        /// and reference series, is removed from the chart, OverlaySeries and SeriesData.
        /// </summary>
        public void RemoveAllOverlays(string strKeep)
        {
            foreach (var series in Series.Where(s => s.Name != strKeep).ToArray())
            {
                Series.Remove(series);
            }

            foreach (var name in OverlaySeries.Where(s => s.Key != strKeep).Select(s => s.Key).ToArray())
            {
                _ = OverlaySeries.Remove(name);
            }
            _ = SeriesData.RemoveAll(s => s.DisplayName != strKeep);
        }
        /// <summary>
        /// Plots the Y values held by the spectrum.
        /// </summary>
        public void UpdateSeries(string name, Spectrum rawData, List<System.Drawing.Color> c = null,
                                 List<double> xList = null, bool bEnabled = true)
        {
            UpdateSeries(name, rawData.m_sData, c, xList, bEnabled);
        }
        /// <summary>
        /// Creates or refills a line series from Y values and optional X values. Without colours,
        /// an existing series keeps the colour ColorData reports for it, and a new one gets the
        /// default first colour. Without X values the stored Wavenumbers are used. Unequal lengths
        /// or empty lists return before anything is created or changed.
        /// </summary>
        public void UpdateSeries(string name, List<double> yList, List<System.Drawing.Color> c = null,
                                 List<double> xList = null, bool bEnabled = true)
        {
            if (c is null)
            {
                var color = Series.FindByName(name) is not null ? ColorData.GetSeriesColor(name) : ColorData.DefaultFirstSpectrumColor;
                c = new List<System.Drawing.Color> { color };
            }
            if (xList is null)
            {
                xList = m_dblXValues;
            }

            if (xList.Count != yList.Count || xList.Count == 0 || yList.Count == 0)
            {
                return;
            }

            // Order matters: the series must exist before points are added, and points must exist
            // before per-point colours, because UpdateSeriesColors compares the colour count with
            // the point count.
            UpdateCreateSeriesIfNull(name, c, bEnabled);
            UpdateSeriesData(name, xList, yList);
            UpdateSeriesColors(name, c);
            // A disabled series is also left out of the legend.
            Series[name].IsVisibleInLegend = bEnabled;
        }
        /// <summary>
        /// Replaces all points. xList and yList have equal length, which the caller checks.
        /// </summary>
        private void UpdateSeriesData(string name, List<double> xList, List<double> yList)
        {
            Series[name].Points.Clear();
            for (var p = 0; p < yList.Count; p++)
            {
                Series[name].Points.AddXY(xList[p], yList[p]);
            }
        }
        /// <summary>
        /// A new series is a line on the shared legend. The enabled flag is applied on every call,
        /// whether the series is new or not.
        /// </summary>
        private void UpdateCreateSeriesIfNull(string name, List<System.Drawing.Color> colors, bool enabled)
        {
            if (Series.FindByName(name) is null)
            {
                Series.Add(name);
                Series[name].ChartType = SeriesChartType.Line;
                Series[name].Legend = m_strDefaultSeriesName;
            }
            Series[name].Enabled = enabled;
        }

        /// <summary>
        /// One colour paints the whole series. A list as long as the point list colours each point.
        /// Any other length, such as 3 colours for 1024 points, changes nothing.
        /// </summary>
        public void UpdateSeriesColors(string name, List<System.Drawing.Color> colors)
        {
            if (colors.Count == 1)
            {
                Series[name].Color = colors[0];
                return;
            }
            if (colors.Count != Series[name].Points.Count)
            {
                return;
            }
            for (var i = 0; i < colors.Count; i++)
            {
                Series[name].Points[i].Color = colors[i];
            }
        }

        /// <summary>
        /// Defaults to a crimson dash-dot line.
        /// </summary>
        public void DrawVerticalLine(double d, string name)
        {
            DrawVerticalLine(d, name, System.Drawing.Color.Crimson, ChartDashStyle.DashDot);
        }

        /// <summary>
        /// Reuses the annotation with this name or creates it, then anchors it at X value d on the
        /// chart's axes. IsInfinitive stretches the line across the whole area, and it is clipped
        /// to that area. The cast expects any existing annotation with this name to be a vertical
        /// line.
        /// </summary>
        public void DrawVerticalLine(double d, string name, System.Drawing.Color c,
                                     ChartDashStyle style = ChartDashStyle.DashDot)
        {
            var verticalLineAnnotation = (VerticalLineAnnotation)Annotations.FindByName(name);
            if (verticalLineAnnotation is null)
            {
                verticalLineAnnotation = new VerticalLineAnnotation();
                verticalLineAnnotation.Name = name;
                Annotations.Add(verticalLineAnnotation);
            }
            Annotations[name].AxisX = ChartAreas[0].AxisX;
            Annotations[name].AxisY = ChartAreas[0].AxisY;
            Annotations[name].IsSizeAlwaysRelative = false;
            Annotations[name].AnchorX = d;
            ((VerticalLineAnnotation)Annotations[name]).IsInfinitive = true;
            Annotations[name].ClipToChartArea = ChartAreas[0].Name;
            Annotations[name].LineColor = c;
            verticalLineAnnotation.LineWidth = 1;
            Annotations[name].LineDashStyle = style;
        }

        /// <summary>
        /// Hides the note for NaN or exactly 1. Any other value is shown with one decimal in
        /// invariant culture: 2.345 shows as 2.3, and 1.04 shows as 1.0 but is still displayed.
        /// </summary>
        public void SetScaleAnnotation(double scale = double.NaN)
        {
            if (double.IsNaN(scale) || scale == 1)
            {
                m_scaleAnnotation.Visible = false;
                return;
            }

            m_scaleAnnotation.Text = "User-defined scaling factor: " + scale.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            m_scaleAnnotation.Visible = true;
        }

        /// <summary>
        /// Writes an EMF of a restyled hidden copy at 1600 by 1600 pixels, changing the extension
        /// to .emf, so plot.png becomes plot.emf. If the folder is missing it returns without
        /// saving. Unlike GetPrintableImage, it sets this chart's own serializer to binary format
        /// with all content, and that setting remains after the call.
        /// </summary>
        public void SaveVectorImage(string strFile)
        {

            var strPath    = Path.GetDirectoryName(strFile);
            var strNewFile = Path.ChangeExtension(strFile, ".emf");

            if (!Directory.Exists(strPath))
            {
                return;
            }

            using (MemoryStream ms = new())
            {
                Serializer.Format      = SerializationFormat.Binary;
                Serializer.Content     = SerializationContents.All;
                Serializer.Save(ms);

                RamanSpectrumChart print = new()
                {
                    Dock = DockStyle.None,
                    Visible = false
                };
                print.Serializer.Format = SerializationFormat.Binary;
                print.Serializer.Load(ms);
                print.Size              = new Size(width: 1600, height: 1600);
                print.BackColor         = Color.White;
                print.BorderlineWidth   = 0;

                print.ChartAreas[0].BackColor                       = Color.White;
                print.ChartAreas[0].IsSameFontSizeForAllAxes        = true;
                print.ChartAreas[0].CursorX.IsUserEnabled           = false;
                print.ChartAreas[0].CursorX.IsUserSelectionEnabled  = false;
                print.ChartAreas[0].CursorX.LineColor               = print.BackColor;
                print.ChartAreas[0].CursorY.IsUserEnabled           = false;
                print.ChartAreas[0].CursorY.IsUserSelectionEnabled  = false;
                print.ChartAreas[0].CursorY.LineColor               = print.BackColor;

                // Whole-number labels at 14 pt, larger than the 12 pt used for PNG output.
                print.ChartAreas[0].AxisX.LabelStyle.Format            = "{0:0}";
                print.ChartAreas[0].AxisX.LineColor                    = Color.Black;
                print.ChartAreas[0].AxisX.LabelStyle.ForeColor         = Color.Black;
                print.ChartAreas[0].AxisX.LabelStyle.Font              = new Font("Segoe UI", 14f);
                print.ChartAreas[0].AxisX.LabelAutoFitStyle            = LabelAutoFitStyles.DecreaseFont;
                print.ChartAreas[0].AxisX.TitleForeColor               = Color.Black;
                print.ChartAreas[0].AxisX.TitleFont                    = new Font("Segoe UI", emSize: 16f, FontStyle.Bold);
                print.ChartAreas[0].AxisX.IsLabelAutoFit               = true;
                print.ChartAreas[0].AxisX.LabelAutoFitStyle            = LabelAutoFitStyles.DecreaseFont;
                print.ChartAreas[0].AxisX.IntervalAutoMode             = IntervalAutoMode.VariableCount;
                print.ChartAreas[0].AxisX.Minimum                      = ChartAreas[0].AxisX.Minimum;
                print.ChartAreas[0].AxisX.Maximum                      = ChartAreas[0].AxisX.Maximum;
                print.ChartAreas[0].AxisX.ScaleView.Zoomable           = false;
                print.ChartAreas[0].AxisX.ScrollBar.Enabled            = false;
                print.ChartAreas[0].AxisX.Title                        = "Wavenumber (cmˉ¹)";

                print.ChartAreas[0].AxisY.LabelStyle.Format    = "{0:0}";
                print.ChartAreas[0].AxisY.LineColor            = Color.Black;
                print.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Black;
                print.ChartAreas[0].AxisY.LabelStyle.Font      = new Font("Segoe UI", 14f);
                print.ChartAreas[0].AxisY.TitleFont            = new Font("Segoe UI", emSize: 16f, FontStyle.Bold);
                print.ChartAreas[0].AxisY.TitleForeColor       = Color.Black;
                print.ChartAreas[0].AxisY.Title                = "Intensity (arb. units)";
                print.ChartAreas[0].AxisY.Minimum              = ChartAreas[0].AxisY.Minimum;
                print.ChartAreas[0].AxisY.Maximum              = ChartAreas[0].AxisY.Maximum;


                print.ChartAreas[0].AxisY.ScaleView.Zoomable = false;
                print.ChartAreas[0].AxisY.ScrollBar.Enabled  = false;
                // The processed series is drawn black without its shadow; it must exist in the
                // copy.
                print.Series[m_strDefaultSeriesName].Color        = Color.Black;
                print.Series[m_strDefaultSeriesName].ShadowOffset = 0;

                foreach (var series in print.Series)
                {
                    series.BorderWidth = 2;
                    if (series.Color.ToArgb() == Color.Yellow.ToArgb())
                    {
                        series.Color = Color.Black;
                    }
                }
                print.Legends[0].ForeColor = Color.Black;

                // Saved straight to the file with the .emf extension.
                print.SaveImage(strNewFile, ChartImageFormat.Emf);
            }
        }
    }
}
