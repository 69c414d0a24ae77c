/*
 * Colors the chart's reference overlay point by point with a per-point hit quality percentage,
 * computed between the user's spectra and the library spectrum nearest the chosen concentration.
 * Execute takes its spectrum list from the selected sub-analyte when the analyte is a
 * MultiAnalyte, and from the analyte itself otherwise. When there is nothing to compare, it hides
 * the reference spectrum and returns false. Otherwise it computes percentages over the library
 * spectrum's wavenumber range and writes one color per percentage into the overlay series.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.LibraryAnalysis;
using WelnoRio.Base;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace WelnoRio.UI.Charts
{
    public class HitQualityIndexColorScaleSpectraDataVisualizationOverlay: SpectralDataVisualizationOverlay
    {
        public HitQualityIndexColorScaleSpectraDataVisualizationOverlay(RamanSpectrumChart chart, 
                                                                        Analyte analyte, 
                                                                        int selected, 
                                                                        int displayed, 
                                                                        double concentration)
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


            // An empty user sequence is rejected here as well, because the percentages need at
            // least one user spectrum.
            if (spectra == null || spectra.Count == 0 || seq.Count == 0)
            {
                this.SpectrumChart.ShowReferenceSpectrum(false);
                return false;
            }


            var CompSpectrum = spectra.ClosestSpectrumByConcentration(Concentration);

            // Unlike the empty case above, a missing closest spectrum returns false without hiding
            // the reference spectrum.
            if (CompSpectrum == null)
            {
                return false;
            }

            var Sequence = CompSpectrum.GetSequence();
            var WavenumberRange = CompSpectrum.GetRange();
            // DisplaySpectrum is reduced by one before use, as in the other overlays, so it is
            // treated as one-based.
            var HqiPercent = HitQualityIndexProcessing.HqiPercentages(seq.Take(DisplaySpectrum - 1), Sequence, (int)WavenumberRange[0], (int)WavenumberRange[1], CurrentAnalyte.FilterSet);

            // The overlay series is indexed from the library sequence's index for the range start,
            // so its points must line up with that sequence's indices.
            var startIndex = Sequence.WavenumberToIndex(WavenumberRange[0]);
            for (int i = 0; i < HqiPercent.Count; i++)
            {
                // Red rises and green falls with the percentage, with alpha fixed at 100. For
                // example, 0.2 gives (100, 30, 120, 0) and 1.0 gives (100, 150, 0, 0).
                SpectrumChart.ReferenceOverlaySeries.Points[startIndex + i].Color = Color.FromArgb(100, (int)(150 * HqiPercent[i]), 150 - (int)(150 * HqiPercent[i]), 0);
            }

            return true;
        }
    }


}
