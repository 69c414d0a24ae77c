using System;

namespace WelnoRio.Analysis.FilterSet
{
	/// <summary>
	/// Replaces wavenumber values with a pixel value based on the current Calibration.
	/// </summary>
    [Serializable]
    public class WavenumberToPixelsSpectralFilter : CalibrationAdjustingSpectralFilter
    {
        /// Overrides the base function to perform the conversion based on the spectral
        /// calibration.
        protected override double Calculate(double d)
        {
            // Results depend on the Calibration loaded when the filter runs.
            return Calibration.WavenumberToPixel(d);
        }
    }
}
