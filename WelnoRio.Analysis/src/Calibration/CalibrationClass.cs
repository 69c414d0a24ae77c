using System.Xml.Serialization;

namespace WelnoRio.Analysis.Calibration
{
    /// <summary>
    /// A means to store a calibration that is spectrometer specific.
    /// </summary>
    public class CalibrationClass
    {
        /// <summary>
        /// CalibrationType is the type (second implementation of the calibration.  Besides a simple
        /// list of wavenumbers and wavelengths, one can include range information, ie start-end values.
        /// </summary>
        [XmlAttribute("CalibrationType")]
        public string CalibrationType;
        /// <summary>
        /// Calibration, an concatenation of wavenumber(s) comma wavelength(s) values
        /// </summary>
        [XmlText]
        public string Calibration;
    }
}
