// Stand-in for the Zeroconf library's resolver (no registry serves it): the two calls
// Crestron.Zalbera.Selrono makes, doing the mDNS (RFC 6762 / DNS-SD) work with
// Makaretu.Dns.Multicast.
namespace Zeroconf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Makaretu.Dns;

    public static class ZeroconfResolver
    {
        private static readonly DomainName ServicesName = new DomainName("_services._dns-sd._udp.local");

        /// <summary>
        /// Asks for the instances of a protocol (e.g. "_airplay._tcp.local.") and, for each, its
        /// SRV, TXT and address records; listens for scanTime. With nothing found it tries again
        /// after retryDelayMilliseconds, up to retries scans in all.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, int retries, int retryDelayMilliseconds)
        {
            var name = new DomainName(protocol.TrimEnd('.'));

            for (var attempt = 1; ; ++attempt)
            {
                var records = new List<ResourceRecord>();
                var asked = new HashSet<DomainName>();

                await Scan(scanTime, mdns => mdns.SendQuery(name, DnsClass.IN, DnsType.PTR), (mdns, answer) =>
                {
                    var message = answer.Message;
                    lock (records)
                    {
                        records.AddRange(message.Answers.Concat(message.AdditionalRecords));

                        // Instances whose details were not sent along are asked for them.
                        foreach (var ptr in message.Answers.OfType<PTRRecord>().Where(x => x.Name == name))
                        {
                            if (asked.Add(ptr.DomainName))
                            {
                                mdns.SendQuery(ptr.DomainName, DnsClass.IN, DnsType.SRV);
                                mdns.SendQuery(ptr.DomainName, DnsClass.IN, DnsType.TXT);
                            }
                        }
                        foreach (var srv in records.OfType<SRVRecord>().ToList())
                        {
                            if (!records.OfType<AddressRecord>().Any(x => x.Name == srv.Target) && asked.Add(srv.Target))
                            {
                                mdns.SendQuery(srv.Target, DnsClass.IN, DnsType.A);
                            }
                        }
                    }
                });

                List<IZeroconfHost> hosts;
                lock (records)
                {
                    hosts = ToHosts(protocol, name, records);
                }
                Logging.Debug(string.Format("zeroconf.resolve  {0}  [{1}]  hosts= {2}", protocol, attempt, hosts.Count));

                if (hosts.Count > 0 || attempt >= retries)
                {
                    return hosts;
                }
                await Task.Delay(retryDelayMilliseconds);
            }
        }

        /// <summary>
        /// Browses the service types on the network ("_services._dns-sd._udp.local") and who
        /// offers each: the result maps each service type to the addresses of its hosts. The
        /// callback hears each (service, host) pair as it is found.
        /// </summary>
        public static async Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime, int retries, int retryDelayMilliseconds, Action<string, string> callback)
        {
            for (var attempt = 1; ; ++attempt)
            {
                var types = new HashSet<DomainName>();
                var found = new List<KeyValuePair<string, string>>();

                await Scan(scanTime, mdns => mdns.SendQuery(ServicesName, DnsClass.IN, DnsType.PTR), (mdns, answer) =>
                {
                    var host = answer.RemoteEndPoint.Address.ToString();
                    lock (found)
                    {
                        foreach (var ptr in answer.Message.Answers.OfType<PTRRecord>())
                        {
                            if (ptr.Name == ServicesName)
                            {
                                if (types.Add(ptr.DomainName))
                                {
                                    mdns.SendQuery(ptr.DomainName, DnsClass.IN, DnsType.PTR);
                                }
                                continue;
                            }

                            var pair = new KeyValuePair<string, string>(ptr.Name + ".", host);
                            if (types.Contains(ptr.Name) && !found.Contains(pair))
                            {
                                found.Add(pair);
                                callback?.Invoke(pair.Key, pair.Value);
                            }
                        }
                    }
                });

                Logging.Debug(string.Format("zeroconf.browse  [{0}]  services= {1}", attempt, found.Count));

                if (found.Count > 0 || attempt >= retries)
                {
                    return found.ToLookup(x => x.Key, x => x.Value);
                }
                await Task.Delay(retryDelayMilliseconds);
            }
        }

        /// <summary>
        /// Runs one mDNS listener for scanTime: start sends the first query, answered sees every
        /// answer (on the listener's thread).
        /// </summary>
        private static async Task Scan(TimeSpan scanTime, Action<MulticastService> start, Action<MulticastService, MessageEventArgs> answered)
        {
            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (sender, answer) =>
                {
                    try
                    {
                        answered(mdns, answer);
                    }
                    catch (Exception exception)
                    {
                        Logging.Error("zeroconf.answer  EXCEPTION  " + exception);
                    }
                };
                mdns.Start();
                try
                {
                    start(mdns);
                    await Task.Delay(scanTime);
                }
                finally
                {
                    mdns.Stop();
                }
            }
        }

        /// <summary>
        /// One host for each instance of the protocol that has a SRV record: named by the
        /// instance, addressed by the A/AAAA records of the SRV target.
        /// </summary>
        private static List<IZeroconfHost> ToHosts(string protocol, DomainName name, List<ResourceRecord> records)
        {
            var hosts = new List<IZeroconfHost>();
            var instances = records.OfType<PTRRecord>().Where(x => x.Name == name).Select(x => x.DomainName).Distinct();

            foreach (var instance in instances)
            {
                var srv = records.OfType<SRVRecord>().FirstOrDefault(x => x.Name == instance);
                if (srv == null)
                {
                    continue;
                }

                var addresses = records.OfType<AddressRecord>().Where(x => x.Name == srv.Target)
                    .Select(x => x.Address).Distinct().OrderBy(x => x.AddressFamily).Select(x => x.ToString()).ToList();
                // A record repeated in several answers counts once.
                var properties = records.OfType<TXTRecord>().Where(x => x.Name == instance).Distinct()
                    .Select(x => (IReadOnlyDictionary<string, string>)ToProperties(x.Strings)).ToList();
                var service = new Service
                {
                    Name = instance.ToString(),
                    Port = srv.Port,
                    Ttl = (int)srv.TTL.TotalSeconds,
                    Properties = properties
                };
                var address = addresses.FirstOrDefault() ?? IPAddress.Any.ToString();

                hosts.Add(new ZeroconfHost
                {
                    DisplayName = instance.Labels[0],
                    Id = address,
                    IPAddress = address,
                    IPAddresses = addresses,
                    Services = new Dictionary<string, IService> { { protocol, service } }
                });
            }
            return hosts;
        }

        /// <summary>
        /// "key=value" strings of one TXT record; a key without '=' has an empty value, and a
        /// repeated key keeps its first value.
        /// </summary>
        private static Dictionary<string, string> ToProperties(IEnumerable<string> strings)
        {
            var properties = new Dictionary<string, string>();

            foreach (var text in strings.Where(x => !string.IsNullOrEmpty(x)))
            {
                var split = text.IndexOf('=');
                var key = split < 0 ? text : text.Substring(0, split);
                if (!properties.ContainsKey(key))
                {
                    properties.Add(key, split < 0 ? string.Empty : text.Substring(split + 1));
                }
            }
            return properties;
        }
    }
}
