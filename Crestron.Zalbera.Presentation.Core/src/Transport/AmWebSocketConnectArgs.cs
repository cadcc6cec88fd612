/*
 * Holds the addresses, port and security flags needed to open a WebSocket channel, and derives a
 * channel identifier from them. The first constructor builds the identifier from source address,
 * destination address and port; the second chains to it and then sets certificate validation,
 * which otherwise stays false.
 */
using Crestron.Zalbera.Presentation.Core.Transport.Channel;

namespace Crestron.Zalbera.Presentation.Core.Transport
{
    public class AmWebSocketConnectArgs : AMCommChannelConnectArgs
    {
        private string          _channelId = string.Empty;

        public AmWebSocketConnectArgs(string sourceAddress, string destAddress, ushort destPort = AmWebSocketDefault.Port, bool secure = true)
        : base(AmCommChannelType.AmWebSocket)
        {
            this.SourceAddress  = sourceAddress;
            this.DestAddress    = destAddress;
            this.DestPort       = destPort;
            this.Secure         = secure;

            // For example, source "a", destination "b" and port 8080 give "SA-a:DA-b:8080". Secure
            // and ValidateCertificate are not part of it, so args that differ only in those flags
            // share one ID.
            _channelId = string.Format("SA-{0}:DA-{1}:{2}", this.SourceAddress, this.DestAddress, this.DestPort);
        }

        public AmWebSocketConnectArgs(string sourceAddress, string destAddress, ushort destPort, bool validateCertificate, bool secure)
        : this(sourceAddress, destAddress, destPort, secure)
        {
            this.ValidateCertificate = validateCertificate;
        }

        public bool ValidateCertificate {
            get;
            private set;
        }

        public string SourceAddress {
            get;
            private set;
        }

        public string DestAddress {
            get;
            private set;
        }

        public ushort DestPort {
            get;
            private set;
        }

        public bool Secure {
            get;
            private set;
        }

        public override string ChannelId {
            get {
                return _channelId;
            }
            // Any value assigned here is discarded, and the ID is rebuilt from SourceAddress,
            // DestAddress and DestPort.
            protected set {
                _channelId = string.Format("SA-{0}:DA-{1}:{2}", this.SourceAddress, this.DestAddress, this.DestPort);
            }
        }
    }
}
