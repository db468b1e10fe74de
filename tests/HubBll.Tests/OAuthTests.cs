using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.Public.Api.MCP.OAuth;
using Xunit;

namespace HubBll.Tests;

/// <summary>The public API's OAuth rules: PKCE code exchange and access token validation.</summary>
public class OAuthTests
{
    private const string Secret = "a-test-signing-secret-of-32-bytes!!";

    private static IConfiguration Configuration() =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["JwtOptions:JwtSecretKey"] = Secret,
            ["JwtOptions:Issuer"] = "hub",
            ["JwtOptions:Audience"] = "hub-api"
        }).Build();

    private static OAuthService Service() => new(Configuration(), NullLogger<OAuthService>.Instance, new ServiceCollection().BuildServiceProvider());

    [Fact]
    public async Task Authorization_code_is_refused_for_another_client_redirect_or_verifier()
    {
        var service = Service();
        // RFC 7636 appendix B: the verifier and its S256 challenge.
        const string verifier = "dBjftJeZ4CVP-mB92K27uhbUJU1p1r_wW1gFWFOEjXk";
        Assert.True(service.ValidateCodeChallenge(verifier, "E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM"));
        Assert.False(service.ValidateCodeChallenge(verifier, "E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM", "plain"));

        var code = service.GenerateAuthorizationCode(new OAuthAuthorizationRequest
        {
            ClientId = "client", RedirectUri = "http://127.0.0.1/cb", Scope = "read:lists",
            CodeChallenge = "E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM"
        }, 7);
        OAuthTokenRequest Exchange(string client, string redirect, string codeVerifier) => new()
        {
            Code = code, ClientId = client, RedirectUri = redirect, CodeVerifier = codeVerifier
        };

        Assert.Null(await service.ExchangeCodeForTokenAsync(Exchange("other", "http://127.0.0.1/cb", verifier)));
        Assert.Null(await service.ExchangeCodeForTokenAsync(Exchange("client", "http://127.0.0.1/other", verifier)));
        Assert.Null(await service.ExchangeCodeForTokenAsync(Exchange("client", "http://127.0.0.1/cb", "wrong-verifier")));
        Assert.Null(await service.ExchangeCodeForTokenAsync(new OAuthTokenRequest { Code = "unknown", ClientId = "client" }));
        Assert.Throws<ArgumentException>(() => service.GenerateAuthorizationCode(new OAuthAuthorizationRequest { CodeChallenge = "x", CodeChallengeMethod = "plain" }, 7));
    }

    [Fact]
    public void Access_token_signed_with_another_key_or_for_another_resource_is_refused()
    {
        static string Token(string secret, string audience = "hub-api") => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            "hub", audience, [new Claim("UserGroupId", "7"), new Claim("scope", "read:lists")],
            expires: DateTime.UtcNow.AddMinutes(5),
            signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(secret)), SecurityAlgorithms.HmacSha256)));
        var service = Service();

        Assert.Equal(7, service.ValidateAccessToken(Token(Secret)));
        Assert.Equal(["read:lists"], service.GetScopesFromAccessToken(Token(Secret)));
        Assert.Null(service.ValidateAccessToken(Token("another-signing-secret-of-32-bytes!")));
        Assert.Null(service.ValidateAccessToken("not a token"));

        // A token bound to a resource (RFC 8707) is taken for this server's host only.
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext { Request = { Host = new HostString("hub.test") } } };
        var onHost = new OAuthService(Configuration(), NullLogger<OAuthService>.Instance,
            new ServiceCollection().AddSingleton<IHttpContextAccessor>(accessor).BuildServiceProvider());
        Assert.Equal(7, onHost.ValidateAccessToken(Token(Secret, "https://hub.test/mcp")));
        Assert.Null(onHost.ValidateAccessToken(Token(Secret, "https://other.test/mcp")));
    }
}
