/*
 * Finds receivers on the local network over mDNS and turns each answering host into an endpoint
 * object. The public Discover overloads split a total scan time into back-to-back resolve passes.
 * Each pass builds an endpoint from a host's first matching service and its TXT properties, and
 * keeps only those that carry both a product key and a version key. Results from all passes are
 * merged and deduplicated through the endpoint's value equality. Failures are logged and rethrown,
 * except during endpoint construction, where a failure becomes null so that one bad host is
 * skipped.
 */
namespace Crestron.Zalbera.Selrono
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Crestron.Zalbera.Common.Impl.Logger;
    using Crestron.Zalbera.Common.Interfaces.Canvas;
    using Crestron.Zalbera.Presentation.Core;
    using Crestron.Zalbera.Presentation.Core.Interfaces;
    using Crestron.Zalbera.Presentation.Core.Utilities;
    using CSharp.Toolkit.Extensions;
    using m360.net;
    using m360.net.messaging.receiver;
    using Zeroconf;

    /// <summary>
    /// Extension methods on the sender, so callers can write service.Discover(). The static
    /// constructor below runs once, before any method of this class is first called.
    /// </summary>
    internal static class SelronoDiscovery
    {
        /// <summary>
        /// Fallback product name used when a receiver's TXT record has no product_name key.
        /// ToProductName also returns it.
        /// </summary>
        public const string Product = "Crestron Electronics, Inc.";

        private const string Tag = "selrono.discovery";

        /// <summary>
        /// The mDNS service type queried by every resolve, and the key read from each host's
        /// Services. ExtractServices matches it exactly and case-sensitively.
        /// </summary>
        private const string Protocol = "_airplay._tcp.local.";

        /// <summary>
        /// Total default scan budget: 1.3 × 4 + 0.65 = 5.85 s. DiscoverInternal divides it across
        /// DefaultRetries passes, giving 2.925 s each.
        /// </summary>
        private static readonly TimeSpan DefaultScanTime = TimeSpan.FromSeconds(1.3 + 1.3 + 1.3 + 1.3 + 0.65);

        /// <summary>
        /// Number of sequential resolve passes made by the first two Discover overloads.
        /// </summary>
        private const int DefaultRetries = 2;

        static SelronoDiscovery()
        {
            // Routes the Zeroconf library's debug, info and error output into this program's log
            // under the zeroconf tag.
            Zeroconf.Logging.Debug = content => Log.Debug("zeroconf", content);
            Zeroconf.Logging.Info = content => Log.Info("zeroconf", content);
            Zeroconf.Logging.Error = content => Log.Error("zeroconf", content);
        }

        /// <summary>
        ///   discover
        /// </summary>
        public static IEnumerable<IZalbeRaReceiverEndpoint> Discover(this SelronoZalbeRaSender service)
        {
            // Uses the default 5.85 s budget and two passes.
            return Discover(service, DefaultScanTime);
        }

        /// <summary>
        ///   discover
        /// </summary>
        public static IEnumerable<IZalbeRaReceiverEndpoint> Discover(this SelronoZalbeRaSender service, TimeSpan scanTime)
        {
            return DiscoverInternal(service, scanTime, DefaultRetries);
        }

        /// <summary>
        ///   discover
        /// </summary>
        public static IEnumerable<IZalbeRaReceiverEndpoint> Discover(this SelronoZalbeRaSender service, TimeSpan scanTime, int retries)
        {
            // scanTime is the total across all passes, not the time for each pass.
            return DiscoverInternal(service, scanTime, retries);
        }

        /// <summary>
        ///   discover internal
        /// </summary>
        private static IEnumerable<IZalbeRaReceiverEndpoint> DiscoverInternal(this SelronoZalbeRaSender service, TimeSpan scanTime, int retries)
        {
            try
            {
                // Per-pass scan time is the total divided by the pass count, rounded to whole
                // ticks. Example: 5.85 s over 2 passes gives 29,250,000 ticks, which is 2.925 s.
                var interval = TimeSpan.FromTicks((long) Math.Round(scanTime.Ticks / (double)retries));

                var endpoints = new List<SelronoZalbeRaReceiverEndpoint>();

                // Passes run one after another, and each can wait up to 1.5 × its interval, so the
                // call may block for about 1.5 × scanTime. An exception in any pass ends the loop
                // and discards the results gathered so far.
                for(var attempt = 0; attempt < retries; ++attempt)
                {
                    Log.Debug(Tag, string.Format("task.discover  [{0}]  START  scan= {1}", attempt + 1, interval));

                    var found = Resolve(service, interval).ToList();

                    Log.Debug(Tag, string.Format("task.discover  [{0}]  COMPLETE  scan= {1}  count= {2}", attempt + 1, interval, found.Count));

                    // A host seen in several passes is added once per pass here. Duplicates are
                    // removed only at the end.
                    endpoints.AddRange(found); 
                }

                // Distinct uses the endpoint's Equals and GetHashCode, so two entries collapse
                // only when port, product, version, MAC and IP address all match. The earliest
                // entry is the one kept.
                return endpoints.Distinct().ToList();
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.discover  EXCEPTION  {0}", exception);

                // throw; preserves the original stack trace. Resolve also logs before rethrowing,
                // so a failed pass appears twice in the log.
                throw;
            }
        }

        /// <summary>
        /// Runs one blocking mDNS resolve. It waits for Zeroconf's task, converts each host into an
        /// endpoint, and keeps only non-null endpoints whose TXT data has both product and version
        /// keys.
        /// </summary>
        private static IEnumerable<SelronoZalbeRaReceiverEndpoint> Resolve(this SelronoZalbeRaSender service, TimeSpan scanTime)
        {
            try
            {
                // The wait limit is 1.5 × the scan time, computed in integer ticks. Example: 2.925
                // s gives 4.3875 s.
                var timeout = TimeSpan.FromTicks(3*scanTime.Ticks/2);

                var task = ZeroconfResolver.ResolveAsync(Protocol, scanTime, 1, 100);

                // Wait returns false on timeout instead of throwing, so completion is checked
                // below. If the task faults, Wait throws an AggregateException, which the catch
                // logs and rethrows.
                task.Wait(timeout);

                if(!task.IsCompleted)
                {
                    // A timeout is reported as a TaskException carrying the API timeout error
                    // code.
                    throw new TaskException<string>(ErrorCode.ApiErrorTimeoutReached, "Failed to discover", string.Empty);
                }

                // Create returns null for hosts it cannot build from, so the null check must come
                // before IsM360 is read.
                var endpoints =
                    task.Result.Select(host => SelronoZalbeRaReceiverEndpoint.Create(service, host))
                        .Where(x => x != null && x.IsM360).ToList();

                return endpoints;
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.discover.resolve  EXCEPTION  {0}", exception);

                throw;
            }
        }

        /// <summary>
        ///   sub_prod_to_name
        /// </summary>
        public static string ToProductName(this int product)
        {
            // Ignores the product number and returns the constant above for every input.
            return Product;
        }

        /// <summary>
        ///   extract services
        /// </summary>
        private static IEnumerable<IService> ExtractServices(this IZeroconfHost host, string protocol)
        {
            // The service key is compared exactly and case-sensitively. A host advertising the
            // type with different casing yields no service.
            return
                host.Services.Where(x => string.Equals(x.Key, protocol))
                    .Select(x => x.Value);
        }

        /// <summary>
        ///   extract key-value pairs
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> ExtractProperties(this IEnumerable<IService> services)
        {
            // Flattens every TXT dictionary of every service into one sequence of pairs. Duplicate
            // keys are kept at this stage.
            return services.SelectMany(x => x.Properties).SelectMany(x => x);
        }

        /// <summary>
        ///   extract service
        /// </summary>
        private static IService ExtractService(this IZeroconfHost host, string protocol)
        {
            // Returns null when the host has no matching service. The endpoint constructor then
            // fails with a null reference, and Create turns that into a null result.
            return ExtractServices(host, protocol).FirstOrDefault();
        }

        /// <summary>
        ///   extract key-value pairs
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> ExtractProperties(this IService service)
        {
            // A single service's TXT data may hold several dictionaries; they are all
            // concatenated.
            return service.Properties.SelectMany(x => x);
        }

        /// <summary>
        ///   string value w/ default
        /// </summary>
        private static string Value(this Dictionary<string, string> properties, string key, string @default)
        {
            // A missing key gives the default. A value that is present but empty is returned as it
            // is.
            return properties.TryGetValue(key, out string value) ? value : @default;
        }

        /// <summary>
        ///   bool value w/ default
        /// </summary>
        private static bool Value(this Dictionary<string, string> properties, string key, bool @default)
        {
            if(!properties.TryGetValue(key, out string value) || string.IsNullOrWhiteSpace(value))
                return @default;

            value = value.Trim().ToLower();

            // Only the first character counts, after trimming and lowercasing. "True", "t", "1"
            // and "10" give true; "yes" and "0" give false. A missing or blank value falls back to
            // the default.
            return value.StartsWith("t") || value.StartsWith("1");
        }

        /// <summary>
        ///   int value w/ default
        /// </summary>
        private static int Value(this Dictionary<string, string> properties, string key, int @default)
        {
            if(!properties.TryGetValue(key, out string value) || string.IsNullOrWhiteSpace(value)) 
                return @default;

            // Non-numeric text or an overflowing number gives the default. Example: "12a" returns
            // the default, while " 7" returns 7 because surrounding whitespace is allowed.
            return int.TryParse(value, out int parsed) ? parsed : @default;
        }

        private static bool IsM360Endpoint(this Dictionary<string, string> properties)
        {
            // Keys are checked as stored. The constructor lowercases them, so a TXT key written as
            // "Product" also matches.
            return properties.ContainsKey("product") && properties.ContainsKey("version");
        }

        private static string GetIpAddress(this IReadOnlyList<string> addresses)
        {
            var any = System.Net.IPAddress.Any;

            foreach(var address in addresses)
            {
                if(!System.Net.IPAddress.TryParse(address, out System.Net.IPAddress ip))
                {
                    continue;
                }

                if(ip.Equals(any))
                {
                    continue;
                }

                return ip.ToString();
            }

            return any.ToString();
        }

        /// <summary>
        ///   discover
        /// </summary>
        private static IEnumerable<IZalbeRaReceiverEndpoint> DiscoverServices()
        {
            // Diagnostic browse. It logs every service type and host that answers within the 2.5 s
            // browse as each one is found, then logs them again grouped. The returned array is
            // always empty.
            try
            {
                var timeout = TimeSpan.FromSeconds(2.5);
                var protocol = 1;
                var browse = 250;
                
                Action<string, string> callback = (proto, host) =>
                {
                    Log.Info(Tag, "task.discover  FOUND  proto= {0}  host= {1}", proto, host);
                };

                var task = ZeroconfResolver.BrowseDomainsAsync(timeout, protocol, browse, callback);

                // The 15 s outer wait bounds the whole browse call. An incomplete task is reported
                // as a timeout.
                task.Wait(TimeSpan.FromSeconds(15));

                if(!task.IsCompleted)
                {
                    throw new TaskException<string>(ErrorCode.ApiErrorTimeoutReached, "Failed to discover", string.Empty);
                }

                foreach(var pair in task.Result)
                {
                    Log.Info(Tag, "task.discover  service= {0}  hosts= {1}", pair.Key, pair.Concatenate());
                }

                return new IZalbeRaReceiverEndpoint[0];
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.discover  EXCEPTION  {0}", exception);

                throw;
            }
        }

        /// <summary>
        ///   discover
        /// </summary>
        private static IEnumerable<IZalbeRaReceiverEndpoint> DiscoverAuxiliary()
        {
            try
            {
                // Diagnostic resolve with a 3.5 s scan and a 5 s wait. It logs each host's
                // addresses, services, port, TTL and TXT pairs, and always returns an empty array.
                var task = ZeroconfResolver.ResolveAsync(Protocol,  TimeSpan.FromSeconds(3.5), 1, 250);

                task.Wait(TimeSpan.FromSeconds(5));

                if(!task.IsCompleted)
                {
                    throw new TaskException<string>(ErrorCode.ApiErrorTimeoutReached, "Failed to discover", string.Empty);
                }

                foreach(var host in task.Result)
                {
                    Log.Info(Tag, "task.discover  host  DisplayName= {0}  Id= {1}  IPAddress= {2}  IPAddresses= {3}",
                        host.DisplayName, host.Id, host.IPAddress, host.IPAddresses.Concatenate());

                    foreach(var service in host.Services)
                    {
                        Log.Info(Tag, "task.discover  host  Services= {0}", service.Key);

                        var value = service.Value;

                        Log.Info(Tag, "task.discover  host  \t Name= {0}  Port= {1}  Ttl= {2}", value.Name,
                            value.Port, value.Ttl);

                        foreach(var properties in value.Properties)
                        {
                            Log.Info(Tag, "task.discover  host  \t\t Properties= {0}",
                                properties.Select(x => string.Format("{0}= {1}", x.Key, x.Value)).Concatenate());
                        }
                    }
                }

                return new IZalbeRaReceiverEndpoint[0];
            }
            catch(Exception exception)
            {
                Log.Error(Tag, "task.discover  EXCEPTION  {0}", exception);

                throw;
            }
        }

        /// <summary>
        /// Snapshot of one resolved host. Every value except LastConnected is read once in the
        /// constructor. Equality uses port, product, version, MAC and IP address, but not hostname,
        /// TTL or capabilities.
        /// </summary>
        private class SelronoZalbeRaReceiverEndpoint : IZalbeRaReceiverEndpoint, IEquatable<SelronoZalbeRaReceiverEndpoint>
        {
            private readonly SelronoZalbeRaSender _service;
            private readonly IZeroconfHost _host;
            private readonly int _port;
            private readonly int _ttl;
            private readonly Dictionary<string, string> _properties;
            /// <summary>
            /// Flags derived from the numeric product TXT value. Each capability property below
            /// reads them through M360Tx.
            /// </summary>
            private readonly ReceiverCapabilityFlags  _capabilities;
            private readonly string _product;
            private readonly string _version;
            private readonly string _macAddress;
            private readonly string _ipAddress;
            private readonly bool _isM360Endpoint;
            private readonly string _hostname;

            public static SelronoZalbeRaReceiverEndpoint Create(SelronoZalbeRaSender service, IZeroconfHost host)
            {
                try
                {
                    // Any exception from the constructor is logged and becomes null, so Resolve
                    // can skip that host. Examples are a host without the service, or TXT keys
                    // that clash after lowercasing.
                    return new SelronoZalbeRaReceiverEndpoint(service, host);
                }
                catch(Exception exception)
                {
                    Log.Error(Tag, "Failed to create endpoint  EXCEPTION  host= {0}  {1}", host, exception);
                }

                return null;
            }

            private SelronoZalbeRaReceiverEndpoint(SelronoZalbeRaSender service, IZeroconfHost host)
            {
                _service = service;
                _host = host;

                var  value = host.ExtractService(Protocol);

                _port = value.Port;
                _ttl = value.Ttl;
                // Keys are lowercased for lookup. Two keys that differ only in case, or a key
                // repeated across TXT dictionaries, make ToDictionary throw an ArgumentException.
                _properties = value.ExtractProperties().OrderBy(x => x.Key).ToDictionary(x => x.Key.ToLower(), x => x.Value);
                _isM360Endpoint = _properties.IsM360Endpoint();
                // A missing or non-numeric product value becomes 0 before it is converted to
                // flags.
                _capabilities = M360Tx.ToReceiverCapabilities(_properties.Value("product", 0));
                _product = _properties.Value("product_name", SelronoDiscovery.Product);
                _version = _properties.Value("version", "0.0.0.0");
                // Fixed fallback MAC used when deviceid is absent. Because MAC is part of
                // equality, hosts that both lack deviceid can only be told apart by port, product,
                // version and IP.
                _macAddress = _properties.Value("deviceid", "00:10:7F:00:00:00");
                _ipAddress = _host.IPAddresses.GetIpAddress();

                // Only the name part is kept. Example: "0011AABBCCDD@Room" gives hostname "Room".
                // The parsed MAC is discarded, so MacAddress comes only from the TXT record. A
                // display name without that prefix is used whole.
                _host.DisplayName.ParseDeviceName(out var mac, out _hostname);
            }

            public IZalbeRaSender Service
            {
                get { return _service; }
            }

            public string Vendor
            {
                // The vendor comes from the sender's library, not from the TXT record.
                get { return _service.Library.Manufacturer; }
            }

            public string Product
            {
                get { return _product; }
            }

            public string Version
            {
                get { return _version; }
            }

            public string Hostname
            {
                get { return _hostname; }
            }

            public string Address
            {
                get { return _ipAddress; }
            }

            public string MacAddress
            {
                get { return _macAddress; }
            }

            /// <summary>
            /// Always empty for discovered endpoints.
            /// </summary>
            public string Code
            {
                get { return string.Empty; }
            }

            public bool IsLoginRequired
            {
                get { return M360Tx.IsPasswordRequired(_capabilities); }
            }

            public bool IsDiscovered
            {
                get { return true;  }
            }

            public bool IsAudioVolumeSupported
            {
                get { return M360Tx.IsAudioVolumeSupported(_capabilities); }
            }

            public bool IsRemoteAudioMuteSupported
            {
                get { return M360Tx.IsAudioMuteSupported(_capabilities); }
            }

            public bool IsQuadLayoutSupported
            {
                get { return M360Tx.IsQuadViewSupported(_capabilities); }
            }

            public bool IsRemoteViewSupported
            {
                get { return M360Tx.IsRemoteViewSupported(_capabilities); }

            }

            public bool IsProjectionLocked
            {
                get { return M360Tx.IsProjectionLocked(_capabilities); }

            }

            public bool IsCanvasSupported
            {
                get { return M360Tx.IsCanvasSupported(_capabilities); }
            }

            public bool IsWirelessConferencingSupported
            {
                get { return M360Tx.IsWirelessConferenceSupported(_capabilities); }
            }

            public bool IsAutoPresentDisabled
            {
                get { return M360Tx.IsAutoPresentDisabled(_capabilities); }
            }

            public bool IsM360
            {
                get { return _isM360Endpoint; }
            }

            public bool IsPersisted
            {
                get { return false; }
            }

            public DateTime LastConnected { get; set; }

            public override string ToString()
            {
                var builder = new System.Text.StringBuilder();

                var initial = false;

                // Each item is passed to the toolkit's Append(value, ref initial) overload. Flags
                // appear as labels only when true. LastConnected appears only when it is later
                // than 40 years before today, which leaves out the unset DateTime.MinValue.
                builder.AppendFormat("Endpoint.{0}", _service.Library.Technology).Append("[")
                    .Append(Hostname, ref initial)
                    .Append(Address, ref initial)
                    .Append(MacAddress, ref initial)
                    .Append(Code, ref initial)
                    .Append(Vendor, ref initial)
                    .Append(Product, ref initial)
                    .Append(Version, ref initial)
                    .Append(IsLoginRequired? "login-required" : string.Empty, ref initial)
                    .Append(IsDiscovered ? "discovered" : string.Empty, ref initial)
                    .Append(IsAudioVolumeSupported ? "volume-supported" : string.Empty, ref initial)
                    .Append(IsRemoteAudioMuteSupported ? "mute-supported" : string.Empty, ref initial)
                    .Append(IsQuadLayoutSupported ? "quad-view-supported" : string.Empty, ref initial)
                    .Append(LastConnected > DateTime.Today.AddYears(-40) ? LastConnected.ToString("s") : string.Empty, ref initial)
                    .Append(string.Format("{0}", _capabilities), ref initial)
                    .Append(_properties.Select(x => string.Format("{0}= {1}", x.Key, x.Value)).Concatenate(), ref initial)
                    .Append("]");

                return builder.ToString();
            }

            public bool Equals(SelronoZalbeRaReceiverEndpoint other)
            {
                if(ReferenceEquals(null, other)) return false;
                if(ReferenceEquals(this, other)) return true;
                // Hostname, TTL and capabilities are not compared, so hosts that differ only in
                // those count as equal and Distinct keeps one of them.
                return _port == other._port && string.Equals(_product, other._product) && string.Equals(_version, other._version) && string.Equals(_macAddress, other._macAddress) && string.Equals(_ipAddress, other._ipAddress);
            }

            public override bool Equals(object obj)
            {
                if(ReferenceEquals(null, obj)) return false;
                if(ReferenceEquals(this, obj)) return true;
                // Requires the exact same runtime type, so an instance of a derived type never
                // compares equal.
                if(obj.GetType() != this.GetType()) return false;
                return Equals((SelronoZalbeRaReceiverEndpoint) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Combines the same five fields as Equals, so equal endpoints always get equal
                    // hashes. unchecked lets the multiply by 397 wrap around on overflow instead
                    // of throwing.
                    var hashCode = _port;
                    hashCode = (hashCode*397) ^ (_product != null ? _product.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_version != null ? _version.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_macAddress != null ? _macAddress.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_ipAddress != null ? _ipAddress.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }
    }
}
