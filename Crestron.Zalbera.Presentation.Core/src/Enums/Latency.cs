/*
 * Latency presets; Auto equals None (zero), while Normal and Buffered both equal GoodQuality.
 */
namespace Crestron.Zalbera.Presentation.Core.Enums
{
    public enum Latency
    {
        None,
        Realtime,
        GoodQuality,    // 150ms
        BestQuality,    // 220ms

        Auto = None,
        Low = Realtime,
        Normal = GoodQuality,
        Buffered = GoodQuality,
    }
}
