/*
 * Classifies a network identifier as IPv4, IPv6, a DNS name or Unknown.
 */
namespace Obdenix.Runtime
{
    public enum NetworkIdentifierType
    {
        Unknown,
        IPv4,
        IPv6,
        Dns,
    }
}
