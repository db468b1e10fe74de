using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Tells IP addresses and host names apart.
    /// </summary>
    public static class NetworkIdentifierHelper
    {
        // RFC 1123 host names: labels of 1 to 63 letters, digits and hyphens that neither start
        // nor end with a hyphen, at most 253 characters in all.
        private static readonly Regex HostnameRegex = new(@"^(?=.{1,253}$)([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*\.?$", RegexOptions.Compiled);

        /// <summary>
        /// Whether <paramref name="text"/> is an IPv4 address, an IPv6 address or a host name;
        /// Unknown for anything else (text made only of digits and dots is no host name).
        /// </summary>
        public static NetworkIdentifierType GetIdentifierType(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return NetworkIdentifierType.Unknown;
            }

            if (IPAddress.TryParse(text, out var address))
            {
                return address.AddressFamily == AddressFamily.InterNetworkV6 ? NetworkIdentifierType.IPv6 : NetworkIdentifierType.IPv4;
            }

            return HostnameRegex.IsMatch(text) && !text.All(c => char.IsDigit(c) || c == '.')
                ? NetworkIdentifierType.Dns
                : NetworkIdentifierType.Unknown;
        }

        /// <summary>
        /// True for a host name; IP addresses, also those written in dotted digits only, are none.
        /// </summary>
        public static bool IsValidHostname(string text) => GetIdentifierType(text) == NetworkIdentifierType.Dns;
    }
}
