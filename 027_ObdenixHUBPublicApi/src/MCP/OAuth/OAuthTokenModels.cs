using System.Text.Json.Serialization;

namespace Obdenix.HUB.Public.Api.MCP.OAuth
{
  /// <summary>
  /// A client's registration request (RFC 7591); fields left out take the server's defaults.
  /// </summary>
  public class DynamicClientRegistrationRequest
  {
    [JsonPropertyName("redirect_uris")]
    public string[] RedirectUris { get; set; }

    [JsonPropertyName("token_endpoint_auth_method")]
    public string TokenEndpointAuthMethod { get; set; }

    [JsonPropertyName("grant_types")]
    public string[] GrantTypes { get; set; }

    [JsonPropertyName("response_types")]
    public string[] ResponseTypes { get; set; }

    [JsonPropertyName("client_name")]
    public string ClientName { get; set; }

    [JsonPropertyName("client_uri")]
    public string ClientUri { get; set; }

    [JsonPropertyName("scope")]
    public string Scope { get; set; }
  }

  /// <summary>
  /// The token endpoint's answer (RFC 6749 section 5.1).
  /// </summary>
  public class OAuthTokenResponse
  {
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }

    [JsonPropertyName("token_type")]
    public string TokenType { get; set; }

    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonPropertyName("scope")]
    public string Scope { get; set; }

    [JsonPropertyName("refresh_token")]
    public string RefreshToken { get; set; }
  }

  /// <summary>
  /// An error answer of the OAuth endpoints (RFC 6749 section 5.2).
  /// </summary>
  public class OAuthErrorResponse
  {
    [JsonPropertyName("error")]
    public string Error { get; set; }

    [JsonPropertyName("error_description")]
    public string ErrorDescription { get; set; }
  }

  /// <summary>
  /// An authorization code the server issued and keeps until it is exchanged or expires.
  /// </summary>
  public class OAuthAuthorizationCode
  {
    public string Code { get; set; }
    public string ClientId { get; set; }
    public string RedirectUri { get; set; }
    public string CodeChallenge { get; set; }
    public string CodeChallengeMethod { get; set; }
    public string Scope { get; set; }
    public string Resource { get; set; }
    public int UserGroupId { get; set; }
    public DateTime ExpiresAt { get; set; }
    public bool IsUsed { get; set; }
  }

  /// <summary>
  /// The protected resource's metadata (RFC 9728).
  /// </summary>
  public class OAuthProtectedResourceMetadata
  {
    [JsonPropertyName("resource")]
    public string Resource { get; set; }

    [JsonPropertyName("authorization_servers")]
    public string[] AuthorizationServers { get; set; }

    [JsonPropertyName("scopes_supported")]
    public string[] ScopesSupported { get; set; }

    [JsonPropertyName("bearer_methods_supported")]
    public string[] BearerMethodsSupported { get; set; }
  }

  /// <summary>
  /// The authorization server's metadata (RFC 8414).
  /// </summary>
  public class OAuthAuthorizationServerMetadata
  {
    [JsonPropertyName("issuer")]
    public string Issuer { get; set; }

    [JsonPropertyName("authorization_endpoint")]
    public string AuthorizationEndpoint { get; set; }

    [JsonPropertyName("token_endpoint")]
    public string TokenEndpoint { get; set; }

    [JsonPropertyName("revocation_endpoint")]
    public string RevocationEndpoint { get; set; }

    [JsonPropertyName("registration_endpoint")]
    public string RegistrationEndpoint { get; set; }

    [JsonPropertyName("scopes_supported")]
    public string[] ScopesSupported { get; set; }

    [JsonPropertyName("response_types_supported")]
    public string[] ResponseTypesSupported { get; set; }

    [JsonPropertyName("code_challenge_methods_supported")]
    public string[] CodeChallengeMethodsSupported { get; set; }

    [JsonPropertyName("grant_types_supported")]
    public string[] GrantTypesSupported { get; set; }

    [JsonPropertyName("token_endpoint_auth_methods_supported")]
    public string[] TokenEndpointAuthMethodsSupported { get; set; }

    [JsonPropertyName("revocation_endpoint_auth_methods_supported")]
    public string[] RevocationEndpointAuthMethodsSupported { get; set; }
  }
}
