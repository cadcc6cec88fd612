namespace Crestron.Zalbera.Presentation.Core.Enums
{
    /// <summary>
    /// Stopped is 0, so an unset value reads as Stopped.
    /// </summary>
    public enum StreamingStatus
    {
        Stopped,
        Starting,
        Playing,
        Pausing,
        Paused,
        Stopping,

        None = Stopped,
        Started = Playing,
    }
}
