namespace WelnoRio.Spectrometers
{
    /// <summary>
    /// A serial port that may have a spectrometer behind it, as SerialPortSearcher finds it.
    /// </summary>
    public class SpectrometerSerialPortInfo
    {
        public string Name { get; set; }
        public string Port { get; set; }
        public string Description { get; set; }
        public UsbDeviceProperties DeviceProperties { get; set; }
    }
}
