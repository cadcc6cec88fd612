using m360.net.ipc.commands;

namespace m360.net.ipc
{
    /// <summary>
    /// None is the default value, so an unset field reads as no channel.
    /// </summary>
    public enum InterProcessChannel
    {
        None,
        General,

        // The names the test presenter (MCC) and the app's presenters tool (Base) use:
        MCC = General,
        Base = General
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
        ClientStatusMessage,

        // The names the test presenter (m360.net.client) uses:
        CommandClientStart = ClientStartCommand,
        CommandClientStop = ClientStopCommand,
        ClientSettings = ClientSettingsCommand,
        CommandClientLogin = ClientLoginCommand,
        CommandClientConnect = ClientConnectCommand,
        ClientStatus = ClientStatusMessage,

        // The names the app's presenters tool uses:
        StartClient = ClientStartCommand,
        StopClient = ClientStopCommand,
        LoginClient = ClientLoginCommand,
        ConnectClient = ClientConnectCommand
    }
}
