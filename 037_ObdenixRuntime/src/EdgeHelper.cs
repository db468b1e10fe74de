using System;
using System.Net;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Linq;
using Obdenix.Runtime.WPF.Core.Edge;

namespace Obdenix.Runtime
{
    /// <summary>
    /// The EdgeHelper class contains all rest calls to a networked Obdenix Edge Device
    /// </summary>
    public class EdgeHelper
    {
        /// <summary>
        /// Parse the edge type from the provided string into a <see cref="ObdenixEdgeType"/> object.
        /// </summary>
        /// <param name="typeString">string containing the edge type</param>
        /// <returns><see cref="ObdenixEdgeType"/> object originating from the provided string</returns>
        public static ObdenixEdgeType ParseEdgeType(string typeString)
        {
            // Only this exact, case-sensitive text maps to Edge1. Any other value, including null
            // or a different casing, yields Unknown.
            if (typeString == "Obdenix Edge v1")
            {
                return ObdenixEdgeType.Edge1;
            }
            return ObdenixEdgeType.Unknown;
        }

        /// <summary>
        /// Performs a <see cref="HttpMethod.Get"/> request against an Obdenix Edge device.
        /// </summary>
        /// <param name="device">Obdenix Edge device to request.</param>
        /// <param name="useIpAddress">true to request via IP-Address, false via hostname, null via edge identifier.</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="throwUnauthorized">whether to throw an exception if the device responds with an unauthorized status</param>
        public static async Task<ObdenixEdgeDescription> GetEdgeInfoAsync(ObdenixEdgeDevice device, bool? useIpAddress, CancellationToken cancellationToken, bool throwUnauthorized = false)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                // The identifier is the default. It is kept when useIpAddress is null, and it is
                // also the fallback in the URI below if the chosen IP or hostname is null.
                string deviceAddress = device.Identifier;

                if (useIpAddress == true)
                {
                    deviceAddress = device.IPAddress;
                }

                if (useIpAddress == null || useIpAddress == false)
                {
                    if (useIpAddress == false)
                    {
                        deviceAddress = device.Hostname;
                    }
                }

                using (var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, deviceAddress))
                {
                    // Basic credentials are the UTF-8 bytes of "username:password",
                    // Base64-encoded. For example, user "a" with password "b" encodes "a:b".
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(device.Username + ":" + device.Password)));
                    // This absolute URI replaces the one given to the constructor. The bare
                    // address only becomes host and port here.
                    request.RequestUri = new Uri($"http://{deviceAddress ?? device.Identifier}:{Constants.EdgeManagementPort}/management/info");

                    using (var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return await ObdenixEdgeDescription.ParseAsync(response).ConfigureAwait(false);
                        }

                        // A 401 throws only when the caller asks for it. Every other non-success
                        // status, including a 401 without the flag, returns null.
                        if (throwUnauthorized && response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new Exception();
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets IP address for the given hostname. Hostnames resolving to multiple addresses will be tested for response; the first IPv4 address that responds to ping will be picked.
        /// IPv6 addresses are encased in brackets [] to avoid misinterpretation as a port number.
        /// </summary>
        /// <param name="hostname">hostname to resolve</param>
        public static async Task<string> GetIpAddressAsync(string hostname)
        {
            using (Ping ping = new Ping())
            {
                var addresses = await Dns.GetHostAddressesAsync(hostname).ConfigureAwait(false);
                // IPv4 is preferred. IPv6 is only considered when DNS returns no IPv4 address at
                // all.
                var ipv4Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();

                foreach (var ipv4Address in ipv4Addresses)
                {
                    var ipv4 = ipv4Address.ToString();
                    // Addresses are pinged one after another in DNS order with a 120 ms timeout
                    // each. Three silent IPv4 addresses therefore cost about 360 ms before the
                    // fallback.
                    if ((await ping.SendPingAsync(ipv4, 120).ConfigureAwait(false)).Status == IPStatus.Success)
                    {
                        return ipv4;
                    }
                }

                // If no IPv4 address answers, the first one is still returned rather than moving
                // on to IPv6.
                if (ipv4Addresses.Length > 0)
                {
                    return ipv4Addresses[0].ToString();
                }

                var ipv6Addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6).ToArray();

                foreach (var ipv6Address in ipv6Addresses)
                {
                    if ((await ping.SendPingAsync(ipv6Address, 120).ConfigureAwait(false)).Status == IPStatus.Success)
                    {
                        // Brackets keep an appended ":port" from being read as part of the
                        // address, as in "[fe80::1]:port".
                        return $"[{ipv6Address}]";
                    }
                }

                // This is reached only when there is no IPv4 address, so the first address is
                // bracketed as IPv6. Null means DNS returned nothing.
                return addresses.Length > 0 ? $"[{addresses[0]}]" : null;
            }
        }

        public static async Task<string[]> GetEdge1NetworkIdentifiersAsync(string address, string username, string password, CancellationToken cancellationToken)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                using (var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, $"http://{address}:{Constants.EdgeManagementPort}/management/hostname"))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", CryptoHelper.StringToBase64(username + ":" + password));

                    using (var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            var jobj = JObject.Parse(content);
                            // Callers get the hostname at index 0 and the IP at index 1. Either
                            // entry is null when its key is absent from the JSON.
                            return [
                                jobj.Value<string>("hostname"),
                                jobj.Value<string>("ip")
                            ];
                        }

                        // Unlike GetEdgeInfoAsync, a 401 here always throws. Other failures return
                        // null.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new Exception();
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This returns the first IPv4 address in DNS order without any reachability check, or null
        /// if there is none.
        /// </summary>
        public static async Task<string> GetIpV4(string hostname)
        {
            var lol = await Dns.GetHostAddressesAsync(hostname).ConfigureAwait(false);

            foreach (var ip in lol)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    return ip.ToString();
            }

            return null;
        }
    }
}
