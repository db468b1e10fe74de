/*
 * Shapes the data of an OAuth authorization-code flow with PKCE: the authorize request read from
 * the query string, the same fields posted back from a login form with an API key, the token
 * request posted as a form, and dynamic client registration. Each wire name is set twice, by
 * JsonPropertyName for JSON and by FromQuery or FromForm for ASP.NET Core binding, so both must
 * change together. RegisteredClient holds the registration data without wire names, and the
 * response class repeats most of its fields under snake_case names.
 */
using Microsoft.AspNetCore.Mvc;
using System.Text.Json.Serialization;

namespace Obdenix.HUB.Public.Api.MCP.OAuth
{
  public class OAuthAuthorizationRequest
  {
    /// <summary>
    /// Defaults to "code", so an authorize request that omits response_type binds as an
    /// authorization-code request.
    /// </summary>
    [JsonPropertyName("response_type")]
    [FromQuery(Name = "response_type")]
    public string ResponseType { get; set; } = "code";

    [JsonPropertyName("redirect_uri")]
    [FromQuery(Name = "redirect_uri")]
    public string RedirectUri { get; set; }

    [JsonPropertyName("scope")]
    [FromQuery(Name = "scope")]
    public string Scope { get; set; }

    [JsonPropertyName("state")]
    [FromQuery(Name = "state")]
    public string State { get; set; }

    [JsonPropertyName("client_id")]
    [FromQuery(Name = "client_id")]
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// Empty when absent; under the default S256 method the challenge is the base64url SHA-256 of
    /// the code_verifier later posted in OAuthTokenRequest.
    /// </summary>
    [JsonPropertyName("code_challenge")]
    [FromQuery(Name = "code_challenge")]
    public string CodeChallenge { get; set; } = string.Empty;

    [JsonPropertyName("code_challenge_method")]
    [FromQuery(Name = "code_challenge_method")]
    public string CodeChallengeMethod { get; set; } = "S256";
    
    /// <summary>
    /// Unlike the other members it has no JsonPropertyName, so its JSON name follows the
    /// serializer's naming policy instead of being fixed to "resource".
    /// </summary>
    [FromQuery(Name = "resource")]
    public string Resource { get; set; }
  }

  /// <summary>
  /// Repeats the fields of OAuthAuthorizationRequest, bound from a posted form instead of the query
  /// string, and adds ApiKey; the two classes keep the same defaults.
  /// </summary>
  public class OAuthAuthorizationLoginRequest
  {
    [JsonPropertyName("response_type")]
    [FromForm(Name = "response_type")]
    public string ResponseType { get; set; } = "code";

    [JsonPropertyName("redirect_uri")]
    [FromForm(Name = "redirect_uri")]
    public string RedirectUri { get; set; }

    [JsonPropertyName("scope")]
    [FromForm(Name = "scope")]
    public string Scope { get; set; }

    [JsonPropertyName("state")]
    [FromForm(Name = "state")]
    public string State { get; set; }

    [JsonPropertyName("client_id")]
    [FromForm(Name = "client_id")]
    public string ClientId { get; set; } = string.Empty;

    [JsonPropertyName("code_challenge")]
    [FromForm(Name = "code_challenge")]
    public string CodeChallenge { get; set; } = string.Empty;

    [JsonPropertyName("code_challenge_method")]
    [FromForm(Name = "code_challenge_method")]
    public string CodeChallengeMethod { get; set; } = "S256";
    
    [JsonPropertyName("api_key")]
    [FromForm(Name = "api_key")]
    public string ApiKey { get; set; } = string.Empty;
  }

  /// <summary>
  /// GrantType defaults to authorization_code when the field is missing; Code and CodeVerifier
  /// default to empty, while RefreshToken, ClientSecret, RedirectUri and Resource stay null when
  /// not posted.
  /// </summary>
  public class OAuthTokenRequest
  {
    [JsonPropertyName("grant_type")]
    [FromForm(Name = "grant_type")]
    public string GrantType { get; set; } = "authorization_code";

    [JsonPropertyName("code")]
    [FromForm(Name = "code")]
    public string Code { get; set; } = string.Empty;

    [JsonPropertyName("redirect_uri")]
    [FromForm(Name = "redirect_uri")]
    public string RedirectUri { get; set; }

    [JsonPropertyName("client_id")]
    [FromForm(Name = "client_id")]
    public string ClientId { get; set; } = string.Empty;

    [JsonPropertyName("code_verifier")]
    [FromForm(Name = "code_verifier")]
    public string CodeVerifier { get; set; } = string.Empty;

    [JsonPropertyName("refresh_token")]
    [FromForm(Name = "refresh_token")]
    public string RefreshToken { get; set; }

    [JsonPropertyName("client_secret")]
    [FromForm(Name = "client_secret")]
    public string ClientSecret { get; set; }
    
    [JsonPropertyName("resource")]
    [FromForm(Name = "resource")]
    public string Resource { get; set; }
  }

  /// <summary>
  /// Registration reply in snake_case; its defaults describe a public client with no token endpoint
  /// authentication ("none"), only the authorization_code grant and only the code response type.
  /// </summary>
  public class DynamicClientRegistrationResponse
  {
    [JsonPropertyName("client_id")]
    public string ClientId { get; set; } = string.Empty;

    [JsonPropertyName("client_secret")]
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>
    /// Both times are long numbers, while RegisteredClient keeps DateTime values, so filling one
    /// class from the other needs a conversion.
    /// </summary>
    [JsonPropertyName("client_id_issued_at")]
    public long ClientIdIssuedAt { get; set; }

    [JsonPropertyName("client_secret_expires_at")]
    public long ClientSecretExpiresAt { get; set; }

    [JsonPropertyName("redirect_uris")]
    public string[] RedirectUris { get; set; }

    [JsonPropertyName("token_endpoint_auth_method")]
    public string TokenEndpointAuthMethod { get; set; } = "none";

    [JsonPropertyName("grant_types")]
    public string[] GrantTypes { get; set; } = ["authorization_code"];

    [JsonPropertyName("response_types")]
    public string[] ResponseTypes { get; set; } = ["code"];

    [JsonPropertyName("client_name")]
    public string ClientName { get; set; }

    [JsonPropertyName("scope")]
    public string Scope { get; set; }
  }

  /// <summary>
  /// Same registration data without wire names; ExpiresAt is nullable and ClientUri has no
  /// counterpart in DynamicClientRegistrationResponse.
  /// </summary>
  public class RegisteredClient
  {
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public string[] RedirectUris { get; set; }
    public string TokenEndpointAuthMethod { get; set; } = "none";
    public string[] GrantTypes { get; set; } = ["authorization_code"];
    public string[] ResponseTypes { get; set; } = ["code"];
    public string ClientName { get; set; }
    public string ClientUri { get; set; }
    public string Scope { get; set; }
  }
}
