using System;

using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.DataVisualization.Charting.Utilities;


namespace WelnoRio.UI.Charts
{
    /// <summary>
    /// Defines a chart and it's gnneral characteristics 
    /// </summary>
    public class HistogramChart : Chart
    {
        /// <summary>
        /// Average label is created hidden at a fixed spot; it is shown only once ShowHistogram has
        /// run.
        /// </summary>
        TextAnnotation m_annotAverage = new TextAnnotation();

        public HistogramChart()
        {
            m_annotAverage.Name = "average_annot";
            this.Annotations.Add(m_annotAverage);
            // X and Y are in chart-relative percent, so the label sits 75% across and 15% down.
            m_annotAverage.X = 75;
            m_annotAverage.Y = 15;
            m_annotAverage.Visible = false;
        }

        /// <summary>
        /// Assumes at least one chart area exists; ChartAreas[0] throws if none was added.
        /// </summary>
        public void Initialize()
        {
            this.ChartAreas[0].BackColor = System.Drawing.Color.Transparent;
            this.ChartAreas[0].BorderColor = System.Drawing.Color.LightGray;
            this.ChartAreas[0].BorderWidth = 1;
            this.ChartAreas[0].BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;

            this.BackColor = System.Drawing.Color.White;
            this.BackSecondaryColor = System.Drawing.SystemColors.Control;
            this.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
        }

        /// <summary>
        /// Needs a series named "Default" holding the raw values; the helper adds a "Histogram"
        /// series built from it in five intervals.
        /// </summary>
        public void ShowHistogram(Double dAverage)
        {
            //Create new instance of the helper class
            HistogramChartHelper HistogramHelper = new
                HistogramChartHelper();
            //Specify that the secondary vertical axis will not use percentages
            HistogramHelper.ShowPercentOnSecondaryYAxis = false;
            //Specify the segment interval number of the histogram
            HistogramHelper.SegmentIntervalNumber = 5;
            //Create the histogram
            HistogramHelper.CreateHistogram(this, "Default", "Histogram");

            m_annotAverage.Visible = true;
            // Average is shown to two decimals, e.g. 12.345 gives "12.35".
            m_annotAverage.Text = dAverage.ToString("0.00");
        }
    }
}
