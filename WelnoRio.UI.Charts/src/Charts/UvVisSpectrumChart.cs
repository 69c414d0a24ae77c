/*
 * Sets up and refreshes a chart for UV-Vis nanoparticle spectra on top of the Raman spectrum
 * chart's base setup. InitializeNanoparticleSpectrumChart runs the base initialization and
 * analysis setup, sets a 200 to 1100 nm wavelength axis, turns on a 0 to 1 absorption axis and
 * adds the absorp, absorp2 and dark series. UpdateNanoparticleUvVisChart must run after that,
 * since it writes to those series by name.
 */
namespace WelnoRio.UI.Charts
{
    using System.Xml.Serialization;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Windows.Forms.DataVisualization.Charting;
    using WelnoRio.UI.Dialogs;
    using WelnoRio.Base;

    public class UvVisSpectrumChart : RamanSpectrumChart
    {
        public void InitializeNanoparticleSpectrumChart()
        {
            Initialize("c:\\");

            ChartAreas[0].AxisX.Minimum = 200;
            ChartAreas[0].AxisX.Maximum = 1100;
            ChartAreas[0].AxisX.Title = "Wavelength (nm)";

            ChartAreas[0].AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            ChartAreas[0].AxisY2.Title = "Absorption";
            ChartAreas[0].AxisY2.Maximum = 1;
            ChartAreas[0].AxisY2.Minimum = 0;
            ChartAreas[0].AxisY2.MajorGrid.Enabled = false;

            SetupSpectraForAnalysis();

            // The processed series is styled only after SetupSpectraForAnalysis, so a series with
            // that name must exist by this point.
            Series["processed"].Color        = Color.Blue;
            Series["processed"].BorderWidth  = 1;
            Series["processed"].ShadowOffset = 0;
            Series["processed"].Legend       = "processed";
            Series["processed"].IsVisibleInLegend = true;
            Series["processed"].LegendText = "processed";

            ConfigureLegend(Color.Black);

            // Both absorption series are drawn against the secondary 0 to 1 axis, while dark stays
            // on the primary axis.
            Series.Add("absorp");
            Series["absorp"].Color           = Color.Red;
            Series["absorp"].BorderWidth     = 1;
            Series["absorp"].ShadowOffset    = 0;
            Series["absorp"].ChartType       = SeriesChartType.Line;
            Series["absorp"].IsVisibleInLegend = true;
            Series["absorp"].LegendText      = "absorption";
            Series["absorp"].YAxisType       = AxisType.Secondary;

            Series.Add("absorp2");
            Series["absorp2"].Color = Color.Crimson;
            Series["absorp2"].BorderWidth = 1;
            Series["absorp2"].ShadowOffset = 0;
            Series["absorp2"].ChartType = SeriesChartType.Line;
            Series["absorp2"].IsVisibleInLegend = true;
            Series["absorp2"].LegendText = "absorption2";
            Series["absorp2"].YAxisType = AxisType.Secondary;

            Series.Add("dark");
            Series["dark"].Color = Color.Black;
            Series["dark"].BorderWidth = 1;
            Series["dark"].ShadowOffset = 0;
            Series["dark"].ChartType = SeriesChartType.Line;
            Series["dark"].IsVisibleInLegend = true;
            Series["dark"].LegendText = "dark";
            Series["dark"].YAxisType = AxisType.Primary;
        }

        /// <summary>
        /// Sample and reference spectra come from seq, and the first absorption spectrum comes from
        /// output, all plotted over seq's wavenumber values. When seq holds more than two entries,
        /// its absorption spectrum and output's background are shown as well. Otherwise those two
        /// series are disabled, so earlier data in them is not drawn.
        /// </summary>
        public void UpdateNanoparticleUvVisChart(Sequence seq, Sequence output)
        {
            UpdateSeries("processed", seq.m_spectraData[UvVisSequence.Sample], null, seq.m_nWavenumbers, true);
            UpdateSeries("reference", seq.m_spectraData[UvVisSequence.Reference], null, seq.m_nWavenumbers, true);
            UpdateSeries("absorp", output.m_spectraData[0], null, seq.m_nWavenumbers, true);
            if (seq.Count > 2)
            {
                Series["absorp2"].Enabled = true;
                Series["dark"].Enabled = true;
                UpdateSeries("absorp2", seq.m_spectraData[UvVisSequence.Absorption], null, seq.m_nWavenumbers, true);
                UpdateSeries("dark", output.m_spectraBackground, null, seq.m_nWavenumbers, true);
            }
            else
            {
                Series["dark"].Enabled = false;
                Series["absorp2"].Enabled = false;
            }
        }
    }
}
