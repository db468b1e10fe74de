/*
 * Request to set the hostname of box BoxID.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSetHostnameRequest: BoxBaseRequest
{
    public string Hostname { get; set; }
}
