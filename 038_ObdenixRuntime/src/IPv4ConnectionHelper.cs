/*
 * Reads the IPv4 settings of the machine's Wi-Fi, Ethernet and PPP adapters into IPv4Connection
 * objects, and writes such settings back through WMI. GetConnections walks the adapters through
 * NetworkInformation. For each adapter it picks the first IPv4 address with its mask, the first
 * IPv4 gateway, the first two IPv4 DNS servers and a dash-separated MAC. The object-based
 * TrySetConnection reduces a connection to plain strings and leaves the static-address or DNS
 * strings null when they are incomplete. The string overload turns those strings into WMI calls: a
 * static address and gateway or DHCP, then a DNS list or a cleared one.
 */
namespace Obdenix.Runtime
{
    internal static class IPv4ConnectionHelper
    {
        public static System.Collections.Generic.IReadOnlyList<Obdenix.Common.Types.IPv4Connection> GetConnections()
        {
            var list = new System.Collections.Generic.List<Obdenix.Common.Types.IPv4Connection>();

            var ifaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in ifaces)
            {
                // Adapters of other types, such as loopback or tunnels, get no entry. An adapter
                // of a listed type is still added when it has no IPv4 address, with those fields
                // left unset.
                if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet || adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ppp)
                {
                    System.Net.NetworkInformation.IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                    System.Net.NetworkInformation.IPv4InterfaceProperties v4 = adapterProperties.GetIPv4Properties();
                    Obdenix.Common.Types.IPv4Connection connection = new Obdenix.Common.Types.IPv4Connection();
                    connection.Id = adapter.Id;
                    connection.Name = adapter.Name;
                    connection.Description = adapter.Description;
                    connection.Type = adapter.NetworkInterfaceType.ToString();

                    // Only the first IPv4 unicast address is kept and IPv6 addresses are skipped,
                    // so an adapter with only IPv6 keeps IpAddress and SubnetMask unset.
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation uniAddress in adapterProperties.UnicastAddresses)
                    {
                        if (uniAddress.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            connection.IpAddress = uniAddress.Address.ToString();
                            connection.SubnetMask = uniAddress.IPv4Mask.ToString();
                            break;
                        }
                    }

                    foreach (System.Net.NetworkInformation.GatewayIPAddressInformation gateway in adapterProperties.GatewayAddresses)
                    {
                        if (gateway.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            connection.GatewayAddress = gateway.Address.ToString();
                            break;
                        }
                    }

                    // The first IPv4 DNS server becomes the preferred one and the second becomes
                    // the alternate; the loop stops after the second, so any third server is
                    // ignored.
                    foreach (System.Net.IPAddress dns in adapterProperties.DnsAddresses)
                    {
                        if (dns.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            if (connection.PreferredDnsAddress == null)
                            {
                                connection.PreferredDnsAddress = dns.ToString();
                            }
                            else
                            {
                                connection.AlternateDnsAddress = dns.ToString();
                                break;
                            }
                        }
                    }

                    var physicalAddressBytes = adapter.GetPhysicalAddress().GetAddressBytes();
                    var sb = new System.Text.StringBuilder();

                    // Each byte becomes two uppercase hex digits, with a dash between bytes; for
                    // example, bytes 0x00, 0x1A and 0xFF give "00-1A-FF".
                    for (var i = 0; i < physicalAddressBytes.Length; i++)
                    {
                        sb.Append(physicalAddressBytes[i].ToString("X2"));

                        if (i < physicalAddressBytes.Length - 1)
                        {
                            sb.Append("-");
                        }
                    }

                    // An adapter with no physical address leaves the builder empty, and
                    // PhysicalAddress then keeps its prior value.
                    if (sb.Length > 0)
                    {
                        connection.PhysicalAddress = sb.ToString();
                    }

