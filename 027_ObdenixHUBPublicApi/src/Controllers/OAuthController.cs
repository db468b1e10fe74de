/*
 * Publishes the OAuth 2.0 discovery documents and authorization-code endpoints that guard the /mcp
 * resource, with every advertised URL built from the scheme and Host of the incoming request. A
 * client reads the protected-resource metadata, which names this same host as its authorization
 * server, then reads the server metadata, which points at /oauth/authorize, /oauth/token,
 * /oauth/revoke and /oauth/register. Authorize issues a code straight away when the session yields
 * a user group; otherwise it renders an API key form that posts back to AuthorizeLogin, which
 * checks the key in the database and issues a code carrying the key's scopes. Token accepts form
 * or JSON bodies and hands code exchange and refresh to IOAuthService. The discovery, token and
 * register handlers add CORS headers through AddCorsHeaders, and matching OPTIONS handlers answer
 * browser preflight requests.
 */
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using Asp.Versioning;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.Data;
using Obdenix.HUB.Public.Api.MCP.OAuth;
using Obdenix.HUB.Public.Api.Providers;

namespace Obdenix.HUB.Public.Api.Controllers;

/// <summary>
/// IgnoreApi keeps these endpoints out of generated API descriptions, and ApiVersionNeutral lets
/// them match whatever API version is requested. Every route template starts with "/", so the
/// routes are absolute and no controller-level prefix applies.
/// </summary>
[ApiController]
[ApiExplorerSettings(IgnoreApi = true)]
[ApiVersionNeutral]
public class OAuthController : ControllerBase
{
    /// <summary>
    /// Supplies client lookup and creation, redirect and scope checks, code generation, token
    /// exchange, refresh, revocation and dynamic registration; this controller only validates input
    /// and maps results to HTTP responses.
    /// </summary>
    private readonly IOAuthService _oauthService;
    /// <summary>
    /// Read only in Authorize, where a user group id of 0 is taken to mean that no session user is
    /// present.
    /// </summary>
    private readonly ISessionProvider _sessionProvider;
    private readonly IAuthService _authService;
    /// <summary>
    /// Used only by AuthorizeLogin, to look up the submitted API key in ApiKeyRepository.
    /// </summary>
    private readonly IObdenixHUBDatabase _obdenixDatabase;
    /// <summary>
    /// Every request log line from this controller starts with "[MCP-AUTH]" so the auth flow can be
    /// filtered out of the wider log.
    /// </summary>
    private readonly ILogger<OAuthController> _logger;

    /// <summary>
    /// Constructed by dependency injection; it stores the services as given and does no null
    /// checks.
    /// </summary>
    public OAuthController(
        IOAuthService oauthService,
        ISessionProvider sessionProvider,
        IAuthService authService,
        IObdenixHUBDatabase obdenixDatabase,
        ILogger<OAuthController> logger)
    {
        _oauthService = oauthService;
        _sessionProvider = sessionProvider;
        _authService = authService;
        _obdenixDatabase = obdenixDatabase;
        _logger = logger;
    }

    /// <summary>
    /// Writes three CORS headers onto the current response. The handlers call it before they return
    /// a result, so the headers go out with success and error bodies alike. Allow-Headers lists
    /// Authorization and MCP-Protocol-Version so that browser clients may send them on later
    /// requests. Every caller in this class passes its own method list, so the default value is
    /// never used here.
    /// </summary>
    private void AddCorsHeaders(string allowedMethods = "GET, POST, OPTIONS")
    {
        Response.Headers["Access-Control-Allow-Origin"] = "*";
        Response.Headers["Access-Control-Allow-Methods"] = allowedMethods;
        Response.Headers["Access-Control-Allow-Headers"] = "Content-Type, Authorization, MCP-Protocol-Version";
    }

    /// <summary>
    /// OAuth 2.0 Protected Resource Metadata (RFC 9728)
    /// Tells clients which authorization servers protect this resource
    /// </summary>
    [HttpOptions("/.well-known/oauth-protected-resource")]
    public IActionResult OptionsProtectedResourceMetadata()
    {
        _logger.LogInformation("[MCP-AUTH] OPTIONS /.well-known/oauth-protected-resource");
        // Each OPTIONS handler in this class follows the same pattern: an Allow header naming the
        // methods the route accepts, the same list repeated as CORS methods, and an empty 200
        // response.
        Response.Headers["Allow"] = "GET, OPTIONS";
        AddCorsHeaders("GET, OPTIONS");
        return Ok();
    }

    [HttpGet("/.well-known/oauth-protected-resource")]
    public IActionResult GetProtectedResourceMetadata()
    {
        // Only GET and OPTIONS are advertised because the metadata route is read-only.
        AddCorsHeaders("GET, OPTIONS");

        // Includes the port when the Host header carries one. Because this value seeds every URL
        // in the document, two requests that arrive under different host names receive different
        // metadata.
        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        // The protocol version header is only logged; it never changes the content of the
        // response.
        var protocolVersion = Request.Headers["MCP-Protocol-Version"].FirstOrDefault();

        _logger.LogInformation(
            "[MCP-AUTH] GET /.well-known/oauth-protected-resource (MCP-Protocol-Version: {Version})",
            string.IsNullOrEmpty(protocolVersion) ? "<none>" : protocolVersion);

        // Resource is always {scheme}://{host}/mcp and AuthorizationServers holds only the base
        // URL itself. A client therefore fetches the server metadata from this same host and
        // expects an Issuer equal to this base URL, which the server metadata handlers below
        // supply.
        var metadata = new OAuthProtectedResourceMetadata
        {
            Resource = $"{baseUrl}/mcp",  // MCP endpoint is the protected resource
            AuthorizationServers = new[] { baseUrl },
            ScopesSupported = Scopes.AllScopes.ToArray(),
            BearerMethodsSupported = new[] { "header" }
        };

        // ToArray on Scopes.AllScopes produces an array for the response, so the serialized scope
        // list mirrors AllScopes as it stands when the request is handled.
        return Ok(metadata);
    }

    /// <summary>
    /// OAuth 2.0 Protected Resource Metadata for path-based resources (RFC 9728 path-aware)
    /// Claude Code requires this endpoint for path-specific resource URIs
    /// </summary>
    [HttpOptions("/.well-known/oauth-protected-resource/{*path}")]
    public IActionResult OptionsProtectedResourceMetadataForPath(string path)
    {
        // The catch-all {*path} parameter takes everything after the prefix, slashes included, so
        // a request for .../oauth-protected-resource/mcp/v2 binds path to "mcp/v2".
        _logger.LogInformation("[MCP-AUTH] OPTIONS /.well-known/oauth-protected-resource/{Path}", path);
        Response.Headers["Allow"] = "GET, OPTIONS";
        AddCorsHeaders("GET, OPTIONS");
        return Ok();
    }

