/*
 * Holds an access token and its refresh token as two plain settable strings.
 */
namespace Obdenix.Designer.Helpers;

public class AccessTokenResponse
{
    public string AccessToken { get; set; }

    public string RefreshToken { get; set; }
}
