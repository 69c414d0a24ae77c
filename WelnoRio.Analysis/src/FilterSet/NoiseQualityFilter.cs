/*
 * Marks the sample invalid when the standard deviation of the first spectrum's data is above
 * MaximumNoise, which defaults to 1000. The measured noise is added to Parameters only in that
 * failing case.
 */
using System;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using System.Globalization;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class NoiseQualityFilter : SpectralQualityFilter
    {
        #region Class Members
        
        protected double m_fNoise = 1000;   //! Maximum noise tolerated
        public double MaximumNoise
        {
            get { return m_fNoise; }
            set { m_fNoise = value; }
        }
        
        protected string m_strParameterNoise = "NQF_Noise"; //! Measurement of noise in spectrum
        public string Parameter_Out_Noise
        {
            get { return m_strParameterNoise; }
            set { m_strParameterNoise = value; }
        }
        #endregion

        #region Constructors

        public NoiseQualityFilter()
        {
            //! set error message
            m_strErrorString = "Signal too noisy";
        }

        #endregion

        #region SpectralFilter Methods

        protected override bool Execute()
        {
            // Empty input returns false and leaves m_bValid as it was.
            if (input.Count == 0)
                return false;

            m_bValid = true;

            // Process has already set output to a deep copy of input, so this measures the input's
            // own first spectrum.
            double d = DataAnalysis.StandardDeviation(output.m_spectraData[0].m_sData); //! Check standard deviation of spectra
            if (d > m_fNoise)
            {
                m_bValid = false;
                Parameters.Add(new Parameter(m_strParameterNoise, d.ToString("0.000", CultureInfo.InvariantCulture)));  //! Add noise statistic output
            }

            return m_bValid;    // outputs t/f, not quality
        }
        #endregion
    }
}
