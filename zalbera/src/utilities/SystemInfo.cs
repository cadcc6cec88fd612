/*
 * Gathers facts about the host machine and operating system and turns them into text for log lines
 * and for the user-agent string. The nested OS class works out product, version, architecture,
 * service pack and release id once, in its static constructor, and both UserAgent and ToString
 * read those fields. Computer fills manufacturer, model and an identifier on first use under one
 * shared lock. The identifier hashes the product UUID together with the sorted MAC addresses from
 * the network enumeration, then adds a random hashed part. Network enumeration logs and swallows
 * its failures, so callers get whatever adapters were read before the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using zalbera.services;
using zalbera.services.definitions;
using zalbera.utilities.wmi;
using zalbera.ViewModels;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;
using Microsoft.Win32;

namespace zalbera.utilities
{
    internal static class SystemInfo
    {
        #region Public Constants
        /// <summary>
        /// Written into the user agent straight after the leading program token, before the
        /// parenthesised OS details.
        /// </summary>
        public const string ProtocolVersion = "3.0";
        #endregion


        #region Private Constants
        private const string Tag            = "system.info";
        private const string NetworkTag     = "network";
        /// <summary>
        /// Placed between the key/value items of ToString and between the unicast addresses of one
        /// adapter.
        /// </summary>
        private const string Separator      = " | ";
        #endregion


        #region Static Constructors
        static SystemInfo()
        {
            // Starts as an empty array rather than null, so callers can enumerate before anything
            // has assigned a list of sources.
            VideoSources = new VideoSource[0];
        }
        #endregion


        #region Static Properties
        public static IEnumerable<VideoSource> VideoSources { get; set; }

        public static string UserAgent
        {
            get
            {
                var builder = new StringBuilder();
                // Produces text such as "ZalbeRa/3.0 (Win 10; 64-bit; 10.0.x; <ReleaseId>; ENU)
                // Tech/Ver ZalbeRa/<build>". The ReleaseId and service pack parts are left out
                // when they are blank.
                builder.Append("ZalbeRa/").Append(ProtocolVersion).
                        Append(" (").
                        Append(OS.ProductString).Append("; ").
                        Append(OS.ArchitectureString).Append("; ").
                        Append(OS.VersionString).Append("; ");

                if (string.IsNullOrWhiteSpace(OS.WinVer) == false) builder.Append(OS.WinVer).Append("; ");

                if (string.IsNullOrWhiteSpace(OS.ServicePack) == false) builder.Append(OS.ServicePack).Append("; ");

                // The configured culture gives its three-letter Windows language name, so en-US
                // becomes ENU.
                builder.Append(SettingsViewModel.GetConfigCultureInfo().ThreeLetterWindowsLanguageName).Append(")");

                // Each library reported for App.LibraryPath adds a " Technology/Version" token
                // after the closing parenthesis. Nothing is cached, so the library lookup runs
                // again on every read of this property.
                foreach (var library in ZalbeRaService.LibraryInformation(App.LibraryPath))
                {
                    builder.Append(" ").
                            Append(library.Technology).Append("/").
                            Append(library.Version);
                }

                builder.Append(" ZalbeRa/").Append(BuildSystem.Version);

                return builder.ToString();
            }
        }

        public static string Hostname { get { return Environment.MachineName; } }
        #endregion


        #region Public Methods
        /// <summary>
        /// Produces a line such as "[ os= Win 10 (64-bit) (10.0.19045.0) (&lt;ReleaseId&gt;) |
        /// machine= HOST ]". Any exception while building it yields an empty string instead of
        /// propagating.
        /// </summary>
        public static string ToString()
        {
            try
            {
                var builder   = new StringBuilder();
                // Shared by the Add calls through ref, so the separator goes only between items:
                // the first Add sets it, and later ones prefix " | ".
                var append    = false;

                builder.Append("[ ").
                        Add(ref append).
                        Add("machine",  Environment.MachineName,    ref append).
                        Append(" ]");

                return builder.ToString();
            }
            catch { }

            return string.Empty;
        }
        #endregion


        #region Network Information
        /// <summary>
        /// Returns one entry per non-loopback interface. Interfaces that throw while their
        /// properties are read are logged and skipped, and a failure of the enumeration itself
        /// returns the adapters collected so far, possibly none.
        /// </summary>
        private static IEnumerable<NetworkAdapterInfo> GetNetworkInformation()
        {
            var adapters = new List<NetworkAdapterInfo>();

            try
            {
                // Sorting by OperationalStatus puts Up interfaces first, because Up is the lowest
                // enum value. Type and then name break ties, so the order is stable from call to
                // call.
                var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(@interface => (@interface.NetworkInterfaceType != NetworkInterfaceType.Loopback && IsNetworkType(@interface))).
                                                          OrderBy(x => x.OperationalStatus).
                                                          ThenBy (x => x.NetworkInterfaceType).
                                                          ThenBy (x => x.Name);

                foreach (var @interface in interfaces)
                {
                    // A try for each interface keeps one unreadable adapter from dropping the rest
                    // of the list.
                    try
                    {
                        var properties = @interface.GetIPProperties();

                        // PhysicalAddress.ToString gives hex digits without separators. Gateway
                        // and Addresses keep only IPv4 (InterNetwork) entries.
                        var adapter = new NetworkAdapterInfo
                        {
                            Name                = @interface.Name,

                            Status              = @interface.OperationalStatus,
                            Type                = @interface.NetworkInterfaceType,
                            SupportsMulticast   = @interface.SupportsMulticast,

                            Mac                 = @interface.GetPhysicalAddress().ToString(),
                            Gateway             = Get(properties.GatewayAddresses,  AddressFamily.InterNetwork),
                            Addresses           = Get(properties.UnicastAddresses,  AddressFamily.InterNetwork)
                        };

                        adapters.Add(adapter);
                    }
                    catch (Exception x)
                    {
                        Log.Error(NetworkTag, "network.info  {0}  EXCEPTION  {1}", @interface, x);
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error(NetworkTag, "network.info  EXCEPTION  {0}", x);
            }

            return adapters;
        }

        /// <summary>
        /// Writes one header log line per adapter, in the sorted order produced by
        /// GetNetworkInformation.
        /// </summary>
        public static void PrintNetworkInformation()
        {
            foreach (var adapter in GetNetworkInformation())
            {
                Log.Header(NetworkTag, "network.info  status= {0}  name= {1}  type= {2}  multicast= {3}  mac= {4}  gateway= {5}  address= {6}",
                    adapter.Status,
                    adapter.Name,
                    adapter.Type,
                    adapter.SupportsMulticast,
                    adapter.Mac,
                    adapter.Gateway,
                    adapter.Addresses);
            }
        }

        /// <summary>
        /// Accepts every interface, so the loopback test in the query is the only filter applied.
        /// </summary>
        private static bool IsNetworkType(NetworkInterface @interface)
        {
            return true;
        }

        /// <summary>
        /// Only the first gateway of the requested family is reported. The result is empty when
        /// there is none or when reading fails.
        /// </summary>
        private static string Get(GatewayIPAddressInformationCollection addresses, AddressFamily family)
        {
            try
            {
                var address = addresses.FirstOrDefault(x => x.Address != null && x.Address.AddressFamily == family);

                return (address == null) ? string.Empty : address.Address.ToString();
            }
            catch { };

            return string.Empty;
        }

        private static string Get(UnicastIPAddressInformationCollection addresses, AddressFamily family)
        {
            try
            {
                return addresses.Where(x => x.Address != null  &&  x.Address.AddressFamily == family).
                                 Select(x => new { Address = (x.Address != null)      ? x.Address.ToString()   : string.Empty,
                                                   Mask    = (x.IPv4Mask != null)     ? x.IPv4Mask.ToString()  : string.Empty }).
                                 Select(x => string.Format("{0} [ {1} ]", x.Address, x.Mask)).
                                 Concatenate(Separator);
            }
            catch { }

            return string.Empty;
        }
        #endregion


        #region Computer Information
        /// <summary>
        /// Values are read lazily. A blank manufacturer, model or id triggers one GetComputerSystem
        /// call, which fills all three at once.
        /// </summary>
        public static class Computer
        {
            /// <summary>
            /// Serialises the WMI reads, the memory query and id generation across the properties.
            /// </summary>
            private static readonly object _sync = new object();

            private static string _manufacturer;
            private static string _model;
            private static ulong? _totalMemory;
            private static string _id;

            /// <summary>
            /// Because half of the id comes from a fresh GUID, the value differs for each new
            /// process or refill, even on the same machine.
            /// </summary>
            public  static string Id
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_id)) GetComputerSystem();

                    return _id;
                }
            }
            public static string Manufacturer
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_manufacturer)) GetComputerSystem();

                    return _manufacturer;
                }
            }
            public static string Model
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_model)) GetComputerSystem();

                    return _model;
                }
            }
            /// <summary>
            /// Cached in a nullable field, so the memory query runs once even when it reports zero.
            /// </summary>
            public static ulong TotalMemory
            {
                get
                {
                    if(_totalMemory == null) _totalMemory = GetTotalMemory();

                    return _totalMemory.GetValueOrDefault();
                }
            }

            /// <summary>
            /// Only the total figure is used. The available and load outputs are discarded.
            /// </summary>
            private static ulong GetTotalMemory()
            {
                lock(_sync)
                {
                    ulong available;
                    ulong total;
                    ulong load;

                    WinApi.GetMemoryStatus(out total, out available, out load);

                    return total;
                }
            }

            /// <summary>
            /// Fills all three fields together, so reading any one property also prepares the
            /// others.
            /// </summary>
            private static void GetComputerSystem()
            {
                lock (_sync)
                {
                    _manufacturer = WmiComputerSystem.Manufacturer;
                    // Falls back to a fixed manufacturer name when WMI returns nothing.
                    if (string.IsNullOrWhiteSpace(_manufacturer)) _manufacturer = "Microsoft";

                    _model = WmiComputerSystem.Model;
                    // Without a model from WMI, the OS product text such as "Win 10" stands in.
                    if (string.IsNullOrWhiteSpace(_model)) _model = OS.ProductString;

                    _id = GenerateUniqueId();
                }
            }

            /// <summary>
            /// Keeps the last maxLength characters of the hash. A 64-character hash with maxLength
            /// 12 gives start 52 and returns characters 52 to 63, while a hash shorter than
            /// maxLength is returned whole. Blank input is replaced by a new GUID first, so the
            /// result is never built from empty text.
            /// </summary>
            private static string GenerateHashedId(string id, int maxLength)
            {
                if (string.IsNullOrWhiteSpace(id)) id = Guid.NewGuid().ToString();;

                var hash   = DataProtection.Hash(id);
                var length = Math.Min(hash.Length, maxLength);
                var start  = hash.Length - length;

                return hash.Substring(start, length);
            }

            /// <summary>
            /// MACs are sorted before joining so that the enumeration order of adapters cannot
            /// change the id. They are appended after the product UUID and hashed together.
            /// </summary>
            private static string GenerateDeviceId(int maxLength)
            {
                var networking = string.Join("", GetNetworkInformation().OrderBy(x => x.Mac).
                                                                         Select  (x => x.Mac));

                var id = GenerateHashedId(WmiComputerSystemProduct.Uuid + networking, maxLength);

                Log.Debug(Tag, string.Format("SystemInfo.Device.Id= {0} : {1}", id, id.Length));

                return id;
            }

            private static string GenerateRandomId(int maxLength)
            {
                var id = GenerateHashedId(Guid.NewGuid().ToString(), maxLength);

                Log.Debug(Tag, string.Format("SystemInfo.Random.Id= {0} : {1}", id, id.Length));

                return id;
            }

            /// <summary>
            /// Two 12-character parts joined by "|" give an id of at most 25 characters, stable
            /// device part first and random part second.
            /// </summary>
            private static string GenerateUniqueId()
            {
                var id = GenerateDeviceId(12) + "|" + GenerateRandomId(12);

                Log.Highlight(Tag, string.Format("SystemInfo.Computer.Id= {0} : {1}", id, id.Length));

                return id;
            }
        }

        /// <summary>
        /// Plain data holder describing one display. Nothing in this class fills it.
        /// </summary>
        public class VideoSource
        {
            public  string              Name         { get; set; }
            public  int                 Id           { get; set; }
            public  string              Device       { get; set; }
            public  bool                IsPrimary    { get; set; }
            public  bool                IsVirtual    { get; set; }
            public  Size                Resolution   { get; set; }
            public  DisplayManager.AspectRatio    AspectRatio  { get; set; }
            public  Size                Dpi          { get; set; }
        }
        #endregion


        #region OS Information
        public enum TypeOfArchitecture
        {
            x86,
            x64,
        }

        public enum TypeOfProduct
        {
            Unknown,

            Win2K,
            WinXP,
            WinNT,
            WinVista,
            Win7,
            Win8,
            Win8_1,
            Win10,

            Win98,
            Win95,
            Win32S,
            WinCE,

            MacOS,
            Unix,

            Xbox
        }

        /// <summary>
        /// All fields are readonly and set once by the static constructor on first access to OS.
        /// UserAgent, ToString and the computer model fallback all read them.
        /// </summary>
        public static class OS
        {
            public static readonly TypeOfProduct     Product;
            public static readonly string            ProductString;

            public static readonly TypeOfArchitecture Architecture;
            public static readonly string             ArchitectureString;

            public static readonly Version           Version;
            public static readonly string            VersionString;
            public static readonly string            ServicePack;
            public static readonly string            WinVer;

            /// <summary>
            /// Product must be set before ProductString, and Architecture before
            /// ArchitectureString, because each string is derived from the enum value just stored.
            /// </summary>
            static OS()
            {
                Product         = GetPlatform();
                ProductString   = SystemInfo.ToString(Product);

                var os = Environment.OSVersion;

                // When OSVersion is unavailable, version 6.1 is assumed and the service pack is
                // left empty.
                Version         = (os != null) ? os.Version     : new Version(6, 1);
                VersionString   = Version.ToString();
                ServicePack     = (os != null) ? os.ServicePack : string.Empty;

                Architecture       = Environment.Is64BitOperatingSystem ? TypeOfArchitecture.x64 : TypeOfArchitecture.x86;
                ArchitectureString = SystemInfo.ToString(Architecture);

                // Empty when the ReleaseId registry value is missing, blank or unreadable. Callers
                // then leave that part out.
                WinVer = GetWinVer();
            }
        }
        #endregion


        #region Internals
        /// <summary>
        /// Appends the OS item, for example "os= Win 10 (64-bit) (10.0.19045.0)". The release id
        /// and service pack are added in their own parentheses only when non-blank.
        /// </summary>
        private static StringBuilder Add(this StringBuilder builder, ref bool append)
        {
            if (append) builder.Append(Separator);

            append = true;

            builder.Append("os= ");
            builder.Append(OS.ProductString);
            builder.Append(Environment.Is64BitOperatingSystem ? " (64-bit)" : " (32-bit)");
            builder.AppendFormat(" ({0})", OS.VersionString);

            var winver = OS.WinVer;
            if (string.IsNullOrWhiteSpace(winver) == false) builder.AppendFormat(" ({0})", winver);

            var servicePack = OS.ServicePack;
            if (string.IsNullOrWhiteSpace(servicePack) == false) builder.AppendFormat(" ({0})", servicePack);

            return builder;
        }

        /// <summary>
        /// Blank values are skipped entirely, so they neither print their key nor set the separator
        /// flag.
        /// </summary>
        private static StringBuilder Add(this StringBuilder builder, string key, string value, ref bool append)
        {
            if (string.IsNullOrWhiteSpace(value) == false)
            {
                if (append) builder.Append(Separator);

                append = true;

                builder.AppendFormat("{0}= {1}", key, value);
            }

            return builder;
        }

        /// <summary>
        /// Values outside the two defined architectures map to "&lt;UNKNOWN&gt;".
        /// </summary>
        private static string ToString(TypeOfArchitecture architecture)
        {
            switch (architecture)
            {
                case TypeOfArchitecture.x86:        return "32-bit";
                case TypeOfArchitecture.x64:        return "64-bit";
            }

            return "<UNKNOWN>";
        }

        private static string ToString(TypeOfProduct product)
        {
            switch (product)
            {
                case TypeOfProduct.Win2K:        return "Win 2K";
                case TypeOfProduct.WinXP:        return "Win XP";
                case TypeOfProduct.WinNT:        return "Win NT";
                case TypeOfProduct.WinVista:     return "Win Vista";
                case TypeOfProduct.Win7:         return "Win 7";
                case TypeOfProduct.Win8:         return "Win 8";
                case TypeOfProduct.Win8_1:       return "Win 8.1";
                case TypeOfProduct.Win10:        return "Win 10";

                case TypeOfProduct.Win98:        return "Win 98";
                case TypeOfProduct.Win95:        return "Win 95";
                case TypeOfProduct.Win32S:       return "Win 32S";
                case TypeOfProduct.WinCE:        return "Win CE";

                case TypeOfProduct.MacOS:        return "macOS";
                case TypeOfProduct.Unix:         return "Unix";

                case TypeOfProduct.Xbox:         return "XBOX";
            }

            // Unknown falls through here and reports the runtime's PlatformID name, with
            // "<UNKNOWN>" only when OSVersion itself is null.
            var os = Environment.OSVersion;
            if (os != null) return os.Platform.ToString();

            return "<UNKNOWN>";
        }

        /// <summary>
        /// Maps Environment.OSVersion to a product by platform and then by major and minor version.
        /// For example, Win32NT 6.3 becomes Win8_1 and Win32NT 5.2 becomes WinXP.
        /// </summary>
        private static TypeOfProduct GetPlatform()
        {
            var os = Environment.OSVersion;
            if (os == null) return TypeOfProduct.Unknown;

            var platform = os.Platform;
            var version  = os.Version;

            switch (platform)
            {
                case PlatformID.Win32NT:
                    switch (version.Major)
                    {
                        case 5:
                            switch (version.Minor)
                            {
                                case 0: return TypeOfProduct.Win2K;
                                // Minor versions 1 and above under major 5 count as XP.
                                default: return (version.Minor >= 1) ? TypeOfProduct.WinXP : TypeOfProduct.WinNT;
                            }

                        case 6:
                            switch (version.Minor)
                            {
                                case 0: return TypeOfProduct.WinVista;
                                case 1: return TypeOfProduct.Win7;
                                case 2: return TypeOfProduct.Win8;
                                // Any 6.x with minor 3 or higher is treated as 8.1.
                                default: return (version.Minor >= 3) ? TypeOfProduct.Win8_1 : TypeOfProduct.WinNT;
                            }

                        case 10:
                            return TypeOfProduct.Win10;
                    }

                    // Win32NT majors other than 5, 6 and 10, for example 4, are reported as WinNT.
                    return TypeOfProduct.WinNT;

                case PlatformID.Win32Windows:
                    // 4.10 counts as Win98 because the minor is above 0, while 4.0 stays Win95.
                    // Any major above 4 is also Win98.
                    return ((version.Major > 4) || ((version.Major == 4) && (version.Minor > 0))) ? TypeOfProduct.Win98 : TypeOfProduct.Win95;

                case PlatformID.Win32S:    return TypeOfProduct.Win32S;
                case PlatformID.WinCE:     return TypeOfProduct.WinCE;

                case PlatformID.MacOSX:    return TypeOfProduct.MacOS;
                case PlatformID.Unix:      return TypeOfProduct.Unix;
                case PlatformID.Xbox:      return TypeOfProduct.Xbox;
            }

            return TypeOfProduct.Unknown;
        }

        private static string GetWinVer()
        {
            try
            {
                using (var current = Registry.LocalMachine)
                {
                    using (var key = current.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (key != null)
                        {
                            // A ReleaseId stored with a non-string registry type fails the as-cast
                            // and is treated as missing.
                            var value = key.GetValue("ReleaseId") as string;
                            if (string.IsNullOrWhiteSpace(value) == false) return value;
                        }
                    }
                }
            }
            catch { }

            return string.Empty;
        }
        #endregion


        #region Internals
        /// <summary>
        /// Holds one adapter already flattened to display text. Addresses is the joined IPv4 list,
        /// and Gateway is empty when none is found.
        /// </summary>
        private class NetworkAdapterInfo
        {
            public  string                   Name             { get; set; }
            public  OperationalStatus        Status           { get; set; }
            public  NetworkInterfaceType     Type             { get; set; }
            public  bool                     SupportsMulticast{ get; set; }
            public  string                   Mac              { get; set; }
            public  string                   Gateway          { get; set; }
            public  string                   Addresses        { get; set; }
        }
        #endregion
    }
}
