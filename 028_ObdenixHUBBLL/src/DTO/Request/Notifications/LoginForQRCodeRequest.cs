/*
 * Carries a user name and password pair for a QR code login.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Notifications;

public class LoginForQRCodeRequest
{
    public string UserName { get; set; }
    public string Password { get; set; }
}
