namespace zalbera.services.definitions
{
    /// <summary>
    /// Disconnected is 0, so an unset value reads as Disconnected.
    /// </summary>
    public enum ConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
    }
}
