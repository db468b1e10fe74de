/*
 * Data for a box leaving the hub: host name or IP address, box id, user name and password, and a
 * box access token.
 */
namespace Obdenix.HUB.BLL.DTO.Request.ExternalApi;

public class LeaveHubRequest
{
    public string HostnameOrIPAddress { get; set; }
    public string BoxId { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string BoxAccessToken { get; set; }
}
