/*
 * Tests of the spectrum chart control hosted in a Windows Forms form. They cover drawing data,
 * background and reference series and saving them as images, opening the axis scale dialog on a
 * double click, adding and removing overlay series, and drawing an analyte's reference and points
 * of interest. MakeChart gives every test the same set-up. PixelOf turns chart coordinates into
 * screen pixels through HitTest, so colour and hit checks land on known points. Forms are shown
 * and events pumped before images are taken or hits tested, so the chart is laid out and painted
 * first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using WelnoRio.Analysis.Analytes;
using WelnoRio.Base;
using WelnoRio.UI.Charts;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// WelnoRio.UI.Charts: the spectrum chart on the Charting stand-in, in a form under Xvfb.
    /// </summary>
    public class ChartTests
    {
        /// <summary>
        /// A chart set up as the main window does: one chart area and legend, Initialize, the
        /// wavenumber range, then the ORC series (raw, processed, bkg).
        /// </summary>
        internal static RamanSpectrumChart MakeChart(Form form)
        {
            // An empty Wavenumbers list is set at construction. The chart area and legend are
            // added before Initialize, and the legend is disabled.
            var chart = new RamanSpectrumChart { Dock = DockStyle.Fill, Wavenumbers = new List<double>() };
            chart.ChartAreas.Add(new ChartArea { Name = "ChartArea1" });
            chart.Legends.Add(new Legend("Legend1") { Enabled = false });
            form.Controls.Add(chart);
            chart.Initialize(BaseTests.NewScratchFolder());
            // The fixed X range of 400..1600 is what PixelOf and the hit tests later map against.
            chart.SetChartRange(400, 1600);
            chart.SetupSpectraForORC();
            return chart;
        }

        /// <summary>
        /// The on-screen pixel of (wavenumber, value), from the plotting area HitTest reports.
        /// </summary>
        private static Point PixelOf(RamanSpectrumChart chart, double wn, double value)
        {
            // Scans every column along the middle row for the plotting area; the first and last
            // hits are its left and right pixel edges, x0 and x1.
            var hits = Enumerable.Range(0, chart.Width).Where(x => chart.HitTest(x, chart.Height / 2).ChartElementType == ChartElementType.PlottingArea).ToList();
            int x0 = hits.First(), x1 = hits.Last();
            // Then scans every row of the middle column, keeping rows that hit anything except
            // empty space or axis labels, to find the top and bottom edges y0 and y1.
            var rows = Enumerable.Range(0, chart.Height).Where(y => chart.HitTest((x0 + x1) / 2, y).ChartElementType != ChartElementType.Nothing
                && chart.HitTest((x0 + x1) / 2, y).ChartElementType != ChartElementType.AxisLabels).ToList();
            var area = chart.ChartAreas[0];
            int y0 = rows.First(), y1 = rows.Last();
            // Linear map from axis values to pixels, with Y flipped because screen rows grow
            // downward. Worked example: an X axis of 400..1600 with x0 = 100 and x1 = 800 puts
            // wavenumber 1000 at 100 + 600 / 1200 * 700 = 450; a Y axis of 0..400 puts value 350
            // seven-eighths of the way up from y1.
            return new Point((int)(x0 + (wn - area.AxisX.Minimum) / (area.AxisX.Maximum - area.AxisX.Minimum) * (x1 - x0)),
                (int)(y1 - (value - area.AxisY.Minimum) / (area.AxisY.Maximum - area.AxisY.Minimum) * (y1 - y0)));
        }

        [Fact]
        public void Chart_ShowsDataBackgroundAndReference_AndSavesThemToPng()
        {
            var seq = AnalysisTests.PeakSequence((1000, 300));
            using (var form = new Form { Width = 900, Height = 600 })
            {
                var chart = MakeChart(form);
                form.Show();
                // The main series gets the peak spectrum, while background points are added
                // straight to the background series, flat at 20.
                chart.UpdateSeries(chart.DefaultSeriesName, seq.m_spectraData[0].m_sData, null, seq.m_nWavenumbers);
                foreach (var wn in seq.m_nWavenumbers)
                    chart.Series[chart.DefaultBackgroundSeriesName].Points.AddXY(wn, 20.0);
                chart.InitializeReferenceSpectrum();
                chart.SetReferenceSequence(AnalysisTests.PeakSequence((1200, 200)));
                chart.ShowReferenceSpectrum(true);
                // Y is fixed at 0..400 so the data, background and reference lie inside the plot
                // and PixelOf maps against known limits.
                chart.ChartAreas[0].AxisY.Minimum = 0;
                chart.ChartAreas[0].AxisY.Maximum = 400;
                // Lets the shown form lay out and paint before the image is saved and hits are
                // tested.
                Application.DoEvents();

                string strFile = Path.Combine(BaseTests.NewScratchFolder(), "chart.png");
                chart.SaveImage(strFile);
                using (var bmp = new Bitmap(strFile))
                {
                    Assert.Equal(chart.Width, bmp.Width);
                    var colours = Enumerable.Range(0, bmp.Width).SelectMany(x => Enumerable.Range(0, bmp.Height).Select(y => bmp.GetPixel(x, y))).ToList();
                    // The saved image must contain a strongly blue, a strongly red and a greenish
                    // pixel; the margins of 60 and 20 over the other channels rule out white,
                    // black and grey.
                    Assert.Contains(colours, c => c.B > c.R + 60 && c.B > c.G + 60);
                    Assert.Contains(colours, c => c.R > c.G + 60 && c.R > c.B + 60);
                    Assert.Contains(colours, c => c.G > c.R + 20 && c.G > c.B + 20);
                }
                // The printable image is rendered at the requested width of 1200, not at the
                // on-screen width.
                using (var printable = (Bitmap)chart.GetPrintableImage(1200, 600))
                {
                    Assert.Equal(1200, printable.Width);
                }
                // The pixel for wavenumber 1000 at value 350 must hit a data point of the main
                // series, which checks that the drawing and PixelOf agree.
                var peak = chart.HitTest(PixelOf(chart, 1000, 350).X, PixelOf(chart, 1000, 350).Y);
                Assert.Equal(ChartElementType.DataPoint, peak.ChartElementType);
                Assert.Equal(chart.DefaultSeriesName, peak.Series.Name);
                Assert.StartsWith("Wavenumber", chart.ChartAreas[0].AxisX.Title);
            }
        }

        [Fact]
        public void EnableDoubleClick_ThenADoubleClickOnAnAxis_OpensItsScaleDialogOnce()
        {
            using (var form = new Form { Width = 900, Height = 600 })
            {
                var chart = MakeChart(form);
                form.Show();
                Application.DoEvents();
                // The axis scale dialog is a private field read by reflection, so the test can
                // watch its visibility directly.
                var dialog = (Form)typeof(RamanSpectrumChart).GetField("m_dialogAxisScale", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chart);
                int nShown = 0;
                // Each time the dialog becomes visible it is counted, and Cancel is queued with
                // BeginInvoke; it then runs inside the dialog's modal loop and closes it, letting
                // the double click below return.
                dialog.VisibleChanged += (s, e) =>
                {
                    if (dialog.Visible)
                    {
                        nShown++;
                        dialog.BeginInvoke((Action)(() => dialog.DialogResult = DialogResult.Cancel));
                    }
                };
                // Searches down the middle column for the first pixel whose hit is the X axis
                // labels of the first chart area.
                var label = Enumerable.Range(0, chart.Height).Select(y => new Point(chart.Width / 2, y)).First(p =>
                    chart.HitTest(p.X, p.Y) is var hit && hit.ChartElementType == ChartElementType.AxisLabels && hit.Axis == chart.ChartAreas[0].AxisX);

                chart.EnableDoubleClick = true;
                // OnMouseDoubleClick is protected, so it is invoked by reflection with a
                // left-button, two-click event at that pixel.
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(chart, new object[] { new MouseEventArgs(MouseButtons.Left, 2, label.X, label.Y, 0) });

                // Exactly one showing: a single double click must not open the dialog twice.
                Assert.Equal(1, nShown);
            }
        }

        [Fact]
        public void AddSequenceAndRemoveSeries_AndBaseSpectrumVisibility()
        {
            using (var form = new Form())
            {
                var chart = MakeChart(form);
                int nSeries = chart.Series.Count;

                // AddSequence adds one series whose name starts with the given name; RemoveSeries
                // with that name takes it away again, restoring the count.
                chart.AddSequence(AnalysisTests.PeakSequence((700, 100)), Color.White, "overlay");
                Assert.Equal(nSeries + 1, chart.Series.Count);
                Assert.Contains(chart.Series, s => s.Name.StartsWith("overlay"));

                chart.RemoveSeries("overlay");
                Assert.Equal(nSeries, chart.Series.Count);

                // Hiding and showing the base spectrum toggles the Enabled flag of the default
                // series rather than removing the series.
                chart.HideBaseSpectrum();
                Assert.False(chart.Series[chart.DefaultSeriesName].Enabled);
                chart.ShowBaseSpectrum();
                Assert.True(chart.Series[chart.DefaultSeriesName].Enabled);
            }
        }

        [Fact]
        public void Overlays_DrawTheAnalytesReferenceAndPointsOfInterest()
        {
            // The analyte comes from a file written by AnalysisTests. A reference spectrum with
            // concentration 600 and one point of interest at 1000 is added to it, and 600 is the
            // value passed to both overlays.
            var analyte = Analyte.Load(AnalysisTests.WriteAnalyteFile(BaseTests.NewScratchFolder()));
            var reference = new CompressedSpectrum(AnalysisTests.PeakSequence((1000, 100)));
            reference.Attributes["Concentration"] = "600";
            reference.Attributes["PointsOfInterest"] = "1000";
            analyte.Spectra.Add(reference);
            var seq = AnalysisTests.PeakSequence((1000, 300));
            using (var form = new Form())
            {
                var chart = MakeChart(form);
                chart.UpdateSeries(chart.DefaultSeriesName, seq.m_spectraData[0].m_sData, null, seq.m_nWavenumbers);

                // Each overlay must report success from Execute; the reference overlay series must
                // then be enabled, hold points, and be among the chart's series.
                Assert.True(new ReferenceSpectraDataVisualizationOverlay(chart, analyte, 0, 1, 600).Execute(seq));
                Assert.True(new PointsOfInterestDataVisualizationOverlay(chart, analyte, 0, 1, 600).Execute(seq));

                Assert.True(chart.ReferenceOverlaySeries.Enabled);
                Assert.True(chart.ReferenceOverlaySeries.Points.Count > 0);
                Assert.Contains(chart.Series, s => s == chart.ReferenceOverlaySeries);
            }
        }
    }
}
