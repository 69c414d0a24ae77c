// Stand-in for the chart utility HistogramChartHelper (System.Windows.Forms.DataVisualization.Charting
// .Utilities), used by WelnoRio.UI's HistogramChart: it counts a data series' values in equal intervals and
// shows the counts as a column series.
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting.Utilities
{
    public class HistogramChartHelper
    {
        /// <summary>
        /// Number of equal intervals between the smallest and largest value.
        /// </summary>
        public int SegmentIntervalNumber { get; set; } = 20;

        /// <summary>
        /// Whether the columns show the percentage of all values, on the secondary Y axis,
        /// instead of the count.
        /// </summary>
        public bool ShowPercentOnSecondaryYAxis { get; set; } = true;

        /// <summary>
        /// Replaces the histogram series (created if missing) with one column per interval at the
        /// interval's centre.
        /// </summary>
        public void CreateHistogram(Chart chart, string strDataSeriesName, string strHistogramSeriesName)
        {
            var values = chart.Series[strDataSeriesName].Points.Select(p => p.YValues[0]).ToList();
            var histogram = chart.Series.FindByName(strHistogramSeriesName) ?? chart.Series.Add(strHistogramSeriesName);
            histogram.ChartType = SeriesChartType.Column;
            histogram.Points.Clear();
            if (values.Count == 0 || SegmentIntervalNumber < 1)
                return;

            double dblMin = values.Min();
            double dblWidth = (values.Max() - dblMin) / SegmentIntervalNumber;
            for (int i = 0; i < SegmentIntervalNumber; i++)
            {
                double dblLow = dblMin + i * dblWidth;
                bool bLast = i == SegmentIntervalNumber - 1;
                int nCount = values.Count(v => v >= dblLow && (v < dblLow + dblWidth || bLast));
                histogram.Points.AddXY(dblLow + dblWidth / 2, ShowPercentOnSecondaryYAxis ? 100.0 * nCount / values.Count : nCount);
            }

            if (ShowPercentOnSecondaryYAxis)
                histogram.YAxisType = AxisType.Secondary;
        }
    }
}
