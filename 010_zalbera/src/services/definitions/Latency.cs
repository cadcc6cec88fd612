namespace zalbera.services.definitions
{
    /// <summary>
    /// The millisecond figures live only in the comments. The members themselves are 0 to 3.
    /// </summary>
    public enum Latency
    {
        None,
        Realtime,
        GoodQuality,    // 150ms
        BestQuality,    // 220ms
    }
}
