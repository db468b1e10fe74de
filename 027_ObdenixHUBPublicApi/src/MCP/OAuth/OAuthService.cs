/*
 * Issues and checks OAuth credentials for MCP clients. Authorization codes are kept in an
 * in-memory concurrent dictionary and are single-use. Access tokens are HMAC-signed JWTs. Refresh
 * tokens and client registrations are stored through a database resolved from a fresh DI scope on
 * each call. A code from GenerateAuthorizationCode is redeemed once by ExchangeCodeForTokenAsync,
 * which returns a one-hour JWT and a stored refresh token; RefreshAccessTokenAsync then revokes
 * that refresh token and stores a replacement. Token readers validate the JWT against the same
 * JwtOptions section used to sign it, and a timer started in the constructor prunes expired codes
 * and expired or revoked refresh tokens until Dispose stops it.
 */
#nullable enable

using System.Security.Claims;
using System.Security.Cryptography;
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using System.Text.Json;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Models;

namespace Obdenix.HUB.Public.Api.MCP.OAuth;

/// <summary>
/// OAuth 2.1 service for MCP authentication
/// Handles authorization codes, tokens, and client validation
/// </summary>
public class OAuthService : IOAuthService
{
    /// <summary>
    /// JwtOptions are read from this section on every sign and validate call rather than cached in
    /// a field.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly ILogger<OAuthService> _logger;
    /// <summary>
    /// Each database use creates its own scope from this provider, so no database instance outlives
    /// the method call that used it.
    /// </summary>
    private readonly IServiceProvider _services;
    /// <summary>
    /// Keyed by the code string itself. An entry leaves on successful exchange, on an expired
    /// lookup, or in the timer sweep, and it exists only in process memory.
    /// </summary>
    private readonly ConcurrentDictionary<string, OAuthAuthorizationCode> _authorizationCodes = new();
    /// <summary>
    /// One handler both writes tokens in GenerateJwtToken and validates them in
    /// ValidateAndGetPrincipal.
    /// </summary>
    private readonly JwtSecurityTokenHandler _tokenHandler = new();
    /// <summary>
    /// Kept in a field so Dispose can stop the periodic sweep.
    /// </summary>
    private readonly Timer _cleanupTimer;

