using m360.net.ipc.commands;

namespace m360.net.ipc
{
    /// <summary>
    /// None is the default value, so an unset field reads as no channel.
    /// </summary>
    public enum InterProcessChannel
    {
        None,
        General
    }

    /// <summary>
    /// None is zero, matching an unset field after deserialization.
    /// </summary>
    public enum InterProcessMessageType
    {
        None,
        ClientStartCommand,
        ClientStopCommand,
        ClientSettingsCommand,
        ClientLoginCommand,
        ClientConnectCommand,
        ClientStatusMessage
    }
}
