/*
 * Turns a pixel-index axis into wavenumbers by mapping each axis value through the calibration's
 * pixel-to-wavenumber conversion.
 */
using System;

namespace WelnoRio.Analysis.FilterSet
{
    [Serializable]
    public class PixelsToWavenumberSpectralFilter : CalibrationAdjustingSpectralFilter
    {
        protected override double Calculate(double d)
        {
            return Calibration.PixelToWavenumber(d);
        }
    }
}
