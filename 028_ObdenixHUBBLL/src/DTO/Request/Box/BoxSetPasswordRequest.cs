/*
 * Password change for box BoxID: the current password, the new password and its confirmation.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSetPasswordRequest : BoxBaseRequest
{
    public string Password { get; set; }

    public string NewPassword { get; set; }

    public string NewConfirmPassword { get; set; }
}
