namespace WelnoRio.Spectrometers
{
    /// <summary>
    /// USB vendor IDs of the serial spectrometers (see the drivers' DefinedUsbDeviceProperties).
    /// </summary>
    public enum OviVid
    {
        FTDI = 0x0403,
        PARALLAX = 0x08B0,
        SIERRA_V2 = 0x2504
    }

    /// <summary>
    /// USB product IDs of the serial spectrometers.
    /// </summary>
    public enum OviPid
    {
        SIERRA_V2 = 0x0300,
        FIRST_GEN_MISA = 0x2001,
        SIERRA = 0x6001,
        MISA = 0x6015
    }
}
