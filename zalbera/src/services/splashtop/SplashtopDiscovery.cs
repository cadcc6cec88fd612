/*
 * Finds receivers that advertise the _airplay._tcp.local. service over Zeroconf and wraps each
 * resolved host in an endpoint whose product, version and device id come from that service's TXT
 * properties. The Discover overloads all go through DiscoverInternal, which splits the total scan
 * time into one slice per retry, calls Resolve once per slice, and merges the results with
 * Distinct, relying on the endpoint's value equality. Resolve waits up to 1.5 times its slice and
 * keeps only endpoints that were built successfully and carry both "product" and "version"
 * properties. The static constructor sends Zeroconf's own log output to the application log before
 * any scan runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;
using zalbera.services.definitions;
using m360.net;
using m360.net.messaging.receiver;
using Zeroconf;


namespace zalbera.services.splashtop
{
    internal static class SplashtopDiscovery
    {
        // compatible products
        public const string Product = "Crestron Electronics, Inc.";

        // zeroconf
        private const string Tag = "splashtop.discovery";
        /// <summary>
        /// Used both to browse the network and to pick the matching service out of each resolved
        /// host.
        /// </summary>
        private const string Protocol = @"_airplay._tcp.local.";

        // default configuration
        private static readonly TimeSpan DefaultScanTime = TimeSpan.FromSeconds(5.85);
        /// <summary>
        /// With the defaults each of the two scans gets 5.85 s / 2 = 2.925 s.
        /// </summary>
        private const int DefaultRetries = 2;

        /// <summary>
        /// Runs before the class is first used, so the log hooks are in place before any
        /// ResolveAsync call.
        /// </summary>
        static SplashtopDiscovery()
        {
            Zeroconf.Logging.Debug = message => Log.Debug("zeroconf", message);
            Zeroconf.Logging.Info  = message => Log.Info("zeroconf", message);
            Zeroconf.Logging.Error = message => Log.Error("zeroconf", message);
        }

        #region Splashtop Apparatus
        /// <summary>
        /// Immutable snapshot of one resolved host. All fields except LastConnected are fixed at
        /// construction, and equality is by value so repeated sightings collapse in Distinct.
        /// </summary>
        private class SplashtopZalbeRaReceiverEndpoint : IZalbeRaReceiverEndpoint, IEquatable<SplashtopZalbeRaReceiverEndpoint>
        {
            /// <summary>
            /// Any construction failure is logged and turned into null, which Resolve filters out.
            /// A host with no service under Protocol is one such case: ExtractService gives null
            /// and reading Port then throws.
            /// </summary>
            public static SplashtopZalbeRaReceiverEndpoint Create(SplashtopZalbeRaSender service, IZeroconfHost host)
            {
                try {
                    return new SplashtopZalbeRaReceiverEndpoint(service, host);
                }
                catch (Exception e) {
                    Log.Error(Tag, "Failed to create endpoint  EXCEPTION  host= {0}  {1}", host, e);
                }

                return null;
            }

            private SplashtopZalbeRaReceiverEndpoint(SplashtopZalbeRaSender service, IZeroconfHost host)
            {
                _service    = service;
                _host       = host;

                var service1 = ExtractService(host, Protocol);
                _port           = service1.Port;
                _ttl            = service1.Ttl;
                // Keys are lowercased so the lowercase lookups below match whatever case was
                // advertised. Two keys that collide after lowercasing, or a key repeated across
                // property sets, make ToDictionary throw, and Create then returns null.
                _properties     = ExtractProperties(service1)
                                    .OrderBy(x => x.Key)
                                    .ToDictionary(
                                        x => x.Key.ToLower(),
                                        x => x.Value
                                    );


                _isM360Endpoint = IsM360Endpoint(_properties);
                // A missing, blank or non-numeric "product" becomes 0 before conversion to
                // capability flags. All capability properties below derive from this value.
                _capabilities   = M360Tx.ToReceiverCapabilities(Value(_properties, "product", (int) 0));
                _product        = Value(_properties, "product_name",   Product);
                _version        = Value(_properties, "version",        @"0.0.0.0");
                _macAddress     = Value(_properties, "deviceid",       @"00:10:7F:00:00:00");
                _ipAddress      = GetIpAddress(_host.IPAddresses);
            }

            public IZalbeRaSender Service
            {
                get { return _service; }
            }

            public string Vendor
            {
                // Comes from the sender's library, not from the advertisement.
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
                get { return _host.DisplayName; }
            }

            public string Address
            {
                get { return _ipAddress; }
            }

            public string MacAddress
            {
                get { return _macAddress; }
            }

            public string Code
            {
                // Discovered endpoints carry no code, so this is always empty.
                get { return String.Empty; }
            }

            public bool IsLoginRequired
            {
                get { return M360Tx.IsPasswordRequired(_capabilities); }
            }

            public bool IsDiscovered
            {
                get { return true; }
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

            public bool IsM360
            {
                get { return _isM360Endpoint; }
            }

            public bool IsPersisted
            {
                get { return false; }
            }

            public DateTime LastConnected { get; set; }

            /// <summary>
            /// LastConnected is only printed when later than 40 years before today, so an unset
            /// DateTime (year 1) is left out.
            /// </summary>
            public override string ToString()
            {
                var sb              = new System.Text.StringBuilder();
                var wasPreviousPass = false;
                sb
                   .AppendFormat("Endpoint.{0}", _service.Library.Technology).Append('[')
                   .Append(Hostname, ref wasPreviousPass)
                   .Append(Address, ref wasPreviousPass)
                   .Append(MacAddress, ref wasPreviousPass)
                   .Append(Code, ref wasPreviousPass)
                   .Append(Vendor, ref wasPreviousPass)
                   .Append(Product, ref wasPreviousPass)
                   .Append(Version, ref wasPreviousPass)
                   .Append(IsLoginRequired ? @"login-required" : String.Empty, ref wasPreviousPass)
                   .Append(IsDiscovered ? @"discovered" : String.Empty, ref wasPreviousPass)
                   .Append(IsAudioVolumeSupported ? @"volume-supported" : string.Empty, ref wasPreviousPass)
                   .Append(IsRemoteAudioMuteSupported ? @"mute-supported" : string.Empty, ref wasPreviousPass)
                   .Append(IsQuadLayoutSupported ? @"quad-view-supported" : String.Empty, ref wasPreviousPass)
                   .Append(LastConnected > DateTime.Today.AddYears(-40) ? LastConnected.ToString("s") : String.Empty, ref wasPreviousPass)
                   .Append(String.Format("{0}", _capabilities), ref wasPreviousPass)
                   .Append(_properties.Select(x => String.Format("{0}= {1}", x.Key, x.Value)).Concatenate(), ref wasPreviousPass)
                   .Append(']')
                ;

                return sb.ToString();
            }

            /// <summary>
            /// Compares port, product, version, MAC and IP only. Hostname, TTL, capabilities and
            /// the raw properties are ignored, so the same receiver seen in two scans compares
            /// equal.
            /// </summary>
            public bool Equals(SplashtopZalbeRaReceiverEndpoint other)
            {
                if (other == null) {
                    return false;
                }
                if (ReferenceEquals(this, other)) {
                    return true;
                }
                return _port == other._port && string.Equals(_product, other._product) && string.Equals(_version, other._version) && string.Equals(_macAddress, other._macAddress) && string.Equals(_ipAddress, other._ipAddress);
            }

            public override bool Equals(Object obj)
            {
                if (obj == null) {
                    return false;
                }
                if (ReferenceEquals(this, obj)) {
                    return true;
                }
                // The exact type check keeps an instance of any derived type from being equal to
                // this one.
                return obj.GetType() == GetType() && Equals((SplashtopZalbeRaReceiverEndpoint) obj);
            }

            public override int GetHashCode()
            {
                // Hashes the same five fields as Equals so the two stay consistent. unchecked lets
                // the multiply by 397 wrap on overflow instead of throwing.
                unchecked {
                    var hashCode = _port;
                    hashCode = (hashCode*397) ^ (_product != null ? _product.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_version != null ? _version.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_macAddress != null ? _macAddress.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (_ipAddress != null ? _ipAddress.GetHashCode() : 0);
                    return hashCode;
                }
            }

            private readonly SplashtopZalbeRaSender                _service;
            private readonly IZeroconfHost                          _host;
            private readonly Int32                                  _port;
            private readonly Int32                                  _ttl;
            private readonly Dictionary<String, String>             _properties;
            private readonly ReceiverCapabilityFlags                _capabilities;
            private readonly String                                 _product;
            private readonly String                                 _version;
            private readonly String                                 _macAddress;
            private readonly String                                 _ipAddress;
            private readonly Boolean                                _isM360Endpoint;
        }
        #endregion

        public static IEnumerable<IZalbeRaReceiverEndpoint> Discover(this SplashtopZalbeRaSender service)
        {
            // Uses 5.85 s split over 2 scans.
            return Discover(service, DefaultScanTime);
        }

        public static IEnumerable<IZalbeRaReceiverEndpoint> Discover(this SplashtopZalbeRaSender service, TimeSpan scanTime)
        {
            return DiscoverInternal(service, scanTime, DefaultRetries);
        }

        public static IEnumerable<IZalbeRaReceiverEndpoint> Discover(this SplashtopZalbeRaSender service, TimeSpan scanTime, Int32 retries)
        {
            return DiscoverInternal(service, scanTime, retries);
        }

        private static IEnumerable<IZalbeRaReceiverEndpoint> DiscoverInternal(this SplashtopZalbeRaSender service, TimeSpan scanTime, Int32 retries)
        {
            try {
                // The slice is the total divided by retries, rounded to whole ticks. With retries
                // at zero or below the loop never runs and an empty list is returned.
                var scanPeriod = TimeSpan.FromTicks((Int64) Math.Round((Double) scanTime.Ticks /retries));
                var results    = new List<SplashtopZalbeRaReceiverEndpoint>();

                for (var scanCount = 0; scanCount < retries; scanCount++) {
                    Log.Debug(Tag, "task.discover  [{0}]  START  scan= {1}", (scanCount + 1), scanPeriod);

                    // ToList forces the scan to finish here, so each pass is timed and counted on
                    // its own.
                    var endpoints = Resolve(service, scanPeriod).ToList();
                    Log.Debug(Tag, "task.discover  [{0}]  COMPLETE  scan= {1}  count= {2}", (scanCount + 1), scanPeriod, endpoints.Count);

                    results.AddRange(endpoints);
                }

                // Distinct uses the endpoint's Equals and GetHashCode, keeping the first sighting
                // of each receiver across all passes.
                return results.Distinct().ToList();
            }
            catch (Exception e) {
                Log.Error(Tag, "task.discover  EXCEPTION  {0}",  e);
                // A bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }
        }

        private static IEnumerable<SplashtopZalbeRaReceiverEndpoint> Resolve(this SplashtopZalbeRaSender service, TimeSpan scanTime)
        {
            try {
                // Allows 50% margin beyond the resolver's own scan window, e.g. a 2.925 s slice
                // waits at most about 4.39 s.
                var timeout  = TimeSpan.FromTicks((3*scanTime.Ticks)/2);
                // Asks the library for one retry with a 100 ms delay, so the whole scan fits
                // within its slice.
                var task = ZeroconfResolver.ResolveAsync(Protocol, scanTime, 1, 100);
                // Wait returns false on timeout without cancelling the task. A faulted task makes
                // Wait throw, and that exception is logged and rethrown below.
                task.Wait(timeout);
                if (!task.IsCompleted) {
                    throw new TaskException<String>(ErrorCode.DiscoverFailed, "Failed to discover", String.Empty);
                }
                // Drops hosts whose endpoint could not be built and hosts lacking the "product"
                // and "version" keys. ToList runs Create now, so its errors are logged inside this
                // scan.
                return task.Result.Select(host => SplashtopZalbeRaReceiverEndpoint.Create(service, host)).Where(x => x != null && x.IsM360).ToList();
            }
            catch (Exception e) {
                Log.Error(Tag, "task.discover.resolve  EXCEPTION  {0}",  e);
                throw;
            }
        }

        public static String ToProductName(this int product)
        {
            // The number is ignored and the fixed Product constant is returned for any input.
            return Product;
        }

        #region Zeroconf helpers
        private static IEnumerable<IService> ExtractServices(this IZeroconfHost host, string protocol)
        {
            // Service keys must match the protocol exactly, case included.
            return host.Services.Where(x => String.Equals(x.Key, protocol)).Select(x => x.Value);
        }

        private static IEnumerable<KeyValuePair<string, string>> ExtractProperties(this IEnumerable<IService> services)
        {
            return services.SelectMany(x => x.Properties).SelectMany(x => x);
        }

        private static IService ExtractService(this IZeroconfHost host, string protocol)
        {
            return ExtractServices(host, protocol).FirstOrDefault();
        }

        private static IEnumerable<KeyValuePair<string, string>> ExtractProperties(this IService service)
        {
            // Properties is a sequence of dictionaries, one per property set. They are flattened
            // into one sequence, so a key present in two sets appears twice.
            return service.Properties.SelectMany(x => x);
        }
        #endregion

        private static String Value(this Dictionary<String, String> properties, string key, string @default)
        {
            String value;
            // A key that is present returns its value as-is, even when empty.
            return properties.TryGetValue(key, out value) ? value : @default;
        }

        private static Boolean Value(this Dictionary<String, String> properties, string key, Boolean @default)
        {
            String value;
            if (!properties.TryGetValue(key, out value) || String.IsNullOrWhiteSpace(value)) {
                return @default;
            }
            value = value.Trim().ToLower();
            // True for values starting with "t" or "1" after trimming and lowercasing, e.g. "
            // True" or "1". "yes" gives false, and blank gives the default.
            return value.StartsWith("t") || value.StartsWith("1");
        }

        private static int Value(this Dictionary<String, String> properties, string key, int @default)
        {
            String value;
            if (!properties.TryGetValue(key, out value) || String.IsNullOrWhiteSpace(value)) {
                return @default;
            }
            int result;
            // Both blank and unparsable text give the default, e.g. "abc" yields 0 when the
            // default is 0.
            return Int32.TryParse(value, out result) ? result : @default;
        }

        private static Boolean IsM360Endpoint(this Dictionary<String, String> properties)
        {
            // Only the presence of both keys matters, not their values. The keys are lowercase
            // because the dictionary keys were lowercased.
            return properties.ContainsKey(@"product") && properties.ContainsKey(@"version");
        }

        private static string GetIpAddress(this IReadOnlyList<string> addresses)
        {
            var invalid = IPAddress.Any;

            foreach (var address in addresses) {
                IPAddress parsed;
                if (IPAddress.TryParse(address, out parsed) && !parsed.Equals(invalid)) {
                    return parsed.ToString();
                }
            }
            return invalid.ToString();
        }
    }
}
