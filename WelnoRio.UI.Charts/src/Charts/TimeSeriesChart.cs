/*
 * Extends the Windows Forms chart control into a plot of measured values over time. A caller first
 * runs one of the initialize methods, which style the axes, add a title and the series, and draw
 * dashed warning and fault lines. Data then goes in through Add, which trims old points and
 * updates a text annotation showing the newest value. The min and max bound properties, together
 * with UpdateFaultAnnotations, move the dashed lines after setup, finding each line by its name.
 * Mouse handlers show a tooltip over points, open a scale dialog when the Y labels are
 * double-clicked, and copy a PNG of the chart on right click.
 */
namespace WelnoRio.UI.Charts
{
    using WelnoRio.Analysis.Filters;
    using WelnoRio.UI.Dialogs;
    using WelnoRio.UI.TimeSeriesFunctions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    [DesignerCategory("Code")]
    public class TimeSeriesChart : Chart
    {
        /// <summary>
        /// Passed to the filter's P1 in KalmanFilter; nothing shown here changes it from 10.
        /// </summary>
        private int m_nKalmanFilterParameter = 10;
        /// <summary>
        /// One tooltip is shared by every OnMouseMove call, which shows or hides this same
        /// instance.
        /// </summary>
        private ToolTip m_ttSeriesName = new ToolTip();
        /// <summary>
        /// Static, so every chart in the process shares this name; the bulk Add falls back to it
        /// for a null or empty series name.
        /// </summary>
        public static string DefaultSeriesName = "default";
        public string Title { get; set; }
        /// <summary>
        /// Caps the points kept per series in the single-point Add only; the bulk Add appends
        /// without checking it.
        /// </summary>
        public int MaximumPoints { get; set; } = 100;
        /// <summary>
        /// The four bounds are read when the dashed lines are built in InitializeFaultAnnotations
        /// and again in UpdateFaultAnnotations; setting a bound alone does not move its line.
        /// </summary>
        public float MinimumWarning { get; set; } = float.MinValue;
        public float MaximumWarning { get; set; } = float.MaxValue;
        public float MinimumFault { get; set; } = float.MinValue;
        public float MaximumFault { get; set; } = float.MaxValue;
        /// <summary>
        /// Read only when InitializeChartAnnotation creates the last-value text, so setting it
        /// later does not change that annotation's visibility.
        /// </summary>
        public bool ShowLastPointAnnotation { get; set; }
        private string m_strUnits = "ppm";
        public string Units { get => m_strUnits;
            // Rebuilds the Y axis title from the units: ppm gives Concentration (ppm), while null
            // or empty gives Concentration. With no chart area yet, only the field is stored.
            // InitializeChartBasics later resets the title to plain Concentration, so units
            // assigned before it are not shown until Units is set again.
            set
            {
                m_strUnits = value;
                if (this.ChartAreas != null)
                {
                    if (this.ChartAreas.Count > 0)
                    {
                        string strAxisUnits = "Concentration";
                        if (!string.IsNullOrEmpty(m_strUnits))
                            strAxisUnits += " (" + m_strUnits + ")";

                        this.ChartAreas[0].AxisY.Title = strAxisUnits;
                    }
                }
            }
        }

        public TimeSeriesChart()
        {
            // The handlers are wired once here, so every chart gets tooltips, the axis dialog and
            // clipboard copy with no further setup.
            MouseMove += OnMouseMove;
            MouseDoubleClick += OnMouseDoubleClick;
            MouseClick += OnMouseClick;
        }

        /// <summary>
        /// 1D plot for single signal that is updated frequently
        /// </summary>
        public void InitializeSingleTimeSeries()
        {
            // Set up basics
            InitializeChartBasics();

            // Single series and fault   
            Series[0].Name = DefaultSeriesName;
            // The first series was just renamed to the default name, so this finds it and restyles
            // it as a date-time fast line rather than adding a second series. The chart must
            // already hold at least one series.
            AddSingleChartSeries(DefaultSeriesName, Color.DarkBlue);
            InitializeFaultAnnotations();

            // Annotation
            InitializeChartAnnotation();
        }

