// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException as soon as a ChartArea or Series is added). Enumerations, event
// arguments, hit-test results and the paint-time graphics wrapper used by the project.

using System;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Point,
        FastLine,
        Column,
        Line,
        Area,
        ErrorBar
    }

    public enum MarkerStyle
    {
        None,
        Square,
        Circle
    }

    public enum ChartDashStyle
    {
        NotSet,
        Dash,
        DashDot,
        Solid
    }

    public enum GradientStyle
    {
        None,
        TopBottom
    }

    public enum IntervalAutoMode
    {
        FixedCount,
        VariableCount
    }

    [Flags]
    public enum LabelAutoFitStyles
    {
        None = 0,
        DecreaseFont = 2
    }

    [Flags]
    public enum LabelAlignmentStyles
    {
        Top = 1
    }

    public enum LabelOutsidePlotAreaStyle
    {
        Yes,
        No,
        Partial
    }

    public enum Docking
    {
        Top,
        Right,
        Bottom,
        Left
    }

    public enum ChartImageFormat
    {
        Png,
        Emf
    }

    public enum SerializationFormat
    {
        Xml,
        Binary
    }

    [Flags]
    public enum SerializationContents
    {
        Default = 1,
        Data = 2,
        Appearance = 4,
        All = Default | Data | Appearance
    }

    public enum AxisName
    {
        X,
        Y,
        Y2
    }

    public enum AxisType
    {
        Primary,
        Secondary
    }

    public enum AxisEnabled
    {
        Auto,
        True,
        False
    }

    public enum ChartValueType
    {
        Auto,
        Double,
        DateTime
    }

    public enum DateTimeIntervalType
    {
        Auto
    }

    public enum ChartElementType
    {
        Nothing,
        PlottingArea,
        AxisLabels,
        DataPoint,
        Annotation
    }

    /// <summary>
    /// What lies under a pixel of the last drawn picture.
    /// </summary>
    public class HitTestResult
    {
        public ChartElementType ChartElementType { get; internal set; } = ChartElementType.Nothing;
        public Series Series { get; internal set; }
        public int PointIndex { get; internal set; } = -1;
        public Axis Axis { get; internal set; }
        public object Object { get; internal set; }
    }

    /// <summary>
    /// Raised after the user zoomed an axis or reset its zoom.
    /// </summary>
    public class ViewEventArgs : EventArgs
    {
        internal ViewEventArgs(Axis axis)
        {
            Axis = axis;
        }

        public Axis Axis { get; }
    }

    public class ChartPaintEventArgs : EventArgs
    {
        internal ChartPaintEventArgs(ChartGraphics cg)
        {
            ChartGraphics = cg;
        }

        public ChartGraphics ChartGraphics { get; }
    }

    /// <summary>
    /// The graphics a picture is being drawn on, with conversions between axis values, relative
    /// coordinates (percent of the picture) and pixels.
    /// </summary>
    public class ChartGraphics
    {
        private readonly Chart m_chart;

        internal ChartGraphics(Chart chart, Graphics g)
        {
            m_chart = chart;
            Graphics = g;
        }

        public Graphics Graphics { get; }

        /// <summary>
        /// Position of an axis value in percent of the picture's width (X) or height (Y).
        /// </summary>
        public double GetPositionFromAxis(string chartAreaName, AxisName axis, double axisValue)
        {
            var area = m_chart.ChartAreas[chartAreaName];
            var ax = axis == AxisName.X ? area.AxisX : axis == AxisName.Y ? area.AxisY : area.AxisY2;
            var pixel = ax.ValueToPixel(axisValue);
            var length = axis == AxisName.X ? m_chart.RenderSize.Width : m_chart.RenderSize.Height;
            return length > 0 ? 100.0 * pixel / length : 0;
        }

        public PointF GetAbsolutePoint(PointF point)
        {
            return new PointF(point.X * m_chart.RenderSize.Width / 100f, point.Y * m_chart.RenderSize.Height / 100f);
        }
    }
}
