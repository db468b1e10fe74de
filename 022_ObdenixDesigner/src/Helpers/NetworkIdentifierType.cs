/*
 * Lists network identifier kinds; Unknown is 0, so it is the default.
 */
namespace Obdenix.Designer.Helpers
{
    public enum NetworkIdentifierType
    {
        Unknown = 0,
        IPv4 = 1,
        IPv6 = 2,
        Dns = 3,
    }
}
