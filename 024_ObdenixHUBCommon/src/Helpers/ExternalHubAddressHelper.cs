using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Serilog;

namespace Obdenix.HUB.Common.Helpers
{
    /// <summary>
    /// Resolves and builds the externally reachable Obdenix Hub address.
    /// </summary>
    public static class ExternalHubAddressHelper
    {
        public const string SettingName = "ExternalHubUrl";
        public const string LoopbackHost = "127.0.0.1";

        private static readonly object _machineHostLock = new object();
        private static volatile string _configuredValue = string.Empty;
        private static volatile string _machineHost;

        /// <summary>
        /// Gets or sets the configured external Hub address.
        /// </summary>
        public static string ConfiguredValue
        {
            get => _configuredValue;
            // Null is stored as empty so readers never see null; an empty value makes Resolve and
            // BuildUrl fall back to the listener or machine host.
            set => _configuredValue = value ?? string.Empty;
        }

        /// <summary>
        /// Gets the host of the preferred listener endpoint, if one was configured.
        /// </summary>
        public static string ListenerHost { get; private set; }

        /// <summary>
        /// Gets the scheme of the preferred listener endpoint, if one was configured.
        /// </summary>
        public static string ListenerScheme { get; private set; }

        /// <summary>
        /// Gets the port of the preferred listener endpoint, if one was configured.
        /// </summary>
        public static int? ListenerPort { get; private set; }

        /// <summary>
        /// Gets every listener endpoint that could be parsed, in the order it was configured.
        /// </summary>
        public static IReadOnlyList<HubListenEndpoint> Endpoints { get; private set; } = new HubListenEndpoint[0];

        /// <summary>
        /// Gets a value indicating whether listener information is available for the current process.
        /// </summary>
        public static bool HasListener => ListenerPort.HasValue || !string.IsNullOrEmpty(ListenerScheme);

        /// <summary>
        /// Stores the listener endpoints configured in the Host so external URL generation can prefer HTTPS appropriately.
        /// </summary>
        public static void ConfigureListener(IEnumerable<KeyValuePair<string, string>> endpoints)
        {
            string listenerScheme = null;
            string listenerHost = null;
            int? listenerPort = null;

            var listeners = new List<HubListenEndpoint>();

            // Every endpoint is recorded; the preferred one is picked from all of them.
            foreach (var pair in endpoints ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                // Values that are blank, lack "://" or use a scheme other than http/https are
                // dropped and never appear in Endpoints.
                if (!TryParseListenerUrl(pair.Value, out var scheme, out var host, out var port))
                {
                    continue;
                }

                // Wildcard and loopback listeners are still recorded, but their host is null, so
                // the preferred listener can have a scheme and port yet no host.
                listeners.Add(new HubListenEndpoint(pair.Key, pair.Value.Trim(), scheme, port));

                // Prefer https over http; otherwise keep the first one found.
                var isHttps = Uri.UriSchemeHttps.Equals(scheme, StringComparison.OrdinalIgnoreCase);
                var hasHttps = Uri.UriSchemeHttps.Equals(listenerScheme, StringComparison.OrdinalIgnoreCase);
                if (listenerScheme == null || (!hasHttps && isHttps))
                {
                    listenerScheme = scheme;
                    listenerHost = host;
                    listenerPort = port;
                }
            }

            // All four values are replaced together; a call without any parseable endpoint resets
            // them to null and an empty list.
            Endpoints = listeners;
            ListenerScheme = listenerScheme;
            ListenerHost = listenerHost;
            ListenerPort = listenerPort;
        }

        /// <summary>
        /// Resolves the effective external Hub address from configuration.
        /// </summary>
        public static ExternalHubAddress Resolve()
        {
            // Never fails: without a valid configured value it returns a bare host with no scheme
            // or port, falling back to MachineHost when the listener host is null.
            return TryParse(ConfiguredValue, out var configuredAddress)
                ? configuredAddress
                : new ExternalHubAddress(ListenerHost ?? MachineHost, null, null, false);
        }

        /// <summary>
        /// Determines whether a host can be used as an external Hub address.
        /// </summary>
        public static bool IsUsableExternalHost(string host)
        {
            return !string.IsNullOrWhiteSpace(host) && !IsWildcardOrLoopbackHost(host);
        }

