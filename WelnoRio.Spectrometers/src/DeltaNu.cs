/*
 * Fixes the constants for DeltaNu serial spectrometers: a 2048-pixel detector, a wavenumber end of
 * 2000, a 60000 integration-time cap, the LDTEMP temperature command and the DeltaNu manufacturer
 * tag, all excluded from XML serialization.
 */
using WelnoRio.Spectrometers;
using System.IO.Ports;
using System.Xml.Serialization;

namespace WelnoRio.Spectrometers
{
    public abstract class DeltaNu : SerialSpectrometer
    {

        [XmlIgnore]
        public override int HardwarePixelCount => 2048;

        [XmlIgnore]
        public override int WavenumberEnd => 2000;

        [XmlIgnore]
        protected override string LaserTemperatureCommand => "LDTEMP";

       [XmlIgnore]
        public override int MaxIntegrationTime => 60000;

        public DeltaNu()
        {
        }

        [XmlIgnore]
        public override Manufacturer Manufacturer { get; protected set; } = Manufacturer.DeltaNu;
    }
}
