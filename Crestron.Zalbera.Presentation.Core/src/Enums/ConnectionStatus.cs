/*
 * Connection lifecycle states; None aliases Disconnected, the zero default.
 */
namespace Crestron.Zalbera.Presentation.Core.Enums
{
    public enum ConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,

        None = Disconnected,
    }
}
