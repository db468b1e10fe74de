/*
 * Network settings for box BoxID: AutoIPAddress and AutoDns flags, plus a static address, subnet
 * mask, default gateway and preferred and alternate DNS servers.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSaveIPAddressRequest : BoxBaseRequest
{
    public string ID { get; set; }

    public bool AutoIPAddress { get; set; }

    public bool AutoDns { get; set; }

    public string IPAddress { get; set; }

    public string SubnetMask { get; set; }

    public string DefaultGateway { get; set; }

    public string PreferredDns { get; set; }

    public string AlternateDns { get; set; }
}
