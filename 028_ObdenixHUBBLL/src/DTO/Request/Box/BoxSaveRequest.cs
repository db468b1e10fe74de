/*
 * Connection data for box BoxID: host name or IP address, user name and password, and a flag about
 * the box's default user.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSaveRequest: BoxBaseRequest
{
    public string HostnameOrIPAddress { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public bool CheckBoxDefaultUser { get; set; }
}