        public void InitializeErrorBarSeries(string[] names)
        {
            // Set up basics
            InitializeChartBasics();

            // Series
            if (names == null)
                return;

            int nCount = names.Count();
            // Only three colours are defined, so more than three names reuse them in turn.
            Color[] aColors = new Color[3] { Color.DarkBlue, Color.Green, Color.DarkRed };
            // With names A, B, C and D the colours run dark blue, green, dark red, then dark blue
            // again for D.
            for (int i = 0; i < nCount; i++)
                AddErrorBarChartSeries(names[i], aColors[i % aColors.Length]);

            // Drops a series named Series1 if one exists, so it is not drawn beside the named
            // error-bar series.
            Series remove = Series.FindByName("Series1");
            if (remove != null)
                Series.Remove(remove);

            // Fault
            InitializeFaultAnnotations();

            // Annotation
            InitializeChartAnnotation();
        }

        /// <summary>
        /// All four lines share one timestamp, but AddFaultAnnotations places them by their Y value
        /// alone.
        /// </summary>
        private void InitializeFaultAnnotations()
        {
            DateTime now = DateTime.Now;
            AddFaultAnnotations("MinimumWarning", now, Color.Goldenrod, MinimumWarning);
            AddFaultAnnotations("MaximumWarning", now, Color.Goldenrod, MaximumWarning);
            AddFaultAnnotations("MinimumFault", now, Color.DarkRed, MinimumFault);
            AddFaultAnnotations("MaximumFault", now, Color.DarkRed, MaximumFault);          
        }

        /// <summary>
        /// Styles ChartAreas[0], which must already exist, with bold 10-point axis titles, no major
        /// grid and small autofit labels, and returns that font. The empty title added here is one
        /// of the two markers UpdateChartOnAdd checks to decide that the chart was set up. Each
        /// call adds another title.
        /// </summary>
        public Font InitializeChartBasics()
        {
            // Font
            Font labelFont = new Font(ChartAreas[0].AxisX.TitleFont.FontFamily, 10, FontStyle.Bold);

            // Reset the values of the scroll
            ResetAutoValues();

            // Titles
            this.Titles.Add("");

            // X Axis
            ChartAreas[0].AxisX.TitleFont      = labelFont;
            ChartAreas[0].AxisX.Title          = "Time";
            ChartAreas[0].AxisX.MajorGrid.Enabled = false;
            ChartAreas[0].AxisX.LabelAutoFitMinFontSize = 6;
            ChartAreas[0].AxisX.LabelAutoFitMaxFontSize = 8;
            // The X axis varies its label count with the chart's width, while the Y axis keeps a
            // fixed count.
            ChartAreas[0].AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
            ChartAreas[0].AxisX.IntervalType = DateTimeIntervalType.Auto;

            // Y Axis
            ChartAreas[0].AxisY.MajorGrid.Enabled = false;
            ChartAreas[0].AxisY.LabelAutoFitMinFontSize = 6;
            ChartAreas[0].AxisY.LabelAutoFitMaxFontSize = 8;
            ChartAreas[0].AxisY.IntervalAutoMode = IntervalAutoMode.FixedCount;
            ChartAreas[0].AxisY.LabelStyle.Format = "{0:0.0}";
            ChartAreas[0].AxisY.TitleFont      = labelFont;
            ChartAreas[0].AxisY.Title          = "Concentration";

            // Background
            ChartAreas[0].BackColor            = Color.Transparent;
            ChartAreas[0].BorderColor          = Color.LightGray;
            ChartAreas[0].BorderWidth          = 1;
            ChartAreas[0].BorderDashStyle      = ChartDashStyle.Solid;
            BackColor = Color.White;

            return labelFont;
        }

        /// <summary>
        /// Adds the text annotation named last, which UpdateChartOnAdd fills with the newest value.
        /// It is not anchored to an axis, so its X of 90 and Y of 23 are relative chart coordinates
        /// rather than data values.
        /// </summary>
        public void InitializeChartAnnotation()
        {
            Annotations.Add(new TextAnnotation() { Name = "last", 
                                                   X = 90, 
                                                   Y = 23, 
                                                   Text = "",
                                                   ForeColor = Color.Black,
                                                   Font = new Font("Arial", 12),
                                                   Visible = ShowLastPointAnnotation});
        }

