/*
 * Data holder pairing an access token with its refresh token.
 */
namespace Obdenix.Runtime
{
    public class AccessTokenResponse
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
