using System.Net;
using System.Net.Sockets;

namespace zalbera.utilities
{
    public static class IpAddressHelper
    {
        /// <summary>
        /// Determines if the given string value is a valid IP address or not.
        /// </summary>
        /// <param name="address">
        /// A string value presumed to be a valid IP address that will be validated.
        /// </param>
        /// <returns>
        /// True if the string value represents a valid IPv4 address, AND it is not x.0.0.0 or 0.0.0.0.
        /// Otherwise, False will be returned.
        /// </returns>
        public static bool IsValidIpAddress(string address)
        {
            // Returns true only for a parsable IPv4 address whose first octet is not zero.
            IPAddress ipAddress;

            bool parsed = IPAddress.TryParse(address, out ipAddress);

            if (parsed == false || ipAddress == null ||
                ipAddress.AddressFamily != AddressFamily.InterNetwork)
                return false;

            byte[] ipBytes = ipAddress.GetAddressBytes();

            // For IPv4, IP address is 4-byte binary
            if (ipBytes.Length != 4)
                return false;

            // No first octet is 0 for IP address
            if (ipBytes[0] == 0)
                return false;

            if (ipBytes[0] == 0 && ipBytes[1] == 0 && ipBytes[2] == 0 && ipBytes[3] == 0)
                return false;

            return true;
        }
    }
}
