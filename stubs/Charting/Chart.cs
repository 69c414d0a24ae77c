// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException as soon as a ChartArea or Series is added). The Chart control: its
// element collections and settings, the user's cursor, selection and zoom, HitTest on the last
// drawn picture, and SaveImage (PNG, or EMF holding the same picture as a bitmap). The drawing
// itself is in ChartPaint.cs.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public partial class Chart : Control, ISupportInitialize
    {
        private Color m_clrBackSecondary = Color.Empty;
        private GradientStyle m_gradient = GradientStyle.None;
        private Color m_clrBorderline = Color.White;
        private int m_nBorderlineWidth = 1;
        private ChartDashStyle m_dashBorderline = ChartDashStyle.NotSet;
        private bool m_bPainting;
        private bool m_bRepaintPending;
        private ChartArea m_areaSelecting;

        /// <summary>
        /// Size of the picture being (or last) drawn; relative coordinates are percent of it.
        /// </summary>
        internal SizeF RenderSize { get; private set; }

        public Chart()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
            Legends = new LegendCollection(this);
            Titles = new TitleCollection(this);
            Annotations = new AnnotationCollection(this);
            Serializer = new ChartSerializer(this);
            BackColor = Color.White;
        }

        protected override Size DefaultSize => new Size(300, 300);

        public ChartAreaCollection ChartAreas { get; }
        public SeriesCollection Series { get; }
        public LegendCollection Legends { get; }
        public TitleCollection Titles { get; }
        public AnnotationCollection Annotations { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChartSerializer Serializer { get; }

        public Color BackSecondaryColor
        {
            get => m_clrBackSecondary;
            set { m_clrBackSecondary = value; RequestRepaint(); }
        }

        public GradientStyle BackGradientStyle
        {
            get => m_gradient;
            set { m_gradient = value; RequestRepaint(); }
        }

        public Color BorderlineColor
        {
            get => m_clrBorderline;
            set { m_clrBorderline = value; RequestRepaint(); }
        }

        public int BorderlineWidth
        {
            get => m_nBorderlineWidth;
            set { m_nBorderlineWidth = value; RequestRepaint(); }
        }

        /// <summary>
        /// NotSet (the default) draws no border line.
        /// </summary>
        public ChartDashStyle BorderlineDashStyle
        {
            get => m_dashBorderline;
            set { m_dashBorderline = value; RequestRepaint(); }
        }

        /// <summary>
        /// Raised after the user zoomed an axis by selecting a range, or reset the zoom.
        /// </summary>
        public event EventHandler<ViewEventArgs> AxisViewChanged;

        /// <summary>
        /// Raised once a picture (on screen or for SaveImage) has been drawn, to draw on top of it.
        /// </summary>
        public event EventHandler<ChartPaintEventArgs> PostPaint;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            RequestRepaint();
        }

        /// <summary>
        /// Forgets the automatic axis ranges and any zoom, so the next picture works them out anew.
        /// </summary>
        public void ResetAutoValues()
        {
            foreach (var area in ChartAreas)
            {
                foreach (var axis in new[] { area.AxisX, area.AxisY, area.AxisY2 })
                {
                    axis.m_dblCalcMin = double.NaN;
                    axis.m_dblCalcMax = double.NaN;
                    axis.m_dblCalcInterval = double.NaN;
                    axis.ScaleView.ZoomReset();
                }
            }
            RequestRepaint();
        }

        /// <summary>
        /// Changes made while a picture is being drawn (e.g. by PostPaint handlers) show in the
        /// next one, so a handler that changes the chart does not repaint it endlessly.
        /// </summary>
        internal void RequestRepaint()
        {
            if (m_bPainting || m_bRepaintPending)
            {
                return;
            }
            m_bRepaintPending = true;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            m_bRepaintPending = false;
            PaintChart(e.Graphics, ClientRectangle);
            base.OnPaint(e);
        }

        /// <summary>
        /// The element under a pixel of the last drawn picture: an annotation, a data point (of
        /// the series drawn last first), axis labels, the plotting area, or nothing.
        /// </summary>
        public HitTestResult HitTest(int x, int y)
        {
            var result = new HitTestResult();
            var pt = new PointF(x, y);
            for (var i = Annotations.Count - 1; i >= 0; i--)
            {
                if (Annotations[i].Visible && Annotations[i].m_rcDrawn.Contains(pt))
                {
                    result.ChartElementType = ChartElementType.Annotation;
                    result.Object = Annotations[i];
                    return result;
                }
            }
            for (var i = Series.Count - 1; i >= 0; i--)
            {
                var index = HitSeries(Series[i], pt);
                if (index >= 0)
                {
                    result.ChartElementType = ChartElementType.DataPoint;
                    result.Series = Series[i];
                    result.PointIndex = index;
                    result.Object = Series[i].Points[index];
                    return result;
                }
            }
            foreach (var area in ChartAreas)
            {
                foreach (var axis in new[] { area.AxisX, area.AxisY, area.AxisY2 })
                {
                    if (axis.m_bShown && axis.m_rcLabels.Contains(pt))
                    {
                        result.ChartElementType = ChartElementType.AxisLabels;
                        result.Axis = axis;
                        result.Object = axis;
                        return result;
                    }
                }
            }
            foreach (var area in ChartAreas)
            {
                if (area.m_rcPlot.Contains(pt))
                {
                    result.ChartElementType = ChartElementType.PlottingArea;
                    result.Object = area;
                    return result;
                }
            }
            return result;
        }

        public void SaveImage(string imageFileName, ChartImageFormat format)
        {
            using (var stream = File.Create(imageFileName))
            {
                SaveImage(stream, format);
            }
        }

        /// <summary>
        /// Draws the chart at its size, as on screen, and writes it as PNG or EMF. GDI+ under Mono
        /// cannot record metafiles, so the EMF holds the picture as one device-independent bitmap.
        /// </summary>
        public void SaveImage(Stream imageStream, ChartImageFormat format)
        {
            using (var bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height), PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    PaintChart(g, new Rectangle(0, 0, bmp.Width, bmp.Height));
                }
                if (format == ChartImageFormat.Emf)
                {
                    WriteEmf(imageStream, bmp);
                }
                else
                {
                    bmp.Save(imageStream, ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Writes an EMF of three records: header, one StretchDIBits with the picture as a 24-bit
        /// bottom-up bitmap (transparent parts laid on white), and end of file. 96 dpi is assumed.
        /// </summary>
        private static void WriteEmf(Stream stream, Bitmap bmp)
        {
            int w = bmp.Width, h = bmp.Height;
            var nStride = (w * 3 + 3) & ~3;
            var nBits = nStride * h;
            const int nHeader = 88, nEof = 20;
            var nStretch = 80 + 40 + nBits;
            var bw = new BinaryWriter(stream);

            // EMR_HEADER: bounds in pixels, frame in 0.01 mm, reference device 1920 x 1080 px.
            bw.Write(1);
            bw.Write(nHeader);
            foreach (var n in new[] { 0, 0, w - 1, h - 1, 0, 0, (w - 1) * 2540 / 96, (h - 1) * 2540 / 96 })
            {
                bw.Write(n);
            }
            bw.Write(0x464D4520);
            bw.Write(0x10000);
            bw.Write(nHeader + nStretch + nEof);
            bw.Write(3);
            bw.Write((short)1);
            bw.Write((short)0);
            foreach (var n in new[] { 0, 0, 0, 1920, 1080, 508, 286 })
            {
                bw.Write(n);
            }

            // EMR_STRETCHDIBITS, copying the whole bitmap (SRCCOPY) to the whole frame.
            bw.Write(81);
            bw.Write(nStretch);
            foreach (var n in new[] { 0, 0, w - 1, h - 1, 0, 0, 0, 0, w, h, 80, 40, 120, nBits, 0, 0x00CC0020, w, h })
            {
                bw.Write(n);
            }
            // BITMAPINFOHEADER: 24 bits, uncompressed, 3780 px/m.
            foreach (var n in new[] { 40, w, h })
            {
                bw.Write(n);
            }
            bw.Write((short)1);
            bw.Write((short)24);
            foreach (var n in new[] { 0, nBits, 3780, 3780, 0, 0 })
            {
                bw.Write(n);
            }
            var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[data.Stride];
                var line = new byte[nStride];
                for (var y = h - 1; y >= 0; y--)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (var x = 0; x < w; x++)
                    {
                        var a = row[4 * x + 3];
                        for (var c = 0; c < 3; c++)
                        {
                            line[3 * x + c] = (byte)((row[4 * x + c] * a + 255 * (255 - a)) / 255);
                        }
                    }
                    bw.Write(line);
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }

            // EMR_EOF without palette entries.
            foreach (var n in new[] { 14, nEof, 0, 16, nEof })
            {
                bw.Write(n);
            }
            bw.Flush();
        }

        #region Cursor, selection and zoom

        private static IEnumerable<(Cursor, Axis)> CursorAxes(ChartArea area)
        {
            yield return (area.CursorX, area.AxisX);
            yield return (area.CursorY, area.AxisY);
        }

        private static float Along(Axis axis, Point pt) => axis.IsVertical ? pt.Y : pt.X;

        /// <summary>
        /// A left click on a zoom-reset button resets that axis; in a plotting area it places the
        /// cursors and starts a selection.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                StartCursor(e.Location);
            }
            base.OnMouseDown(e);
        }

        private void StartCursor(Point pt)
        {
            foreach (var area in ChartAreas)
            {
                foreach (var axis in new[] { area.AxisX, area.AxisY })
                {
                    if (axis.ScaleView.IsZoomed && axis.m_rcZoomReset.Contains(pt))
                    {
                        axis.ScaleView.ZoomReset();
                        AxisViewChanged?.Invoke(this, new ViewEventArgs(axis));
                        return;
                    }
                }
            }
            foreach (var area in ChartAreas)
            {
                if (!area.m_rcPlot.Contains(pt))
                {
                    continue;
                }
                foreach (var (cursor, axis) in CursorAxes(area))
                {
                    var value = axis.PixelToValue(Along(axis, pt));
                    if (cursor.IsUserEnabled)
                    {
                        cursor.m_dblPosition = cursor.Snap(value);
                    }
                    if (cursor.IsUserSelectionEnabled)
                    {
                        cursor.m_dblSelectionStart = value;
                        cursor.m_dblSelectionEnd = value;
                        m_areaSelecting = area;
                    }
                }
                RequestRepaint();
                return;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_areaSelecting != null && e.Button == MouseButtons.Left)
            {
                foreach (var (cursor, axis) in CursorAxes(m_areaSelecting))
                {
                    var value = Math.Max(axis.ViewMin, Math.Min(axis.ViewMax, axis.PixelToValue(Along(axis, e.Location))));
                    if (cursor.IsUserEnabled)
                    {
                        cursor.m_dblPosition = cursor.Snap(value);
                    }
                    if (cursor.IsUserSelectionEnabled)
                    {
                        cursor.m_dblSelectionEnd = value;
                    }
                }
                RequestRepaint();
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// A selection at least 5 pixels long zooms its axis when the axis is zoomable.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (m_areaSelecting != null && e.Button == MouseButtons.Left)
            {
                var area = m_areaSelecting;
                m_areaSelecting = null;
                foreach (var (cursor, axis) in CursorAxes(area))
                {
                    double a = cursor.m_dblSelectionStart, b = cursor.m_dblSelectionEnd;
                    cursor.m_dblSelectionStart = double.NaN;
                    cursor.m_dblSelectionEnd = double.NaN;
                    if (!double.IsNaN(a) && !double.IsNaN(b) && axis.ScaleView.Zoomable && Math.Abs(axis.ValueToPixel(a) - axis.ValueToPixel(b)) >= 5)
                    {
                        axis.ScaleView.Zoom(a, b);
                        AxisViewChanged?.Invoke(this, new ViewEventArgs(axis));
                    }
                }
                RequestRepaint();
            }
            base.OnMouseUp(e);
        }

        #endregion
    }
}
