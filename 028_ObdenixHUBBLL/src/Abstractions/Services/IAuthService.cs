using Obdenix.HUB.BLL.DTO.Request.Auth;
using Obdenix.HUB.BLL.DTO.Response.Auth;
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    /// <summary>
    /// Service wrapper for authentication actions
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// Login with username and password and set session cookie
        /// </summary>
        /// <param name="loginRequest">username and password request</param>
        /// <param name="useSso"></param>
        /// <returns>token response with token and expire time</returns>
        Task<ResponseResult<LoginResponse>> LoginAsync(LoginRequest loginRequest, bool useSso = false);

        /// <summary>
        /// Removes the user session from cookie
        /// </summary>
        /// <returns>true or false if user is logged out</returns>
        Task<ResponseResult> LogoutAsync();

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <returns>all users</returns>
        Task<ResponseResult> GetUsersAsync();

        /// <summary>
        /// Authenticates the by API key and issue token.
        /// </summary>
        /// <param name="apiKey">The API key.</param>
        /// <returns>jwt token</returns>
        Task<ResponseResult> AuthenticateByApiKeyAndIssueToken(string apiKey);

        /// <summary>
        /// Authenticates the by user and issue token.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>jwt token</returns>
        Task<ResponseResult<TokenResponse>> AuthenticateByUserAndIssueToken(string username, string password);

        /// <summary>
        /// Refreshes the JWT token.
        /// </summary>
        /// <returns>token response with token and expire time</returns>
        Task<ResponseResult> RefreshToken(string token);
    }
}
