using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities
{
    // https://docs.microsoft.com/en-us/windows/win32/dns/dns-reference
    // https://docs.microsoft.com/en-us/windows/win32/api/windns/nf-windns-dnsquery_w
    // https://docs.microsoft.com/en-us/windows/win32/api/windns/ns-windns-dns_record_w
    // https://docs.microsoft.com/en-us/windows/win32/api/windns/ns-windns-dns_txt_w
    // https://docs.microsoft.com/en-us/windows/win32/api/windns/ns-windns-dns_srv_data_w
    public static class DnsQuery
    {
        private const string Tag = "dns";

        private static class Native
        {
            [DllImport("dnsapi", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            private static extern Int32 DnsRecordQuery([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszName, QueryTypes wType, QueryOptions options, Int32 aipServers, ref IntPtr ppQueryResults, Int32 pReserved);


            [DllImport("dnsapi", EntryPoint = "DnsRecordListFree", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern void DnsRecordListFree(IntPtr pRecordList, Int32 FreeType);


            #region Query Types

            internal enum QueryOptions
            {
                /// <summary>
                ///		Standard query. Accepts any valid response from any DNS server, including a DNS server cache.
                /// </summary>
                DNS_QUERY_STANDARD = 0x0,

                /// <summary>
                ///		Accepts a Truncated Response error , indicating that the message length was greater than that permitted on the transmission medium.
                ///     If this option is not selectedand a Truncated Response error is returned, the query will be retried using TCP instead of the current protocol.
                /// </summary>
                DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 0x00000001,

                /// <summary>
                ///		Uses only TCP.
                /// </summary>
                DNS_QUERY_USE_TCP_ONLY = 0x00000002,

                /// <summary>
                ///		Prevents the DNS Client service from sending a query to the primary DNS server in case a named target is not present in the name cache and cannot be resolved locally.
                /// </summary>
                DNS_QUERY_NO_RECURSION = 0x00000004,

                /// <summary>
                ///		Prevents the DNS Client service from checking the name cache for an answer to the query. However, the query will be sent out with the RD flag set in the DNS header, 
                ///     and the response will be added to the cache.
                /// </summary>
                DNS_QUERY_BYPASS_CACHE = 0x00000008,

                /// <summary>
                ///		Only applies to IP6.ARPA name reverse lookup queries. Prevents a call to the IPV6 resolver extension.
                /// </summary>
                DNS_QUERY_NO_WIRE_QUERY = 0x00000010,

                /// <summary>
                ///		Restricts names to a single label by preventing the expansion of queries with the domain name suffix list. 
                ///     This also restricts local host file lookupsfor names with more than one label to the HOST A or HOST AAAA file lookup.
                /// </summary>
                DNS_QUERY_NO_LOCAL_NAME = 0x00000020,

                /// <summary>
                ///		Prevents the DNS Client service from looking at the local host file for an answer to the query.
                /// </summary>
                DNS_QUERY_NO_HOSTS_FILE = 0x00000040,

                /// <summary>
                ///		Uses cache data only; the query will not be sent on the wire. If the requested data is not found in a local cache, the call will fail and the 
                ///     DNS server will not be queried. For multicast queries, all available interfaces will be queried with this flag.
                /// </summary>
                DNS_QUERY_NO_NETBT = 0x00000080,

                DNS_QUERY_WIRE_ONLY = 0x00000100,

                /// <summary>
                ///		Directs the query response to be returned in DNS_MESSAGE structure format. 
                /// </summary>
                /// <remarks>
                ///		Requires WinDNS.h
                /// </remarks>
                DNS_QUERY_RETURN_MESSAGE = 0x00000200,

                /// <summary>
                ///		Prevents the DNS Client from retrying using another network protocol. This is useful when a DNS response with a rcode of TRY_AGAIN is returned.
                /// </summary>
                DNS_QUERY_DONT_RESET_TTL_VALUES = 0x00100000,

                /// <summary>
                /// unchecked is required because 0xFF000000 does not fit in a signed int.
                /// </summary>
                DNS_QUERY_RESERVED = unchecked((int)0xFF000000),

                /// <summary>
                ///		Prevents aliases (CNAME records) from being processed. 
                /// </summary>
                DNS_QUERY_TREAT_AS_FQDN = 0x00001000
            }

            // http://msdn.microsoft.com/en-us/library/ms682016(VS.85).aspx
            internal enum QueryTypes : ushort
            {
                /// <summary>
                ///		A host (A) resource record (RR).
                /// </summary>
                /// <remarks>
                ///		The A resource record type is used to map names to IPv4 host addresses. The resource record is specified in RFC 1035, section 3.4.1.
                ///		For this query type, the name parameter is the null-terminated DNS hostname or IP address (reverse lookup) to be resolved. 
                ///		For IP address queries, the IP address must be reversed and .INADDR.ARPA must be appended to it (in the names parameter). 
                ///		For example an input name of "157.55.200.51" queries for the name "51.200.55.157.IN-ADDR.ARPA".
                /// </remarks>
                DNS_TYPE_A = 0x0001,

                /// <summary>
                ///		A mail exchanger (MX) RR.
                /// </summary>
                DNS_TYPE_MX = 0x000f,

                /// <summary>
                ///		A text (TXT) RR.
                /// </summary>
                DNS_TYPE_TEXT = 0x0010,

                /// <summary>
                ///		A service (SRV) RR.
                /// </summary>
                DNS_TYPE_SRV = 0x0021
            }

            #endregion



            /// <summary>
            /// Never throws: every failure is logged, and the records gathered so far are returned,
            /// possibly none. The result is a materialized list, so the query runs on each call.
            /// </summary>
            internal static IEnumerable<T> GetRecords<T>(QueryTypes type, string domain, Func<IntPtr, T> convert)
            {
                var recordsPointer = IntPtr.Zero;
                var records = new List<T>();

                try
                {
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                        throw new NotSupportedException();

                    // The query always bypasses the resolver cache and goes to the server each
                    // time.
                    int result = DnsRecordQuery(ref domain, type, QueryOptions.DNS_QUERY_BYPASS_CACHE, 0, ref recordsPointer, 0);
                    if (result != 0)
                        throw new Win32Exception(result, $"DNS Query FAILED  code= {result}");

                    var pointer = recordsPointer;
                    while (pointer != IntPtr.Zero)
                    {
                        // Only the common header is read here, to get pNext; convert reads the
                        // full type-specific layout from the same pointer.
                        var recordRaw = (DnsRecord)Marshal.PtrToStructure(pointer, typeof(DnsRecord));
                        var record = convert(pointer);
                        if (record != null)
                            records.Add(record);
                        pointer = recordRaw.pNext;
                    }
                }
                catch (Win32Exception e)
                {
                    // Win32 error 9003 is the DNS name-does-not-exist code, so it is logged as no
                    // records rather than as a failure.
                    string errnm = (e.NativeErrorCode == 0x2328/*9003*/) ? "NO RECORDS EXISTS" : "RECORD";
                    Log.Error(DnsQuery.Tag, $"DnsQuery.GetRecords  {errnm}  EXCEPTION  {e}");
                }
                catch (Exception e)
                {
                    Log.Error(DnsQuery.Tag, $"DnsQuery.GetRecords  EXCEPTION  {e}");
                }
                finally
                {
                    // The list is freed after conversion. Every string has already been copied
                    // into managed memory, so no returned record points into the freed list.
                    if (recordsPointer != IntPtr.Zero)
                        DnsRecordListFree(recordsPointer, 0);
                }

                return records;
            }



            #region DNS Native DLL Structs

            // http://msdn.microsoft.com/en-us/library/ms682082(VS.85).aspx
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct DnsRecord
            {
                public IntPtr pNext;
                public string pName;
                public ushort wType;
                public ushort wDataLength;
                public Int32 flags;
                public Int32 dwTtl;
                public Int32 dwReserved;
            }


            // http://msdn.microsoft.com/en-us/library/ms682132(VS.85).aspx
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct DnsSrvRecord
            {
                public IntPtr pNext;
                public string pName;
                public ushort wType;
                public ushort wDataLength;
                public Int32 flags;
                public Int32 dwTtl;
                public Int32 dwReserved;
                public IntPtr pNameTarget;
                public ushort wPriority;
                public ushort wWeight;
                public ushort wPort;
                public ushort Pad;
            }


            // http://msdn.microsoft.com/en-us/library/ms682130(VS.85).aspx
            // http://msdn.microsoft.com/en-us/library/ms682154(VS.85).aspx
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct DnsTxtRecord
            {
                public IntPtr pNext;
                public string pName;
                public ushort wType;
                public ushort wDataLength;
                public Int32 flags;
                public Int32 dwTtl;
                public Int32 dwReserved;
                public UInt32 dwStringCount;
                public IntPtr pStringArray;
            }


            #endregion
        }




        #region DNS Records

        public class DnsRecord
        {
            public string Name { get; internal set; }
            public ushort Type { get; internal set; }
            public ushort DataLength { get; internal set; }
            public int Flags { get; internal set; }
            public int Ttl { get; internal set; }
        }


        public class DnsTxtRecord : DnsRecord
        {
            public IEnumerable<string> Texts { get; internal set; } // as stored in the record
        }


        public class DnsSrvRecord : DnsRecord
        {
            public string Target { get; internal set; }
            public ushort Priority { get; internal set; }
            public ushort Weight { get; internal set; }
            public ushort Port { get; internal set; }
            public ushort Pad { get; internal set; }
        }

        #endregion



        #region DNS Record Conversions

        private static DnsTxtRecord ToDnsTxtRecord(IntPtr ptr)
        {
            var record = (Native.DnsTxtRecord)Marshal.PtrToStructure(ptr, typeof(Native.DnsTxtRecord));
            if (record.wType != (ushort)Native.QueryTypes.DNS_TYPE_TEXT)
                return null;

            var texts = new List<string>();
            var r = new DnsTxtRecord()
            {
                Name = record.pName,
                Type = record.wType,
                DataLength = record.wDataLength,
                Flags = record.flags,
                Ttl = record.dwTtl,
                Texts = texts,
            };

            // pStringArray is declared as the first element of an inline array. The copy starts at
            // that field, found as struct size minus one pointer, and reads dwStringCount pointers
            // from there.
            var pointers = new IntPtr[record.dwStringCount];
            Marshal.Copy(IntPtr.Subtract(IntPtr.Add(ptr, Marshal.SizeOf<Native.DnsTxtRecord>()), IntPtr.Size), pointers, 0, pointers.Length);
            // Null entries are skipped, so Texts can hold fewer strings than dwStringCount.
            texts.AddRange(pointers.Where(value => value != IntPtr.Zero).Select(value => Marshal.PtrToStringAuto(value)));

            return r;
        }

        static DnsSrvRecord ToDnsSrvRecord(IntPtr ptr)
        {
            var record = (Native.DnsSrvRecord)Marshal.PtrToStructure(ptr, typeof(Native.DnsSrvRecord));
            if (record.wType != (ushort)Native.QueryTypes.DNS_TYPE_SRV)
                return null;

            return new DnsSrvRecord()
            {
                Name = record.pName,
                Type = record.wType,
                DataLength = record.wDataLength,
                Flags = record.flags,
                Ttl = record.dwTtl,

                Target = (record.pNameTarget != IntPtr.Zero) ? Marshal.PtrToStringAuto(record.pNameTarget) : String.Empty,
                Priority = record.wPriority,
                Weight = record.wWeight,
                Port = record.wPort,
                Pad = record.Pad,
            };
        }

        #endregion



        #region Fetch DNS TXT Records

        /// <summary>
        /// Splits each text at its first '='. Example: "a=b=c" gives key "a" and value "b=c", and
        /// "flag" gives key "flag" with an empty value. Blank texts are dropped.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> GetTxtRecordsKeyValues(string domain)
        {
            return GetTxtRecordsTexts(domain)
                .Where(v => !String.IsNullOrWhiteSpace(v))
                .Select((text) => {
                    var i = text.IndexOf('=');
                    if (i < 0 || i > text.Length)
                        return new KeyValuePair<string, string>(text, string.Empty);
                    var key = text.Substring(0, i);
                    var value = (i < text.Length) ? text.Substring(i + 1) : string.Empty;
                    return new KeyValuePair<string, string>(key, value);
                })
            ;
        }

        public static IEnumerable<string> GetTxtRecordsTexts(string domain)
        {
            return Native.GetRecords(Native.QueryTypes.DNS_TYPE_TEXT, domain, ToDnsTxtRecord)
                .SelectMany(r => r.Texts);
        }

        public static IEnumerable<DnsTxtRecord> GetTxtRecords(string domain)
        {
            return Native.GetRecords(Native.QueryTypes.DNS_TYPE_TEXT, domain, ToDnsTxtRecord);
        }

        public static IEnumerable<DnsSrvRecord> GetSrvRecords(string domain)
        {
            return Native.GetRecords(Native.QueryTypes.DNS_TYPE_SRV, domain, ToDnsSrvRecord);
        }

        #endregion
    }
}
