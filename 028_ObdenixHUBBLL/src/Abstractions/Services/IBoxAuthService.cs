using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    /// <summary>
    /// Service wrapper for authentication actions
    /// </summary>
    public interface IBoxAuthService
    {

        /// <summary>
        /// Join a hub
        /// </summary>
        /// <returns></returns>
        Task<ResponseResult<object>> JoinHub(string boxId, string userName, string password, string hostnameOrIPAddress);

        /// <summary>
        /// Leave a hub
        /// </summary>
        /// <returns></returns>
        Task<ResponseResult<object>> LeaveHub(string boxId, string userName, string password, string hostnameOrIPAddress, string boxAccessToken);

        /// <summary>
        /// Check if the box has joined hub
        /// </summary>
        /// <returns></returns>
        Task<ResponseResult<object>> CheckJoinHub(string boxId);

        /// <summary>
        /// Issues access and refresh tokens for a box, scoped to the user group identified by the
        /// key.
        /// </summary>
        Task<ResponseResult<BoxTokenResponse>> AuthenticateBoxAndIssueToken(int boxId, string userGroupKey);

        /// <summary>
        /// Refreshes the JWT token.
        /// </summary>
        /// <returns>token response with access token and refresh token</returns>
        Task<ResponseResult> RefreshToken(string token);

        /// <summary>
        /// Builds a box token signed with the given private key; when an old refresh token id is
        /// passed, that token is the one being replaced.
        /// </summary>
        Task<BoxTokenResponse> GetBoxToken(byte[] jwtPrivateKey, int userGroupId, int boxId, int? oldRefreshTokenId = null);
    }
}