        /// <summary>
        /// Replaces the chart area's secondary Y axis with a pH axis styled like the primary one,
        /// then adds one line series per name plotted against it. A null names array leaves just
        /// the new axis.
        /// </summary>
        public void InitializeSecondaryAxis(string[] names)
        {
            // Font
            Font labelFont = new Font(ChartAreas[0].AxisX.TitleFont.FontFamily, 10, FontStyle.Bold);

            // Create a second Y axis.
            Axis axisY2 = new Axis
            {
                LabelAutoFitMinFontSize = 6,
                LabelAutoFitMaxFontSize = 8,
                IntervalAutoMode = IntervalAutoMode.FixedCount,
                LabelStyle = { Format = "{0:0.0}" },
                TitleFont = labelFont,
                Title = "pH"
                };
            axisY2.MajorGrid.Enabled = false;
     
            this.ChartAreas[0].AxisY2 = axisY2;

            // Populate with new named axes if desired
            if (names == null)
                return;

            foreach (string name in names)
            {
                Series pHline = new Series(name)
                {
                    ChartType = SeriesChartType.Line,
                    YAxisType = AxisType.Secondary,
                    XValueType = ChartValueType.DateTime,
                };
                // The marker colours copy the series colour as it stands at creation, before the
                // series is added to the chart.
                Color pHColor = pHline.Color;
                pHline.MarkerStyle = MarkerStyle.Square;
                pHline.MarkerBorderColor = pHColor;
                pHline.MarkerBorderWidth = 2;
                pHline.MarkerColor = pHColor;
                Series.Add(pHline);
            }
        }

        /// <summary>
        /// Draws a dashed horizontal line at the given Y value, named by the series argument so
        /// UpdateFaultAnnotations can find it later. IsInfinitive stretches it across the whole X
        /// range, and ClipToChartArea keeps it inside the plot area.
        /// </summary>
        private void AddFaultAnnotations(string series, DateTime now, Color c, double value)
        {
            // Do no add at fault bounds at +- infinity
            if (value == int.MinValue || value == int.MaxValue)
                return;

            HorizontalLineAnnotation annotation = new HorizontalLineAnnotation()
            {
                Name = series,
                LineColor = c,
                Y = value,
                IsInfinitive = true,
                ClipToChartArea = ChartAreas[0].Name,
                LineDashStyle = ChartDashStyle.Dash,
                AxisY = ChartAreas[0].AxisY,
                AxisX = ChartAreas[0].AxisX,
            };
            this.Annotations.Add(annotation);
        }

        /// <summary>
        /// Moves the four dashed lines to the current bound properties by looking each one up by
        /// name, so it relies on InitializeFaultAnnotations having added all four.
        /// </summary>
        public void UpdateFaultAnnotations()
        {
            HorizontalLineAnnotation warningMin = this.Annotations["MinimumWarning"] as HorizontalLineAnnotation;
            HorizontalLineAnnotation warningMax = this.Annotations["MaximumWarning"] as HorizontalLineAnnotation;
            HorizontalLineAnnotation faultMin = this.Annotations["MinimumFault"] as HorizontalLineAnnotation;
            HorizontalLineAnnotation faultMax = this.Annotations["MaximumFault"] as HorizontalLineAnnotation;
            warningMin.Y = MinimumWarning;
            warningMax.Y = MaximumWarning;
            faultMin.Y = MinimumFault;
            faultMax.Y = MaximumFault;
        }

        /// <summary>
        /// Public counterpart of AddSingleChartSeries that adds a new series without looking for an
        /// existing one and leaves XValueType unset.
        /// </summary>
        public void AddFastLineChartSeries(string str, Color clr)
        {
            Series s = this.Series.Add(str);
            s.ChartType = SeriesChartType.FastLine;
            s.BorderWidth = 2;
            s.Color = clr;
        }