                    list.Add(connection);
                }
            }

            return list;
        }

        public static bool TrySetConnection(Obdenix.Common.Types.IPv4Connection connection, out string returnValue)
        {
            var interfaceID = connection.Id;
            var ipAddress = default(string);
            var subnetMask = default(string);
            var defaultGateway = default(string);
            var preferredDns = default(string);
            var alternateDns = default(string);

            // The static address is used only when address, mask and gateway are all filled in.
            // Otherwise all three stay null and the string overload falls back to DHCP.
            if (Obdenix.StringExtensions.IsNotNullOrWhiteSpace(connection.IpAddress) && Obdenix.StringExtensions.IsNotNullOrWhiteSpace(connection.SubnetMask) && Obdenix.StringExtensions.IsNotNullOrWhiteSpace(connection.GatewayAddress))
            {
                ipAddress = connection.IpAddress;
                subnetMask = connection.SubnetMask;
                defaultGateway = connection.GatewayAddress;
            }

            // Without a preferred DNS server the alternate one is dropped as well, and with both
            // null the string overload clears the DNS list.
            if (Obdenix.StringExtensions.IsNotNullOrWhiteSpace(connection.PreferredDnsAddress))
            {
                preferredDns = connection.PreferredDnsAddress;
                alternateDns = connection.AlternateDnsAddress;
            }

            return TrySetConnection(interfaceID, ipAddress, subnetMask, defaultGateway, preferredDns, alternateDns, out returnValue);
        }

        public static bool TrySetConnection(string interfaceID, string ipAddress, string subnetMask, string defaultGateway, string preferredDns, string alternateDns, out string returnValue)
        {
            using (var manager = new System.Management.ManagementObjectSearcher())
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again; for example, a'b becomes a\'b inside the WQL string
                // literal.
                var escapedInterfaceID = (interfaceID ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                // Only IP-enabled adapter configurations whose SettingID matches the given id are
                // selected.
                manager.Query = new System.Management.ObjectQuery("Select * from Win32_NetworkAdapterConfiguration Where SettingID = '" + escapedInterfaceID + "' And IPEnabled = True");
                returnValue = null;
                var moc = manager.Get();
                // The first matching configuration that is set without error returns true, so at
                // most one adapter is changed successfully.
                foreach (System.Management.ManagementObject mo in moc)
                {
                    var ret = default(uint);

                    if (Obdenix.StringExtensions.IsNotNullOrEmpty(ipAddress) && Obdenix.StringExtensions.IsNotNullOrEmpty(subnetMask) && Obdenix.StringExtensions.IsNotNullOrEmpty(defaultGateway))
                    {
                        ret = (uint)mo.InvokeMethod("EnableStatic", new object[] { new string[] { ipAddress }, new string[] { subnetMask } });

                        // Return codes 0 and 1 both count as success; any higher code stops the
                        // method with a text such as "EnableStatic:" followed by the code.
                        if (ret > 1)
                        {
                            returnValue = $"EnableStatic:{ret}";
                            break;
                        }

                        // The gateway is set with the single metric "1" and only after the
                        // address, so a failed EnableStatic leaves the gateway untouched.
                        ret = (uint)mo.InvokeMethod("SetGateways", new object[] { new string[] { defaultGateway }, new string[] { "1" } });

                        if (ret > 1)
                        {
                            returnValue = $"SetGateways:{ret}";
                            break;
                        }
                    }
                    else
                    {
                        // DHCP is enabled whenever any of address, mask or gateway is null or
                        // empty.
                        ret = (uint)mo.InvokeMethod("EnableDHCP", null);

                        if (ret > 1)
                        {
                            returnValue = $"EnableDHCP:{ret}";
                            break;
                        }
                    }

                    // The alternate DNS server, when given, follows the preferred one;
                    // passing null clears the static DNS list.
                    if (Obdenix.StringExtensions.IsNotNullOrEmpty(preferredDns))
                    {
                        ret = (uint)mo.InvokeMethod("SetDNSServerSearchOrder", new object[] { Obdenix.StringExtensions.IsNotNullOrEmpty(alternateDns) ? new string[] { preferredDns, alternateDns } : new string[] { preferredDns } });
                    }
                    else
                    {
                        ret = (uint)mo.InvokeMethod("SetDNSServerSearchOrder", null);
                    }

                    if (ret > 1)
                    {
                        returnValue = $"SetDNSServerSearchOrder:{ret}";
                        break;
                    }

                    returnValue = "OK";
                    return true;
                }

                // This is reached both when no adapter matches and after any break; a failure
                // text set inside the loop is kept, otherwise no adapter matched.
                returnValue = returnValue ?? "SettingsID:2";
                return false;
            }
        }
    }
}
