/*
 * Classifies a network identifier as IPv4, IPv6, DNS name or unknown.
 */
namespace Obdenix.HUB.BoxConnection.Helpers;

public enum NetworkIdentifierType
{
    Unknown,
    IPv4,
    IPv6,
    Dns
}