    /// <summary>
    /// Differs from GetProtectedResourceMetadata only in the Resource value and the extra path in
    /// the log line.
    /// </summary>
    [HttpGet("/.well-known/oauth-protected-resource/{*path}")]
    public IActionResult GetProtectedResourceMetadataForPath(string path)
    {
        AddCorsHeaders("GET, OPTIONS");

        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        var protocolVersion = Request.Headers["MCP-Protocol-Version"].FirstOrDefault();

        _logger.LogInformation(
            "[MCP-AUTH] GET /.well-known/oauth-protected-resource/{Path} (MCP-Protocol-Version: {Version})",
            path,
            string.IsNullOrEmpty(protocolVersion) ? "<none>" : protocolVersion);

        // The resource echoes the requested path rather than a fixed /mcp. With path "mcp/v2" the
        // Resource becomes {scheme}://{host}/mcp/v2, while AuthorizationServers still lists only
        // the bare base URL.
        var metadata = new OAuthProtectedResourceMetadata
        {
            Resource = $"{baseUrl}/{path}",  // Respond with the exact path requested
            AuthorizationServers = new[] { baseUrl },
            ScopesSupported = Scopes.AllScopes.ToArray(),
            BearerMethodsSupported = new[] { "header" }
        };

        return Ok(metadata);
    }

    /// <summary>
    /// OAuth 2.0 Authorization Server Metadata (RFC 8414)
    /// </summary>
    [HttpOptions("/.well-known/oauth-authorization-server")]
    public IActionResult OptionsAuthorizationServerMetadata()
    {
        _logger.LogInformation("[MCP-AUTH] OPTIONS /.well-known/oauth-authorization-server");
        Response.Headers["Allow"] = "GET, OPTIONS";
        AddCorsHeaders("GET, OPTIONS");
        return Ok();
    }

    [HttpGet("/.well-known/oauth-authorization-server")]
    public IActionResult GetAuthorizationServerMetadata()
    {
        // The server metadata is read-only, so GET and OPTIONS are the only methods advertised
        // here as well.
        AddCorsHeaders("GET, OPTIONS");

        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        var protocolVersion = Request.Headers["MCP-Protocol-Version"].FirstOrDefault();

        _logger.LogInformation(
            "[MCP-AUTH] GET /.well-known/oauth-authorization-server (MCP-Protocol-Version: {Version})",
            string.IsNullOrEmpty(protocolVersion) ? "<none>" : protocolVersion);

        // Each advertised capability is backed by a check elsewhere in this class: Authorize
        // rejects any response_type other than "code" and any challenge method other than "S256",
        // Token branches only on authorization_code and refresh_token, and RegisterClient refuses
        // any token endpoint auth method other than "none". A change to one side needs the
        // matching change on the other.
        var metadata = new OAuthAuthorizationServerMetadata
        {
            Issuer = baseUrl,
            AuthorizationEndpoint = $"{baseUrl}/oauth/authorize",
            TokenEndpoint = $"{baseUrl}/oauth/token",
            RevocationEndpoint = $"{baseUrl}/oauth/revoke",
            RegistrationEndpoint = $"{baseUrl}/oauth/register",
            ScopesSupported = Scopes.AllScopes.ToArray(),
            ResponseTypesSupported = new[] { "code" },
            CodeChallengeMethodsSupported = new[] { "S256" },
            GrantTypesSupported = new[] { "authorization_code", "refresh_token" },
            TokenEndpointAuthMethodsSupported = new[] { "none" },  // Public clients
            RevocationEndpointAuthMethodsSupported = new[] { "none" }
        };

        return Ok(metadata);
    }

    /// <summary>
    /// OAuth 2.0 Authorization Server Metadata for path-based requests (RFC 8414)
    /// Claude Code may request this from path-based issuer URLs
    /// </summary>
    [HttpOptions("/.well-known/oauth-authorization-server/{path}")]
    public IActionResult OptionsAuthorizationServerMetadataForPath(string path)
    {
        // This route uses {path} without "*", so it matches exactly one extra segment;
        // .../oauth-authorization-server/a binds path "a", but .../oauth-authorization-server/a/b
        // does not match this action.
        _logger.LogInformation("[MCP-AUTH] OPTIONS /.well-known/oauth-authorization-server/{Path}", path);
        Response.Headers["Allow"] = "GET, OPTIONS";
        AddCorsHeaders("GET, OPTIONS");
        return Ok();
    }

    [HttpGet("/.well-known/oauth-authorization-server/{path}")]
    public IActionResult GetAuthorizationServerMetadataForPath(string path)
    {
        AddCorsHeaders("GET, OPTIONS");

        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        var protocolVersion = Request.Headers["MCP-Protocol-Version"].FirstOrDefault();

        _logger.LogInformation(
            "[MCP-AUTH] GET /.well-known/oauth-authorization-server/{Path} (MCP-Protocol-Version: {Version})",
            path,
            string.IsNullOrEmpty(protocolVersion) ? "<none>" : protocolVersion);

        // The path is logged but ignored when building the response, so Issuer and every endpoint
        // stay rooted at the bare base URL whatever segment was requested.
        var metadata = new OAuthAuthorizationServerMetadata
        {
            Issuer = baseUrl,
            AuthorizationEndpoint = $"{baseUrl}/oauth/authorize",
            TokenEndpoint = $"{baseUrl}/oauth/token",
            RevocationEndpoint = $"{baseUrl}/oauth/revoke",
            RegistrationEndpoint = $"{baseUrl}/oauth/register",
            ScopesSupported = Scopes.AllScopes.ToArray(),
            ResponseTypesSupported = new[] { "code" },
            CodeChallengeMethodsSupported = new[] { "S256" },
            GrantTypesSupported = new[] { "authorization_code", "refresh_token" },
            TokenEndpointAuthMethodsSupported = new[] { "none" },
            RevocationEndpointAuthMethodsSupported = new[] { "none" }
        };

        return Ok(metadata);
    }

