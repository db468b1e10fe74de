/*
 * Sets a new default user password on box BoxID at the given host, together with a confirmation
 * copy.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSetDefaultUserPasswordRequest : BoxBaseRequest
{
    public string HostnameOrIPAddress { get; set; }

    public string NewPassword { get; set; }

    public string NewConfirmPassword { get; set; }
}
