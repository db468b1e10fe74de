/*
 * Turns a box host name into an address string that answers, and checks whether text is an IP
 * address or a host name. GetIpAddressAsync first pings the first IPv4 address that DNS returns.
 * It then pings the host name itself. As a last resort it returns a DNS result without any
 * reachability check, and it wraps IPv6 addresses in square brackets.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Obdenix.HUB.BoxConnection.Helpers;

public static class BoxHelper
{
    public static bool IsHostname(string text) => NetworkIdentifierHelper.IsValidHostname(text);

    /// <summary>
    /// Returns true for parsable IP text, with ipAddress set, or for a valid host name, in which
    /// case the failed parse leaves ipAddress null.
    /// </summary>
    public static bool IsHostnameOrIpAddress(string text, out IPAddress ipAddress)
    {
        return IPAddress.TryParse(text, out ipAddress) || NetworkIdentifierHelper.IsValidHostname(text);
    }

    public static async Task<string> GetIpAddressAsync(string hostname)
    {
        var ipv4 = string.Empty;
        using var ping = new Ping();

        PingReply reply = null;
        
        var addresses = await Dns.GetHostAddressesAsync(hostname);

        if (addresses.Length != 0)
        {
            if (addresses.Any(a => a.AddressFamily == AddressFamily.InterNetwork))
            {
                ipv4 = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();

                // The short 20 ms timeout keeps this first probe quick, and a failure falls
                // through to the slower host-name ping below.
                reply = await ping.SendPingAsync(ipv4, 20);
            }
        }
        if (reply != null && reply.Status == IPStatus.Success)
            return ipv4;

        reply = await ping.SendPingAsync(hostname, 120);

        if (reply.Status == IPStatus.Success)
        {
            var ipAddress = reply.Address;

            // IPv6 is bracketed, e.g. fe80::1 becomes [fe80::1], which is the form used for IPv6
            // hosts in URIs.
            return ipAddress.AddressFamily == AddressFamily.InterNetworkV6
                ? $"[{ipAddress}]"
                : ipAddress.ToString();
        }

        if (addresses.Length != 0)
        {
            return addresses.Any(a => a.AddressFamily == AddressFamily.InterNetwork)
                ? addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString()
                : $"[{addresses[0]}]";
        }

        // Reached only when DNS gave no addresses and the host-name ping also failed.
        return null;
    }
}
