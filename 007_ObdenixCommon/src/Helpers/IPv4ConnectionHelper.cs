/*
 * Reads and changes IPv4 settings of the machine's network adapters. GetConnections builds one
 * IPv4Connection per Ethernet, PPP or Wi-Fi adapter from .NET network information, plus a registry
 * check for static DNS on Windows. TrySetConnection maps such an object onto WMI methods of
 * Win32_NetworkAdapterConfiguration. It chooses static addressing or DHCP, then sets DNS, and
 * reports the outcome as a short status string. GetIpAddressAsync resolves a host name and picks
 * one address, preferring IPv4 and addresses that answer a ping.
 */
using Microsoft.Win32;
using Obdenix.Common.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Obdenix.Common.Helpers
{
    public static class IPv4ConnectionHelper
    {
        /// <summary>
        /// Get networking information for all IPv4 interfaces
        /// </summary>
        public static IReadOnlyList<IPv4Connection> GetConnections()
        {
            var connections = new List<IPv4Connection>();

            // Loop through all available interfaces
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only interested in active Ethernet, Wi-Fi and mobile broadband interfaces
                switch (adapter.NetworkInterfaceType)
                {
                    // Only these three adapter types are kept; loopback, tunnel and every other
                    // type fall to the default branch and are skipped.
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Ppp:
                    case NetworkInterfaceType.Wireless80211:
                        break;
                    default:
                        continue;
                }

                IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                IPv4InterfaceProperties adapterPropertiesV4 = adapterProperties.GetIPv4Properties();

                // IsDhcpEnabled is read only on Windows; the && short-circuits, so other platforms
                // get false without reading the property.
                var connection = new IPv4Connection()
                {
                    Id = adapter.Id,
                    Name = adapter.Name,
                    Description = adapter.Description,
                    Type = adapter.NetworkInterfaceType.ToString(),
                    // Only Windows gives the DHCP flag.
                    IsDhcpEnabled = OperatingSystem.IsWindows() && adapterPropertiesV4.IsDhcpEnabled,
                };

                // Find IPv4 address
                foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                {
                    // Ignore all but IPv4 interfaces
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // The first IPv4 unicast entry wins, and the mask comes from that same
                        // entry, so address and mask always belong together.
                        connection.IpAddress = ip.Address.ToString();
                        connection.SubnetMask = ip.IPv4Mask.ToString();
                        break;
                    }
                }

                // Read gateway IP address information
                foreach (GatewayIPAddressInformation gwIp in adapterProperties.GatewayAddresses)
                {
                    if (gwIp.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // Only the first IPv4 gateway is kept; with none, GatewayAddress stays
                        // unset.
                        connection.GatewayAddress = gwIp.Address.ToString();
                        break;
                    }
                }

                // Read primary and alternate DNS address information
                foreach (IPAddress dnsAddress in adapterProperties.DnsAddresses)
                {
                    if (dnsAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // The first IPv4 DNS server becomes preferred and the second alternate;
                        // any further servers are ignored.
                        if (connection.PreferredDnsAddress == null)
                        {
                            connection.PreferredDnsAddress = dnsAddress.ToString();
                        }
                        else
                        {
                            connection.AlternateDnsAddress = dnsAddress.ToString();
                            break;
                        }
                    }
                }

                // Read static DNS settings from registry (Windows only)
                string nameServer = OperatingSystem.IsWindows() ? Registry.GetValue(
                    $"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\{adapter.Id}",
                    "NameServer", string.Empty) as string : null;
                // A missing registry key yields null and an empty NameServer yields "", so both
                // count as not static; on other platforms the value is always false.
                connection.IsDnsStatic = !string.IsNullOrEmpty(nameServer);

                // Physical (MAC) address
                byte[] macBytes = adapter.GetPhysicalAddress().GetAddressBytes();
                // Formats the MAC as uppercase hex pairs joined by '-', for example bytes 00 1A 2B
                // 3C 4D 5E give "00-1A-2B-3C-4D-5E".
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < macBytes.Length; ++ i)
                {
                    sb.Append(macBytes[i].ToString("X2", CultureInfo.InvariantCulture));
                    if (i < macBytes.Length - 1)
                        sb.Append("-");
                }

                // Adapters without a hardware address, which can happen for PPP, leave
                // PhysicalAddress null instead of "".
                if (sb.Length > 0)
                {
                    connection.PhysicalAddress = sb.ToString();
                }

                connections.Add(connection);
            }

            return connections;
        }

        public static bool TrySetConnection(IPv4Connection connection, out string returnValue)
        {
            // A null connection throws ArgumentException with an empty message.
            if (connection == null)
                throw new System.ArgumentException("");

            string interfaceId = connection.Id;
            string ipAddress = null;
            string subnetMask = null;
            string defaultGateway = null;
            string preferredDns = null;
            string alternateDns = null;

            // Static addressing is requested only when IP, mask and gateway are all present; if
            // any one is blank, all three stay null and the other overload switches the adapter to
            // DHCP.
            if (connection.IpAddress.IsNotNullOrWhiteSpace() &&
                connection.SubnetMask.IsNotNullOrWhiteSpace() &&
                connection.GatewayAddress.IsNotNullOrWhiteSpace())
            {
                ipAddress = connection.IpAddress;
                subnetMask = connection.SubnetMask;
                defaultGateway = connection.GatewayAddress;
            }

            // The alternate server is passed only along with a preferred one; without a preferred
            // server, both stay null.
            if (connection.PreferredDnsAddress.IsNotNullOrWhiteSpace())
            {
                preferredDns = connection.PreferredDnsAddress;
                alternateDns = connection.AlternateDnsAddress;
            }

            return TrySetConnection(interfaceId, ipAddress, subnetMask, defaultGateway, preferredDns, alternateDns, out returnValue);
        }

        /// <summary>
        /// Set a connection with the specified parameters
        /// </summary>
        /// <param name="interfaceId">NIC Id</param>
        /// <param name="ipAddress">IP Address</param>
        /// <param name="subnetMask">Subnet Mask</param>
        /// <param name="defaultGateway">Default Gateway</param>
        /// <param name="preferredDns">Preferred DNS</param>
        /// <param name="alternateDns">Alternate DNS</param>
        public static bool TrySetConnection(
            string interfaceId,
            string ipAddress,
            string subnetMask,
            string defaultGateway,
            string preferredDns,
            string alternateDns,
            out string returnValue)
        {
            // Configure the objects to update
            string escapedInterfaceId = (interfaceId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            // The id goes into a WQL string literal, so backslashes are doubled and single quotes
            // get a backslash. For example, x'y\z becomes x\'y\\z. The IPEnabled filter means
            // adapters without an IP binding are not found at all.
            var mc = new ManagementObjectSearcher();
            mc.Query = new ObjectQuery($"Select * from Win32_NetworkAdapterConfiguration Where SettingID = '{escapedInterfaceId}' And IPEnabled = True");

            using (mc)
            {
                returnValue = null;

                // The first matching adapter that gets through every call returns true. A failing
                // call breaks out with its "Method:code" text, which then reaches the false return
                // below.
                foreach (ManagementObject adapter in mc.Get())
                {
                    uint val;

                    if (ipAddress.IsNotNullOrEmpty() &&
                        subnetMask.IsNotNullOrEmpty() &&
                        defaultGateway.IsNotNullOrEmpty())
                    {
                        val = (uint)adapter.InvokeMethod("EnableStatic", new object[] { new string[] { ipAddress }, new string[] { subnetMask } });
                        // Return codes 0 and 1 are accepted; any larger value stops the sequence
                        // and names the method with its code, for example "EnableStatic:70".
                        if(val > 1)
                        {
                            returnValue = $"EnableStatic:{val}";
                            break;
                        }
                        // Sets the single default gateway with a route metric of 1.
                        val = (uint)adapter.InvokeMethod("SetGateways", new object[] { new string[] { defaultGateway }, new string[] { "1" } });
                        if (val > 1)
                        {
                            returnValue = $"SetGateways:{val}";
                            break;
                        }
                    }
                    else
                    {
                        // Chosen whenever any static value is missing, so a partial static
                        // configuration turns into DHCP.
                        val = (uint)adapter.InvokeMethod("EnableDHCP", null);
                        if (val > 1)
                        {
                            returnValue = $"EnableDHCP:{val}";
                            break;
                        }
                    }

                    var dns = new List<string>();
                    if (!string.IsNullOrEmpty(preferredDns))
                    {
                        dns.Add(preferredDns);
                    }

                    if (!string.IsNullOrEmpty(alternateDns))
                    {
                        dns.Add(alternateDns);
                    }

                    // With no DNS value given, null is passed instead of an empty array.
                    val = (uint)adapter.InvokeMethod("SetDNSServerSearchOrder", dns.Any() ? new object[] { dns.ToArray() } : null);
                    if (val > 1)
                    {
                        returnValue = $"SetDNSServerSearchOrder:{val}";
                        break;
                    }

                    returnValue = "OK";
                    return true;
                }

                // Also reached after a failing WMI call, since break leaves the loop; returnValue
                // then keeps the failure detail, otherwise no adapter matched.
                returnValue = returnValue ?? "SettingsID:2";
                return false;
            }
        }

        /// <summary>
        /// Get IP address from the given hostname.
        /// </summary>
        /// <remarks>
        /// If possible, the preferred Internet Protocol version 4 (IPv4) will be returned,
        /// otherwise Internet Protocol version 6 (IPv6).
        /// </remarks>
        /// <param name="hostname">Hostname of to get the IP address</param>
        /// <returns>The IP address in string format</returns>
        public static async Task<string> GetIpAddressAsync(string hostname)
        {
            // One Ping instance is reused for every probe; each probe waits at most 120 ms and
            // candidates are tried in resolver order. A name that cannot be resolved makes the DNS
            // call throw.
            using (var ping = new Ping())
            {
                // Get a list of all IP addresses of the new hostname.
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(hostname).ConfigureAwait(false);

                // Prefer IPv4 addresses that are reachable by ping.
                IPAddress[] ipv4Addresses = addresses.Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();
                // Returns the first IPv4 address that answers; if none answers, the first IPv4
                // address is returned anyway, so IPv6 is only considered when there is no IPv4 at
                // all.
                foreach (IPAddress ipv4Address in ipv4Addresses)
                {
                    string ipv4 = ipv4Address.ToString();
                    PingReply reply = await ping.SendPingAsync(ipv4, 120).ConfigureAwait(false);
                    if (reply.Status == IPStatus.Success)
                        return ipv4;
                }


               // Return the first IPv4 address if available.
                if (ipv4Addresses.Length > 0)
                    return ipv4Addresses[0].ToString();

                // Prefer IPv6 addresses that are reachable by ping.
                IPAddress[] ipv6Addresses = addresses.Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6).ToArray();
                // IPv6 results are wrapped in brackets, for example "[fe80::1]". Because no IPv4
                // exists at this point, the final fallback's first address is bracketed too, and
                // an empty result yields null.
                foreach (IPAddress ipv6Address in ipv6Addresses)
                {
                    PingReply reply = await ping.SendPingAsync(ipv6Address, 120).ConfigureAwait(false);
                    if (reply.Status == IPStatus.Success)
                        return $"[{ipv6Address}]";
                }

                // Return the first address if available.
                return addresses.Length > 0 ? $"[{addresses[0]}]" : null;
            }
        }
    }
}
