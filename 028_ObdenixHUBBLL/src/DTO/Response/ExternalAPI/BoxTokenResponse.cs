/*
 * Holds an access token and refresh token with their validity strings.
 */
namespace Obdenix.HUB.BLL.DTO.Response.ExternalAPI
{
    public record BoxTokenResponse(string AccessToken, string ValidUntil, string RefreshToken, string RefreshTokenValidUntil);
}
