// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException as soon as a ChartArea or Series is added). Annotations: text placed in
// percent of the chart or anchored to a data point, and vertical or horizontal lines at axis
// values.

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public abstract class Annotation : ChartNamedElement
    {
        private double m_dblX = double.NaN;
        private double m_dblY = double.NaN;
        private double m_dblAnchorX = double.NaN;
        private Axis m_axisX;
        private Axis m_axisY;
        private bool m_bSizeRelative = true;
        private string m_strClipArea = string.Empty;
        private Color m_clrLine = Color.Black;
        private int m_nLineWidth = 1;
        private ChartDashStyle m_dashLine = ChartDashStyle.Solid;
        private bool m_bVisible = true;
        private Color m_clrFore = Color.Black;
        private Font m_font = s_fontDefault;
        private ContentAlignment m_anchorAlignment = ContentAlignment.BottomCenter;
        private DataPoint m_anchorPoint;

        /// <summary>
        /// Where the last picture drew the annotation, for HitTest.
        /// </summary>
        internal RectangleF m_rcDrawn;

        protected Annotation()
        {
            SmartLabelStyle = Own(new SmartLabelStyle());
        }

        /// <summary>
        /// Position: an axis value when AxisX (AxisY) is set, otherwise percent of the chart.
        /// </summary>
        public virtual double X { get => m_dblX; set => Set(ref m_dblX, value); }
        public virtual double Y { get => m_dblY; set => Set(ref m_dblY, value); }

        /// <summary>
        /// Used instead of X when set (not NaN).
        /// </summary>
        public virtual double AnchorX { get => m_dblAnchorX; set => Set(ref m_dblAnchorX, value); }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Axis AxisX { get => m_axisX; set => Set(ref m_axisX, value); }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Axis AxisY { get => m_axisY; set => Set(ref m_axisY, value); }

        /// <summary>
        /// Concerns the annotation's size, which is always worked out from its content here.
        /// </summary>
        public virtual bool IsSizeAlwaysRelative { get => m_bSizeRelative; set => Set(ref m_bSizeRelative, value); }

        /// <summary>
        /// Name of the chart area whose plotting area clips the annotation; empty means no clip.
        /// </summary>
        public virtual string ClipToChartArea { get => m_strClipArea; set => Set(ref m_strClipArea, value ?? string.Empty); }
        public virtual Color LineColor { get => m_clrLine; set => Set(ref m_clrLine, value); }
        public virtual int LineWidth { get => m_nLineWidth; set => Set(ref m_nLineWidth, value); }
        public virtual ChartDashStyle LineDashStyle { get => m_dashLine; set => Set(ref m_dashLine, value); }
        public virtual bool Visible { get => m_bVisible; set => Set(ref m_bVisible, value); }
        public virtual Color ForeColor { get => m_clrFore; set => Set(ref m_clrFore, value); }
        public virtual Font Font { get => m_font; set => Set(ref m_font, value); }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SmartLabelStyle SmartLabelStyle { get; }

        /// <summary>
        /// The point of the annotation that sits on its anchor: BottomCenter puts it above the
        /// anchor, MiddleRight to its left.
        /// </summary>
        public virtual ContentAlignment AnchorAlignment { get => m_anchorAlignment; set => Set(ref m_anchorAlignment, value); }

        /// <summary>
        /// Used while X and Y are NaN: the annotation follows this point.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual DataPoint AnchorDataPoint { get => m_anchorPoint; set => Set(ref m_anchorPoint, value); }

        internal abstract void Paint(Chart chart, Graphics g);

        internal float PixelX(Chart chart, double value)
        {
            return m_axisX != null ? m_axisX.ValueToPixel(value) : (float)((double.IsNaN(value) ? 0 : value) * chart.RenderSize.Width / 100);
        }

        internal float PixelY(Chart chart, double value)
        {
            return m_axisY != null ? m_axisY.ValueToPixel(value) : (float)((double.IsNaN(value) ? 0 : value) * chart.RenderSize.Height / 100);
        }

        /// <summary>
        /// The plotting area the annotation belongs to (its clip area, else its axes' area), or the
        /// whole picture.
        /// </summary>
        internal RectangleF PlotRect(Chart chart)
        {
            var area = chart.ChartAreas.FindByName(m_strClipArea) ?? m_axisX?.Area ?? m_axisY?.Area;
            return area?.m_rcPlot ?? new RectangleF(PointF.Empty, chart.RenderSize);
        }

        internal void Clip(Chart chart, Graphics g)
        {
            if (chart.ChartAreas.FindByName(m_strClipArea) is ChartArea area)
            {
                g.SetClip(area.m_rcPlot);
            }
        }

        internal Pen CreatePen()
        {
            return new Pen(m_clrLine, Math.Max(1, m_nLineWidth)) { DashStyle = Chart.ToDashStyle(m_dashLine) };
        }
    }

    public class TextAnnotation : Annotation
    {
        private string m_strText = string.Empty;

        public virtual string Text { get => m_strText; set => Set(ref m_strText, value ?? string.Empty); }

        internal override void Paint(Chart chart, Graphics g)
        {
            m_rcDrawn = RectangleF.Empty;
            if (string.IsNullOrEmpty(m_strText))
            {
                return;
            }
            var size = g.MeasureString(m_strText, Font);
            PointF pt;
            if (AnchorDataPoint != null && double.IsNaN(X) && double.IsNaN(Y))
            {
                if (!chart.TryGetPixel(AnchorDataPoint, out var anchor))
                {
                    return;
                }
                var a = (int)AnchorAlignment;
                const int nRight = (int)(ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight);
                const int nCenter = (int)(ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter);
                const int nBottom = (int)(ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight);
                const int nMiddle = (int)(ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight);
                var x = anchor.X - ((a & nRight) != 0 ? size.Width : (a & nCenter) != 0 ? size.Width / 2 : 0);
                var y = anchor.Y - ((a & nBottom) != 0 ? size.Height : (a & nMiddle) != 0 ? size.Height / 2 : 0);
                pt = new PointF(x, y);
            }
            else
            {
                pt = new PointF(PixelX(chart, X), PixelY(chart, Y));
            }
            m_rcDrawn = new RectangleF(pt, size);
            var state = g.Save();
            Clip(chart, g);
            using (var brush = new SolidBrush(ForeColor))
            {
                g.DrawString(m_strText, Font, brush, pt);
            }
            g.Restore(state);
        }
    }

    public abstract class LineAnnotation : Annotation
    {
        private bool m_bInfinitive;

        /// <summary>
        /// The line crosses the whole plotting area. Lines here are always drawn that way.
        /// </summary>
        public virtual bool IsInfinitive { get => m_bInfinitive; set => Set(ref m_bInfinitive, value); }
    }

    /// <summary>
    /// A vertical line at AnchorX (or X) across the plotting area; nothing is drawn when the
    /// value lies outside the visible range.
    /// </summary>
    public class VerticalLineAnnotation : LineAnnotation
    {
        internal override void Paint(Chart chart, Graphics g)
        {
            var rc = PlotRect(chart);
            var x = PixelX(chart, double.IsNaN(AnchorX) ? X : AnchorX);
            m_rcDrawn = RectangleF.Empty;
            if (float.IsNaN(x) || x < rc.Left || x > rc.Right)
            {
                return;
            }
            using (var pen = CreatePen())
            {
                g.DrawLine(pen, x, rc.Top, x, rc.Bottom);
            }
        }
    }

    /// <summary>
    /// A horizontal line at Y across the plotting area; nothing is drawn when the value lies
    /// outside the visible range.
    /// </summary>
    public class HorizontalLineAnnotation : LineAnnotation
    {
        internal override void Paint(Chart chart, Graphics g)
        {
            var rc = PlotRect(chart);
            var y = PixelY(chart, Y);
            m_rcDrawn = RectangleF.Empty;
            if (float.IsNaN(y) || y < rc.Top || y > rc.Bottom)
            {
                return;
            }
            using (var pen = CreatePen())
            {
                g.DrawLine(pen, rc.Left, y, rc.Right, y);
            }
        }
    }
}
