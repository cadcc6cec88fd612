using System;
using System.Linq;
using System.Windows;
using CSharp.Toolkit.Threading;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;


namespace zalbera.utilities
{
    public static class HostNameHelper
    {
        /// <summary>
        /// Resolves given host name into IP address
        /// </summary>
        /// <param name="hostname">Host name to resolve</param>
        /// <param name="ipAddress">Output - resolved IP address</param>
        /// <returns>true if hostname was resolved into a valid IP address, false otherwise</returns>
        public static bool ResolveHostname(string hostname, out string ipAddress)
        {
            try
            {
                // A literal IP address skips the DNS lookup and is returned unchanged as the
                // result.
                if (!IpAddressHelper.IsValidIpAddress(hostname))
                {
                    var addresses = System.Net.Dns.GetHostAddresses(hostname);
                    // A lookup that returns no addresses, or returns the input text as its first
                    // entry, counts as a failure. Throwing sends it down the same
                    // log-and-return-false path as a lookup error.
                    if (!addresses.Any() || string.Equals(hostname, addresses.First().ToString()))
                    {
                        throw new Exception("failed to find any valid address!");
                    }
                    var address = addresses.First();
                    ipAddress = address.ToString();
                }
                else
                {
                    ipAddress = hostname;
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Log.Error("view", "ResolveHostname  hostname= {0}  EXCEPTION  {1}", hostname, e);
                // On any failure the out value is the empty string, never null.
                ipAddress = string.Empty;
            }

            return false;
        }
    }
}
