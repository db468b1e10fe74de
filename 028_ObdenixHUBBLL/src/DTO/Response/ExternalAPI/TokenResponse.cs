/*
 * Holds an access and refresh token pair, their validity strings and the user's groups.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Response.ExternalAPI
{
    public record TokenResponse(string AccessToken, string ValidUntil, string RefreshToken, string RefreshTokenValidUntil, ICollection<TokenUserGroupsResponse> UserGroups);
}