        /// <summary>
        /// Builds an absolute Hub URL for an application-relative path.
        /// </summary>
        public static string BuildUrl(string relativePath, string requestHost, string requestScheme, int? requestPort)
        {
            string host;
            string scheme;
            int? port;

            // Precedence: configured address, then a usable request host, then listener host or
            // machine host.
            if (TryParse(ConfiguredValue, out var configuredAddress))
            {
                host = configuredAddress.Host;
                scheme = FirstNonEmpty(configuredAddress.Scheme, ListenerScheme, requestScheme) ?? Uri.UriSchemeHttp;
                port = string.IsNullOrWhiteSpace(configuredAddress.Scheme)
                    ? configuredAddress.Port ?? ListenerPort ?? requestPort
                    : configuredAddress.Port;
            }
            else if (IsUsableExternalHost(requestHost))
            {
                host = requestHost;
                scheme = FirstNonEmpty(requestScheme, ListenerScheme) ?? Uri.UriSchemeHttp;
                port = requestPort;
            }
            else
            {
                host = ListenerHost ?? MachineHost;
                scheme = FirstNonEmpty(ListenerScheme, requestScheme) ?? Uri.UriSchemeHttp;
                port = ListenerPort ?? requestPort;
            }

            var authority = port.HasValue && !IsDefaultPort(scheme, port.Value)
                ? FormatHostForUrl(host) + ":" + port.Value
                : FormatHostForUrl(host);

            var path = relativePath ?? string.Empty;

            // A missing leading slash is added ("api/x" becomes "/api/x"); an empty path adds
            // nothing.
            if (path.Length > 0 && path[0] != '/')
            {
                path = "/" + path;
            }

            return scheme + "://" + authority + path;
        }

        /// <summary>
        /// Wraps a host in brackets when it is an IPv6 literal, so a host:port authority stays parseable.
        /// Host names and IPv4 literals never contain a colon and are returned unchanged.
        /// </summary>
        private static string FormatHostForUrl(string host)
        {
            return !string.IsNullOrEmpty(host) && host[0] != '[' && host.IndexOf(':') >= 0
                ? "[" + host + "]"
                : host;
        }

        /// <summary>
        /// Gets the Hub's root URL built without any request information.
        /// </summary>
        public static string DefaultEndpoint => BuildUrl(string.Empty, null, null, null);

        /// <summary>
        /// Returns the first value that is not null, empty, or whitespace.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            // Null when every value is blank; callers then fall back to http.
            return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        }

        /// <summary>
        /// Parses a listener URL into scheme, host, and port.
        /// Wildcard hosts (0.0.0.0, +, *, ::) and loopback hosts resolve to a null host.
        /// Returns false when the value cannot be parsed.
        /// </summary>
        public static bool TryParseListenerUrl(string url, out string scheme, out string host, out int? port)
        {
            scheme = null;
            host = null;
            port = null;

            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            url = url.Trim();
            var separatorIndex = url.IndexOf("://", StringComparison.Ordinal);

            // -1 means no separator and 0 an empty scheme; both are rejected.
            if (separatorIndex <= 0)
            {
                return false;
            }

            scheme = url.Substring(0, separatorIndex).ToLowerInvariant();

            if (scheme != Uri.UriSchemeHttp && scheme != Uri.UriSchemeHttps)
            {
                scheme = null;
                return false;
            }

            var authority = url.Substring(separatorIndex + 3);
            var pathStart = authority.IndexOf('/');

            if (pathStart >= 0)
            {
                authority = authority.Substring(0, pathStart);
            }

            // Split host and port. IPv6 literals are bracketed: [::1]:8080
            int colonIndex;

            if (authority.StartsWith("[", StringComparison.Ordinal))
            {
                colonIndex = authority.IndexOf(':', Math.Max(authority.IndexOf(']'), 0));
            }
            else
            {
                colonIndex = authority.LastIndexOf(':');
            }

            var parsedHost = authority;

            // A colon at position 0 is not treated as a host/port separator.
            if (colonIndex > 0)
            {
                parsedHost = authority.Substring(0, colonIndex);
                var portString = authority.Substring(colonIndex + 1);

                if (int.TryParse(portString, out var parsedPort) && parsedPort >= 1 && parsedPort <= 65535)
                {
                    port = parsedPort;
                }
            }

            // Wildcard and loopback hosts still return true, with a null host, so the scheme and
            // port stay usable.
            if (!IsWildcardOrLoopbackHost(parsedHost))
            {
                host = parsedHost;
            }

            return true;
        }

        /// <summary>
        /// Gets the host from which the current host process is running.
        /// </summary>
        public static string MachineHost
        {
            get
            {
                // Double-checked locking: ResolveMachineHost never returns null, so resolution
                // runs once per process and the result is kept even if the network changes later.
                if (_machineHost != null)
                {
                    return _machineHost;
                }

                lock (_machineHostLock)
                {
                    if (_machineHost == null)
                    {
                        _machineHost = ResolveMachineHost();
                    }
                }

                return _machineHost;
            }
        }

        /// <summary>
        /// Resolves an address the Hub service can be reached on when no listener is available:
        /// the host name when it resolves, otherwise an external IPv4 address, otherwise the loopback address.
        /// </summary>
        private static string ResolveMachineHost()
        {
            var hostName = TryGetMachineHostName();

            if (!string.IsNullOrWhiteSpace(hostName))
            {
                return hostName;
            }

            var address = TryGetFirstExternalIPv4();

            if (!string.IsNullOrWhiteSpace(address))
            {
                Log.Information($"The host name of this server could not be determined; external Hub links will use the address {address}. Set the '{SettingName}' setting to control this explicitly.");
                return address;
            }

            Log.Warning($"Neither a host name nor an external IP address of this server could be determined; external Hub links will use {LoopbackHost} and will only work on the server itself. Set the 'ExternalHubUrl' setting to control this explicitly.");
            return LoopbackHost;
        }

