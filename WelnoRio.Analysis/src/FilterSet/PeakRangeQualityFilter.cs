using System;
using System.Linq;
using WelnoRio.DataStructures;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Class that performs a defined range quality check on a spectra at a defined wavenumber
    /// </summary>
    [Serializable]
    public class PeakRangeQualityFilter : SpectralQualityFilter
    {
        public double Wavenumber
        { get; set; }

        public double Range = 0.1;

        //! Slope and Intercept are in preparation for PLSR math as needed by Brix
        public double Slope = 0.0;
        public double Intercept = 0.0;

        public PeakRangeQualityFilter()
        {
            m_strErrorString = "Unusual signal height for predicted concentration";
        }

        /// <summary>
        /// Reads the last spectrum at Wavenumber and compares it with Slope*Wavenumber+Intercept.
        /// </summary>
        protected override bool Execute()
        {
            double fValueAtWavenumber = input.m_spectraData.Last().m_sData[input.WavenumberToIndex(Wavenumber)];   //! Get value of spectrum at defined wavenumber

            double nQuality;

            // With Slope and Intercept both 0 the predicted height is 0 and quality is fixed at
            // 1.0.
            double fPredictedHeight = (Slope * Wavenumber) + Intercept;
            if (fPredictedHeight == 0)   //! protect against divide-by-zero
                nQuality = 1.0;
            else
                nQuality = 1.0 - (Math.Abs(fValueAtWavenumber - fPredictedHeight) / fPredictedHeight);

            UpdateQuality(nQuality);  //! Update anything checking for quality

            return (nQuality < Range);    //! unusual spectra?
        }
    }
}