        private void AddErrorBarChartSeries(string strSeriesName, Color clr)
        {
            Series s = Series.Add(strSeriesName);
            s.ChartType = SeriesChartType.ErrorBar;
            s.BorderWidth = 2;
            s.Color = clr;
            s.XValueType = ChartValueType.DateTime;
            s.MarkerStyle = MarkerStyle.None;
            s.MarkerBorderColor = clr;
            s.MarkerColor = clr;
            // These custom properties draw both upper and lower whiskers with a circle at the
            // centre value, and narrow each bar to a tenth of the point spacing.
            s["ErrorBarStyle"] = "Both";
            s["ErrorBarCenterMarkerStyle"] = "Circle";
            s["PointWidth"] = "0.1";
        }

        private void AddSingleChartSeries(string strSeriesName, Color clr)
        {
            // Reuses a series that already has this name, which InitializeSingleTimeSeries relies
            // on after renaming the first series.
            Series s = Series.FindByName(strSeriesName);
            if (s == null)
                s = Series.Add(strSeriesName);
            s.ChartType = SeriesChartType.FastLine;
            s.BorderWidth = 2;
            s.Color = clr;
            s.Name = strSeriesName;
            s.XValueType = ChartValueType.DateTime;
        }

        /// <summary>
        /// Sets the last text to the newest amplitude with one decimal, so 12.345 becomes 12.3,
        /// then rescales the axes for the new point. It throws only when the chart has neither a
        /// title nor the last annotation.
        /// </summary>
        private void UpdateChartOnAdd(TimeSeriesDataPoint dp)
        {
            if (Titles.Count == 0 && Annotations.FindByName("last") == null)
                throw new Exception("Chart not initialized before use");

            TextAnnotation t = this.Annotations["last"] as TextAnnotation;
            if (t != null)
                t.Text = dp.amplitude.ToString("0.0");
        
            ChartAreas[0].RecalculateAxesScale();
        }

        /// <summary>
        /// Add a single timeseries datapoint, limiting the number of points to MaxPoints if desired
        /// </summary>
        public void Add(string strSeriesName, TimeSeriesDataPoint dp, double y_error = 0)
        {
            // An unknown series name is ignored. Trimming removes one oldest point, and only when
            // the count already exceeds MaximumPoints, before the new point is added; with the
            // default of 100, the series settles at 101 points.
            if (Series.FindByName(strSeriesName) == null)
                return;

            // Clean up old points
            if (Series[strSeriesName].Points.Count > MaximumPoints)
                Series[strSeriesName].Points.RemoveAt(0);
            // Error-bar series take centre, lower and upper values, so amplitude 5 with y_error
            // 0.5 gives 5, 4.5 and 5.5. Any other series, or an error of zero or less, gets the
            // amplitude alone.
            object[] yValues;
            if (Series[strSeriesName].ChartType == SeriesChartType.ErrorBar && y_error > 0)
                yValues = new object[3] { dp.amplitude, dp.amplitude-y_error, dp.amplitude+y_error };
            else
                yValues = new object[1] { dp.amplitude };
            Series[strSeriesName].Points.AddXY(dp.dtTime, yValues);

            UpdateChartOnAdd(dp);
        }

        /// <summary>
        /// Add a full timeseries to the chart quickly without examining for hi and low values
        /// </summary>
        public void Add(string strSeriesName, TimeSeries ts)
        {
            // An empty series returns here, before the name fallback and before Last is called on
            // it.
            if (ts.Count == 0)
                return;

            if (string.IsNullOrEmpty(strSeriesName))
                strSeriesName = TimeSeriesChart.DefaultSeriesName;

            // Points are appended as given, with no trimming to MaximumPoints.
            foreach(TimeSeriesDataPoint dp in ts)
                this.Series[strSeriesName].Points.AddXY(dp.dtTime, dp.amplitude);
            UpdateChartOnAdd(ts.Last());
        }

        /// <summary>
        /// Empties every series but keeps the series themselves, then fixes the Y axis at 0 to 1
        /// until something such as the scale dialog changes it.
        /// </summary>
        public void Clear()
        {
            foreach (Series s in this.Series)
                s.Points.Clear();
            this.ChartAreas[0].AxisY.Maximum = 1;
            this.ChartAreas[0].AxisY.Minimum = 0;
        }

