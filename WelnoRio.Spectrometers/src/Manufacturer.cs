namespace WelnoRio.Spectrometers
{
    /// <summary>
    /// Maker of a spectrometer, as each driver reports it.
    /// </summary>
    public enum Manufacturer
    {
        Unknown,
        DeltaNu,
        SnRI,
        Metrohm,
        Hamamatsu
    }
}
