/*
 * Builds one metrics object per physical network adapter that has an IPv4 address. It does this by
 * pairing .NET NetworkInterface objects with instances of the "Network Interface" performance
 * counter category. The Instances getter runs the discovery once, under a lock, and caches the
 * results in a shared list. It then sorts that list so that adapters which are up come first, then
 * adapters of preferred interface types, then adapters by description. Each instance reads four
 * traffic and error counters, and labels itself with a friendly name built from its interface type
 * and MAC address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using zalbera.utilities.performance.components;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities.performance.metrics
{
    public class NetworkAdapterMetrics : CounterMetrics
    {
        #region Private data field
        const AddressFamily Family = AddressFamily.InterNetwork;

        private static readonly object _sync = new object();
        /// <summary>
        /// Shared cache filled by Instances. If discovery finds nothing, the list stays empty and
        /// discovery runs again on the next call.
        /// </summary>
        private static readonly List<NetworkAdapterMetrics> _instances = new List<NetworkAdapterMetrics>();

        /// <summary>
        /// Display labels for recognised interface types. Any other type falls back to the
        /// interface's own Name.
        /// </summary>
        private static readonly Dictionary<NetworkInterfaceType, string> TypeToFriendly
            = new Dictionary<NetworkInterfaceType, string>
        {
            { NetworkInterfaceType.GigabitEthernet, "Ethernet" },
            { NetworkInterfaceType.Ethernet, "Ethernet" },
            { NetworkInterfaceType.Wireless80211, "WiFi" },
            { NetworkInterfaceType.Ethernet3Megabit, "Ethernet" },
            { NetworkInterfaceType.FastEthernetT, "Ethernet" },
            { NetworkInterfaceType.FastEthernetFx, "Ethernet" },
        };
        #endregion

        public static IEnumerable<NetworkAdapterMetrics> Instances
        {
            get
            {
                lock (_sync)
                {
                    // An empty cache is the only trigger for discovery. Once filled, the list is
                    // returned as is and not rebuilt.
                    if (!_instances.Any())
                    {
                        var dtOld = Time.Elapsed;
                        // This is a lazy projection over a fixed array, so the anonymous objects
                        // and friendly names are recomputed each time the Any and First calls
                        // below enumerate it.
                        var adapters = Adapters().Select(x => new { Instance = SanitizeAdapterName(x.Description), Name = AdapterFriendlyName(x), Network = x });
                        foreach (var c in GetCategories().Where(x => string.Equals(x.CategoryName, "Network Interface")))
                        {
                            // Counter instance names and adapter descriptions are compared only
                            // after both have their brackets stripped, ignoring case. For example,
                            // "Intel(R) Adapter" on one side matches "intel[R] adapter" on the
                            // other.
                            foreach (var instance in c.GetInstanceNames().Where(x => adapters.Any(y => string.Equals(y.Instance, SanitizeAdapterName(x), StringComparison.InvariantCultureIgnoreCase))))
                            {
                                // If several adapters sanitize to the same string, the first one
                                // in the adapter array wins.
                                var adapter = adapters.First(x => string.Equals(x.Instance, SanitizeAdapterName(instance), StringComparison.InvariantCultureIgnoreCase));
                                _instances.Add(new NetworkAdapterMetrics(c, instance, adapter.Name, adapter.Network));
                            }
                        }

                        // The comparison has three tiers. First, an adapter that is up sorts
                        // before one that is not. For example, an up WiFi adapter precedes a down
                        // GigabitEthernet adapter, with a result of -1.
                        _instances.Sort((lhs, rhs) => 
                            {
                                var lhsUp = lhs.Adapter.OperationalStatus == OperationalStatus.Up;
                                var rhsUp = rhs.Adapter.OperationalStatus == OperationalStatus.Up;
                                if (lhsUp != rhsUp)
                                {
                                    return lhsUp ? -1 : 1;
                                }


                                // A null result means both types share a rank, so the decision
                                // falls through to the description.
                                var orderType = OrderNetworkType(lhs.Adapter.NetworkInterfaceType, rhs.Adapter.NetworkInterfaceType);
                                if (orderType.HasValue)
                                {
                                    return orderType.Value;
                                }

                                // Last tie-break: descriptions compared under the current culture,
                                // ignoring case.
                                return string.Compare(lhs.Adapter.Description, rhs.Adapter.Description, StringComparison.CurrentCultureIgnoreCase);
                            });
                        var dtNew = Time.Elapsed;
                        Logger.Log.Error("metrics", "NetworkAdapterMetrics.Instances  elapsed= {0}  instances= {1}", (dtNew - dtOld), _instances.Count);
                    }

                    return _instances;
                }
            }
        }

        /// <summary>
        /// Ranks two interface types by their position in the list below. GigabitEthernet (index 0)
        /// against Ethernet (index 1) gives -1. Types not in the list get int.MaxValue, so two
        /// unlisted types tie and null is returned.
        /// </summary>
        private static int? OrderNetworkType(NetworkInterfaceType lhs, NetworkInterfaceType rhs)
        {
            var order = new List<NetworkInterfaceType> { NetworkInterfaceType.GigabitEthernet, NetworkInterfaceType.Ethernet, NetworkInterfaceType.Wireless80211, NetworkInterfaceType.Ethernet3Megabit, NetworkInterfaceType.FastEthernetT, NetworkInterfaceType.FastEthernetFx };

            var idxLhs = order.Contains(lhs) ? order.IndexOf(lhs) : int.MaxValue;
            var idxRhs = order.Contains(rhs) ? order.IndexOf(rhs) : int.MaxValue;

            int? result = null;
            if (idxLhs != idxRhs)
            {
                result = idxLhs < idxRhs ? -1 : 1;
            }

            return result;
        }

        /// <summary>
        /// Removes round and square brackets so that adapter descriptions and counter instance
        /// names can be compared on equal terms.
        /// </summary>
        private static string SanitizeAdapterName(string @in)
        {
            // Some network select do not escape parenthesis, thus they cause a crash.
            // Relative issue: https://connect.microsoft.com/VisualStudio/feedback/details/636921/performancecounterinstalllibrary-error-on-windows-7
            return @in.Replace("(", string.Empty).Replace(")", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty);
        }

        private static NetworkInterface[] Adapters()
        {
            // Adapters that fail FilteredNetworkInterface are never paired with a counter
            // instance.
            return NetworkInterface.GetAllNetworkInterfaces().Where(FilteredNetworkInterface).ToArray();
        }

        /// <summary>
        /// The result has the form "label · MAC". For example, an Ethernet-type adapter with
        /// address bytes 00 1A 2B gives "Ethernet · 00:1A:2B".
        /// </summary>
        private static string AdapterFriendlyName(NetworkInterface @interface)
        {
            var builder = new StringBuilder();
            string friendly;
            if (!TypeToFriendly.TryGetValue(@interface.NetworkInterfaceType, out friendly))
            {
                friendly = @interface.Name;
            }
            builder.Append(friendly).Append(" \xb7 ").Append(GetMac(@interface));
            return builder.ToString();
        }

        /// <summary>
        /// Excludes loopback interfaces, names containing "vmware" or "isatap" (lower-cased first),
        /// and interfaces with no IPv4 unicast address.
        /// </summary>
        private static bool FilteredNetworkInterface(NetworkInterface @interface)
        {
            var properties = @interface.GetIPProperties();

            return @interface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && !@interface.Name.ToLower().Contains("vmware")
                && !@interface.Name.ToLower().Contains("isatap")
                && properties.UnicastAddresses.Any(x => x.Address != null && x.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        /// <summary>
        /// Formats each address byte as two uppercase hex digits joined by colons. An empty
        /// physical address yields an empty string.
        /// </summary>
        private static string GetMac(NetworkInterface @interface)
        {
            byte[] mac = @interface.GetPhysicalAddress().GetAddressBytes();
            var macString = new StringBuilder();
            // The flag turns true after the first byte, so a colon is written before every byte
            // except the first.
            bool first = false;
            foreach (var b in mac)
            {
                if (first) macString.Append(":");
                first = true;
                macString.AppendFormat("{0:X2}", b);
            }

            return macString.ToString();
        }

        private static string GetAddress(NetworkInterface @interface)
        {
            return GetAddress(@interface.GetIPProperties().UnicastAddresses, AddressFamily.InterNetwork);
        }

        /// <summary>
        /// Returns the first unicast address of the given family, skipping entries with a null
        /// Address. If there is none, it returns an empty string.
        /// </summary>
        private static string GetAddress(UnicastIPAddressInformationCollection addresses, AddressFamily family)
        {
            var ipAddressInfo = addresses.FirstOrDefault(x => x.Address != null && x.Address.AddressFamily == family);
            if (ipAddressInfo != null)
            {
                return ipAddressInfo.Address.ToString();
            }

            return string.Empty;
        }

        #region Constructor and properties
        /// <summary>
        /// The base class gets the fixed group name "Network Adapters" plus the friendly name. The
        /// raw counter instance name is used only to fetch this adapter's counters.
        /// </summary>
        private NetworkAdapterMetrics(PerformanceCounterCategory category, string instance, string friendlyInstanceName, NetworkInterface adapter)
            : base(category, "Network Adapters", friendlyInstanceName)
        {
            Adapter = adapter;

            // Only counters of this adapter's instance are read. Unrecognised counter names are
            // ignored, so their properties stay null.
            foreach (var counter in category.GetCounters(instance))
            {
                var counterName = counter.CounterName;
                switch (counterName)
                {
                    // The byte-rate counters pass a factor of 8 together with the bits-per-second
                    // unit, while the error counters below use a factor of 1 with the Count unit.
                    case "Bytes Received/sec":
                        var bytesReceived = new CounterMetricSnapshots<float>(counter, MetricUnits.BitsPerSecond, 8f, true);
                        CounterMetricSnapshots<float> sampleT = bytesReceived;
                        BytesRxPerSecond = bytesReceived;
                        Add(sampleT);
                        continue;

                    case "Bytes Sent/sec":
                        var bytesSent = new CounterMetricSnapshots<float>(counter, MetricUnits.BitsPerSecond, 8f, true);
                        CounterMetricSnapshots<float> sampleT1 = bytesSent;
                        BytesTxPerSecond = bytesSent;
                        Add(sampleT1);
                        continue;

                    case "Packets Received Errors":
                        var packetsRx = new CounterMetricSnapshots<float>(counter, MetricUnits.Count, 1f, true);
                        CounterMetricSnapshots<float> sampleT2 = packetsRx;
                        PacketsRxErrors = packetsRx;
                        Add(sampleT2);
                        continue;

                    case "Packets Outbound Errors":
                        var packetsTx = new CounterMetricSnapshots<float>(counter, MetricUnits.Count, 1f, true);
                        CounterMetricSnapshots<float> sampleT3 = packetsTx;
                        PacketsTxErrors = packetsTx;
                        Add(sampleT3);
                        continue;
                }
            }
        }

        /// <summary>
        /// The matched NetworkInterface is kept so that the Instances sort can read its status,
        /// type and description.
        /// </summary>
        public NetworkInterface Adapter { get; private set; }
        public MetricSnapshots<float> BytesRxPerSecond { get; private set; }
        public MetricSnapshots<float> BytesTxPerSecond { get; private set; }
        public MetricSnapshots<float> PacketsRxErrors { get; private set; }
        public MetricSnapshots<float> PacketsTxErrors { get; private set; }
        #endregion
    }
}
