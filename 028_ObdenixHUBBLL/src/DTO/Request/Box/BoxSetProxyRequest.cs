/*
 * Proxy settings for box BoxID: an enabled flag, an address, a local-bypass flag and a bypass list
 * string.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSetProxyRequest : BoxBaseRequest
{
    public bool Enabled { get; set; }

    public string Address { get; set; }

    public bool BypassProxyOnLocal { get; set; }

    public string BypassList { get; set; }
}
