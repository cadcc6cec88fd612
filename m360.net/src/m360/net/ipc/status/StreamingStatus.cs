namespace m360.net.ipc.status
{
    /// <summary>
    /// Serialized by Newtonsoft.Json as its integer value by default, so reordering members changes
    /// the wire value.
    /// </summary>
    public enum StreamingStatus
    {
        Stopped,
        Playing,
        Paused,

        // The name the app's presenters tool uses:
        Transmitting = Playing
    }
}
