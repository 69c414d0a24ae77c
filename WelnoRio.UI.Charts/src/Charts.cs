/*
 * Provides charting and input pieces for a Windows Forms UI. A context menu hosts two track bars
 * whose moves both call one stored callback. A tool strip item wraps a TrackBar and re-raises its
 * value changes. A list of time-stamped amplitudes keeps seconds since its first sample and writes
 * them to CSV. A scatter chart buffers coloured points, plots them on request, overlays a
 * least-squares line with its equation and R², and shows a tooltip for the point under the mouse.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Globalization;

using WelnoRio.Helpers;
using System.Drawing;
using System.Linq;

#endregion

// ReSharper disable once CheckNamespace
namespace WelnoRio.UI
{
    [DesignerCategory("Code")]
    // ReSharper disable once InconsistentNaming
    public class SpectrumContextMenuStrip : ContextMenuStrip
    {
        #region Delegate method calling

        public delegate void UpdateDelegateFunction();
        /// <summary>
        /// Stays null until Initialize runs, so Initialize must be called before either track bar
        /// can change.
        /// </summary>
        private UpdateDelegateFunction m_callUpdate;
        public ToolStripTrackBar m_tbSmoothing = new ToolStripTrackBar();
        public ToolStripTrackBar m_tbBaseline = new ToolStripTrackBar();
        #endregion

        public SpectrumContextMenuStrip(System.ComponentModel.IContainer container) : base(container)
        {
            // Each ValueChanged handler is attached only after its initial values are set, so
            // those assignments never reach the still-null callback. Smoothing keeps the
            // TrackBar's default maximum of 10, giving a range of 1 to 10, starting at 1.
            m_tbSmoothing.LargeChange = 2;
            m_tbSmoothing.Minimum = 1;
            m_tbSmoothing.Value = 1;
            m_tbSmoothing.ValueChanged += m_tbSmoothing_ValueChanged;
            m_tbBaseline.LargeChange = 1;
            m_tbBaseline.Maximum = 25;
            m_tbBaseline.Minimum = 1;
            m_tbBaseline.Value = 5;
            m_tbBaseline.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            m_tbBaseline.SmallChange = 1;
            m_tbBaseline.TickFrequency = 2;
            m_tbBaseline.ValueChanged += m_tbBaseline_ValueChanged;
        }

        /// <summary>
        /// Stores the callback that is invoked when a track bar value changes.
        /// </summary>
        public void Initialize(Dictionary<String, Boolean> analysisRoutines, UpdateDelegateFunction function)
        {
            // Only the callback is kept; both track bars invoke it with no arguments, so the
            // receiver must read m_tbSmoothing.Value and m_tbBaseline.Value itself.
            m_callUpdate = function;
        }

        private void m_tbSmoothing_ValueChanged(object sender, EventArgs e)
        {
            m_callUpdate();
        }

        private void m_tbBaseline_ValueChanged(object sender, EventArgs e)
        {
            m_callUpdate();
        }
    }

    [System.Windows.Forms.Design.ToolStripItemDesignerAvailability(
     System.Windows.Forms.Design.ToolStripItemDesignerAvailability.ToolStrip |
     System.Windows.Forms.Design.ToolStripItemDesignerAvailability.StatusStrip)]
    public class ToolStripTrackBar : ToolStripControlHost
    {
        /// <summary>
        /// Static because it must build the hosted control before the base constructor runs.
        /// AutoSize is turned off so the 16-pixel height is kept instead of the TrackBar's
        /// automatic height.
        /// </summary>
        private static Control CreateControlInstance()
        {
            var trackBar = new TrackBar
            {
                AutoSize = false,
                Height = 16
            };
            return trackBar;
        }

        public ToolStripTrackBar() : base(CreateControlInstance())
        {
        }

        /// <summary>
        /// Each property below reads or writes straight through to this TrackBar. The DefaultValue
        /// attributes only guide the designer and do not set any value.
        /// </summary>
        public TrackBar TrackBar => Control as TrackBar;

        [System.ComponentModel.DefaultValue(0)]
        public int Value { get { return TrackBar.Value; } set { TrackBar.Value = value; } }

        [System.ComponentModel.DefaultValue(1)]
        public int Minimum { get { return TrackBar.Minimum; } set { TrackBar.Minimum = value; } }

        [System.ComponentModel.DefaultValue(10)]
        public int Maximum { get { return TrackBar.Maximum; } set { TrackBar.Maximum = value; } }

        public int LargeChange { get { return TrackBar.LargeChange; } set { TrackBar.LargeChange = value; } }

        public int SmallChange { get { return TrackBar.SmallChange; } set { TrackBar.SmallChange = value; } }

        public int TickFrequency { get { return TrackBar.TickFrequency; } set { TrackBar.TickFrequency = value; } }

        public event EventHandler ValueChanged;

        /// <summary>
        /// The host calls this when its control is attached; pairing it with the unsubscribe
        /// override keeps exactly one ValueChanged handler on the TrackBar.
        /// </summary>
        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);

            ((TrackBar)control).ValueChanged += trackBar_ValueChanged;
        }

        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);

            ((TrackBar)control).ValueChanged -= trackBar_ValueChanged;
        }

        private void trackBar_ValueChanged(object sender, EventArgs e)
        {
            // Forwards the inner TrackBar as sender, not this host item.
            ValueChanged?.Invoke(sender, e);
        }

        protected override Size DefaultSize => new Size(200, 16);
    }
}

namespace WelnoRio.UI.TimeSeriesFunctions
{
    public class TimeSeriesDataPoint
    {
        public TimeSeriesDataPoint()
        {
        }

        public TimeSeriesDataPoint(DateTime dt, double amp)
        {
            this.dtTime = dt;
            this.amplitude = amp;
        }

        /// <summary>
        /// Seconds since the series' first point; only the Add(DateTime, double) overload fills it,
        /// so points added through the inherited List.Add keep 0.
        /// </summary>
        public double time;
        public double amplitude;
        public DateTime dtTime;
    }

    public class TimeSeries : List<TimeSeriesDataPoint>
    {
        public void Add(DateTime dt, double value)
        {
            var pt = new TimeSeriesDataPoint { dtTime = dt, amplitude = value };
            // determine number of seconds from first to this point
            pt.time = Count == 0 ? 0 : dt.Subtract(this.First().dtTime).TotalSeconds;
            // Only the last point is compared, so a repeat of an earlier, non-last time is still
            // stored, and an earlier timestamp yields a negative time.
            if (Count > 0) // if last recorded time is identical, do not add it.
                if (this.Last().time == pt.time) return;
            base.Add(pt);
        }
        public void SerializeCSV(string strFilename)
        {
            // StreamWriter with a path overwrites any existing file. The header line calls
            // First(), which throws on an empty series.
            TextWriter tw = new StreamWriter(strFilename);
            tw.WriteLine("Time series starting at " + this.First().dtTime.ToString());
            tw.WriteLine("Time,Amplitude");
            foreach (var pt in this)
            {
                // Values use invariant culture rounded to one decimal, so 12.345 is written as
                // 12.3; the header date uses the current culture.
                tw.WriteLine(pt.time.ToString("0.0", CultureInfo.InvariantCulture) + "," +
                    pt.amplitude.ToString("0.0", CultureInfo.InvariantCulture));
            }
            tw.Close();
        }
        /// <summary>
        /// Returns a list of only the amplitudes of the list
        /// </summary>
        public List<double> GetAmplitudeList()
        {
            return ConvertAll(x => x.amplitude);
        }
    }
}

namespace WelnoRio.UI.Charts
{
    [DesignerCategory("Code")]
    public class LineChart : System.Windows.Forms.DataVisualization.Charting.Chart
    {
        /// <summary>
        /// Buffered points; AddPoint and ClearPoints change only this list, and nothing is drawn
        /// until UpdateChart copies it into the "data" series.
        /// </summary>
        private readonly List<ChartPoint> m_pts = new List<ChartPoint>();

        internal class ChartPoint
        {
            public ChartPoint(double x1, double y1, Color c1)
            {
                x = x1;
                y = y1;
                c = c1;
            }

            public double x;
            public double y;
            public Color c = Color.DarkBlue;
        }


        private readonly TextAnnotation m_annotation = new TextAnnotation();
        public string m_strAnnotation { get { return ""; } set { m_annotation.Text = value; } }

        private readonly ToolTip m_ttSeriesName = new ToolTip();

        public LineChart()
        {
            MouseMove += OnMouseMove;
        }

        public void Initialize()
        {

            // Derived from the existing axis title font before it is replaced, so size and family
            // are kept and only bold is added.
            Font f = new Font(ChartAreas[0].AxisX.TitleFont, FontStyle.Bold);
            ResetAutoValues();
            Titles.Add("");

            ChartAreas[0].AxisX.TitleFont = f;
            ChartAreas[0].AxisX.Title = "Concentration"; 
            // Both axes start at zero rather than an automatic minimum.
            ChartAreas[0].AxisX.Minimum = 0;
            ChartAreas[0].AxisX.MajorGrid.Enabled = false;
            ChartAreas[0].AxisX.LabelStyle.Format = "{0:0.0}";
            ChartAreas[0].AxisX.LabelAutoFitMinFontSize = 6;
            ChartAreas[0].AxisX.LabelAutoFitMaxFontSize = 6;

            ChartAreas[0].AxisY.Title = "Intensity";
            ChartAreas[0].AxisY.Minimum = 0;
            ChartAreas[0].AxisY.MajorGrid.Enabled = false;
            ChartAreas[0].AxisY.LabelAutoFitMinFontSize = 6; ;
            ChartAreas[0].AxisY.LabelAutoFitMaxFontSize = 6;
            ChartAreas[0].AxisY.IntervalAutoMode = IntervalAutoMode.VariableCount;
            ChartAreas[0].AxisY.LabelStyle.Format = "{0:0.0}";
            
            ChartAreas[0].BackColor = Color.Transparent;
            ChartAreas[0].BorderColor = Color.LightGray;
            ChartAreas[0].BorderWidth = 1;
            ChartAreas[0].BorderDashStyle = ChartDashStyle.Solid;

            BackColor = Color.White;
            BackSecondaryColor = SystemColors.Control;
            BackGradientStyle = GradientStyle.TopBottom;

            // Later methods look these series up by name, so "data" and "fit" must still be in the
            // collection after the RemoveAt at the end.
            Series.Add("data");
            Series["data"].ChartType = SeriesChartType.Point;
            Series["data"].MarkerStyle = MarkerStyle.Square;
            Series["data"].MarkerColor = Color.DarkBlue;
            Series["data"].MarkerBorderColor = Color.DarkBlue;
            Series.Add("fit");
            Series["fit"].ChartType = SeriesChartType.Line;
            Series["fit"].Color = Color.Black;
            Series["fit"].BorderWidth = 2;

            m_annotation.Name = "r2";
            m_annotation.Text = "";
            m_annotation.ForeColor = Color.Black;
            m_annotation.Font = new Font("Arial", 12);
            m_annotation.Visible = true;
            // With no anchor, X and Y are relative chart coordinates, placing the label 1% from
            // the left and top.
            m_annotation.X = 1;
            m_annotation.Y = 1;
            Annotations.Add(m_annotation);

            // Removes whichever series is first in the collection, which is the one present before
            // "data" was added.
            Series.RemoveAt(0);
        }

        public void ClearPoints()
        {
            m_pts.Clear();
        }

        public void AddPoint(double x, double y, Color c)
        {
            m_pts.Add(new ChartPoint(x, y, c));
        }

        public void UpdateChart()
        {
            Series["data"].Points.Clear();
            for (int i = 0; i < m_pts.Count; i++)
            {
                Series["data"].Points.AddXY(m_pts[i].x, m_pts[i].y);
                // Colour is set per point after adding so each marker keeps the colour given to
                // AddPoint.
                Series["data"].Points.Last().MarkerColor = m_pts[i].c;
                Series["data"].Points.Last().MarkerBorderColor = m_pts[i].c;
            }
        }

        public void AddLinearFit()
        {
            Series["fit"].Points.Clear();
            List<double> x = new List<double>();
            List<double> y = new List<double>();
            // Reads the plotted series rather than m_pts, so the fit reflects the last UpdateChart
            // call.
            for (int i = 0; i < Series["data"].Points.Count; i++)
            {
                x.Add(Series["data"].Points[i].XValue);
                y.Add(Series["data"].Points[i].YValues[0]);
            }

            // add linear regression

            double[] pfit;
            Analysis.Fitting.PolynomialFits.PolynomialFit(x, y, 1, out pfit, 15);

            // With degree 1, pfit[0] is used as intercept and pfit[1] as slope. For points (0,1),
            // (1,3), (2,5): m = 2, b = 1.
            var m = pfit[1];
            var b = pfit[0];

            // The line is evaluated only at the data x values, in their added order, so it spans
            // the plotted points and joins them in that order.
            for (int i = 0; i < Series["data"].Points.Count; i++)
            {
                var _x = x[i];
                var _y = (m * _x+b);
                Series["fit"].Points.AddXY(_x, _y);
            }

            // The example above yields "Y=2.00X+1.00, R² = …"; a negative intercept shows as "+-",
            // and the numbers use the current culture.
            m_annotation.Text = string.Format("Y={0}X+{1}, R² = {2}", 
                m.ToString("0.00"), 
                b.ToString("0.00"),DataAnalysis.R2(x.ToArray(),y.ToArray()).ToString("0.0000"));
            

        }

        /// <summary>
        /// Evaluate chart mouse movements to determine if the hover position is over a piece of data.
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Runs on every mouse move; a hit on any series' point re-shows the tooltip 30 pixels
            // right and 20 below the cursor, otherwise it is hidden.
            var result = HitTest(e.X, e.Y);

            if (result.ChartElementType == ChartElementType.DataPoint)
            {
                var txt = result.Series.Name + ": ";
                txt += result.Series.Points[result.PointIndex].ToString();
                m_ttSeriesName.Show(txt, this, e.X + 30, e.Y + 20);
            }
            else
            {
                m_ttSeriesName.Hide(this);
            }
        }

    }

    /// <summary>
    /// Orders by X, then by Y, both ascending. For (1,9) against (2,0) X decides and returns -1;
    /// for (2,5) against (2,3) Y decides and returns 2, so (2,3) sorts first.
    /// </summary>
    public class PointComparer : IComparer<System.Drawing.Point>
    {
        public int Compare(System.Drawing.Point first, Point second)
        {
            if (first.X == second.X)
            {
                return first.Y - second.Y;
            }
            return first.X - second.X;
        }
    }

}
