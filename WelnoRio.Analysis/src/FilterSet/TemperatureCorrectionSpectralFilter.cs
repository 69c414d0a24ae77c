using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using WelnoRio.Base;
using WelnoRio.Helpers;

namespace WelnoRio.Analysis.FilterSet
{
    /// <summary>
    /// Shifts the spectral wavenumbers by a temperature-based coefficient
    /// The temperature coefficient is located on the parameters and is a general parameter
    /// set by the spectrometer in prior steps
    /// </summary>
    [Serializable]
    public class TemperatureCorrectionSpectralFilter : WavenumberAdjustingSpectralFilter
    {
        #region Class members

        [XmlAttribute]
        public string Parameter_In_CurrentTemperature
        { get; set; } = "CurrentSpectrometerTemperature";

        [XmlAttribute]
        public string Parameter_In_TemperatureCoefficient
        { get; set; } = "SpectrometerTemperatureCoefficient";

        private double TemperatureCoefficient
        { get; set; } //! Calibration Coefficient

        private double CurrentTemperature
        { get; set; } = 21.0; //! Room temperature in C

        private double CalibrationTemperature
        { get; set; } = 21.0;  //! Room temperature in C
        #endregion

        #region Constructors

        public TemperatureCorrectionSpectralFilter()
        {
            input = null;
        }
        
        public TemperatureCorrectionSpectralFilter(Sequence seq)
        {
            input = seq.DeepCopy();
        }
        #endregion

        #region Base Overrides

        protected override bool Execute()
        {
            output = input.DeepCopy();

            // Without both a temperature and a coefficient in Parameters the spectrum is passed
            // through unshifted.
            if (!GetTemperatureFromParameterSet() || !GetCoefficient())
                return true;

            // The shift is in wavelength; for example 31 °C with a 0.05 coefficient gives
            // (31-21)*0.05 = 0.5.
            double fTempShift = (CurrentTemperature - CalibrationTemperature) * TemperatureCoefficient; //! Figure out the nm shift given the difference in temperature and the coefficient 

            // The shift is added in wavelength space and converted back, so the wavenumber shift
            // differs from point to point.
            IEnumerable<double> nWavelengths = output.m_nWavenumbers.WavenumbersToWavelengths();    //! transform the wavenumbers into wavelengths
            
            List<double> nShifted = new List<double>(output.m_nWavenumbers.Count);  //! create a new list of wavenumbers to check against
            foreach (double wavelength in nWavelengths)
            {
                nShifted.Add(wavelength + fTempShift);
            }

            output.m_nWavenumbers = nShifted.WavelengthsToWavenumbers().ToList();   //! transform the new list back into wavenumbers

            return true;
        }

        private bool GetTemperatureFromParameterSet()
        {
            string sTemp = Parameters[Parameter_In_CurrentTemperature];     //! check the parameters for a current temp value
            double fTemp = CalibrationTemperature;
            // Parsed with the current culture; anything unparsable counts as not found.
            bool foundIt = !string.IsNullOrEmpty(sTemp) && double.TryParse(sTemp, out fTemp);
            CurrentTemperature = foundIt ? fTemp : CalibrationTemperature;
            return foundIt;
        }

        private bool GetCoefficient()
        {
            string sCoeff = Parameters[Parameter_In_TemperatureCoefficient];    //! check the parameters for a current temp coeff
            // The starting value is not used when parsing fails, because the coefficient then
            // falls back to 0.0.
            double fCoeff = CalibrationTemperature;
            bool foundIt = !string.IsNullOrEmpty(sCoeff) && double.TryParse(sCoeff, out fCoeff);
            TemperatureCoefficient = foundIt ? fCoeff : 0.0;
            return foundIt;
        }

        public override string ToString()
        {
            return "TemperatureCorrectionSpectralFilter";
        }
        #endregion
    }
}
