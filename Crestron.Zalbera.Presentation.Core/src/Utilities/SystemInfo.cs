/*
 * Gathers facts about the host machine and turns them into log text, a user-agent string and a
 * JSON-ready snapshot. The nested OS class computes its values once, in its static constructor,
 * from Environment.OSVersion and the registry. Computer reads manufacturer and model through
 * WmiComputerSystem and builds an id from a hash of the WMI product UUID and the adapters' MAC
 * addresses, plus a random part. ThreeLetterWindowsLanguageName and VideoSources are shared static
 * state set by callers. UserAgent throws until the language is set, and SystemInfoSerialize writes
 * an "ENU" default before reading it. Network adapter data is collected on demand, both for
 * logging and for the device id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using CSharp.Toolkit.Extensions;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Utilities.wmi;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Crestron.Zalbera.Presentation.Core.Utilities
{
    public static class SystemInfo
    {
        static SystemInfo()
        {
            // Starts as an empty array so SystemInfoSerialize's ToArray call works before any
            // caller assigns sources; assigning null later would make that ToArray call throw.
            VideoSources = new VideoSource[0];
        }

        /// <summary>
        /// Appears right after the first "ZalbeRa/" in UserAgent and is copied as-is into the
        /// serialized snapshot.
        /// </summary>
        public const string ProtocolVersion = "3.0";

        public static IEnumerable<VideoSource> VideoSources { get; set; }

        /// <summary>
        /// Must be set before UserAgent is read. SystemInfoSerialize writes "ENU" here when it is
        /// still null or empty, so that default then stays for every later reader.
        /// </summary>
        public static string ThreeLetterWindowsLanguageName { get; set; }

        /// <summary>
        /// Built on every read; format is "ZalbeRa/3.0 (product; arch; version; [winver; ][sp;
        /// ]lang)" followed by one " tech/version" per library entry and a trailing " ZalbeRa/"
        /// build version.
        /// </summary>
        public static string UserAgent
        {
            get
            {
                // Fails before any OS or library lookup, so a user agent is never built without
                // its language slot.
                if (string.IsNullOrEmpty(ThreeLetterWindowsLanguageName))
                    throw new Exception("SystemInfo.UserAgent: ThreeLetterWindowsLanguageName must be set first.");

                var userAgentString = new StringBuilder();
                userAgentString.Append("ZalbeRa/")
                    .Append(ProtocolVersion).Append(" (")
                    .Append(OS.ProductString).Append("; ")
                    .Append(OS.ArchitectureString).Append("; ")
                    .Append(OS.VersionString).Append("; ");

                // WinVer is blank when the registry value is absent, and ServicePack is blank when
                // none is reported. Each is skipped together with its "; " so the parenthesis
                // never holds an empty slot.
                if (!string.IsNullOrWhiteSpace(OS.WinVer))
                    userAgentString.Append(OS.WinVer).Append("; ");

                if (!string.IsNullOrWhiteSpace(OS.ServicePack))
                    userAgentString.Append(OS.ServicePack).Append("; ");

                userAgentString.Append(ThreeLetterWindowsLanguageName).Append(")");

                // Each library entry adds a space-separated technology/version token after the
                // closing parenthesis, in the order InformationList yields them.
                foreach (var info in LibraryInformation.InformationList(null))
                {
                    userAgentString.Append(" ").Append(info.Technology).Append("/").Append(info.Version);
                }
                // The string ends with the build version, so "ZalbeRa/" appears twice: the
                // protocol version first and the build version last.
                userAgentString.Append(" ZalbeRa/").Append(BuildSystem.Version);

                return userAgentString.ToString();
            }
        }

        public static string Hostname
        {
            get { return Environment.MachineName; }
        }

        private const string Tag = "system.info";
        private const string NetworkTag = "network";

        private const string Separator = " | ";

        /// <summary>
        /// Produces "[ os= … | machine= … ]", e.g. "[ os= Win 10 (64-bit) (&lt;version&gt;) |
        /// machine= &lt;name&gt; ]". The os part is always written, and the machine entry is added
        /// only when the name is not blank. Any exception during the lookups or formatting makes
        /// the method return an empty string instead of throwing.
        /// </summary>
        public static string ToString()
        {
            try
            {
                var infoText = new StringBuilder();

                var addSeparator = false;
                infoText.Append("[ ");
                // The parameterless Add writes the os entry and sets addSeparator, which is why
                // the keyed Add that follows prefixes its entry with " | ".
                infoText.Add(ref addSeparator)
                    .Add("machine", Environment.MachineName, ref addSeparator)
                    .Append(" ]");
                
                return infoText.ToString();
            }
            catch
            {
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Lists every non-loopback adapter with its IPv4 gateway and addresses. An adapter whose
        /// properties throw is logged and left out. A failure while listing the adapters themselves
        /// is logged, and the result is then an empty list.
        /// </summary>
        private static IEnumerable<NetworkAdapterInfo> GetNetworkInformation()
        {
            var results = new List<NetworkAdapterInfo>();
            
            try
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(@interface => @interface.NetworkInterfaceType != NetworkInterfaceType.Loopback && IsNetworkType(@interface))
                    .OrderBy(x => x.OperationalStatus)
                    .ThenBy(x => x.NetworkInterfaceType)
                    .ThenBy(x => x.Name)
                    .ToArray();

                foreach (var @interface in interfaces)
                {
                    try
                    {
                        var ipProp = @interface.GetIPProperties();

                        var info = new NetworkAdapterInfo
                        {
                            Name = @interface.Name,
                            Status = @interface.OperationalStatus,
                            Type = @interface.NetworkInterfaceType,
                            SupportsMulticast = @interface.SupportsMulticast,
                            Mac = @interface.GetPhysicalAddress().ToString(),
                            Gateway = Get(ipProp.GatewayAddresses, System.Net.Sockets.AddressFamily.InterNetwork),
                            Addresses = Get(ipProp.UnicastAddresses, System.Net.Sockets.AddressFamily.InterNetwork)

                        };

                        results.Add(info);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(NetworkTag, "network.info  {0}  EXCEPTION  {1}", @interface, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(NetworkTag, "network.info  EXCEPTION  {0}", ex);
            }

            return results;
        }

        /// <summary>
        /// Writes one highlighted log line per adapter, in the order GetNetworkInformation returns
        /// them; nothing is logged when the list is empty.
        /// </summary>
        public static void PrintNetworkInformation()
        {
            var formatString = "network.info  status= {0}  name= {1}  type= {2}  multicast= {3}  mac= {4}  gateway= {5}  address= {6}";

            var networkInfo = GetNetworkInformation();
            foreach (var info in networkInfo)
            {
                Log.Highlight(NetworkTag, formatString, info.Status, info.Name, info.Type, info.SupportsMulticast,
                    info.Mac, info.Gateway, info.Addresses);
            }
        }

        private static bool IsNetworkType(NetworkInterface @interface)
        {
            return true;
        }

        /// <summary>
        /// Returns the first gateway of the requested family as text, or an empty string when there
        /// is none or reading the collection throws.
        /// </summary>
        private static string Get(GatewayIPAddressInformationCollection addresses, System.Net.Sockets.AddressFamily family)
        {
            try
            {
                var result = addresses.FirstOrDefault(x => x.Address != null && x.Address.AddressFamily == family);
                return result == null ? string.Empty : result.Address.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Formats each matching address as "address [ mask ]" and joins them with Separator, so
        /// two IPv4 addresses give "a [ m ] | b [ m ]". A missing mask leaves "[  ]", and any
        /// exception gives an empty string.
        /// </summary>
        private static string Get(UnicastIPAddressInformationCollection addresses, System.Net.Sockets.AddressFamily family)
        {
            try
            {
                return addresses
                    .Where(x => x.Address != null && x.Address.AddressFamily == family)
                    .Select(x => new
                    {
                        Address = x.Address != null ? x.Address.ToString() : string.Empty,
                        Mask = x.IPv4Mask != null ? (x.IPv4Mask).ToString() : string.Empty
                    })
                    .Select(x => string.Format("{0} [ {1} ]", x.Address, x.Mask))
                    .Concatenate(Separator);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the os entry: product name, bit width and version, then WinVer and service pack,
        /// each in parentheses and only when non-blank. Unlike the keyed overload it always writes
        /// and always sets append, so a following entry gets a separator.
        /// </summary>
        private static StringBuilder Add(this StringBuilder builder, ref bool append)
        {
            if (append)
                builder.Append(Separator);

            append = true;

            builder.Append("os= ");
            builder.Append(OS.ProductString);
            builder.Append(Environment.Is64BitOperatingSystem ? " (64-bit)" : " (32-bit)");
            builder.AppendFormat(" ({0})", OS.VersionString);

            var winVer = OS.WinVer;
            if (!string.IsNullOrWhiteSpace(winVer))
                builder.AppendFormat(" ({0})", winVer);

            var servicePack = OS.ServicePack;
            if (!string.IsNullOrWhiteSpace(servicePack))
                builder.AppendFormat(" ({0})", servicePack);

            return builder;
        }

        /// <summary>
        /// Skips blank values entirely and leaves append untouched, so the output never gets a
        /// doubled or leading separator. For example, with append false the first non-blank entry
        /// writes "key= value" with no separator and flips append to true.
        /// </summary>
        private static StringBuilder Add(this StringBuilder builder, string key, string value, ref bool append)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (append)
                    builder.Append(Separator);

                append = true;
                builder.AppendFormat("{0}= {1}", key, value);
            }

            return builder;
        }

        /// <summary>
        /// A snapshot taken in the constructor, so later changes to SystemInfo are not reflected in
        /// an existing instance. Json.NET writes the get-only properties under the lower-case names
        /// given in their attributes.
        /// </summary>
        public class SystemInfoSerialize
        {
            public SystemInfoSerialize()
            {
                // Writes the default into the shared static, not just into this object. The
                // UserAgent read a few lines below therefore cannot throw, and later UserAgent
                // reads elsewhere also see "ENU".
                if (string.IsNullOrEmpty(ThreeLetterWindowsLanguageName))
                    ThreeLetterWindowsLanguageName = "ENU";

                Language = ThreeLetterWindowsLanguageName;
                UserAgent = SystemInfo.UserAgent;
                ProtocolVersion = SystemInfo.ProtocolVersion;
                Hostname = SystemInfo.Hostname;
                // Copied into an array so the snapshot does not follow later reassignments of
                // VideoSources; the VideoSource objects themselves are shared, not cloned.
                VideoSources = SystemInfo.VideoSources.ToArray();

                OS = new OSSerialize();
                Computer = new ComputerSerialize();
            }

            [JsonProperty("os")]
            public OSSerialize OS { get; }

            [JsonProperty("computer")]
            public ComputerSerialize Computer { get; }

            [JsonProperty("useragent")]
            public string UserAgent { get; }

            [JsonProperty("protocolversion")]
            public string ProtocolVersion { get; }

            [JsonProperty("language")]
            public string Language { get; }

            [JsonProperty("hostname")]
            public string Hostname { get; }

            [JsonProperty("videosources")]
            public VideoSource[] VideoSources { get; }

            /// <summary>
            /// Carries only the product and version strings, which OS fixes when its type is first
            /// initialized.
            /// </summary>
            public class OSSerialize
            {
                public OSSerialize()
                {
                    ProductString = SystemInfo.OS.ProductString;
                    VersionString = SystemInfo.OS.VersionString;
                }

                [JsonProperty("productstring")]
                public string ProductString { get; }

                [JsonProperty("versionstring")]
                public string VersionString { get; }
            }

            /// <summary>
            /// Reading Manufacturer and Model here can trigger the WMI query and the id generation
            /// in Computer on first use.
            /// </summary>
            public class ComputerSerialize
            {
                public ComputerSerialize()
                {
                    Manufacturer = SystemInfo.Computer.Manufacturer;
                    Model = SystemInfo.Computer.Model;
                }

                [JsonProperty("manufacturer")]
                public string Manufacturer { get; }

                [JsonProperty("model")]
                public string Model { get; }
            }
        }

        /// <summary>
        /// Each call builds a fresh snapshot, including a newly built UserAgent string.
        /// </summary>
        public static SystemInfoSerialize ToSerial()
        {
            return new SystemInfoSerialize();
        }

        /// <summary>
        /// Lazily caches hardware facts. Manufacturer, model and id are filled together by
        /// GetComputerSystem under _sync the first time any of them is blank. Its fallbacks keep
        /// each value non-blank, so normally that work runs once.
        /// </summary>
        public static class Computer
        {
            private static readonly object _sync = new object();

            private static string _manufacturer;
            private static string _model;
            private static ulong? _totalMemory;
            private static string _id;
            /// <summary>
            /// Caches the hardware-derived half of the id on its own. A repeated GenerateUniqueId
            /// call keeps the same device part and only draws a new random part.
            /// </summary>
            private static string _deviceId;

            public static string Id
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_id))
                        GetComputerSystem();

                    return _id;
                }
            }

            public static string Manufacturer
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_manufacturer))
                        GetComputerSystem();

                    return _manufacturer;
                }
            }

            public static string Model
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(_model))
                        GetComputerSystem();

                    return _model;
                }
            }

            public static ulong TotalMemory
            {
                get
                {
                    // Nullable so that even a reading of 0 is recorded as cached and not fetched
                    // again.
                    if (!_totalMemory.HasValue)
                        _totalMemory = GetTotalMemory();

                    return _totalMemory.Value;
                }
            }

            private static ulong GetTotalMemory()
            {
                lock (_sync)
                {
                    ulong totalPhys, availPhys, totalVirtual;
                    // Only the total physical figure is returned; the available and virtual
                    // outputs are discarded.
                    WinApi.GetMemoryStatus(out totalPhys, out availPhys, out totalVirtual);
                    return totalPhys;
                }
            }

            private static void GetComputerSystem()
            {
                lock (_sync)
                {
                    _manufacturer = WmiComputerSystem.Manufacturer;
                    // A blank WMI result, whether from no instance, a read failure or an empty
                    // property, falls back to "Microsoft" for the manufacturer and to the OS
                    // product string for the model.
                    if (string.IsNullOrWhiteSpace(_manufacturer))
                        _manufacturer = "Microsoft";

                    _model = WmiComputerSystem.Model;
                    if (string.IsNullOrWhiteSpace(_model))
                        _model = OS.ProductString;

                    // The id is rebuilt whenever this runs. Its random half differs on each call,
                    // while its device half comes from the _deviceId cache.
                    _id = GenerateUniqueId();
                }
            }

            /// <summary>
            /// Hashes the input with DataProtection.Hash and keeps the last maxLength characters.
            /// For a 40-character hash and maxLength 12, the start index is 28; a hash shorter than
            /// maxLength is returned whole. A blank input is replaced by a new GUID, so the result
            /// is then random rather than tied to the machine.
            /// </summary>
            private static string GenerateHashedId(string id, int maxLength)
            {
                if (string.IsNullOrWhiteSpace(id))
                    id = Guid.NewGuid().ToString();

                var hash = DataProtection.Hash(id);
                var length = Math.Min(hash.Length, maxLength);
                var start = hash.Length - length;
                return hash.Substring(start, length);
            }
            private static string GenerateDeviceId(int maxLength)
            {
                if (string.IsNullOrEmpty(_deviceId))
                {
                    // MACs are sorted before joining so the hash does not depend on adapter
                    // enumeration order, and adding or removing an adapter changes the result. The
                    // WMI product UUID is prefixed; if both are blank, GenerateHashedId falls back
                    // to a random GUID.
                    var macs = string.Join("", GetNetworkInformation().OrderBy(x => x.Mac).Select(x => x.Mac));
                    var deviceId = GenerateHashedId(WmiComputerSystemProduct.Uuid + macs, maxLength);
                    Log.Debug(Tag, string.Format("SystemInfo.Device.Id= {0} : {1}", deviceId, deviceId.Length));
                    _deviceId = deviceId; 
                }

                return _deviceId;
            }

            private static string GenerateRandomId(int maxLength)
            {
                var id = GenerateHashedId(Guid.NewGuid().ToString(), maxLength);
                Log.Debug(Tag, string.Format("SystemInfo.Random.Id= {0} : {1}", id, id.Length));
                return id;
            }

            /// <summary>
            /// Joins a device part and a random part, each asked for 12 characters, with "|". That
            /// gives 25 characters when both hashes are at least 12 long. The result is logged
            /// along with the time taken, measured with Time.Elapsed.
            /// </summary>
            public static string GenerateUniqueId()
            {
                var before = Time.Elapsed;

                var desiredLength = 12;
                var uniqueId = GenerateDeviceId(desiredLength) + "|" + GenerateRandomId(desiredLength);

                Log.Highlight(Tag, string.Format("SystemInfo.Computer.Id= {0} : {1}  elapsed= {2}", uniqueId, uniqueId.Length, Time.Elapsed - before));

                return uniqueId;
            }

        }

        /// <summary>
        /// All values are computed once, when the class is first touched, and never refreshed. A
        /// null OSVersion leaves Product at Unknown, the version at 6.1 and the service pack empty.
        /// </summary>
        public static class OS
        {
            static OS()
            {
                Product = GetPlatform();
                ProductString = SystemInfo.ToString(Product);

                var os = Environment.OSVersion;
                // The 6.1 fallback affects only Version and VersionString; Product is derived
                // separately by GetPlatform, which returns Unknown in that case.
                Version = os != null ? Environment.OSVersion.Version : new Version(6, 1);
                VersionString = Version.ToString();
                ServicePack = (os != null ? os.ServicePack : string.Empty);

                // Reflects the operating system, not the process, so a 32-bit process on a 64-bit
                // OS reports x64.
                Architecture = Environment.Is64BitOperatingSystem ? TypeOfArchitecture.x64 : TypeOfArchitecture.x86;
                ArchitectureString = SystemInfo.ToString(Architecture);

                WinVer = GetWinVer();
            }

            public static readonly TypeOfProduct Product;

            public static readonly string ProductString;

            public static readonly TypeOfArchitecture Architecture;

            public static readonly string ArchitectureString;

            public static readonly Version Version;

            public static readonly string VersionString;

            public static readonly string ServicePack;

            public static readonly string WinVer;

        }

        /// <summary>
        /// Any value other than x86 or x64 maps to "&lt;UNKNOWN&gt;"; the OS constructor only ever
        /// assigns one of those two.
        /// </summary>
        private static string ToString(TypeOfArchitecture architecture)
        {
            switch (architecture)
            {
                case TypeOfArchitecture.x86: return "32-bit";
                case TypeOfArchitecture.x64: return "64-bit";
                default: return "<UNKNOWN>";
            }
        }

        /// <summary>
        /// Unknown and any unlisted value fall to the default, which reports the runtime's
        /// PlatformID name instead, e.g. "Win32NT".
        /// </summary>
        private static string ToString(TypeOfProduct product)
        {
            switch (product)
            {
                case TypeOfProduct.Win2K: return "Win 2K";
                case TypeOfProduct.WinXP: return "Win XP";
                case TypeOfProduct.WinNT: return "Win NT";
                case TypeOfProduct.WinVista: return "Win Vista";
                case TypeOfProduct.Win7: return "Win 7";
                case TypeOfProduct.Win8: return "Win 8";
                case TypeOfProduct.Win8_1: return "Win 8.1";
                case TypeOfProduct.Win10: return "Win 10";

                case TypeOfProduct.Win98: return "Win 98";
                case TypeOfProduct.Win95: return "Win 95";
                case TypeOfProduct.Win32S: return "Win 32S";

                case TypeOfProduct.WinCE: return "Win CE";

                case TypeOfProduct.MacOS: return "macOS";
                case TypeOfProduct.Unix: return "Unix";
                case TypeOfProduct.Xbox: return "XBOX";

                default:
                    var os = Environment.OSVersion;
                    return os == null ? "<UNKNOWN>" : os.Platform.ToString();
            }
        }

        /// <summary>
        /// Under Win32NT, major 5 gives Win2K for minor 0 and WinXP otherwise. Major 6 gives Vista,
        /// 7 and 8 for minors 0 to 2, and Win8_1 for minor 3 or higher. Major 10 gives Win10, and
        /// any other major gives WinNT. Under Win32Windows, 4.0 is Win95 and anything above it,
        /// such as minor 10, is Win98.
        /// </summary>
        private static TypeOfProduct GetPlatform()
        {
            var os = Environment.OSVersion;
            if (os == null) return TypeOfProduct.Unknown;

            var platform = os.Platform;
            var version = os.Version;

            switch (platform)
            {
                case PlatformID.Win32NT:
                    switch (version.Major)
                    {
                        default: return TypeOfProduct.WinNT;

                        case 5:
                            switch (version.Minor)
                            {
                                default: return TypeOfProduct.WinXP;
                                case 0: return TypeOfProduct.Win2K;
                            }

                        case 6:
                            switch (version.Minor)
                            {
                                default: return (version.Minor >= 3) ? TypeOfProduct.Win8_1 : TypeOfProduct.WinNT;
                                case 0: return TypeOfProduct.WinVista;
                                case 1: return TypeOfProduct.Win7;
                                case 2: return TypeOfProduct.Win8;
                            }

                        case 10:
                            return TypeOfProduct.Win10;
                    }

                case PlatformID.Win32Windows:
                    return ((version.Major > 4) || ((version.Major == 4) && (version.Minor > 0))) ? TypeOfProduct.Win98 : TypeOfProduct.Win95;

                case PlatformID.Win32S:
                    return TypeOfProduct.Win32S;

                case PlatformID.WinCE:
                    return TypeOfProduct.WinCE;

                case PlatformID.MacOSX:
                    return TypeOfProduct.MacOS;

                case PlatformID.Unix:
                    return TypeOfProduct.Unix;

                case PlatformID.Xbox:
                    return TypeOfProduct.Xbox;

                default:
                    return TypeOfProduct.Unknown;
            }
        }

        /// <summary>
        /// Reads the ReleaseId string value under HKLM's Windows NT CurrentVersion key. A missing
        /// key, a missing or non-string value, or any registry error yields an empty string, which
        /// the user agent and the log text then leave out.
        /// </summary>
        private static string GetWinVer()
        {
            try
            {
                using (var localMachine = Registry.LocalMachine)
                {
                    using (var regKey = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (regKey != null)
                        {
                            var releaseId = regKey.GetValue("ReleaseId") as string;
                            if (!string.IsNullOrWhiteSpace(releaseId))
                                return releaseId;
                        }
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }


        public enum TypeOfArchitecture
        {
            x86,

            x64
        }

        /// <summary>
        /// Member order sets the numeric values, so Unknown is 0 and is also the default value of
        /// the type.
        /// </summary>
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
        /// Plain data filled in by callers through VideoSources and serialized by Json.NET under
        /// its property names inside the snapshot.
        /// </summary>
        public class VideoSource
        {
            public string Name { get; set; }
            public int Id { get; set; }
            public string Device { get; set; }
            public bool IsPrimary { get; set; }
            public bool IsVirtual { get; set; }
            public Size Resolution { get; set; }
            public DisplayManager.AspectRatio AspectRatio { get; set; }
            public Size Dpi { get; set; }
        }

        /// <summary>
        /// Per-adapter record built by GetNetworkInformation, with Gateway and Addresses already
        /// formatted as text.
        /// </summary>
        private class NetworkAdapterInfo
        {
            public string Name { get; set; }
            public OperationalStatus Status { get; set; }
            public NetworkInterfaceType Type { get; set; }
            public bool SupportsMulticast { get; set; }
            public string Mac { get; set; }
            public string Gateway { get; set; }
            public string Addresses { get; set; }
        }
    }

}
