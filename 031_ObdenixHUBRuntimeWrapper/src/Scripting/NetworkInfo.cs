/*
 * Plain holder for one network adapter's name and its IPv4 and IPv6 addresses, each of them
 * optional.
 */
namespace Obdenix.HUB.RuntimeWrapper.Scripting;

internal class NetworkInfo
{
    public string? Name
    {
        get;
        set;
    }

    public string
        ?Ipv4
    {
        get;
        set;
    }

    public string
        ?Ipv6
    {
        get;
        set;
    }


}
