/*
 * Marks the library spectrum's points of interest on the chart. Execute chooses the library
 * spectrum in the same way as the other overlays and passes its points of interest to the chart
 * through SetPointsOfInterest. DrawPointsOfInterest draws such a list with a ChartGraphics
 * supplied by the caller. Each point gets a small gray label near the top of the visible Y range,
 * moved down when it would overlap the previous label. When the X axis is not zoomed, a faint
 * leader line also runs from the label toward a height found by GetMaximumYValue.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Analysis.LibraryAnalysis;
using WelnoRio.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoRio.UI.Charts
{
    public class PointsOfInterestDataVisualizationOverlay : SpectralDataVisualizationOverlay
    {
        public ChartGraphics ChartGraphics { get; set; }


        public PointsOfInterestDataVisualizationOverlay(RamanSpectrumChart chart, Analyte analyte, int selected, int displayed, double concentration)
        {
            this.SpectrumChart = chart;
            this.CurrentAnalyte = analyte;
            this.SelectedAnalyte = selected;
            this.DisplaySpectrum = displayed;
            this.Concentration = concentration;
        }

        public override bool Execute(Sequence seq)
        {

            if (!Enabled)
            { return false; }

            List<CompressedSpectrum> spectra;

            if (CurrentAnalyte is MultiAnalyte)
            {
                var ma = CurrentAnalyte as MultiAnalyte;
                spectra = ma.AnalyteList[SelectedAnalyte].Spectra;
            }
            else
            {
                spectra = CurrentAnalyte?.Spectra;
            }


            if (spectra == null || spectra.Count == 0 || seq.Count == 0)
            {
                this.SpectrumChart.ShowReferenceSpectrum(false);
                return false;
            }

            // Each closest-spectrum lookup is based only on the Concentration given to the
            // constructor.
            var CompSpectrum = spectra.ClosestSpectrumByConcentration(Concentration);

            if (CompSpectrum == null)
            {
                return false;
            }

            var pois = CompSpectrum.GetPointsOfInterest();

            SpectrumChart.SetPointsOfInterest(pois);

            return true;
        }

        /// <summary>
        /// This method draws a collection of POIs (x-values) on the chart attached to it, using the supplied ChartGraphics
        /// to know where and how to draw the POIs.
        /// </summary>
        public void DrawPointsOfInterest(ChartGraphics cg, List<double> PointsOfInterest)
        {
            string primarySeriesName = SpectrumChart.m_strDefaultSeriesName;
            // The chart counts as zoomed when either end of the X view differs from the axis
            // limits, and leader lines are drawn only when it is not zoomed.
            bool zoomedIn = SpectrumChart.ChartAreas[0].AxisX.ScaleView.ViewMinimum != SpectrumChart.ChartAreas[0].AxisX.Minimum || SpectrumChart.ChartAreas[0].AxisX.ScaleView.ViewMaximum != SpectrumChart.ChartAreas[0].AxisX.Maximum;
            var color = Color.Gray;
            var labelFont = new Font("Arial", 7, FontStyle.Italic);
            var _sf = new StringFormat() { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center };

            var DrawnRectangles = new List<RectangleF>();

            foreach (var pt in PointsOfInterest)
            {
                var return_y = GetMaximumYValue(pt, primarySeriesName);

                // GetPositionFromAxis gives chart-relative coordinates, which GetAbsolutePoint
                // turns into pixels. X is the point's wavenumber, and Y is the top of the visible
                // Y range.
                PointF y_pt = new PointF((float)cg.GetPositionFromAxis(SpectrumChart.ChartAreas[0].Name, AxisName.X, pt), (float)cg.GetPositionFromAxis(SpectrumChart.ChartAreas[0].Name, AxisName.Y, SpectrumChart.ChartAreas[0].AxisY.ScaleView.ViewMaximum));
                y_pt = cg.GetAbsolutePoint(y_pt);

                var textToDraw = string.Format("{0}", pt);
                var sizeTextToDraw = cg.Graphics.MeasureString(textToDraw, labelFont);
                var leftPadding = 0;
                // The label box is centered horizontally on the point and starts one text height
                // below the top of the plot.
                var rectangletodraw = new RectangleF(y_pt.X - sizeTextToDraw.Width / 2 - leftPadding,
                    y_pt.Y + sizeTextToDraw.Height,
                    sizeTextToDraw.Width,
                    sizeTextToDraw.Height);

                if (DrawnRectangles.Count > 0)
                {
                    // The box is checked only against the most recently drawn label, and moves
                    // down 10 px per step until the two no longer intersect. y_pt moves with it,
                    // so the leader line starts under the moved label.
                    while (!RectangleF.Intersect(rectangletodraw, DrawnRectangles.Last()).IsEmpty)
                    {
                        rectangletodraw.Y += 10;
                        y_pt.Y += 10;
                    }
                }
                DrawnRectangles.Add(rectangletodraw);
                cg.Graphics.DrawString(textToDraw, labelFont, new SolidBrush(color), rectangletodraw, _sf);

                if (!zoomedIn)
                {
                    int padding = 20;
                    var new_max_pt = PointF.Empty;
                    new_max_pt.X = (float)cg.GetPositionFromAxis(SpectrumChart.ChartAreas[0].Name, AxisName.X, pt);
                    // The leader target is the pixel at the highest nearby Y value, then lifted 20
                    // px so the line stops above the trace.
                    new_max_pt.Y = (float)cg.GetPositionFromAxis(SpectrumChart.ChartAreas[0].Name, AxisName.Y, return_y);
                    new_max_pt = cg.GetAbsolutePoint(new_max_pt);
                    new_max_pt.Y -= padding;

                    // This is the pixel distance from the label anchor to the target. The line is
                    // drawn only when it exceeds 40 px, so very short stubs next to the label are
                    // skipped.
                    var diff_y = Math.Sqrt((y_pt.X - new_max_pt.X) * (y_pt.X - new_max_pt.X) + (y_pt.Y - new_max_pt.Y) * (y_pt.Y - new_max_pt.Y));

                    if (diff_y > 30 + 10)
                    {
                        // The line starts under the label, offset by one text height plus the
                        // padding, and is drawn in the label color at alpha 64.
                        cg.Graphics.DrawLine(new Pen(Color.FromArgb(64, color.R, color.G, color.B), 1),
                            new PointF(y_pt.X, y_pt.Y + sizeTextToDraw.Height + padding),
                            new_max_pt);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest Y value near wavenumber wn. It takes three neighboring points from
        /// the named series plus one point from the reference overlay series. A 0 is always part of
        /// the maximum, so the result is never below 0.
        /// </summary>
        double GetMaximumYValue(double wn, string SeriesName)
        {
            var ind = 0;
            var last_ind = SpectrumChart.Series[SeriesName].Points.Count - 1;
            // The loop ends with ind one past the first point whose X is at least wn, and ind is
            // capped at last_ind. With X values 100..104 and wn 100.5, it stops at ind 2.
            do
            {
                ind += 1;
            } while (SpectrumChart.Series[SeriesName].Points[ind - 1].XValue < wn && ind < last_ind);

            var ind2 = 0;
            double YValue2 = 0;
            var displaylist = SpectrumChart.ReferenceOverlaySeries;

            if (displaylist != null && displaylist.Points.Count > 0)
            { 
                var last_ind2 = displaylist.Points.Count - 1;
                // The same scan runs on the reference overlay. Its Y is read at ind2 itself, one
                // past the first point at or beyond wn.
                do
                {
                    ind2 += 1;
                } while (displaylist.Points[ind2 - 1].XValue < wn && ind2 < last_ind2);

                YValue2 = displaylist.Points[ind2].YValues[0];
            }

            var YValues = new List<double>();
            YValues.Add(YValue2);

            if (ind == 0)
            {
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind].YValues[0]);
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind + 1].YValues[0]);
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind + 2].YValues[0]);
            }
            else if (ind == last_ind)
            {
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind - 2].YValues[0]);
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind - 1].YValues[0]);
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind].YValues[0]);
            }
            else
            {
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind - 1].YValues[0]);
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind].YValues[0]);
                YValues.Add(SpectrumChart.Series[SeriesName].Points[ind + 1].YValues[0]);
            }
            return YValues.Max();
        }
    }
}
