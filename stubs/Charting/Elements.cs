// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException as soon as a ChartArea or Series is added). The chart's elements:
// chart areas with their axes and cursors, series with their data points, legends and titles,
// and the collections that hold them. Every change asks the owning chart to repaint.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public abstract class ChartElement
    {
        internal ChartElement m_parent;
        internal Chart m_chart;

        internal Chart OwnerChart => m_chart ?? m_parent?.OwnerChart;

        internal static readonly Font s_fontDefault = new Font("Microsoft Sans Serif", 8f);

        internal void Set<T>(ref T field, T value)
        {
            field = value;
            OwnerChart?.RequestRepaint();
        }

        internal T Own<T>(T child) where T : ChartElement
        {
            child.m_parent = this;
            return child;
        }
    }

    public abstract class ChartNamedElement : ChartElement
    {
        private string m_strName = string.Empty;

        public virtual string Name
        {
            get => m_strName;
            set => Set(ref m_strName, value ?? string.Empty);
        }
    }

    public class ChartElementCollection<T> : Collection<T> where T : ChartElement
    {
        private readonly Chart m_chart;
        private readonly ChartElement m_owner;

        internal ChartElementCollection(Chart chart, ChartElement owner)
        {
            m_chart = chart;
            m_owner = owner;
        }

        private void Changed() => (m_chart ?? m_owner?.OwnerChart)?.RequestRepaint();

        protected override void InsertItem(int index, T item)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            item.m_chart = m_chart;
            item.m_parent = m_owner;
            base.InsertItem(index, item);
            Changed();
        }

        protected override void SetItem(int index, T item)
        {
            this[index].m_chart = null;
            this[index].m_parent = null;
            item.m_chart = m_chart;
            item.m_parent = m_owner;
            base.SetItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].m_chart = null;
            this[index].m_parent = null;
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.m_chart = null;
                item.m_parent = null;
            }
            base.ClearItems();
            Changed();
        }
    }

    /// <summary>
    /// Elements looked up by name. Names are unique; an element added without a name gets one made
    /// from its type, e.g. "Series1" or "TextAnnotation2".
    /// </summary>
    public class ChartNamedElementCollection<T> : ChartElementCollection<T> where T : ChartNamedElement
    {
        internal ChartNamedElementCollection(Chart chart) : base(chart, null)
        {
        }

        public T this[string name]
        {
            get
            {
                return FindByName(name) ?? throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "A chart element with the name '{0}' could not be found in the '{1}'.", name, GetType().Name));
            }
        }

        public T FindByName(string name)
        {
            foreach (var item in this)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            return null;
        }

        protected override void InsertItem(int index, T item)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (string.IsNullOrEmpty(item.Name))
            {
                var type = item.GetType();
                while (type.Assembly != typeof(ChartElement).Assembly)
                {
                    type = type.BaseType;
                }
                var n = 1;
                while (FindByName(type.Name + n) != null)
                {
                    n++;
                }
                item.Name = type.Name + n;
            }
            else if (FindByName(item.Name) != null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "A chart element with the name '{0}' already exists in the '{1}'.", item.Name, GetType().Name));
            }
            base.InsertItem(index, item);
        }
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
    {
        internal ChartAreaCollection(Chart chart) : base(chart)
        {
        }
    }

    public class SeriesCollection : ChartNamedElementCollection<Series>
    {
        internal SeriesCollection(Chart chart) : base(chart)
        {
        }

        public Series Add(string name)
        {
            var series = new Series(name);
            Add(series);
            return series;
        }
    }

    public class LegendCollection : ChartNamedElementCollection<Legend>
    {
        internal LegendCollection(Chart chart) : base(chart)
        {
        }
    }

    public class TitleCollection : ChartNamedElementCollection<Title>
    {
        internal TitleCollection(Chart chart) : base(chart)
        {
        }

        /// <summary>
        /// Adds a title with this name and no text.
        /// </summary>
        public Title Add(string name)
        {
            var title = new Title { Name = name };
            Add(title);
            return title;
        }
    }

    public class AnnotationCollection : ChartNamedElementCollection<Annotation>
    {
        internal AnnotationCollection(Chart chart) : base(chart)
        {
        }
    }

    public class ChartArea : ChartNamedElement
    {
        private Axis m_axisY2;
        private Color m_clrBack = Color.Empty;
        private Color m_clrBorder = Color.Black;
        private int m_nBorderWidth = 1;
        private ChartDashStyle m_dashBorder = ChartDashStyle.NotSet;
        private bool m_bSameFontSize;

        /// <summary>
        /// The plotting rectangle of the last drawn picture, in pixels.
        /// </summary>
        internal RectangleF m_rcPlot;

        public ChartArea()
        {
            AxisX = Own(new Axis { m_axisName = AxisName.X });
            AxisY = Own(new Axis { m_axisName = AxisName.Y });
            m_axisY2 = Own(new Axis { m_axisName = AxisName.Y2 });
            CursorX = Own(new Cursor());
            CursorY = Own(new Cursor());
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Axis AxisX { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Axis AxisY { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Axis AxisY2
        {
            get => m_axisY2;
            set
            {
                value.m_axisName = AxisName.Y2;
                m_axisY2.m_parent = null;
                m_axisY2 = Own(value);
                OwnerChart?.RequestRepaint();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Cursor CursorX { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Cursor CursorY { get; }

        public Color BackColor { get => m_clrBack; set => Set(ref m_clrBack, value); }
        public Color BorderColor { get => m_clrBorder; set => Set(ref m_clrBorder, value); }
        public int BorderWidth { get => m_nBorderWidth; set => Set(ref m_nBorderWidth, value); }
        public ChartDashStyle BorderDashStyle { get => m_dashBorder; set => Set(ref m_dashBorder, value); }
        public bool IsSameFontSizeForAllAxes { get => m_bSameFontSize; set => Set(ref m_bSameFontSize, value); }

        /// <summary>
        /// Works out the automatic axis ranges now, so Minimum and Maximum read the values the next
        /// picture will use.
        /// </summary>
        public void RecalculateAxesScale()
        {
            OwnerChart?.ScaleAxes(this);
        }
    }

    public class Axis : ChartElement
    {
        internal AxisName m_axisName;
        private double m_dblMinimum = double.NaN;
        private double m_dblMaximum = double.NaN;
        private double m_dblInterval;
        private string m_strTitle = string.Empty;
        private Font m_fontTitle = s_fontDefault;
        private Color m_clrTitle = Color.Black;
        private Color m_clrLine = Color.Black;
        private bool m_bLabelAutoFit = true;
        private LabelAutoFitStyles m_autoFitStyle = LabelAutoFitStyles.DecreaseFont;
        private int m_nAutoFitMin = 6;
        private int m_nAutoFitMax = 10;
        private IntervalAutoMode m_intervalMode = IntervalAutoMode.FixedCount;
        private DateTimeIntervalType m_intervalType = DateTimeIntervalType.Auto;
        private AxisEnabled m_enabled = AxisEnabled.Auto;

        // Values worked out for the last picture: range, label interval, whether the axis holds
        // dates, whether it was drawn, and where its labels and zoom-reset button went.
        internal double m_dblCalcMin = double.NaN;
        internal double m_dblCalcMax = double.NaN;
        internal double m_dblCalcInterval = double.NaN;
        internal bool m_bRound;
        internal bool m_bDateTime;
        internal bool m_bShown;
        internal RectangleF m_rcLabels;
        internal RectangleF m_rcZoomReset;

        public Axis()
        {
            MajorGrid = Own(new Grid());
            LabelStyle = Own(new LabelStyle());
            ScaleView = Own(new AxisScaleView());
            ScrollBar = Own(new AxisScrollBar());
        }

        /// <summary>
        /// NaN means automatic. Read back, an automatic limit gives the value last worked out.
        /// </summary>
        public double Minimum
        {
            get => double.IsNaN(m_dblMinimum) ? m_dblCalcMin : m_dblMinimum;
            set => Set(ref m_dblMinimum, value);
        }

        public double Maximum
        {
            get => double.IsNaN(m_dblMaximum) ? m_dblCalcMax : m_dblMaximum;
            set => Set(ref m_dblMaximum, value);
        }

        /// <summary>
        /// Label interval; 0 or NaN means automatic.
        /// </summary>
        public double Interval
        {
            get => IsAutoInterval ? (double.IsNaN(m_dblCalcInterval) ? 0 : m_dblCalcInterval) : m_dblInterval;
            set => Set(ref m_dblInterval, value);
        }

        internal bool IsAutoMinimum => double.IsNaN(m_dblMinimum);
        internal bool IsAutoMaximum => double.IsNaN(m_dblMaximum);
        internal bool IsAutoInterval => double.IsNaN(m_dblInterval) || m_dblInterval <= 0;

        public string Title { get => m_strTitle; set => Set(ref m_strTitle, value ?? string.Empty); }
        public Font TitleFont { get => m_fontTitle; set => Set(ref m_fontTitle, value); }
        public Color TitleForeColor { get => m_clrTitle; set => Set(ref m_clrTitle, value); }
        public Color LineColor { get => m_clrLine; set => Set(ref m_clrLine, value); }
        public bool IsLabelAutoFit { get => m_bLabelAutoFit; set => Set(ref m_bLabelAutoFit, value); }
        public LabelAutoFitStyles LabelAutoFitStyle { get => m_autoFitStyle; set => Set(ref m_autoFitStyle, value); }
        public int LabelAutoFitMinFontSize { get => m_nAutoFitMin; set => Set(ref m_nAutoFitMin, value); }
        public int LabelAutoFitMaxFontSize { get => m_nAutoFitMax; set => Set(ref m_nAutoFitMax, value); }
        public IntervalAutoMode IntervalAutoMode { get => m_intervalMode; set => Set(ref m_intervalMode, value); }
        public DateTimeIntervalType IntervalType { get => m_intervalType; set => Set(ref m_intervalType, value); }
        public AxisEnabled Enabled { get => m_enabled; set => Set(ref m_enabled, value); }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Grid MajorGrid { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public LabelStyle LabelStyle { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public AxisScaleView ScaleView { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public AxisScrollBar ScrollBar { get; }

        /// <summary>
        /// Automatic limits of this axis are rounded out to whole label intervals.
        /// </summary>
        public void RoundAxisValues()
        {
            Set(ref m_bRound, true);
        }

        internal ChartArea Area => m_parent as ChartArea;
        internal bool IsVertical => m_axisName != AxisName.X;

        internal double ViewMin => ScaleView.IsZoomed ? ScaleView.m_dblPosition : Minimum;
        internal double ViewMax => ScaleView.IsZoomed ? ScaleView.m_dblPosition + ScaleView.m_dblSize : Maximum;

        /// <summary>
        /// Pixel of a value on the last drawn plotting area (X for the X axis, Y otherwise).
        /// </summary>
        internal float ValueToPixel(double value)
        {
            var rc = Area?.m_rcPlot ?? RectangleF.Empty;
            var span = ViewMax - ViewMin;
            var f = span > 0 ? (value - ViewMin) / span : 0;
            return IsVertical ? (float)(rc.Bottom - f * rc.Height) : (float)(rc.Left + f * rc.Width);
        }

        internal double PixelToValue(float pixel)
        {
            var rc = Area?.m_rcPlot ?? RectangleF.Empty;
            var f = IsVertical ? (rc.Bottom - pixel) / rc.Height : (pixel - rc.Left) / rc.Width;
            return ViewMin + f * (ViewMax - ViewMin);
        }
    }

    public class Grid : ChartElement
    {
        private bool m_bEnabled = true;

        public bool Enabled { get => m_bEnabled; set => Set(ref m_bEnabled, value); }
    }

    public class LabelStyle : ChartElement
    {
        private string m_strFormat = string.Empty;
        private Color m_clrFore = Color.Black;
        private Font m_font = s_fontDefault;

        /// <summary>
        /// A .NET format: either a composite one such as "{0:0.0}" or a plain one such as "0.0".
        /// </summary>
        public string Format { get => m_strFormat; set => Set(ref m_strFormat, value ?? string.Empty); }
        public Color ForeColor { get => m_clrFore; set => Set(ref m_clrFore, value); }
        public Font Font { get => m_font; set => Set(ref m_font, value); }
    }

    /// <summary>
    /// The visible part of an axis. The user zooms it by selecting a range with the cursor and
    /// resets it with the button on the axis scroll bar.
    /// </summary>
    public class AxisScaleView : ChartElement
    {
        private bool m_bZoomable = true;
        internal double m_dblPosition = double.NaN;
        internal double m_dblSize = double.NaN;

        public bool Zoomable { get => m_bZoomable; set => Set(ref m_bZoomable, value); }

        internal bool IsZoomed => !double.IsNaN(m_dblPosition) && m_dblSize > 0;

        private Axis Axis => (Axis)m_parent;

        public double ViewMinimum => Axis.ViewMin;
        public double ViewMaximum => Axis.ViewMax;

        internal void Zoom(double dblFrom, double dblTo)
        {
            m_dblPosition = Math.Max(Math.Min(dblFrom, dblTo), Axis.Minimum);
            m_dblSize = Math.Min(Math.Max(dblFrom, dblTo), Axis.Maximum) - m_dblPosition;
            OwnerChart?.RequestRepaint();
        }

        internal void ZoomReset()
        {
            m_dblPosition = double.NaN;
            m_dblSize = double.NaN;
            OwnerChart?.RequestRepaint();
        }
    }

    public class AxisScrollBar : ChartElement
    {
        private bool m_bInside = true;
        private bool m_bEnabled = true;

        /// <summary>
        /// The bar shown while zoomed is always drawn along the inner edge of the plotting area;
        /// this is kept but changes nothing drawn.
        /// </summary>
        public bool IsPositionedInside { get => m_bInside; set => Set(ref m_bInside, value); }
        public bool Enabled { get => m_bEnabled; set => Set(ref m_bEnabled, value); }
    }

    /// <summary>
    /// A chart-area cursor: a line the user places by clicking, and the range the user drags out
    /// to zoom.
    /// </summary>
    public class Cursor : ChartElement
    {
        private bool m_bUserEnabled;
        private bool m_bSelectionEnabled;
        private Color m_clrLine = Color.Red;
        private double m_dblInterval = 1;
        internal double m_dblPosition = double.NaN;
        internal double m_dblSelectionStart = double.NaN;
        internal double m_dblSelectionEnd = double.NaN;

        public bool IsUserEnabled { get => m_bUserEnabled; set => Set(ref m_bUserEnabled, value); }
        public bool IsUserSelectionEnabled { get => m_bSelectionEnabled; set => Set(ref m_bSelectionEnabled, value); }
        public Color LineColor { get => m_clrLine; set => Set(ref m_clrLine, value); }

        /// <summary>
        /// The cursor snaps to multiples of this; 0 means no snapping.
        /// </summary>
        public double Interval { get => m_dblInterval; set => Set(ref m_dblInterval, value); }

        internal double Snap(double value) => m_dblInterval > 0 ? Math.Round(value / m_dblInterval) * m_dblInterval : value;
    }

    public class SmartLabelStyle : ChartElement
    {
        private bool m_bEnabled = true;
        private int m_nCalloutWidth = 1;
        private Color m_clrCallout = Color.Black;
        private LabelAlignmentStyles m_moving = LabelAlignmentStyles.Top;
        private bool m_bMarkerOverlapping;
        private bool m_bOverlappedHidden = true;
        private LabelOutsidePlotAreaStyle m_outside = LabelOutsidePlotAreaStyle.Partial;

        // The chart draws no point labels, so these settings are kept but change nothing drawn.
        public bool Enabled { get => m_bEnabled; set => Set(ref m_bEnabled, value); }
        public int CalloutLineWidth { get => m_nCalloutWidth; set => Set(ref m_nCalloutWidth, value); }
        public Color CalloutLineColor { get => m_clrCallout; set => Set(ref m_clrCallout, value); }
        public LabelAlignmentStyles MovingDirection { get => m_moving; set => Set(ref m_moving, value); }
        public bool IsMarkerOverlappingAllowed { get => m_bMarkerOverlapping; set => Set(ref m_bMarkerOverlapping, value); }
        public bool IsOverlappedHidden { get => m_bOverlappedHidden; set => Set(ref m_bOverlappedHidden, value); }
        public LabelOutsidePlotAreaStyle AllowOutsidePlotArea { get => m_outside; set => Set(ref m_outside, value); }
    }

    public class Series : ChartNamedElement
    {
        private SeriesChartType m_chartType = SeriesChartType.Column;
        private Color m_clr = Color.Empty;
        private int m_nBorderWidth = 1;
        private MarkerStyle m_marker = MarkerStyle.None;
        private Color m_clrMarker = Color.Empty;
        private Color m_clrMarkerBorder = Color.Empty;
        private int m_nMarkerBorderWidth = 1;
        private int m_nShadowOffset;
        private Color m_clrShadow = Color.FromArgb(128, 0, 0, 0);
        private bool m_bEnabled = true;
        private string m_strLegend = string.Empty;
        private bool m_bVisibleInLegend = true;
        private string m_strLegendText = string.Empty;
        private Color m_clrLabelFore = Color.Black;
        private Font m_font = s_fontDefault;
        private Color m_clrLabelBack = Color.Empty;
        private AxisType m_yAxisType = AxisType.Primary;
        private ChartValueType m_xValueType = ChartValueType.Auto;
        private string m_strChartArea = string.Empty;
        internal readonly Dictionary<string, string> m_dictCustom = new Dictionary<string, string>();

        // Where the last picture put each point (aligned with Points), and the pixel of the
        // value 0, used to answer HitTest.
        internal PointF[] m_ptPixels;
        internal float m_fBaseline;
        internal float m_fBarWidth;
        internal ChartArea m_areaDrawn;

        public Series()
        {
            Points = new DataPointCollection(this);
            SmartLabelStyle = Own(new SmartLabelStyle());
        }

        public Series(string name) : this()
        {
            Name = name;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataPointCollection Points { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SmartLabelStyle SmartLabelStyle { get; }

        public SeriesChartType ChartType { get => m_chartType; set => Set(ref m_chartType, value); }

        /// <summary>
        /// Empty until set; the picture then uses a palette colour picked by the series' index.
        /// </summary>
        public Color Color { get => m_clr; set => Set(ref m_clr, value); }
        public int BorderWidth { get => m_nBorderWidth; set => Set(ref m_nBorderWidth, value); }
        public MarkerStyle MarkerStyle { get => m_marker; set => Set(ref m_marker, value); }
        public Color MarkerColor { get => m_clrMarker; set => Set(ref m_clrMarker, value); }
        public Color MarkerBorderColor { get => m_clrMarkerBorder; set => Set(ref m_clrMarkerBorder, value); }
        public int MarkerBorderWidth { get => m_nMarkerBorderWidth; set => Set(ref m_nMarkerBorderWidth, value); }
        public int ShadowOffset { get => m_nShadowOffset; set => Set(ref m_nShadowOffset, value); }
        public Color ShadowColor { get => m_clrShadow; set => Set(ref m_clrShadow, value); }
        public bool Enabled { get => m_bEnabled; set => Set(ref m_bEnabled, value); }

        /// <summary>
        /// Name of the legend that lists this series; empty or unknown means the first legend.
        /// </summary>
        public string Legend { get => m_strLegend; set => Set(ref m_strLegend, value ?? string.Empty); }
        public bool IsVisibleInLegend { get => m_bVisibleInLegend; set => Set(ref m_bVisibleInLegend, value); }
        public string LegendText { get => m_strLegendText; set => Set(ref m_strLegendText, value ?? string.Empty); }
        public Color LabelForeColor { get => m_clrLabelFore; set => Set(ref m_clrLabelFore, value); }
        public Font Font { get => m_font; set => Set(ref m_font, value); }
        public Color LabelBackColor { get => m_clrLabelBack; set => Set(ref m_clrLabelBack, value); }
        public AxisType YAxisType { get => m_yAxisType; set => Set(ref m_yAxisType, value); }
        public ChartValueType XValueType { get => m_xValueType; set => Set(ref m_xValueType, value); }

        /// <summary>
        /// Name of the chart area the series is drawn in; empty or unknown means the first one.
        /// </summary>
        public string ChartArea { get => m_strChartArea; set => Set(ref m_strChartArea, value ?? string.Empty); }

        /// <summary>
        /// Custom properties: "PointWidth" (bar or error-bar width as a share of the point spacing),
        /// "ErrorBarStyle" (Both, UpperError, LowerError) and "ErrorBarCenterMarkerStyle" (a marker
        /// style name, or Line). Unknown names are kept. Null when not set.
        /// </summary>
        public string this[string name]
        {
            get => m_dictCustom.TryGetValue(name, out var value) ? value : null;
            set
            {
                m_dictCustom[name] = value;
                OwnerChart?.RequestRepaint();
            }
        }
    }

    public class DataPointCollection : ChartElementCollection<DataPoint>
    {
        private readonly Series m_series;

        internal DataPointCollection(Series series) : base(null, series)
        {
            m_series = series;
        }

        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, new[] { yValue }));
            return Count - 1;
        }

        /// <summary>
        /// A DateTime X is stored as an OLE automation date and marks the series as holding dates.
        /// </summary>
        public int AddXY(object xValue, params object[] yValue)
        {
            double x;
            if (xValue is DateTime dt)
            {
                x = dt.ToOADate();
                if (m_series.XValueType == ChartValueType.Auto)
                {
                    m_series.XValueType = ChartValueType.DateTime;
                }
            }
            else
            {
                x = Convert.ToDouble(xValue, CultureInfo.InvariantCulture);
            }
            var y = new double[Math.Max(1, yValue?.Length ?? 0)];
            for (var i = 0; i < (yValue?.Length ?? 0); i++)
            {
                y[i] = yValue[i] is DateTime dy ? dy.ToOADate() : Convert.ToDouble(yValue[i], CultureInfo.InvariantCulture);
            }
            Add(new DataPoint(x, y));
            return Count - 1;
        }
    }

    public class DataPoint : ChartElement
    {
        private double m_dblX;
        private double[] m_dblY;
        private Color m_clr = Color.Empty;
        private Color m_clrMarker = Color.Empty;
        private Color m_clrMarkerBorder = Color.Empty;

        internal DataPoint(double x, double[] y)
        {
            m_dblX = x;
            m_dblY = y;
        }

        public double XValue { get => m_dblX; set => Set(ref m_dblX, value); }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double[] YValues { get => m_dblY; set => Set(ref m_dblY, value); }

        /// <summary>
        /// Colour of this point (the line or area segment ending at it); empty means the series'.
        /// </summary>
        public Color Color { get => m_clr; set => Set(ref m_clr, value); }
        public Color MarkerColor { get => m_clrMarker; set => Set(ref m_clrMarker, value); }
        public Color MarkerBorderColor { get => m_clrMarkerBorder; set => Set(ref m_clrMarkerBorder, value); }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{X={0}, Y={1}}}", m_dblX, string.Join(", ", m_dblY));
        }
    }

    public class ElementPosition : ChartElement
    {
        private bool m_bAuto = true;

        /// <summary>
        /// Only automatic placement is done: the element is placed by its docking.
        /// </summary>
        public bool Auto { get => m_bAuto; set => Set(ref m_bAuto, value); }
    }

    public class Legend : ChartNamedElement
    {
        private bool m_bEnabled = true;
        private Color m_clrBack = Color.Empty;
        private Color m_clrBorder = Color.Empty;
        private Color m_clrFore = Color.Black;
        private bool m_bDockedInside = true;
        private Docking m_docking = Docking.Right;

        public Legend()
        {
            Position = Own(new ElementPosition());
        }

        public Legend(string name) : this()
        {
            Name = name;
        }

        public bool Enabled { get => m_bEnabled; set => Set(ref m_bEnabled, value); }
        public Color BackColor { get => m_clrBack; set => Set(ref m_clrBack, value); }
        public Color BorderColor { get => m_clrBorder; set => Set(ref m_clrBorder, value); }
        public Color ForeColor { get => m_clrFore; set => Set(ref m_clrFore, value); }

        /// <summary>
        /// Applies to a legend docked to a chart area; legends here dock to the chart's edge, so
        /// this is kept but changes nothing drawn.
        /// </summary>
        public bool IsDockedInsideChartArea { get => m_bDockedInside; set => Set(ref m_bDockedInside, value); }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ElementPosition Position { get; }

        public Docking Docking { get => m_docking; set => Set(ref m_docking, value); }
    }

    public class Title : ChartNamedElement
    {
        private string m_strText = string.Empty;

        /// <summary>
        /// Drawn centred above the chart areas; an empty title takes no room.
        /// </summary>
        public string Text { get => m_strText; set => Set(ref m_strText, value ?? string.Empty); }
    }
}