        /// <summary>
        /// Returns the host name, but only when it resolves to at least one address.
        /// </summary>
        private static string TryGetMachineHostName()
        {
            try
            {
                var hostName = Dns.GetHostName();

                if (string.IsNullOrWhiteSpace(hostName))
                {
                    return null;
                }

                // A host name that does not resolve even locally is rejected, so links do not
                // point to a name no one can look up.
                var addresses = Dns.GetHostAddresses(hostName);

                if (addresses == null || addresses.Length == 0)
                {
                    return null;
                }

                return hostName;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "The host name of this server could not be determined.");
                return null;
            }
        }

        /// <summary>
        /// Picks an address that leads out of the machine. Virtual switches, VPN tunnels and container
        /// bridges regularly own the first usable IPv4 address, so interfaces are ranked: a gateway makes
        /// the interface the default route, and an active interface is the best hint for the address
        /// other clients reach us on.
        /// </summary>
        private static string TryGetFirstExternalIPv4()
        {
            try
            {
                // Interfaces with an IPv4 gateway rank first; OrderByDescending is stable, so ties
                // keep the system's interface order. Addresses[0] exists because empty lists were
                // filtered out.
                var candidate = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up
                                  && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                  && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .Select(nic => nic.GetIPProperties())
                    .Where(properties => properties != null)
                    .Select(properties => new
                    {
                        HasGateway = properties.GatewayAddresses.Any(gateway => gateway.Address != null
                                                                                && gateway.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                                                                                && !gateway.Address.Equals(IPAddress.Any)),

                        Addresses = properties.UnicastAddresses
                            .Select(unicast => unicast.Address)
                            .Where(IsExternalIPv4)
                            .ToList()
                    })
                    .Where(nic => nic.Addresses.Count > 0)
                    .OrderByDescending(nic => nic.HasGateway)
                    .FirstOrDefault();

                return candidate?.Addresses[0].ToString();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "The external IP addresses of this server could not be determined.");
                return null;
            }
        }

        /// <summary>
        /// Determines whether an address is an IPv4 address that is neither loopback (127.x)
        /// nor link-local (169.254.x). Private addresses count as external.
        /// </summary>
        private static bool IsExternalIPv4(IPAddress address)
        {
            if (address == null || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork || IPAddress.IsLoopback(address))
            {
                return false;
            }

            var bytes = address.GetAddressBytes();

            // Only 169.254.x.x is rejected here; private ranges such as 10.x and 192.168.x pass.
            return bytes[0] != 169 || bytes[1] != 254;
        }

        /// <summary>
        /// Determines whether a host is a wildcard (all interfaces) or loopback address.
        /// </summary>
        private static bool IsWildcardOrLoopbackHost(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return true;
            }

            // Exact, case-sensitive matches; both the bare and the bracketed IPv6 any-address are
            // covered.
            if (host == "*" || host == "+" || host == "0.0.0.0" || host == "::" || host == "[::]")
            {
                return true;
            }

            if ("localhost".Equals(host, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Brackets are stripped so "[::1]" parses; any 127.x address or ::1 counts as
            // loopback.
            return IPAddress.TryParse(host.Trim('[', ']'), out var ipAddress) && IPAddress.IsLoopback(ipAddress);
        }

        /// <summary>
        /// Parses an address string into an external Hub address and reports whether it was valid.
        /// </summary>
        public static bool TryParse(string value, out ExternalHubAddress address)
        {
            address = null;

            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();

            // Two forms are accepted: an absolute http/https URL, or a bare host[:port].
            if (value.IndexOf("://", StringComparison.Ordinal) >= 0)
            {
                if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
                {
                    return false;
                }

                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    return false;
                }

                if (uri.AbsolutePath.Trim('/').Length > 0 || !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
                {
                    return false;
                }

                int? protocolPort = uri.IsDefaultPort ? null : (int?)uri.Port;
                address = new ExternalHubAddress(uri.Host, uri.Scheme, protocolPort, true);
                return true;
            }

            if (!Uri.TryCreate("http://" + value, UriKind.Absolute, out var hostPort) || string.IsNullOrEmpty(hostPort.Host))
            {
                return false;
            }

            if (hostPort.AbsolutePath.Trim('/').Length > 0 || !string.IsNullOrEmpty(hostPort.Query) || !string.IsNullOrEmpty(hostPort.Fragment))
            {
                return false;
            }

            int? port = hostPort.IsDefaultPort ? null : (int?)hostPort.Port;
            address = new ExternalHubAddress(hostPort.Host, null, port, true);
            return true;
        }

        /// <summary>
        /// Determines whether the given scheme and port combination corresponds to the
        /// protocol's standard port and therefore does not need to be spelled out.
        /// </summary>
        private static bool IsDefaultPort(string scheme, int port)
        {
            return Uri.UriSchemeHttp.Equals(scheme, StringComparison.OrdinalIgnoreCase) && port == 80
                || Uri.UriSchemeHttps.Equals(scheme, StringComparison.OrdinalIgnoreCase) && port == 443;
        }
    }
}