    /// <summary>
    /// OpenID Connect Discovery Endpoint
    /// Some MCP clients may look for this endpoint instead of oauth-authorization-server
    /// </summary>
    [HttpOptions("/.well-known/openid-configuration")]
    public IActionResult OptionsOpenIdConfiguration()
    {
        _logger.LogInformation("[MCP-AUTH] OPTIONS /.well-known/openid-configuration");
        Response.Headers["Allow"] = "GET, OPTIONS";
        // Preflight for the OpenID-style discovery route, answered the same way as the OAuth
        // discovery routes.
        AddCorsHeaders("GET, OPTIONS");
        return Ok();
    }

    [HttpGet("/.well-known/openid-configuration")]
    public IActionResult GetOpenIdConfiguration()
    {
        AddCorsHeaders("GET, OPTIONS");

        // The four server-metadata handlers each build an identical
        // OAuthAuthorizationServerMetadata object, so any change to endpoints or capabilities must
        // be repeated in all four.
        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        var protocolVersion = Request.Headers["MCP-Protocol-Version"].FirstOrDefault();

        _logger.LogInformation(
            "[MCP-AUTH] GET /.well-known/openid-configuration (MCP-Protocol-Version: {Version})",
            string.IsNullOrEmpty(protocolVersion) ? "<none>" : protocolVersion);

        // Return the same metadata as the OAuth Authorization Server Metadata
        var metadata = new OAuthAuthorizationServerMetadata
        {
            Issuer = baseUrl,
            AuthorizationEndpoint = $"{baseUrl}/oauth/authorize",
            TokenEndpoint = $"{baseUrl}/oauth/token",
            RevocationEndpoint = $"{baseUrl}/oauth/revoke",
            RegistrationEndpoint = $"{baseUrl}/oauth/register",
            ScopesSupported = Scopes.AllScopes.ToArray(),
            ResponseTypesSupported = new[] { "code" },
            CodeChallengeMethodsSupported = new[] { "S256" },
            GrantTypesSupported = new[] { "authorization_code", "refresh_token" },
            TokenEndpointAuthMethodsSupported = new[] { "none" },
            RevocationEndpointAuthMethodsSupported = new[] { "none" }
        };

        return Ok(metadata);
    }

    /// <summary>
    /// OpenID Connect Discovery for path-based requests
    /// </summary>
    [HttpOptions("/.well-known/openid-configuration/{path}")]
    public IActionResult OptionsOpenIdConfigurationForPath(string path)
    {
        // Like the other single-segment routes, this one matches exactly one extra path segment.
        _logger.LogInformation("[MCP-AUTH] OPTIONS /.well-known/openid-configuration/{Path}", path);
        Response.Headers["Allow"] = "GET, OPTIONS";
        AddCorsHeaders("GET, OPTIONS");
        return Ok();
    }

    [HttpGet("/.well-known/openid-configuration/{path}")]
    public IActionResult GetOpenIdConfigurationForPath(string path)
    {
        AddCorsHeaders("GET, OPTIONS");

        // As with the OAuth variant, the path segment only appears in the log and does not change
        // the metadata.
        var baseUrl = $"{Request.Scheme}://{Request.Host}";
        var protocolVersion = Request.Headers["MCP-Protocol-Version"].FirstOrDefault();

        _logger.LogInformation(
            "[MCP-AUTH] GET /.well-known/openid-configuration/{Path} (MCP-Protocol-Version: {Version})",
            path,
            string.IsNullOrEmpty(protocolVersion) ? "<none>" : protocolVersion);

        // Return the same metadata as the OAuth Authorization Server Metadata
        var metadata = new OAuthAuthorizationServerMetadata
        {
            Issuer = baseUrl,
            AuthorizationEndpoint = $"{baseUrl}/oauth/authorize",
            TokenEndpoint = $"{baseUrl}/oauth/token",
            RevocationEndpoint = $"{baseUrl}/oauth/revoke",
            RegistrationEndpoint = $"{baseUrl}/oauth/register",
            ScopesSupported = Scopes.AllScopes.ToArray(),
            ResponseTypesSupported = new[] { "code" },
            CodeChallengeMethodsSupported = new[] { "S256" },
            GrantTypesSupported = new[] { "authorization_code", "refresh_token" },
            TokenEndpointAuthMethodsSupported = new[] { "none" },
            RevocationEndpointAuthMethodsSupported = new[] { "none" }
        };

        return Ok(metadata);
    }

