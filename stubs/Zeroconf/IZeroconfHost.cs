// Stand-in for the Zeroconf library's host and service records (no registry serves it): the
// members Crestron.Zalbera.Selrono reads from what ZeroconfResolver finds.
namespace Zeroconf
{
    using System.Collections.Generic;

    /// <summary>
    /// A host that answered an mDNS query: its instance name, addresses and services.
    /// </summary>
    public interface IZeroconfHost
    {
        string DisplayName { get; }

        string Id { get; }

        string IPAddress { get; }

        IReadOnlyList<string> IPAddresses { get; }

        /// <summary>
        /// The host's services, keyed by protocol (e.g. "_airplay._tcp.local.").
        /// </summary>
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    /// <summary>
    /// One service of a host: its instance name, port, time to live (seconds) and TXT records,
    /// one dictionary per record.
    /// </summary>
    public interface IService
    {
        string Name { get; }

        int Port { get; }

        int Ttl { get; }

        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    internal class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; set; }

        public string Id { get; set; }

        public string IPAddress { get; set; }

        public IReadOnlyList<string> IPAddresses { get; set; }

        public IReadOnlyDictionary<string, IService> Services { get; set; }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", DisplayName, string.Join(", ", IPAddresses));
        }
    }

    internal class Service : IService
    {
        public string Name { get; set; }

        public int Port { get; set; }

        public int Ttl { get; set; }

        public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; set; }
    }
}
