/*
 * Runs the cartridge reference and the input through the same chain: background subtraction, a cut
 * to 1270–1580, and piecewise linear background removal. The processed reference then becomes the
 * comparison spectrum of a HitQualityIndexQualityFilter at the end of the input's chain. The HQI
 * that filter writes is copied out, and an HQI above 0.9 makes this filter return false.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Quality filter that warns if spectrum is that of the instrument cartridge and not oil
    /// </summary>
    [Serializable]
    public class PolycarbonateCartridgeDetectionQualityFilter : SpectralQualityFilter
    {
        #region Parameter additions

        public string Parameter_Out_CartridgeHQI
        {
            get { return m_strParameterHQI; }
            set { m_strParameterHQI = value; }
        }
        
        /// <summary>
        /// Name under which the cartridge HQI text is stored in this filter's Parameters.
        /// </summary>
        protected string m_strParameterHQI = "CartridgeHQI";
        #endregion

        public PolycarbonateCartridgeDetectionQualityFilter()
        {
            //! set error message
            m_strErrorString = "Cartridge signal detected; re-align cartridge";
        }

        public PolycarbonateCartridgeDetectionQualityFilter(Sequence seq)
        {
            //! set error message
            m_strErrorString = "Cartridge signal detected; re-align cartridge";

            input = seq.DeepCopy();
        }

        /// <summary>
        /// The spectrum of the cartridge material.
        /// </summary>
        protected virtual CompressedSpectrum CartridgeReference
        {
            // Derived filters can override this to check for another material with the same chain
            // and limits.
            get { return ReferenceSpectra.POLYCARB; }
        }

        protected override bool Execute()
        {
            const int nMin = 1270;
            const int nMax = 1580;
            // Break points for the piecewise background, spanning the same range the spectra are
            // cut to.
            double[] rfBreaks = { nMin, 1400.0, 1500.0, nMax };

            SpectralFilterSet filterCartridge = new SpectralFilterSet(CartridgeReference.GetSequence());
            filterCartridge.Add(new BackgroundSubtractionFilter());
            filterCartridge.Add(new NormalizeWavenumbersSpectralFilter(nMin, nMax));
            filterCartridge.Add(new PiecewiseLinearBackgroundSubtractionFilter(rfBreaks));
            filterCartridge.Process();

            SpectralFilterSet filterTest = new SpectralFilterSet(input);    //! test sequence
            filterTest.Add(new BackgroundSubtractionFilter());
            filterTest.Add(new NormalizeWavenumbersSpectralFilter(nMin, nMax));
            filterTest.Add(new PiecewiseLinearBackgroundSubtractionFilter(rfBreaks));
            // The HQI filter writes under its default name "HQI", which is the key read back
            // below.
            filterTest.Add(new HitQualityIndexQualityFilter(new CompressedSpectrum(filterCartridge.output)));
            filterTest.Process();

            double nVal = 1.0;  //! HQI holder
            // If parsing fails, TryParse leaves nVal at 0, so a missing HQI passes the 0.9 check.
            double.TryParse(filterTest.Parameters["HQI"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out nVal);
            Parameters.Add(new Parameter(m_strParameterHQI, filterTest.Parameters["HQI"]));

            if (nVal > 0.9)  //! The HQI goes from inf (not equal) to 1 (100% same) - if within tolerance
                return false;
            double nMultiplier = nVal > 0.90 ? 0.75 : 1.0;
            // UpdateQuality multiplies this value into any "Quality" already in Parameters.
            UpdateQuality(nMultiplier);

            return true;
        }
    }
}
