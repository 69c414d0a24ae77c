using System;

namespace WelnoRio.Spectrometers
{
    /// <summary>
    /// A spectrometer that can take live spectra for focusing: InitializeFocus before the first
    /// FocusTakeData, FinalizeFocus after the last.
    /// </summary>
    public interface IFocusableSpectrometer
    {
        bool InitializeFocus();
        bool FinalizeFocus();
    }

    /// <summary>
    /// A spectrometer with a sample illuminator.
    /// </summary>
    public interface IIlluminatorSpectrometer
    {
        void Illumination(Boolean bOn = false);
    }

    /// <summary>
    /// A spectrometer that replays spectra from a saved sequence file instead of a device.
    /// </summary>
    public interface IFileSpectrometer
    {
        bool SetupDataCollection(String strFilename);
    }
}
