namespace WelnoRio.Base
{
    /// <summary>
    /// How an axis end is scaled: a fixed minimum, a fixed maximum, or automatically.
    /// </summary>
    public enum AxisScaleMinMaxAuto
    {
        Min,
        Max,
        Auto
    }
}
