/*
 * Login request sent to a box, holding either a user name and password or an access token.
 */
namespace Obdenix.HUB.BoxConnection.Models;

public class AuthenticationRequestMessage : UsagesBaseMessage
{
    public override UsagesMessageType MessageType => UsagesMessageType.Authentication;
    public string UserName { get; set; }
    public string Password { get; set; }
    public string AccessToken { get; set; }
    public string DeviceUserAccessToken { get; set; }
}
