/*
 * Immutable holder for a host, scheme and optional port, all set once in the constructor, with a
 * flag telling whether the address is configured.
 */
namespace Obdenix.HUB.Common.Helpers
{
    public sealed class ExternalHubAddress
    {
        public string Host { get; }

        public string Scheme { get; }

        public int? Port { get; }

        public bool IsConfigured { get; }

        public ExternalHubAddress(string host, string scheme, int? port, bool isConfigured)
        {
            Host = host;
            Scheme = scheme;
            Port = port;
            IsConfigured = isConfigured;
        }
    }
}