    public OAuthService(IConfiguration configuration, ILogger<OAuthService> logger, IServiceProvider services)
    {
        _configuration = configuration;
        _logger = logger;
        _services = services;

        // Cleanup expired authorization codes every 10 minutes
        _cleanupTimer = new Timer(CleanupExpiredCodes, null, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10));
    }

    /// <summary>
    /// Generate an authorization code for a user's consent
    /// </summary>
    public string GenerateAuthorizationCode(OAuthAuthorizationRequest request, int userGroupId)
    {
        // A challenge must use S256; a request with no challenge passes and later skips PKCE at
        // exchange. For example, method "plain" with a challenge throws here, while an empty
        // challenge with any method is accepted.
        if (!string.IsNullOrEmpty(request.CodeChallenge) && request.CodeChallengeMethod != "S256")
        {
            throw new ArgumentException("Invalid PKCE challenge");
        }

        // The code is 32 characters drawn from the 62-character alphabet in
        // GenerateSecureRandomString.
        var code = GenerateSecureRandomString(32);
        // Stores every value ExchangeCodeForTokenAsync later compares against the token request:
        // client id, redirect URI, PKCE challenge and resource.
        var authCode = new OAuthAuthorizationCode
        {
            Code = code,
            ClientId = request.ClientId,
            RedirectUri = request.RedirectUri,
            CodeChallenge = request.CodeChallenge,
            CodeChallengeMethod = request.CodeChallengeMethod,
            Scope = request.Scope,
            Resource = request.Resource,
            UserGroupId = userGroupId,
            ExpiresAt = DateTime.UtcNow.AddMinutes(10), // 10 minute expiration
            IsUsed = false
        };

        // Indexer assignment replaces any existing entry with the same code string instead of
        // throwing.
        _authorizationCodes[code] = authCode;

        _logger.LogInformation("Generated OAuth authorization code for client {ClientId}, UserGroup {UserGroupId}, Resource: {Resource}",
            request.ClientId, userGroupId, request.Resource ?? "none");

        return code;
    }

    /// <summary>
    /// Exchange authorization code for access token
    /// </summary>
    public async Task<OAuthTokenResponse?> ExchangeCodeForTokenAsync(OAuthTokenRequest request)
    {
        // The lookup happens before the lock. An unknown code, or one already removed by an
        // exchange or the sweep, returns null at once.
        if (!_authorizationCodes.TryGetValue(request.Code, out var authCode))
        {
            _logger.LogWarning("Invalid authorization code");
            return null;
        }

        // Locking on the code object serialises concurrent exchanges of the same code. Only the
        // first caller to pass every check sets IsUsed, and a later caller holding the same object
        // sees it and fails.
        lock (authCode)
        {
            // Check if code is expired
            if (DateTime.UtcNow > authCode.ExpiresAt)
            {
                // An expired code is dropped as soon as it is seen, without waiting for the timer
                // sweep.
                _authorizationCodes.TryRemove(request.Code, out _);
                _logger.LogWarning("Expired authorization code");
                return null;
            }

            // Check if code is already used
            if (authCode.IsUsed)
            {
                // Reachable only by a caller that fetched the entry before a concurrent exchange
                // marked and removed it.
                _logger.LogWarning("Authorization code already used");
                return null;
            }

            // Validate client ID
            if (authCode.ClientId != request.ClientId)
            {
                // Plain string equality: a null stored client id matches only a null in the
                // request.
                _logger.LogWarning("Client ID mismatch for authorization code");
                return null;
            }

            // Validate redirect URI
            if (authCode.RedirectUri != request.RedirectUri)
            {
                // The redirect URI must equal the one given at authorization exactly, including a
                // null or empty value.
                _logger.LogWarning("Redirect URI mismatch for authorization code");
                return null;
            }

            // Validate PKCE code challenge
            if (!string.IsNullOrEmpty(authCode.CodeChallenge))
            {
                // The verifier is asserted non-null. If it is null, Encoding.UTF8.GetBytes throws
                // inside ValidateCodeChallenge's try block, which returns false, so the exchange
                // fails here.
                if (!ValidateCodeChallenge(request.CodeVerifier!,
                    authCode.CodeChallenge, authCode.CodeChallengeMethod))
                {
                    _logger.LogWarning("Invalid PKCE code verifier for authorization code");
                    return null;
                }
            }
            else if (!string.IsNullOrEmpty(request.CodeVerifier))
            {
                // Only logged; the exchange continues because no challenge was bound to the code.
                _logger.LogWarning("code_verifier supplied at token exchange but no code_challenge was stored for the authorization code");
            }

            // Validate resource consistency (RFC 8707 Resource Indicators)
            if (!string.IsNullOrEmpty(request.Resource) && !string.IsNullOrEmpty(authCode.Resource))
            {
                // Resources are compared only when both the request and the stored code carry one.
                // If either is empty, this check is skipped.
                if (request.Resource != authCode.Resource)
                {
                    _logger.LogWarning("Resource mismatch for authorization code: expected {Expected}, got {Actual}",
                        authCode.Resource, request.Resource);
                    return null;
                }
            }

            // Mark code as used
            authCode.IsUsed = true;
            // Marking and removing the code inside the lock ensures no other thread can pass the
            // checks for this code afterwards.
            _authorizationCodes.TryRemove(request.Code, out _);
        }

        // Generate access token
        var tokenResource = request.Resource ?? authCode.Resource;
        // The audience is taken from the request resource, then the stored resource, then (inside
        // GenerateJwtToken) the configured audience. Scope "read write" becomes two scope claims;
        // a null scope gives none.
        var accessToken = GenerateJwtToken(authCode.UserGroupId, authCode.Scope?.Split(' ') ?? Array.Empty<string>(), tokenResource);

        // Generate refresh token - 30 days expiration
        var refreshToken = GenerateSecureRandomString(64);

        // Save refresh token to database
        using (var scope = _services.CreateScope())
        {
            // A fresh scope gives this call its own database instance, disposed at the end of the
            // using block.
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            // Only the refresh token is persisted, tied to client and user group; the access token
            // is never stored.
            var tokenEntity = new McpOauthToken
            {
                Token = refreshToken,
                ClientId = authCode.ClientId,
                UserGroupId = authCode.UserGroupId,
                Scope = authCode.Scope ?? string.Empty,
                ExpiresAt = DateTime.UtcNow.AddDays(30), // 30 days refresh token expiration
                CreatedAt = DateTime.UtcNow,
                IsRevoked = false
            };

            // This runs after the code has been removed from the dictionary, so an exception here
            // propagates with the code already spent.
            await database.McpOauthTokenRepository.AddAsync(tokenEntity);
            await database.SaveChangesAsync();
        }

        _logger.LogInformation("OAuth code exchanged for access token, UserGroup {UserGroupId}", authCode.UserGroupId);

        // ExpiresIn 3600 mirrors the AddHours(1) expiry in GenerateJwtToken; the two must change
        // together.
        return new OAuthTokenResponse
        {
            AccessToken = accessToken,
            TokenType = "Bearer",
            ExpiresIn = 3600, // 1 hour
            Scope = authCode.Scope ?? string.Empty,
            RefreshToken = refreshToken
        };
    }

    /// <summary>
    /// Refresh an access token using a refresh token
    /// Implements refresh token rotation for security
    /// </summary>
    public async Task<OAuthTokenResponse?> RefreshAccessTokenAsync(OAuthTokenRequest request)
    {
        // Rejects a missing token before any database work.
        if (string.IsNullOrEmpty(request.RefreshToken))
        {
            _logger.LogWarning("Missing refresh token in request");
            return null;
        }

        using (var scope = _services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            // Exact match on the stored token string, so any altered token finds no row.
            var refreshTokenData = await database.McpOauthTokenRepository.FirstOrDefaultAsync(t => t.Token == request.RefreshToken);

            if (refreshTokenData == null)
            {
                _logger.LogWarning("Invalid refresh token");
                return null;
            }

            // The checks run in a fixed order: expiry, revocation, client. Each failure returns
            // null without writing anything.
            if (DateTime.UtcNow > refreshTokenData.ExpiresAt)
            {
                _logger.LogWarning("Expired refresh token");
                return null;
            }

            if (refreshTokenData.IsRevoked)
            {
                _logger.LogWarning("Revoked refresh token used");
                return null;
            }

            // A refresh token only works for the client it was issued to.
            if (refreshTokenData.ClientId != request.ClientId)
            {
                _logger.LogWarning("Client ID mismatch for refresh token");
                return null;
            }

            // Rotation revokes the old row and links it to its successor through ReplacedByToken.
            // The cleanup sweep deletes revoked rows, so this link lasts only until the next
            // sweep.
            refreshTokenData.IsRevoked = true;
            var newRefreshToken = GenerateSecureRandomString(64);
            refreshTokenData.ReplacedByToken = newRefreshToken;

            // A refreshed access token gets no resource, so its audience is always the configured
            // audience, even if the original exchange used a resource.
            var accessToken = GenerateJwtToken(refreshTokenData.UserGroupId, refreshTokenData.Scope?.Split(' ') ?? Array.Empty<string>(), null);

            // Create new refresh token record
            var newRefreshTokenEntity = new McpOauthToken
            {
                Token = newRefreshToken,
                ClientId = refreshTokenData.ClientId,
                UserGroupId = refreshTokenData.UserGroupId,
                Scope = refreshTokenData.Scope,
                ExpiresAt = DateTime.UtcNow.AddDays(30), // 30 days refresh token expiration
                CreatedAt = DateTime.UtcNow,
                IsRevoked = false
            };

            // The revocation of the old row and the insert of the new one are persisted together
            // by the single SaveChangesAsync below.
            await database.McpOauthTokenRepository.AddAsync(newRefreshTokenEntity);
            await database.SaveChangesAsync();

            _logger.LogInformation("Refresh token rotated for UserGroup {UserGroupId}", refreshTokenData.UserGroupId);

            // The response reports the stored scope unchanged; refresh cannot narrow or widen it.
            return new OAuthTokenResponse
            {
                AccessToken = accessToken,
                TokenType = "Bearer",
                ExpiresIn = 3600,
                Scope = refreshTokenData.Scope ?? string.Empty,
                RefreshToken = newRefreshToken
            };
        }
    }

    /// <summary>
    /// Revoke access or refresh token
    /// </summary>
    public async Task<bool> RevokeTokenAsync(string token, string? tokenTypeHint, string clientId)
    {
        // Stays false unless one of the two branches below accepts the token.
        bool revoked = false;

        using (var scope = _services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();

            // A null hint tries the refresh-token path first.
            if (tokenTypeHint == "refresh_token" || tokenTypeHint == null)
            {
                var refreshTokenData = await database.McpOauthTokenRepository.FirstOrDefaultAsync(t => t.Token == token);
                // A token owned by another client is left untouched and falls through to the
                // access-token branch.
                if (refreshTokenData != null && refreshTokenData.ClientId == clientId)
                {
                    refreshTokenData.IsRevoked = true;
                    await database.SaveChangesAsync();
                    _logger.LogInformation("Refresh token revoked for client {ClientId}", clientId);
                    revoked = true;
                }
            }

            // With a null or "access_token" hint, this reports success without changing anything;
            // a JWT stays valid until its exp. Example: hint "refresh_token" with an unknown token
            // gives false, a null hint with the same token gives true, and any other hint gives
            // false.
            if (!revoked)
            {
                if (tokenTypeHint == "access_token" || tokenTypeHint == null)
                {
                    _logger.LogInformation("Access token revocation attempted for client {ClientId} - JWTs cannot be revoked without persistent storage", clientId);
                    revoked = true;
                }
            }
        }

        return revoked;
    }

    /// <summary>
    /// Validate PKCE code challenge
    /// </summary>
    public bool ValidateCodeChallenge(string codeVerifier, string codeChallenge, string method = "S256")
    {
        // Only S256 is accepted here; "plain" and any other method fail.
        if (method != "S256")
        {
            return false;
        }
        try
        {
            // SHA256.Create returns a disposable hasher, released at the end of this block by the
            // using declaration.
            using var sha256 = SHA256.Create();
            var challengeBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier));
            // Base64url without padding, as S256 requires. A 32-byte hash gives 44 Base64
            // characters ending in one '='; trimming it leaves 43 characters, and '+' and '/'
            // become '-' and '_'.
            var expectedChallenge = Convert.ToBase64String(challengeBytes)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');

            // Ordinal, case-sensitive comparison, so the client must send exactly this encoding.
            return expectedChallenge == codeChallenge;
        }
        catch (Exception ex)
        {
            // Errors such as a null verifier are logged and treated as a failed match.
            _logger.LogError(ex, "Error validating PKCE code challenge");
            return false;
        }
    }

    /// <summary>
    /// Validate and decode access token, return claims principal
    /// </summary>
    private ClaimsPrincipal? ValidateAndGetPrincipal(string accessToken)
    {
        try
        {
            // If the section is missing, every token is rejected, unlike GenerateJwtToken, which
            // throws in that case.
            var jwtOptions = _configuration.GetSection("JwtOptions").Get<JwtOptions>();
            if (jwtOptions == null)
            {
                return null;
            }

            // Issuer, lifetime and signature are all checked. ClockSkew zero removes the library's
            // default tolerance, so a token fails the moment its exp passes.
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = jwtOptions.Issuer,
                ValidateAudience = true,
                ValidAudiences = new[] { jwtOptions.Audience },
                AudienceValidator = (audiences, securityToken, parameters) =>
                {
                    // Accept configured audience or an HTTPS URL of this server's host (OAuth resource indicators)
                    if (audiences.Any(a => a == jwtOptions.Audience))
                    {
                        // Tokens signed with the configured audience pass here, including every
                        // token issued by RefreshAccessTokenAsync.
                        return true;
                    }
                    // Outside an HTTP request, with no accessor or no context, host is null and
                    // only the configured audience can pass.
                    var host = _services.GetService<IHttpContextAccessor>()?.HttpContext?.Request.Host.Value;
                    if (host != null && audiences.Any(a => Uri.TryCreate(a, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps && string.Equals(uri.Authority, host, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                    return false;
                },
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(jwtOptions.JwtSecretKey)),
                ClockSkew = TimeSpan.Zero
            };

            // ValidateToken throws on any failed check; the catch below turns that into null.
            var principal = _tokenHandler.ValidateToken(accessToken, validationParameters, out _);

            return principal;
        }
        catch (Exception ex)
        {
            // Every validation failure, whether expiry, signature or audience, is logged and
            // collapses to the same null result.
            _logger.LogError(ex, "Error validating access token");
            return null;
        }
    }

    /// <summary>
    /// Get UserGroupId from access token
    /// </summary>
    public int? ValidateAccessToken(string accessToken)
    {
        // Invalid, expired or wrongly signed tokens yield null here, as do tokens the audience
        // delegate rejects.
        var principal = ValidateAndGetPrincipal(accessToken);
        if (principal == null)
        {
            return null;
        }

        var userGroupIdClaim = principal.FindFirst("UserGroupId");
        // Reads the UserGroupId claim written by GenerateJwtToken; a missing or non-numeric value
        // gives null.
        if (userGroupIdClaim != null && int.TryParse(userGroupIdClaim.Value, out int userGroupId))
        {
            return userGroupId;
        }

        return null;
    }

    /// <summary>
    /// Get scopes from access token
    /// </summary>
    public List<string> GetScopesFromAccessToken(string accessToken)
    {
        var principal = ValidateAndGetPrincipal(accessToken);
        if (principal == null)
        {
            // An invalid token yields an empty list, which looks the same as a valid token with no
            // scopes.
            return new List<string>();
        }

        // GenerateJwtToken writes one "scope" claim per scope, so this collects them back into a
        // list.
        var scopeClaims = principal.FindAll("scope");
        var scopes = scopeClaims.Select(c => c.Value).ToList();

        _logger.LogDebug("Extracted {ScopeCount} scopes from access token: {Scopes}",
            scopes.Count, string.Join(", ", scopes));

        return scopes;
    }

    /// <summary>
    /// Validate redirect URI
    /// </summary>
    public bool ValidateRedirectUri(string redirectUri, RegisteredClient client)
    {
        // Special handling for out-of-band (oob) URIs - always allow for MCP clients
        if (redirectUri == "urn:ietf:wg:oauth:2.0:oob")
        {
            // Matched before any parsing, since this URN is not an http URL.
            return true;
        }

        // Allow empty redirect URI
        if (string.IsNullOrEmpty(redirectUri))
        {
            // An empty URI is accepted without consulting the client's registration.
            return true;
        }

        // Validate URI format
        if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var uri))
        {
            // Relative or malformed strings fail here for every client.
            _logger.LogWarning("Invalid redirect URI format: {RedirectUri}", redirectUri);
            return false;
        }

        // Check if it's localhost-based (allow localhost with any port)
        var isLocalhost = uri.Host == "localhost" ||
                         uri.Host == "127.0.0.1" ||
                         uri.Host == "[::1]" ||
                         uri.Host.EndsWith(".localhost");

        // Check if it's HTTPS
        var isHttps = uri.Scheme == "https";

        // Must be either localhost or HTTPS
        if (!isLocalhost && !isHttps)
        {
            _logger.LogWarning("Redirect URI must be localhost or HTTPS: {RedirectUri}", redirectUri);
            return false;
        }

        // If client has registered redirect URIs, check exact match
        if (client.RedirectUris != null && client.RedirectUris.Length > 0)
        {
            // Exact string match, so a trailing slash or a case difference counts as unregistered.
            if (client.RedirectUris.Contains(redirectUri))
            {
                return true;
            }

            // For PKCE public clients, allow HTTPS redirect URIs even if not registered
            if (client.TokenEndpointAuthMethod == "none" && isHttps)
            {
                _logger.LogInformation("Accepting HTTPS redirect URI for PKCE public client: {RedirectUri}",
                    redirectUri);
                return true;
            }
        }

        // Allow HTTPS redirect URIs for clients without registered URIs (PKCE public clients)
        if (client.TokenEndpointAuthMethod == "none" && isHttps)
        {
            // Covers the same HTTPS public-client case when the client has no registered URIs.
            _logger.LogInformation("Accepting HTTPS redirect URI for PKCE public client: {RedirectUri}",
                redirectUri);
            return true;
        }

        // Allow localhost for dynamic clients (common for MCP clients)
        if (isLocalhost)
        {
            return true;
        }

        _logger.LogWarning("Redirect URI validation failed for client {ClientId}: {RedirectUri}",
            client.ClientId, redirectUri);
        return false;
    }

    /// <summary>
    /// Validate scopes
    /// </summary>
    public bool ValidateScopes(string requestedScopes, string[]? supportedScopes)
    {
        if (string.IsNullOrEmpty(requestedScopes))
        {
            // Null or empty requested scopes are always valid, whatever the supported list.
            return true; // Empty scope is valid (default scopes)
        }

        // Splitting with RemoveEmptyEntries means "a  b" yields ["a", "b"], so repeated spaces are
        // tolerated.
        var requested = requestedScopes.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A null supported list falls back to every scope in Scopes.AllScopes.
        var supported = supportedScopes ?? [.. Scopes.AllScopes];

        foreach (var scope in requested)
        {
            // Case-sensitive membership test; the first unknown scope fails the whole request.
            if (!supported.Contains(scope))
            {
                _logger.LogWarning("Invalid scope requested: {Scope}", scope);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Generate secure random string
    /// </summary>
    private static string GenerateSecureRandomString(int length)
    {
        // The 62-character alphabet used for authorization codes, refresh tokens and client ids.
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        // Each random byte is mapped to a character by modulo 62. For example, byte 200 gives 200
        // % 62 = 14, which is 'O'. The result has exactly as many characters as bytes requested.
        using var rng = RandomNumberGenerator.Create();
        var bytes = new byte[length];
        rng.GetBytes(bytes);
        var result = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            result.Append(chars[bytes[i] % chars.Length]);
        }
        return result.ToString();
    }

    /// <summary>
    /// Cleanup expired authorization codes (in-memory) and expired or revoked refresh tokens (database)
    /// </summary>
    private async void CleanupExpiredCodes(object? state)
    {
        // Everything sits in try because this callback is async void, and an exception escaping it
        // would not be observed by the Timer.
        try
        {
            // Cleanup in-memory codes
            var expiredCodes = _authorizationCodes
                .Where(kvp => DateTime.UtcNow > kvp.Value.ExpiresAt)
                .Select(kvp => kvp.Key)
                .ToList();

            // Keys are gathered into a list first and removed afterwards; TryRemove ignores a key
            // an exchange already removed.
            foreach (var code in expiredCodes)
            {
                _authorizationCodes.TryRemove(code, out _);
            }

            if (expiredCodes.Count > 0)
            {
                _logger.LogDebug("Cleaned up {Count} expired OAuth authorization codes", expiredCodes.Count);
            }

            // Cleanup expired refresh tokens from database
            using (var scope = _services.CreateScope())
            {
                var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
                var now = DateTime.UtcNow;
                // Deletes rows that are either expired or revoked, so tokens revoked by rotation
                // or RevokeTokenAsync disappear at the next sweep.
                var expiredTokens = await database.McpOauthTokenRepository.FindAsync(t => t.ExpiresAt < now || t.IsRevoked);

                if (expiredTokens.Any())
                {
                    // Removal and save happen only when something matched, which avoids an empty
                    // save.
                    database.McpOauthTokenRepository.RemoveRange(expiredTokens);
                    await database.SaveChangesAsync();
                    _logger.LogDebug("Cleaned up {Count} expired/revoked OAuth refresh tokens from database", expiredTokens.Count());
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during OAuth token cleanup");
        }
    }

    /// <summary>
    /// Generate JWT access token
    /// </summary>
    private string GenerateJwtToken(int userGroupId, string[] scopes, string? resource = null)
    {
        // A missing section throws here, so ExchangeCodeForTokenAsync and RefreshAccessTokenAsync
        // fail with an exception instead of returning null.
        var jwtOptions = _configuration.GetSection("JwtOptions").Get<JwtOptions>();
        if (jwtOptions == null)
        {
            throw new InvalidOperationException("JWT options not configured");
        }

        // The iat claim is set by hand as Unix seconds; exp comes from the expires argument below.
        var claims = new List<Claim>
        {
            new Claim("UserGroupId", userGroupId.ToString()),
            new Claim("iat", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), ClaimValueTypes.Integer64)
        };

        // Add scope claims
        foreach (var scope in scopes)
        {
            // One claim per scope, which GetScopesFromAccessToken later reads back with FindAll.
            claims.Add(new Claim("scope", scope));
        }

        // Add resource claim if specified (for audience binding)
        if (!string.IsNullOrEmpty(resource))
        {
            // The resource is kept as its own claim in addition to becoming the audience.
            claims.Add(new Claim("resource", resource));
        }

        // The same ASCII key derivation as ValidateAndGetPrincipal; the two must stay in step.
        var key = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(jwtOptions.JwtSecretKey));
        var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

        // Use resource as audience if specified, otherwise use configured audience
        var audience = !string.IsNullOrEmpty(resource) ? resource : jwtOptions.Audience;

        // The token has issuer, the chosen audience and a one-hour expiry, with no not-before
        // time.
        var token = new JwtSecurityToken(
            jwtOptions.Issuer,
            audience,
            claims,
            expires: DateTime.UtcNow.AddHours(1),
            signingCredentials: creds
        );

        // Serialises the signed token to its compact string form.
        return _tokenHandler.WriteToken(token);
    }

    /// <summary>
    /// Register a new OAuth client dynamically via database
    /// </summary>
    public async Task<DynamicClientRegistrationResponse> RegisterClientAsync(DynamicClientRegistrationRequest request)
    {
        // A new random id is generated; a clash with an existing id is not checked.
        var clientId = GenerateSecureRandomString(32);
        var issuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // Defaults apply only when the request omits redirect URIs; an empty array is stored as
        // given.
        var redirectUris = request.RedirectUris ?? new[] {
            "urn:ietf:wg:oauth:2.0:oob",  // Out-of-band for desktop/mobile apps
            "http://localhost:5070/oauth/callback"  // Localhost fallback
        };

        // Without an auth method, the client becomes a public client ("none"), which
        // ValidateRedirectUri treats permissively for HTTPS.
        var tokenEndpointAuthMethod = request.TokenEndpointAuthMethod ?? "none";
        var grantTypes = request.GrantTypes ?? new[] { "authorization_code" };
        var responseTypes = request.ResponseTypes ?? new[] { "code" };
        var clientName = request.ClientName ?? "MCP Client";
        // The scope defaults to "read:lists" when none is requested.
        var scope = request.Scope ?? "read:lists";

        using (var scope_di = _services.CreateScope())
        {
            var database = scope_di.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();

            // Registered clients get no secret and no expiry; string arrays are stored as JSON
            // text.
            var dbClient = new McpOauthClient
            {
                ClientId = clientId,
                ClientSecret = null,
                CreatedAt = DateTime.UtcNow,
                ExpiresAt = null,
                RedirectUris = SerializeStringArray(redirectUris),
                TokenEndpointAuthMethod = tokenEndpointAuthMethod,
                GrantTypes = SerializeStringArray(grantTypes),
                ResponseTypes = SerializeStringArray(responseTypes),
                ClientName = clientName,
                ClientUri = request.ClientUri,
                Scope = scope
            };

            await database.McpOauthClientRepository.AddAsync(dbClient);
            await database.SaveChangesAsync();
        }

        _logger.LogInformation("Registered new OAuth client: {ClientId}, Name: {ClientName}", clientId, clientName);

        // An empty secret with ClientSecretExpiresAt 0 is returned, since no secret exists.
        return new DynamicClientRegistrationResponse
        {
            ClientId = clientId,
            ClientSecret = string.Empty,
            ClientIdIssuedAt = issuedAt,
            ClientSecretExpiresAt = 0,
            RedirectUris = redirectUris,
            TokenEndpointAuthMethod = tokenEndpointAuthMethod,
            GrantTypes = grantTypes,
            ResponseTypes = responseTypes,
            ClientName = clientName,
            Scope = scope
        };
    }

    /// <summary>
    /// Get a registered client by ID from database
    /// </summary>
    public async Task<RegisteredClient?> GetRegisteredClientAsync(string clientId)
    {
        using (var scope = _services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            // A miss returns null rather than creating a client; GetOrCreatePublicClientAsync is
            // the creating path.
            var dbClient = await database.McpOauthClientRepository.FirstOrDefaultAsync(c => c.ClientId == clientId);

            return dbClient == null ? null : ToRegisteredClient(dbClient);
        }
    }

    /// <summary>
    /// Create an ephemeral public client for PKCE flows if it doesn't exist
    /// </summary>
    public async Task<RegisteredClient> GetOrCreatePublicClientAsync(string clientId, string? redirectUri)
    {
        using (var scope = _services.CreateScope())
        {
            var database = scope.ServiceProvider.GetRequiredService<IObdenixHUBDatabase>();
            // Any existing client with this id is reused, including one created by
            // RegisterClientAsync, and it keeps its original auth method and scopes.
            var existing = await database.McpOauthClientRepository.FirstOrDefaultAsync(c => c.ClientId == clientId);

            if (existing != null)
            {
                // Update redirect_uri if provided and not already in list
                var uris = DeserializeStringArray(existing.RedirectUris) ?? Array.Empty<string>();
                if (!string.IsNullOrEmpty(redirectUri) && !uris.Contains(redirectUri))
                {
                    // The new URI is persisted, so later exact-match checks in ValidateRedirectUri
                    // find it as registered.
                    uris = uris.Append(redirectUri).ToArray();
                    existing.RedirectUris = SerializeStringArray(uris);
                    await database.SaveChangesAsync();
                }
                return ToRegisteredClient(existing);
            }

            // Create new public client without expiration
            var redirectUris = redirectUri != null
                ? new[] { redirectUri, "urn:ietf:wg:oauth:2.0:oob" }
                : new[] { "urn:ietf:wg:oauth:2.0:oob" };

            // Unlike the default in RegisterClientAsync, these clients are granted refresh_token
            // as well.
            var grantTypes = new[] { "authorization_code", "refresh_token" };
            var responseTypes = new[] { "code" };
            // Stored as a space-separated list of every known scope.
            var allScopes = string.Join(" ", Scopes.AllScopes);

            var dbClient = new McpOauthClient
            {
                ClientId = clientId,
                ClientSecret = null,
                CreatedAt = DateTime.UtcNow,
                ExpiresAt = null,
                RedirectUris = SerializeStringArray(redirectUris),
                TokenEndpointAuthMethod = "none",
                GrantTypes = SerializeStringArray(grantTypes),
                ResponseTypes = SerializeStringArray(responseTypes),
                ClientName = $"Public Client ({clientId})",
                Scope = allScopes
            };

            // Insert and save happen in this call's own scope before the client is returned.
            await database.McpOauthClientRepository.AddAsync(dbClient);
            await database.SaveChangesAsync();

            _logger.LogInformation("Created ephemeral public client for PKCE flow: {ClientId}, RedirectUri: {RedirectUri}", clientId, redirectUri ?? "none");

            // The returned model is built from the entity just saved, with its JSON columns
            // deserialised back into arrays.
            return ToRegisteredClient(dbClient);
        }
    }

    /// <summary>
    /// Serialize string array to JSON for database storage
    /// </summary>
    private static string SerializeStringArray(string[] value) =>
        value != null ? JsonSerializer.Serialize(value) : "[]";

    /// <summary>
    /// Deserialize JSON string to string array
    /// </summary>
    private static string[]? DeserializeStringArray(string value) =>
        string.IsNullOrEmpty(value) ? null : JsonSerializer.Deserialize<string[]>(value);

    /// <summary>
    /// Convert database model to service model
    /// </summary>
    private static RegisteredClient ToRegisteredClient(McpOauthClient db) => new()
    {
        ClientId = db.ClientId,
        ClientSecret = db.ClientSecret,
        CreatedAt = db.CreatedAt,
        ExpiresAt = db.ExpiresAt,
        RedirectUris = DeserializeStringArray(db.RedirectUris),
        TokenEndpointAuthMethod = db.TokenEndpointAuthMethod,
        GrantTypes = DeserializeStringArray(db.GrantTypes) ?? Array.Empty<string>(),
        ResponseTypes = DeserializeStringArray(db.ResponseTypes) ?? Array.Empty<string>(),
        ClientName = db.ClientName,
        ClientUri = db.ClientUri,
        Scope = db.Scope
    };

    /// <summary>
    /// Cleanup on disposal
    /// </summary>
    public void Dispose()
    {
        // Stops future sweeps; authorization codes still in memory are not cleared here.
        _cleanupTimer?.Dispose();
    }
}