        /// <summary>
        /// Optional Kalman filter applied to captured data (e.g. dg_loss data) for final chart display
        /// </summary>
        public void KalmanFilter()
        {
            // Creates the thin grey kalman series on the first call and reuses it afterwards,
            // clearing its points each time.
            if (Series.FindByName("kalman") == null)
            {
                Series.Add("kalman");
                Series["kalman"].ChartType = SeriesChartType.Line;
                Series["kalman"].BorderWidth = 1;
                Series["kalman"].Color = Color.Gray;
            }

            Series["kalman"].Points.Clear();
            // The filter starts from a flat series at 5.2, with P1 taken from
            // m_nKalmanFilterParameter. It reads the first Y value of every point in Series[0],
            // whatever that series is named, and each filtered value is plotted at the X of its
            // source point.
            KalmanFilter1D kalman = new KalmanFilter1D();
            kalman.InitializeFlatTimeSeries(5.2f);
            kalman.P1 = m_nKalmanFilterParameter;
            int nCount = this.Series[0].Points.Count;
            for (int i = 0; i < nCount; i++)
                kalman.m_noisyData.Add(this.Series[0].Points[i].YValues[0]);
            kalman.Filter();
            for (int i = 0; i < nCount; i++)
                Series["kalman"].Points.AddXY(this.Series[0].Points[i].XValue, kalman.m_filteredData[i]);
        }

        /// <summary>
        /// Drill-down into the data series
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Over a data point, shows that point's time in short-time format and its first Y
            // value to one decimal, placed 30 pixels right of and 20 below the cursor. Anywhere
            // else the tooltip is hidden.
            HitTestResult result = this.HitTest(e.X, e.Y);

            if (result.ChartElementType == ChartElementType.DataPoint)
            {
                DateTime value = DateTime.FromOADate(result.Series.Points[result.PointIndex].XValue);
                double finalValue = result.Series.Points[result.PointIndex].YValues[0];
                string buffer = string.Format("{0:t} {1:F1}", value, finalValue);

                m_ttSeriesName.Show(buffer, this, e.X + 30, e.Y + 20);
            }
            else
                m_ttSeriesName.Hide(this);
        }

        public void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a double-click on the primary Y axis labels opens the scale dialog. The current
            // limits are cast to whole numbers for it, so 12.7 shows as 12, and the chosen limits
            // are written back only on OK.
            HitTestResult result = this.HitTest(e.X, e.Y);

            if (result.ChartElementType == ChartElementType.AxisLabels)
            {
                using (AxisScaleDialog dlg = new AxisScaleDialog())
                {
                    // Chart has been clicked on the Y Axis
                    if (result.Axis == this.ChartAreas[0].AxisY)
                    {
                        dlg.m_nMax = (int)this.ChartAreas[0].AxisY.Maximum;
                        dlg.m_nMin = (int)this.ChartAreas[0].AxisY.Minimum;
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            this.ChartAreas[0].AxisY.Minimum = dlg.m_nMin;
                            this.ChartAreas[0].AxisY.Maximum = dlg.m_nMax;
                        }
                    }
                }
            }
        }

        public void OnMouseClick(object sender, MouseEventArgs e )
        {
            // A right click puts a PNG image of the chart on the clipboard.
            if (e.Button == MouseButtons.Right)
            {
                Clipboard.SetDataObject(GetPrintableImage(1920, 1080));
            }
        }

        /// <summary>
        /// Renders the chart as PNG into a memory stream and loads it back as an Image. That stream
        /// is left open because an Image loaded from a stream needs the stream for as long as the
        /// image is used.
        /// </summary>
        public Image GetPrintableImage(int nWidth = 0, int nHeight = 0)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                MemoryStream memStream = new System.IO.MemoryStream();
                this.SaveImage(memStream, ChartImageFormat.Png);
                memStream.Position = 0;
                return Image.FromStream(memStream);
            }
        }
    }
}
