/*
 * Defines the chart series used for spectral overlays. The base series adds bulk replacement of
 * points and of per-point colors to a chart Series. The reference series colors its points from an
 * HQI score and two thresholds, and dims points outside a wavenumber window. The interference
 * series is a hidden, translucent area series with a gray text annotation for its name.
 */
using WelnoRio.Base;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace WelnoRio.UI.Charts
{
    public class InterferenceSpectralDataVisualizationSeries : SpectralDataVisualizationSeries
    {
        public TextAnnotation DisplayNameAnnotation = new TextAnnotation();

        public InterferenceSpectralDataVisualizationSeries()
        {
            this.Name = "interference";
            this.Color = Color.FromArgb(64, Color.LightGreen);
            this.ChartType = SeriesChartType.Area;
            this.Enabled = false;

            DisplayNameAnnotation.Name = "interference";
            DisplayNameAnnotation.Text = "test";
            DisplayNameAnnotation.AnchorAlignment = ContentAlignment.MiddleRight;
            DisplayNameAnnotation.ForeColor = Color.Gray;
            DisplayNameAnnotation.Font = new Font("Arial", 8);
            DisplayNameAnnotation.Visible = true;
        }
    }
    public class ReferenceSpectralDataVisualizationSeries : SpectralDataVisualizationSeries
    {
        /// <summary>
        /// Index 0 is the green threshold and index 1 the yellow one. Both stay 0 until
        /// SetReferenceLevels is called.
        /// </summary>
        public double[] ReferenceLevels = new double[2];

        public ReferenceSpectralDataVisualizationSeries()
        {
            this.Name = "reference";
            this.Color = Color.FromArgb(64, Color.LightGreen);
            this.ChartType = SeriesChartType.Area;
            this.Enabled = false;
        }


        public void SetReferenceLevels(double nGreen = .95, double nYellow = .9)
        {
            ReferenceLevels[0] = nGreen;
            ReferenceLevels[1] = nYellow;
        }

        /// <summary>
        /// With levels 0.95 and 0.9, an HQI of 0.97 is green and 0.92 is yellow. An HQI of exactly
        /// 0.9 falls to red because the yellow bound is exclusive. All three colors use alpha 64.
        /// </summary>
        Color GetColor(double hqi)
        {
            return hqi >= ReferenceLevels[0]
                    ? Color.FromArgb(64, Color.Green)
                    : hqi < ReferenceLevels[0] && hqi > ReferenceLevels[1]
                    ? Color.FromArgb(64, Color.Yellow)
                    : Color.FromArgb(64, Color.Red);
        }

        List<Color> GetColorArray(Color BaseColor, double lowWn, double highWn)
        {
            var ColorArray = new List<Color>();
            for (var j = 0; j < Points.Count; j++)
            {
                var theWn = Points[j].XValue;

                // Only points strictly between lowWn and highWn keep the base color. Other points
                // become black at half the base alpha, so 64 becomes 32.
                ColorArray.Add(theWn > lowWn && theWn < highWn
                        ? BaseColor
                        : Color.FromArgb((int)(BaseColor.A * 0.5), 0, 0, 0));
            }
            return ColorArray;
        }

        /// <summary>
        /// Builds one color per current point, so the array length always matches Points.Count and
        /// the colors are applied per point.
        /// </summary>
        public void UpdateSeriesColorArray(double hqi, double lowWn, double highWn)
        {
            var color = GetColor(hqi);

            var ColorArray = GetColorArray(color, lowWn, highWn);


            UpdateSeriesColors(ColorArray);
        }
    }

    public class SpectralDataVisualizationSeries : Series
    {
        /// <summary>
        /// Overrides internal Points to provided a list of X and Y values, used for non-Sequence/Resolution setting irrespective Ranges (ex. HQI, ColorScale Spectra, spectra Filters)
        /// </summary>
        public void UpdateSeriesData(List<double> xList, List<double> yList)
        {
            this.Points.Clear();

            // The loop count comes from yList, so xList must hold at least as many values.
            for (int i = 0; i < yList.Count; i++)
            {
                this.Points.AddXY(xList[i], yList[i]);
            }
        }

        public void UpdateSeriesColors(IEnumerable<Color> colors)
        {
            // A single color recolors the whole series. Any other count that differs from the
            // number of points is ignored and nothing changes.
            if (colors.Count() == 1)
            { this.Color = colors.First(); return; }
            else if (colors.Count() != this.Points.Count)
            { return; }
            for (int i = 0; (i < colors.Count()); i++)
            {
                this.Points[i].Color = colors.ElementAt(i);
            }
        }

        /// <summary>
        /// Runs the overlay against seq and discards its true or false result.
        /// </summary>
        public void Update(SpectralDataVisualizationOverlay sdvo,Sequence seq)
        {
             sdvo.Execute(seq);
        }
    }
}
