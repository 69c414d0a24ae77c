/*
 * Shows the library spectrum closest to the chosen concentration as a reference trace on the
 * chart. The trace is scaled to the user's spectrum and colored by its HQI against it. Execute
 * picks the spectrum list as the other overlays do. It then derives a scaling factor from a
 * background-subtracted, wavenumber-normalized copy of the user data, computes the HQI over the
 * library spectrum's range, and passes the scaled sequence, quality levels and color to the chart
 * before showing it. Each failure path goes through Fail, which hides the reference spectrum.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Analysis.LibraryAnalysis;
using WelnoRio.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoRio.UI.Charts
{
    public class ReferenceSpectraDataVisualizationOverlay: SpectralDataVisualizationOverlay
    {
        public ReferenceSpectraDataVisualizationOverlay(RamanSpectrumChart chart, 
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


        /// <summary>
        /// Hides the reference spectrum and returns false, so every early exit leaves the chart
        /// without a stale reference trace.
        /// </summary>
        protected bool Fail()
        {
            SpectrumChart.ShowReferenceSpectrum(false);
            return false;;
        }
        public override bool Execute(Sequence seq)
        {

            if (!Enabled)
            { return false; }

            List<CompressedSpectrum> spectra;

            if(CurrentAnalyte is MultiAnalyte)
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
                return Fail();
            }
            // This filtered output is used only for the scaling factor, and the HQI below is
            // computed from the unfiltered seq.
            var userFilterSet = new SpectralFilterSet(seq);
            userFilterSet.Add(new BackgroundSubtractionFilter());

            userFilterSet.Add(new NormalizeWavenumbersSpectralFilter(seq));

            userFilterSet.Process();


            var CompSpectrum = spectra.ClosestSpectrumByConcentration(Concentration);

            // A library spectrum with fewer than 5 data values is handled the same way as having
            // none.
            if (CompSpectrum == null || CompSpectrum.Data.Count < 5)
            {
                return Fail();
            }

 
            var Sequence = CompSpectrum.GetSequence();
            // The factor matches the library's total intensity to that of the displayed user
            // spectrum. For example, sums of 2000 and 500 scale the library sequence by 4.
            var sum1 = userFilterSet.output.m_spectraData[DisplaySpectrum-1].m_sData.Sum();
            var sum2 = Sequence.m_spectraData[0].m_sData.Sum();
            var scalingFilterSet = new SpectralFilterSet(Sequence);
            scalingFilterSet.Add(new ScalingFilter(sum1 / sum2));
            scalingFilterSet.Process();


            var WavenumberRange = CompSpectrum.GetRange();
            // The first quality level feeds the green threshold and the second feeds the yellow
            // one in SetReferenceLevels.
            var HqiLevels = CompSpectrum.GetQualityLevels();
            var UserSeq = seq.Take(DisplaySpectrum - 1);

            try
            {
                var HQI = HitQualityIndex.HQI(UserSeq, Sequence, (int)WavenumberRange[0], (int)WavenumberRange[1], CurrentAnalyte.FilterSet, false);

                // The chart is updated only after the HQI has been computed; a throw hides the
                // reference spectrum and Execute returns false.
                this.SpectrumChart.InitializeReferenceSpectrum();

                this.SpectrumChart.SetReferenceSequence(scalingFilterSet.output);

                this.SpectrumChart.SetReferenceLevels(HqiLevels[0], HqiLevels[1]);
                this.SpectrumChart.SetReferenceColor(HQI, WavenumberRange[0], WavenumberRange[1]);

                this.SpectrumChart.ShowReferenceSpectrum(true);
            }
            catch (Exception)
            {
                return Fail();
            }

            
            return true;
        }
    }


}
