/*
 * Declares the OAuth flow steps: registering or finding clients, issuing authorization codes tied
 * to a user group, exchanging codes and refresh requests for tokens, and revoking tokens. It also
 * declares the checks on PKCE challenges, redirect URIs, scopes and access tokens.
 */
using Microsoft.Extensions.Logging;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.Public.Api.MCP.OAuth;

public interface IOAuthService
{
    Task<DynamicClientRegistrationResponse> RegisterClientAsync(DynamicClientRegistrationRequest request);
    Task<RegisteredClient?> GetRegisteredClientAsync(string clientId);
    Task<RegisteredClient> GetOrCreatePublicClientAsync(string clientId, string redirectUri);
    string GenerateAuthorizationCode(OAuthAuthorizationRequest request, int userGroupId);
    Task<OAuthTokenResponse> ExchangeCodeForTokenAsync(OAuthTokenRequest request);
    Task<OAuthTokenResponse?> RefreshAccessTokenAsync(OAuthTokenRequest request);
    Task<bool> RevokeTokenAsync(string token, string tokenTypeHint, string clientId);
    /// <summary>
    /// The default S256 is the PKCE method in which the challenge is the base64url-encoded SHA-256
    /// hash of the verifier.
    /// </summary>
    bool ValidateCodeChallenge(string codeVerifier, string codeChallenge, string method = "S256");
    int? ValidateAccessToken(string accessToken);
    List<string> GetScopesFromAccessToken(string accessToken);
    bool ValidateRedirectUri(string redirectUri, RegisteredClient client);
    bool ValidateScopes(string requestedScopes, string[] supportedScopes);
}
