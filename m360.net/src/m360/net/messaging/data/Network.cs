/*
 * Builds a JSON-serializable snapshot of the host's active IPv4 network adapters and formats it
 * for logs. Default queries NetworkInterface on each read, filters the interfaces, and maps each
 * one to a NetworkAdapter with its name, type, MAC, first IPv4 gateway, and IPv4 addresses with
 * masks. NetworkAdapter and NetworkAddress each offer a null-safe string for one item and a list
 * string joined with " | ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace m360.net.messaging.data
{
    public class Network
    {
        /// <summary>
        /// This is a public field rather than a property; Newtonsoft.Json still serializes it under
        /// "adapters".
        /// </summary>
        [JsonProperty("adapters")] public NetworkAdapter[] Adapters;

        public override string ToString() { return $"Network{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(Network self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ adapters= {NetworkAdapter.ToString(self.Adapters)} ]";
        }

        /// <summary>
        /// Expression-bodied, so every read enumerates the interfaces again and returns a new
        /// Network.
        /// </summary>
        public static Network Default => new Network { Adapters = Get(NetworkInterface.GetAllNetworkInterfaces()) };

        private static NetworkAdapter[] Get(IEnumerable<NetworkInterface> interfaces)
        {
            // Keeps interfaces that are up, are not loopback, and whose name does not contain
            // "vmware" in any letter case. Each kept interface becomes one adapter even if it has
            // no IPv4 address, in which case its Addresses array is empty.
            return interfaces.Where(@interface => @interface.OperationalStatus == OperationalStatus.Up &&
                                                  @interface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                                  !@interface.Name.ToLower().Contains("vmware"))
                             .Select(@interface => Get(@interface, AddressFamily.InterNetwork))
                             .ToArray();
        }

        private static NetworkAdapter Get(NetworkInterface @interface, AddressFamily family)
        {
            // Only the given family is kept for both the gateway and the addresses; Default always
            // passes InterNetwork, which is IPv4.
            var properties = @interface.GetIPProperties();
            return new NetworkAdapter
            {
                Name = @interface.Name,
                Type = @interface.NetworkInterfaceType.ToString(),
                Mac = @interface.GetPhysicalAddress().ToString(),
                Gateway = Get(properties.GatewayAddresses, family),
                Addresses = Get(properties.UnicastAddresses, family)
            };
        }

        private static string Get(GatewayIPAddressInformationCollection addresses, AddressFamily family)
        {
            // Returns the first gateway of the family, or null when there is none, because ?.
            // stops at a null FirstOrDefault result.
            return addresses.FirstOrDefault(x => x.Address != null && x.Address.AddressFamily == family)?.Address.ToString();
        }

        private static NetworkAddress[] Get(UnicastIPAddressInformationCollection addresses, AddressFamily family)
        {
            // Yields one entry per unicast address of the family, and a null mask is written as an
            // empty string.
            return addresses.Where(x => x.Address != null && x.Address.AddressFamily == family)
                            .Select(x => new NetworkAddress
                            {
                                Address = x.Address != null ? x.Address.ToString() : string.Empty,
                                Mask = x.IPv4Mask != null ? x.IPv4Mask.ToString() : string.Empty
                            }).ToArray();
        }
    }

    public class NetworkAdapter
    {
        [JsonProperty("name")] public string Name;
        [JsonProperty("type")] public string Type;
        [JsonProperty("mac")] public string Mac;
        [JsonProperty("gateway")] public string Gateway;
        [JsonProperty("addresses")] public NetworkAddress[] Addresses;

        public override string ToString() { return $"NetworkAdapter{ToPropertiesString(this)}"; }

        public static string ToPropertiesString(NetworkAdapter self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ name= {self.Name} · type= {self.Type} · mac= {self.Mac} · gateway= {self.Gateway} · addresses= {NetworkAddress.ToString(self.Addresses)} ]";
        }

        /// <summary>
        /// Null or empty input gives an empty string. The delimiter flag puts " | " before every
        /// item except the first, so two adapters give "[ ... ] | [ ... ]".
        /// </summary>
        public static string ToString(IEnumerable<NetworkAdapter> adapters)
        {
            if (adapters == null)
                return string.Empty;
            
            var builder = new StringBuilder();
            var delimiter = false;
            foreach (var adapter in adapters)
            {
                if (delimiter)
                    builder.Append(" | ");
                delimiter = true;

                builder.Append(ToPropertiesString(adapter));
            }

            return builder.ToString();
        }
    }

    public class NetworkAddress
    {
        [JsonProperty("address")] public string Address;
        [JsonProperty("mask")] public string Mask;

        public override string ToString() { return $"NetworkAddress{ToPropertiesString(this)}"; }
        
        public static string ToPropertiesString(NetworkAddress self)
        {
            if (self == null)
                return "[ null ]";
            
            return $"[ address= {self.Address} · mask= {self.Mask} ]";
        }

        
        /// <summary>
        /// Joins the same way as NetworkAdapter.ToString: empty for null or empty input, " | "
        /// between items, and "[ null ]" for a null entry.
        /// </summary>
        public static string ToString(IEnumerable<NetworkAddress> addresses)
        {
            if (addresses == null)
                return string.Empty;
            
            var builder = new StringBuilder();
            var delimiter = false;
            foreach (var address in addresses)
            {
                if (delimiter)
                    builder.Append(" | ");
                delimiter = true;

                builder.Append(ToPropertiesString(address));
            }

            return builder.ToString();
        }
    }
}
