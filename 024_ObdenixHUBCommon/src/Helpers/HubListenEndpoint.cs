using Microsoft.AspNetCore.Http;
using Serilog;
using System.Net.Sockets;

namespace Obdenix.HUB.Common.Helpers
{
    /// <summary>
    /// A from the HUB host externally reachable network address, the HUB is listening on.
    /// </summary>
    public sealed class HubListenEndpoint
    {
        /// <summary>
        /// The network interface name, or NULL if none is assigned.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The URL of the endpoint.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// The scheme of the URL, for example "http" or "https".
        /// </summary>
        public string Scheme { get; }

        /// <summary>
        /// The port of the URL, or NULL if the scheme's default port should be used.
        /// </summary>
        public int? Port { get; }

        /// <summary>
        /// The values are stored exactly as given, with no parsing or checking that Url matches
        /// Scheme and Port.
        /// </summary>
        public HubListenEndpoint(string name, string url, string scheme, int? port)
        {
            Name = name;
            Url = url;
            Scheme = scheme;
            Port = port;
        }
    }
}
