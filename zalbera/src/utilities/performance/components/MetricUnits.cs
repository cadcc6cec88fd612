namespace zalbera.utilities.performance.components
{
    /// <summary>
    /// Units a metric is measured in; MetricFormat picks the text form by them.
    /// </summary>
    public enum MetricUnits
    {
        Count,
        Percent,
        PerSecond,
        Bytes,
        Bits,
        BytesPerSecond,
        BitsPerSecond,
    }
}