    /// <summary>
    /// OAuth 2.0 Authorization Endpoint
    /// </summary>
    [HttpGet("/oauth/authorize")]
    [AllowAnonymous]
    public async Task<IActionResult> Authorize([FromQuery] OAuthAuthorizationRequest request)
    {
        // Every exception thrown inside this block, including any from the service calls, is
        // caught below and turned into a generic 500.
        try
        {
            // DEBUG: Log raw query string to see if parameters are being received
            _logger.LogInformation("[MCP-AUTH] GET /oauth/authorize — Raw Query: {Query}", Request.QueryString.Value);

            // Null fields are logged as the literal "NULL" so that absent and empty parameters can
            // be told apart in the log.
            _logger.LogInformation("[MCP-AUTH] GET /oauth/authorize — ClientId: '{ClientId}', ResponseType: '{ResponseType}', CodeChallenge: '{CodeChallenge}', RedirectUri: '{RedirectUri}', Scope: '{Scope}'",
                request.ClientId ?? "NULL",
                request.ResponseType ?? "NULL",
                request.CodeChallenge ?? "NULL",
                request.RedirectUri ?? "NULL",
                request.Scope ?? "NULL");

            // client_id is the first check; without it no client lookup is attempted.
            if (string.IsNullOrEmpty(request.ClientId))
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Missing client_id parameter"
                });
            }

            // The client is fetched or created before response_type, PKCE and redirect checks, so
            // a request that later fails those checks has still passed through
            // GetOrCreatePublicClientAsync. The returned client is then used only for redirect
            // validation.
            var client = await _oauthService.GetOrCreatePublicClientAsync(request.ClientId, request.RedirectUri);

            // The comparison is exact and case-sensitive: "Code" or a missing value both yield
            // unsupported_response_type.
            if (request.ResponseType != "code")
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "unsupported_response_type",
                    ErrorDescription = "Only 'code' response type is supported"
                });
            }

            // A missing code_challenge is logged as a warning and the flow continues. When a
            // challenge is present the method must be exactly "S256"; a challenge sent with no
            // method, or with "plain", is rejected.
            if (string.IsNullOrEmpty(request.CodeChallenge))
            {
                _logger.LogWarning("[MCP-AUTH] /oauth/authorize without PKCE — ClientId: '{ClientId}', RedirectUri: '{RedirectUri}'", request.ClientId, request.RedirectUri);
            }
            else if (request.CodeChallengeMethod != "S256")
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Only S256 code_challenge_method is supported"
                });
            }

            // A missing redirect_uri falls back to the out-of-band URN. That sentinel is validated
            // like any other URI and later selects the JSON response in place of a redirect.
            var redirectUrl = request.RedirectUri ?? "urn:ietf:wg:oauth:2.0:oob";
            if (!_oauthService.ValidateRedirectUri(redirectUrl, client))
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Invalid redirect_uri - must be localhost or HTTPS"
                });
            }

            // Validate requested scopes
            if (!_oauthService.ValidateScopes(request.Scope, null))
            {
                // Reached when ValidateScopes rejects request.Scope; the check runs with null as
                // its second argument, so no client-specific scope list is passed from this
                // method.
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_scope",
                    ErrorDescription = "One or more requested scopes are invalid"
                });
            }

            // For MCP OAuth, we need to authenticate the user
            // Try to get user from session first, then show API key form
            var userGroupId = _sessionProvider.GetUserGroupId();
            // A user group id of 0 sends the user to the API key form. The form reposts every
            // authorization parameter to AuthorizeLogin, which repeats the client, response_type,
            // PKCE and redirect checks rather than trusting this pass.
            if (userGroupId == 0)
            {
                // Show API key authentication form
                return ShowApiKeyAuthenticationForm(request);
            }

            // Generate authorization code for authenticated user
            _logger.LogInformation("Generating authorization code with scope: '{Scope}'", request.Scope ?? "NULL");
            // The code is generated from the request exactly as received, so the requested scope
            // is kept unchanged, unlike the login path, which substitutes the API key's scopes.
            // For the out-of-band URN the result is returned as JSON holding code and state; any
            // other redirect URI gets an HTTP redirect.
            var authorizationCode = _oauthService.GenerateAuthorizationCode(request, userGroupId);

            // For MCP, return the authorization code directly instead of redirecting
            if (redirectUrl == "urn:ietf:wg:oauth:2.0:oob")
            {
                // Return JSON response for MCP clients
                return Ok(new
                {
                    code = authorizationCode,
                    state = request.State
                });
            }

            // Build redirect URL with authorization code for other applications
            var separator = redirectUrl.Contains('?') ? "&" : "?";
            // The separator keeps existing query parameters: a redirect_uri ending in "/cb"
            // becomes "/cb?code=C", while one ending in "/cb?x=1" becomes "/cb?x=1&code=C".
            var callbackUrl = $"{redirectUrl}{separator}code={authorizationCode}";

            if (!string.IsNullOrEmpty(request.State))
            {
                // State is appended only when non-empty. Since code is already in the query string
                // by this point, "&" is always the correct separator.
                callbackUrl += $"&state={request.State}";
            }

            _logger.LogInformation("OAuth authorization successful, redirecting to: {RedirectUrl}", redirectUrl);
            // Redirect issues a 302 to the client's callback with the code in the query string.
            return Redirect(callbackUrl);
        }
        catch (Exception ex)
        {
            // The exception is logged in full, but the client sees only server_error with a fixed
            // description.
            _logger.LogError(ex, "Error processing OAuth authorization request");
            return StatusCode(500, new OAuthErrorResponse
            {
                Error = "server_error",
                ErrorDescription = "Internal server error"
            });
        }
    }

    /// <summary>
    /// OAuth 2.0 Authorization Login Endpoint - handles API key authentication
    /// </summary>
    [HttpPost("/oauth/authorize/login")]
    [AllowAnonymous]
    public async Task<IActionResult> AuthorizeLogin([FromForm] OAuthAuthorizationLoginRequest request)
    {
        // Every exception thrown in this block, including those from the database lookup, turns
        // into a 500 server_error.
        try
        {
            // The API key itself is never logged; a present key shows as "***" so that only its
            // presence is recorded.
            _logger.LogInformation("[MCP-AUTH] POST /oauth/authorize/login — ApiKey: '{ApiKey}', ClientId: '{ClientId}'",
                string.IsNullOrEmpty(request.ApiKey) ? "NULL" : "***",
                request.ClientId ?? "NULL");

            // Validate API key
            if (string.IsNullOrEmpty(request.ApiKey))
            {
                // The API key check comes before client_id, so a form missing both reports the
                // missing key.
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Missing API key"
                });
            }

            if (string.IsNullOrEmpty(request.ClientId))
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Missing client_id parameter"
                });
            }

            // From here to the redirect check the steps mirror Authorize in the same order,
            // because the posted form fields can differ from what Authorize saw.
            var client = await _oauthService.GetOrCreatePublicClientAsync(request.ClientId, request.RedirectUri);

            if (request.ResponseType != "code")
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "unsupported_response_type",
                    ErrorDescription = "Only 'code' response type is supported"
                });
            }

            // As in Authorize, PKCE is optional at this point, and when a challenge is sent its
            // method must be exactly "S256".
            if (string.IsNullOrEmpty(request.CodeChallenge))
            {
                _logger.LogWarning("[MCP-AUTH] /oauth/authorize/login without PKCE — ClientId: '{ClientId}', RedirectUri: '{RedirectUri}'", request.ClientId, request.RedirectUri);
            }
            else if (request.CodeChallengeMethod != "S256")
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Only S256 code_challenge_method is supported"
                });
            }

            // When the form's hidden redirect_uri is posted empty, the model may bind it as null
            // or empty depending on binding settings not visible here; only null falls back to the
            // out-of-band URN.
            var redirectUrl = request.RedirectUri ?? "urn:ietf:wg:oauth:2.0:oob";
            if (!_oauthService.ValidateRedirectUri(redirectUrl, client))
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Invalid redirect_uri - must be localhost or HTTPS"
                });
            }

            // Validate API key and get user
            var apiKey = await _obdenixDatabase.ApiKeyRepository.FirstOrDefaultAsync(
                a => a.Key == request.ApiKey && 
                     a.IsActive && 
                     !a.Revoked && 
                     (a.ExpiryDate == null || a.ExpiryDate > DateTime.UtcNow));

            // A key is accepted only when its value matches exactly, it is active, it is not
            // revoked, and it has either no expiry or an expiry later than the current UTC time;
            // an expiry equal to now counts as expired. Every failing condition returns the same
            // invalid_grant, so the response does not say which one failed.
            if (apiKey == null)
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_grant",
                    ErrorDescription = "Invalid or expired API key"
                });
            }

            // Use the API key's UserGroupId
            var userGroupId = apiKey.UserGroupID;
            
            // The user group comes from the API key record rather than from the session, so this
            // path works for a caller with no session at all.
            _logger.LogInformation("API key authenticated successfully, using UserGroupId: {UserGroupId}", userGroupId);

            // Use API key scopes if available, otherwise use requested scopes
            string grantedScope;
            // Non-empty key scopes replace the requested scope entirely. Only the commas are
            // replaced, so "read,write" becomes "read write", while "read, write" becomes "read
            // write" with two spaces.
            if (!string.IsNullOrEmpty(apiKey.Scopes))
            {
                // Convert comma-separated API key scopes to space-separated OAuth scopes
                grantedScope = apiKey.Scopes.Replace(",", " ");
            }
            else
            {
                // The requested scope is used only when the key has no scopes; a missing scope
                // becomes an empty string rather than null.
                grantedScope = request.Scope ?? string.Empty;
            }
            
            // Logs the scope that will actually be granted, whichever source it came from.
            _logger.LogInformation("Using scopes from API key: '{Scope}'", grantedScope);

            // Create a new request with the correct scopes from API key
            var updatedRequest = new OAuthAuthorizationRequest
            {
                ClientId = request.ClientId,
                ResponseType = request.ResponseType,
                RedirectUri = request.RedirectUri,
                Scope = grantedScope,  // Use API key scopes
                State = request.State,
                CodeChallenge = request.CodeChallenge,
                CodeChallengeMethod = request.CodeChallengeMethod
            };

            // Generate authorization code
            _logger.LogInformation("Generating authorization code with scope: '{Scope}'", grantedScope ?? "NULL");
            // The code is generated from a copy that differs from the posted request only in
            // Scope, so client id, redirect URI, state and PKCE values pass through unchanged.
            var authorizationCode = _oauthService.GenerateAuthorizationCode(updatedRequest, userGroupId);

            // For MCP OAuth clients, return the authorization code directly
            if (redirectUrl == "urn:ietf:wg:oauth:2.0:oob")
            {
                // The out-of-band URN gets JSON holding code and state, matching what Authorize
                // returns for a session user.
                return Ok(new
                {
                    code = authorizationCode,
                    state = request.State
                });
            }

            // Build redirect URL with authorization code
            var separator = redirectUrl.Contains('?') ? "&" : "?";
            // The callback URL is built the same way as in Authorize: "&" when the redirect URI
            // already has a query, otherwise "?".
            var callbackUrl = $"{redirectUrl}{separator}code={authorizationCode}";

            if (!string.IsNullOrEmpty(request.State))
            {
                // State is appended only when the form carried a non-empty value.
                callbackUrl += $"&state={request.State}";
            }

            _logger.LogInformation("OAuth authorization successful, redirecting to: {RedirectUrl}", redirectUrl);
            // Success path: a 302 to the client callback carrying the newly generated code.
            return Redirect(callbackUrl);
        }
        catch (Exception ex)
        {
            // As in Authorize, the client receives only a generic server_error while the exception
            // details go to the log.
            _logger.LogError(ex, "Error processing OAuth authorization login request");
            return StatusCode(500, new OAuthErrorResponse
            {
                Error = "server_error",
                ErrorDescription = "Internal server error"
            });
        }
    }

    /// <summary>
    /// OAuth 2.0 Token Endpoint
    /// </summary>
    [HttpOptions("/oauth/token")]
    public IActionResult OptionsToken()
    {
        _logger.LogInformation("[MCP-AUTH] OPTIONS /oauth/token");
        // Preflight answer for the token endpoint, which accepts only POST.
        Response.Headers["Allow"] = "POST, OPTIONS";
        AddCorsHeaders("POST, OPTIONS");
        return Ok();
    }

    /// <summary>
    /// The body is parsed by hand instead of through model binding, so one action can accept both
    /// content types. Consumes limits the action to form and JSON bodies, so the else branch below
    /// handles only form posts.
    /// </summary>
    [HttpPost("/oauth/token")]
    [Consumes("application/x-www-form-urlencoded", "application/json")]
    public async Task<IActionResult> Token()
    {
        _logger.LogInformation("[MCP-AUTH] POST /oauth/token (Content-Type: {ContentType})", Request.ContentType ?? "<none>");
        // Set before the try block so that 400 and 500 responses also carry the CORS headers.
        AddCorsHeaders("POST, OPTIONS");

        try
        {
            OAuthTokenRequest tokenRequest;

            // Check content type to determine how to parse the request
            var contentType = Request.ContentType?.ToLowerInvariant() ?? "";

            // The content type is lower-cased and checked with Contains, so "application/json;
            // charset=utf-8" also takes the JSON branch. In the form branch, a missing grant_type
            // defaults to "authorization_code" and a missing code, client_id or code_verifier
            // becomes an empty string, while the JSON branch keeps whatever the model's defaults
            // are for absent properties.
            if (contentType.Contains("application/json"))
            {
                // Parse JSON request body
                using var reader = new StreamReader(Request.Body);
                // The request body is read once, in full, before deserializing.
                var jsonBody = await reader.ReadToEndAsync();
                // Property names are matched case-insensitively. A body of the JSON literal null
                // deserializes to null and is replaced by an empty request, so the checks below
                // answer invalid_request rather than failing on a null reference.
                tokenRequest = JsonSerializer.Deserialize<OAuthTokenRequest>(jsonBody,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                    ?? new OAuthTokenRequest();

                _logger.LogDebug("Token request parsed from JSON body");
            }
            else
            {
                // Parse form data (standard OAuth 2.0 format)
                tokenRequest = new OAuthTokenRequest
                {
                    GrantType = Request.Form["grant_type"].FirstOrDefault() ?? "authorization_code",
                    Code = Request.Form["code"].FirstOrDefault() ?? string.Empty,
                    RedirectUri = Request.Form["redirect_uri"].FirstOrDefault(),
                    ClientId = Request.Form["client_id"].FirstOrDefault() ?? string.Empty,
                    CodeVerifier = Request.Form["code_verifier"].FirstOrDefault() ?? string.Empty,
                    RefreshToken = Request.Form["refresh_token"].FirstOrDefault(),
                    ClientSecret = Request.Form["client_secret"].FirstOrDefault(),
                    // RFC 8707: Resource Indicators - parameter value should be as-is, not URL encoded
                    Resource = Request.Form["resource"].FirstOrDefault()
                };
            }

            // Code and verifier are logged only as "***" or "NULL", depending on whether each
            // value is null.
            _logger.LogInformation("[MCP-AUTH] POST /oauth/token — GrantType: '{GrantType}', Code: '{Code}', ClientId: '{ClientId}', CodeVerifier: '{CodeVerifier}', RedirectUri: '{RedirectUri}', Resource: '{Resource}'",
                tokenRequest.GrantType ?? "NULL",
                tokenRequest.Code == null ? "NULL" : "***",
                tokenRequest.ClientId ?? "NULL",
                tokenRequest.CodeVerifier == null ? "NULL" : "***",
                tokenRequest.RedirectUri ?? "NULL",
                tokenRequest.Resource ?? "NULL");

            // client_id is required before any grant type is looked at.
            if (string.IsNullOrEmpty(tokenRequest.ClientId))
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Missing client_id parameter"
                });
            }

            // The authorization_code grant needs both code and code_verifier. A non-empty verifier
            // is required here even though Authorize lets a request through without a
            // code_challenge.
            if (tokenRequest.GrantType == "authorization_code")
            {
                if (string.IsNullOrEmpty(tokenRequest.Code) ||
                    string.IsNullOrEmpty(tokenRequest.CodeVerifier))
                {
                    return BadRequest(new OAuthErrorResponse
                    {
                        Error = "invalid_request",
                        ErrorDescription = "Missing required parameters: code or code_verifier"
                    });
                }

                // The service is responsible for matching the code, verifier and client; a null
                // result, for any reason, is reported as invalid_grant.
                var tokenResponse = await _oauthService.ExchangeCodeForTokenAsync(tokenRequest);

                if (tokenResponse == null)
                {
                    return BadRequest(new OAuthErrorResponse
                    {
                        Error = "invalid_grant",
                        ErrorDescription = "Invalid authorization code or code verifier"
                    });
                }

                return Ok(tokenResponse);
            }
            else if (tokenRequest.GrantType == "refresh_token")
            {
                // The refresh grant needs only refresh_token beyond client_id; code and verifier
                // are not checked on this path.
                if (string.IsNullOrEmpty(tokenRequest.RefreshToken))
                {
                    return BadRequest(new OAuthErrorResponse
                    {
                        Error = "invalid_request",
                        ErrorDescription = "Missing refresh_token parameter"
                    });
                }

                // A null result from the refresh call is reported as invalid_grant with an
                // expired-or-invalid message.
                var tokenResponse = await _oauthService.RefreshAccessTokenAsync(tokenRequest);

                if (tokenResponse == null)
                {
                    return BadRequest(new OAuthErrorResponse
                    {
                        Error = "invalid_grant",
                        ErrorDescription = "Invalid or expired refresh token"
                    });
                }

                return Ok(tokenResponse);
            }
            else if (tokenRequest.GrantType == "client_credentials")
            {
                // client_credentials gets its own branch only for a more specific message; the
                // outcome is the same unsupported_grant_type as any unknown grant.
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "unsupported_grant_type",
                    ErrorDescription = "client_credentials grant type not yet implemented"
                });
            }
            else
            {
                // The grant type is echoed in the description. A JSON body without grant_type
                // leaves it null, and string interpolation turns null into "", which gives "Grant
                // type '' is not supported".
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "unsupported_grant_type",
                    ErrorDescription = $"Grant type '{tokenRequest.GrantType}' is not supported"
                });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing OAuth token request");
            return StatusCode(500, new OAuthErrorResponse
            {
                Error = "server_error",
                ErrorDescription = "Internal server error"
            });
        }
    }

    /// <summary>
    /// Form fields are bound by their OAuth names. Unlike Authorize and
    /// GetOrCreatePublicClientAsync, this path uses GetRegisteredClientAsync, so an unknown
    /// client_id is refused instead of being created.
    /// </summary>
    [HttpPost("/oauth/revoke")]
    public async Task<IActionResult> RevokeToken(
        [FromForm(Name = "token")] string token,
        [FromForm(Name = "token_type_hint")] string? tokenTypeHint,
        [FromForm(Name = "client_id")] string clientId)
    {
        // Every exception thrown during validation or revocation is turned into a 500 server_error
        // below.
        try
        {
            _logger.LogInformation("[MCP-AUTH] POST /oauth/revoke — ClientId: '{ClientId}', TokenTypeHint: '{TokenTypeHint}'",
                clientId ?? "NULL",
                tokenTypeHint ?? "NULL");

            // The token is checked before client_id, so a request missing both reports the missing
            // token.
            if (string.IsNullOrEmpty(token))
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Missing token parameter"
                });
            }

            if (string.IsNullOrEmpty(clientId))
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_request",
                    ErrorDescription = "Missing client_id parameter"
                });
            }

            // A null client returns invalid_client before any revocation is attempted.
            var client = await _oauthService.GetRegisteredClientAsync(clientId);
            if (client == null)
            {
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_client",
                    ErrorDescription = "Unknown client_id"
                });
            }
            // The call's outcome is not inspected; the endpoint answers an empty 200 whenever
            // RevokeTokenAsync completes without throwing.
            await _oauthService.RevokeTokenAsync(token, tokenTypeHint, clientId);
            return Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing OAuth token revocation request");
            return StatusCode(500, new OAuthErrorResponse
            {
                Error = "server_error",
                ErrorDescription = "Internal server error"
            });
        }
    }

    [HttpOptions("/oauth/register")]
    public IActionResult OptionsRegisterClient()
    {
        // Preflight answer for dynamic client registration, which accepts only POST.
        _logger.LogInformation("[MCP-AUTH] OPTIONS /oauth/register");
        Response.Headers["Allow"] = "POST, OPTIONS";
        AddCorsHeaders("POST, OPTIONS");
        return Ok();
    }

    [HttpPost("/oauth/register")]
    public async Task<IActionResult> RegisterClient([FromBody] DynamicClientRegistrationRequest request)
    {
        // The fields are logged before any validation; null lists are logged as empty text and a
        // null auth method as "NULL".
        _logger.LogInformation("[MCP-AUTH] POST /oauth/register — RedirectUris: [{RedirectUris}], GrantTypes: [{GrantTypes}], ResponseTypes: [{ResponseTypes}], TokenEndpointAuthMethod: '{TokenEndpointAuthMethod}'",
            request.RedirectUris == null ? "" : string.Join(", ", request.RedirectUris),
            request.GrantTypes == null ? "" : string.Join(", ", request.GrantTypes),
            request.ResponseTypes == null ? "" : string.Join(", ", request.ResponseTypes),
            request.TokenEndpointAuthMethod ?? "NULL");
        // Set before the try block so that validation errors and 500 responses also carry the CORS
        // headers.
        AddCorsHeaders("POST, OPTIONS");

        try
        {
            // Validate grant types
            if (request.GrantTypes != null && !request.GrantTypes.All(gt =>
                gt == "authorization_code" || gt == "refresh_token"))
            {
                // Each metadata check runs only when its field is present. An empty grant_types
                // array passes, because All over no elements is true, while ["implicit"] fails.
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_client_metadata",
                    ErrorDescription = "Only authorization_code and refresh_token grant types are supported"
                });
            }

            // Validate response types
            if (request.ResponseTypes != null && !request.ResponseTypes.Contains("code"))
            {
                // The response types need only include "code"; ["code","token"] passes this check,
                // but ["token"] is rejected.
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_client_metadata",
                    ErrorDescription = "Only code response type is supported"
                });
            }

            // Validate token endpoint auth method
            if (request.TokenEndpointAuthMethod != null && request.TokenEndpointAuthMethod != "none")
            {
                // A null auth method passes; any explicit value other than "none" is rejected.
                return BadRequest(new OAuthErrorResponse
                {
                    Error = "invalid_client_metadata",
                    ErrorDescription = "Only 'none' token endpoint auth method is supported (PKCE required)"
                });
            }

            // Validate redirect URIs - allow localhost and HTTPS
            if (request.RedirectUris != null && request.RedirectUris.Length > 0)
            {
                // Every redirect URI must pass the checks below; the first failure stops the loop
                // and returns an error naming that URI.
                foreach (var redirectUri in request.RedirectUris)
                {
                    // The out-of-band URN skips format and scheme checks entirely.
                    if (redirectUri != "urn:ietf:wg:oauth:2.0:oob") // MCP OOB flow
                    {
                        // Relative URIs and unparseable strings fail here before any host check.
                        if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var uri))
                        {
                            return BadRequest(new OAuthErrorResponse
                            {
                                Error = "invalid_redirect_uri",
                                ErrorDescription = $"Invalid redirect URI format: {redirectUri}"
                            });
                        }

                        // Allow localhost and HTTPS for MCP clients
                        var isLocalhost = uri.Host == "localhost" || uri.Host == "127.0.0.1" || uri.Host == "[::1]";
                        // Loopback hosts are accepted on any scheme, and Uri.Host keeps the
                        // brackets around an IPv6 literal, which is why "[::1]" is compared with
                        // them. For any other host only https passes, so an http URI on a
                        // non-loopback host is rejected.
                        var isHttps = uri.Scheme == "https";

                        if (!isLocalhost && !isHttps)
                        {
                            return BadRequest(new OAuthErrorResponse
                            {
                                Error = "invalid_redirect_uri",
                                ErrorDescription = $"Redirect URI must be localhost or HTTPS: {redirectUri}"
                            });
                        }
                    }
                }
            }

            // Reached only when every check passes; the service builds and stores the
            // registration.
            var response = await _oauthService.RegisterClientAsync(request);
            _logger.LogInformation("Dynamic client registration successful: {ClientId}", response.ClientId);
            // Created answers 201 with a Location of /oauth/clients/{ClientId} and the
            // registration response as the body.
            return Created($"/oauth/clients/{response.ClientId}", response);
        }
        catch (Exception ex)
        {
            // The client sees only server_error while the exception details go to the log.
            _logger.LogError(ex, "Error processing dynamic client registration");
            return StatusCode(500, new OAuthErrorResponse
            {
                Error = "server_error",
                ErrorDescription = "Internal server error"
            });
        }
    }

    /// <summary>
    /// OAuth Callback endpoint (for handling redirects and testing)
    /// </summary>
    [HttpGet("/oauth/callback")]
    [AllowAnonymous]
    public IActionResult Callback([FromQuery] string code, [FromQuery] string state, [FromQuery] string error, [FromQuery] string error_description)
    {
        // The code is logged only as present or absent, never by value.
        _logger.LogInformation("[MCP-AUTH] GET /oauth/callback — Code: '{Code}', State: '{State}', Error: '{Error}'", 
            string.IsNullOrEmpty(code) ? "<none>" : "<present>",
            state ?? "<none>",
            error ?? "<none>");
            
        // An error parameter takes precedence over a code, even when both are present. Both error
        // values are HTML-encoded before insertion into the page.
        if (!string.IsNullOrEmpty(error))
        {
            var errorHtml = $@"
<!DOCTYPE html>
<html>
<head><title>Authorization Error</title></head>
<body>
    <h1>Authorization Error</h1>
    <p><strong>Error:</strong> {WebUtility.HtmlEncode(error)}</p>
    <p><strong>Description:</strong> {WebUtility.HtmlEncode(error_description ?? "Unknown error")}</p>
    <p>Please close this window and try again.</p>
</body>
</html>";
            return Content(errorHtml, "text/html");
        }

        // Reached only without an error; an empty or missing code gets a plain error page.
        if (string.IsNullOrEmpty(code))
        {
            var noCodeHtml = @"
<!DOCTYPE html>
<html>
<head><title>Authorization Error</title></head>
<body>
    <h1>Authorization Error</h1>
    <p>No authorization code received.</p>
    <p>Please close this window and try again.</p>
</body>
</html>";
            return Content(noCodeHtml, "text/html");
        }

        // Literal CSS and script braces are doubled because this is an interpolated verbatim
        // string, and code and state are HTML-encoded. The script tries to close the window after
        // 5000 ms.
        var successHtml = $@"
<!DOCTYPE html>
<html>
<head>
    <title>Authorization Successful</title>
    <style>
        body {{ font-family: Arial, sans-serif; max-width: 600px; margin: 50px auto; padding: 20px; }}
        .code {{ background: #f5f5f5; padding: 10px; font-family: monospace; border-radius: 4px; word-break: break-all; }}
        .success {{ color: #28a745; }}
    </style>
</head>
<body>
    <h1 class=""success"">✅ Authorization Successful</h1>
    <p>Your authorization code is:</p>
    <div class=""code"">{WebUtility.HtmlEncode(code)}</div>
    <p><strong>State:</strong> {WebUtility.HtmlEncode(state ?? "None")}</p>
    <p>You can now close this window. The MCP client should automatically receive this code.</p>
    <script>
        // Try to close the window after a few seconds
        setTimeout(() => {{
            try {{
                window.close();
            }} catch (e) {{
                console.log('Cannot close window automatically');
            }}
        }}, 5000);
    </script>
</body>
</html>";

        // As at the start of this method, the code value is logged only as "<present>".
        _logger.LogInformation("OAuth callback successful - Code: {Code}, State: {State}", "<present>", state);
        return Content(successHtml, "text/html");
    }

    private IActionResult ShowApiKeyAuthenticationForm(OAuthAuthorizationRequest request)
    {
        // Braces meant for CSS and JavaScript are doubled to escape interpolation, so
        // "${{redirectUri}}" comes out as the JavaScript template "${redirectUri}". Every value is
        // HTML-encoded for its attribute or text position, and the two script literals use
        // JavaScriptEncoder because they sit inside quoted JavaScript strings. The hidden inputs
        // carry each authorization parameter to /oauth/authorize/login, where AuthorizeLogin
        // rechecks them. The redirect row is left out for an empty or out-of-band redirect URI,
        // and Deny either navigates to that URI with error=access_denied and state or, for the
        // out-of-band case, only shows an alert.
        var html = $@"
<!DOCTYPE html>
<html lang=""en"">
<head>
    <meta charset=""UTF-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <title>OAuth Authorization - Obdenix HUB</title>
    <style>
        body {{
            font-family: Arial, sans-serif;
            margin: 40px;
            background: #fff;
            color: #333;
        }}

        .container {{
            max-width: 600px;
            margin: 0 auto;
            border: 1px solid #ccc;
            padding: 30px;
        }}

        h1 {{
            font-size: 24px;
            margin-bottom: 20px;
        }}

        h3 {{
            font-size: 16px;
            margin: 20px 0 10px 0;
        }}

        p {{
            margin-bottom: 15px;
            line-height: 1.4;
        }}

        .client-info {{
            border: 1px solid #ddd;
            padding: 15px;
            margin-bottom: 20px;
        }}

        .client-detail {{
            margin-bottom: 8px;
        }}

        .client-detail strong {{
            display: inline-block;
            width: 120px;
        }}


        .form-group {{
            margin-bottom: 15px;
        }}

        .form-group label {{
            display: block;
            margin-bottom: 5px;
            font-weight: bold;
        }}

        .form-group input {{
            width: 100%;
            padding: 8px;
            border: 1px solid #ccc;
            font-size: 14px;
        }}

        .form-group input:focus {{
            outline: 1px solid #666;
        }}

        .actions {{
            margin-top: 20px;
        }}

        .btn {{
            padding: 10px 20px;
            margin-right: 10px;
            border: 1px solid #ccc;
            background: #f5f5f5;
            cursor: pointer;
            font-size: 14px;
        }}

        .btn:hover {{
            background: #e5e5e5;
        }}

        .btn-primary {{
            background: #333;
            color: white;
            border-color: #333;
        }}

        .btn-primary:hover {{
            background: #555;
        }}

        .security-notice {{
            border: 1px solid #ccc;
            padding: 15px;
            margin-top: 20px;
            background: #f9f9f9;
        }}
    </style>
</head>
<body>
    <div class=""container"">
        <h1>Authorization Required</h1>
        <p>An application is requesting access to your Obdenix HUB account</p>

        <div class=""client-info"">
            <h3>Application Details</h3>
            <div class=""client-detail"">
                <strong>Client ID:</strong>
                <span>{WebUtility.HtmlEncode(request.ClientId ?? "Unknown")}</span>
            </div>
            {(string.IsNullOrEmpty(request.RedirectUri) || request.RedirectUri == "urn:ietf:wg:oauth:2.0:oob" ? "" : $@"
            <div class=""client-detail"">
                <strong>Redirect URI:</strong>
                <span>{WebUtility.HtmlEncode(request.RedirectUri)}</span>
            </div>")}
        </div>


        <form method=""post"" action=""/oauth/authorize/login"">
            <h3>API Key Authentication</h3>
            <p>Please enter your Obdenix HUB API key to authorize this application</p>

            <div class=""form-group"">
                <label for=""api_key"">API Key:</label>
                <input type=""text"" id=""api_key"" name=""api_key"" required placeholder=""Enter your API key"" autocomplete=""off"">
            </div>

            <input type=""hidden"" name=""client_id"" value=""{WebUtility.HtmlEncode(request.ClientId)}"">
            <input type=""hidden"" name=""redirect_uri"" value=""{WebUtility.HtmlEncode(request.RedirectUri)}"">
            <input type=""hidden"" name=""scope"" value=""{WebUtility.HtmlEncode(request.Scope)}"">
            <input type=""hidden"" name=""state"" value=""{WebUtility.HtmlEncode(request.State)}"">
            <input type=""hidden"" name=""code_challenge"" value=""{WebUtility.HtmlEncode(request.CodeChallenge)}"">
            <input type=""hidden"" name=""code_challenge_method"" value=""{WebUtility.HtmlEncode(request.CodeChallengeMethod)}"">
            <input type=""hidden"" name=""response_type"" value=""{WebUtility.HtmlEncode(request.ResponseType)}"">

            <div class=""actions"">
                <button type=""submit"" class=""btn btn-primary"">
                    Authorize Access
                </button>
                <button type=""button"" class=""btn"" onclick=""denyAccess()"">
                    Deny Access
                </button>
            </div>
        </form>

        <div class=""security-notice"">
            <strong>Security Notice:</strong> Only authorize applications you trust.
            Your API key will be used to authenticate this application.
        </div>
    </div>

    <script>
        function denyAccess() {{
            const redirectUri = '{JavaScriptEncoder.Default.Encode(request.RedirectUri ?? "urn:ietf:wg:oauth:2.0:oob")}';
            const state = '{JavaScriptEncoder.Default.Encode(request.State ?? "")}';

            if (redirectUri && redirectUri !== 'urn:ietf:wg:oauth:2.0:oob') {{
                const separator = redirectUri.includes('?') ? '&' : '?';
                let errorUrl = `${{redirectUri}}${{separator}}error=access_denied&error_description=User denied authorization`;
                if (state) {{
                    errorUrl += `&state=${{encodeURIComponent(state)}}`;
                }}
                window.location.href = errorUrl;
            }} else {{
                alert('Authorization denied. You can close this window.');
            }}
        }}
    </script>
</body>
</html>";

        // The form is served as a 200 text/html response rather than a redirect, so the browser
        // stays on /oauth/authorize until the user submits it.
        return Content(html, "text/html");
    }
}
