/*
 * Static helpers that read the host name, addresses and interfaces through Dns and
 * NetworkInterface. Each one catches exceptions instead of throwing. GetHostName logs the error
 * and returns an empty string, GetCurrentIpv4Address returns an empty string, the single-value
 * lookups return null, and GetNetworkInformationAsync returns whatever it collected before the
 * failure. NetworkInfo and NetworkInfoCollection hold the per-interface results, and the
 * collection exposes the first wired and first wireless entries.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

internal static class Network
{
    public static string GetHostName()
    {
        try
        {
            return Dns.GetHostName();
        }
        catch (Exception ex)
        {
            Log.Error("Failed to get host name:\n" + ex);
            return string.Empty;
        }
    }

    public static string GetCurrentIpv4Address()
    {
        try
        {
            // Resolves the local host name and takes the first IPv4 address. An empty string is
            // returned when there is none.
            return Dns.GetHostAddresses(Dns.GetHostName())
                .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? String.Empty;
        }
        catch (Exception)
        {
            return String.Empty;
        }
    }

    /// <summary>
    /// Only the exact values "WiFi" and "Ethernet" can match. Any other adapterType returns null.
    /// </summary>
    public static string GetMacAddress(string adapterType = "Ethernet")
    {
        try
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces().Where(nic =>
                         nic.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                // Returns the first matching non-loopback interface, whether or not it is up.
                // PhysicalAddress.ToString gives hex digits without separators.
                if ((adapterType == "WiFi" && nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
                    (adapterType == "Ethernet" && nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                    return nic.GetPhysicalAddress().ToString();
            }
        }
        catch (Exception)
        {
            // ignored
        }

        return null;
    }

    public static string GetLanInfo()
    {
        try
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Ethernet interfaces that are up and have at least one gateway are
                // considered. The first IPv4 unicast address found is returned.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                    networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    var ipProperties = networkInterface.GetIPProperties();
                    if (ipProperties.GatewayAddresses.Any())
                    {
                        foreach (var address in ipProperties.UnicastAddresses)
                        {
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return address.Address.ToString();
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }

        return null;
    }
    public static string GetWifiInfo()
    {
        try
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Unlike GetLanInfo, wireless interfaces need no gateway. The first IPv4 address
                // of the first up Wi-Fi interface wins.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                    networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    var ipProperties = networkInterface.GetIPProperties();
                    foreach (var address in ipProperties.UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return address.Address.ToString();
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }

        return null;
    }
    /// <summary>
    /// Gets information about the available physical network interfaces including IPv4 and IPv6 as well as name and available subnets.
    /// </summary>
    /// <returns>A collection of network information that were found on the device that are both physical and currently are online.</returns>
    public static async Task<NetworkInfoCollection> GetNetworkInformationAsync()
    {
        // The enumeration runs on a thread-pool thread so callers can await it without blocking.
        return await Task.Run(() =>
        {
            var result = new NetworkInfoCollection();

            try
            {
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Interfaces that are down, or that have no IPv4 gateway, are skipped
                    // entirely.
                    if (networkInterface.OperationalStatus != OperationalStatus.Up) continue;
                    var ipProperties = networkInterface.GetIPProperties();

                    if (!ipProperties.GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork)) continue;
                    var networkInfo = new NetworkInfo
                    {
                        Name = networkInterface.Name,
                        IsWlan = networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    };

                    foreach (var unicast in ipProperties.UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            var ip4 = unicast.Address.ToString();
                            // Link-local (169.254.) addresses and those starting with "0." or
                            // "12.0." are not stored. An interface with only such addresses keeps
                            // Ipv4 null.
                            if (!ip4.StartsWith("169.254.") && !ip4.StartsWith("0.") && !ip4.StartsWith("12.0."))
                            {
                                // Later matching addresses overwrite earlier ones, so the last
                                // qualifying IPv4 address is kept. Ipv6 behaves the same way.
                                networkInfo.Ipv4 = ip4;
                            }
                        }
                        else if (unicast.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            networkInfo.Ipv6 = unicast.Address.ToString();
                        }
                    }

                    // Every interface that passes the filters is added, even if both Ipv4 and Ipv6
                    // stay null.
                    result.Add(networkInfo);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return result;
        });
    }
}

internal class NetworkInfo
{
    public string Name { get; set; }
    public string Ipv4 { get; set; }
    public string Ipv6 { get; set; }
    public bool IsWlan { get; set; }
}

internal class NetworkInfoCollection : System.Collections.ObjectModel.Collection<NetworkInfo>
{
    /// <summary>
    /// Any interface that is not Wireless80211 counts as LAN here. Both properties return the first
    /// match in enumeration order, or null.
    /// </summary>
    public NetworkInfo Lan => this.FirstOrDefault(i => !i.IsWlan);
    public NetworkInfo Wlan => this.FirstOrDefault(i => i.IsWlan);
}
