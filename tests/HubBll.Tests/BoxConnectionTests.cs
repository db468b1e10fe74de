using System.Net;
using System.Net.Sockets;
using System.Text;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Exceptions;
using Obdenix.HUB.BoxConnection.Factories;
using Obdenix.HUB.BoxConnection.Helpers;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Xunit;

namespace HubBll.Tests;

/// <summary>
/// The HUB's box client against a fake box: a listener on 127.0.0.1 at the box's plain HTTP port,
/// answering as the box web server does.
/// </summary>
[Collection("BoxPort")]
public class BoxConnectionTests
{
    private sealed class TokenCache : IBoxesTokenAuthFactory
    {
        public readonly Dictionary<string, BoxUserTokenResponse> Tokens = new();
        public string GetAccessToken(string userName, string password, string address) => Tokens.TryGetValue(address, out var t) ? t.Token : null;
        public void UpdateAccessToken(string userName, string password, string address, BoxUserTokenResponse boxUserToken) => Tokens[address] = boxUserToken;
        public void InvalidateAccessToken(string userName, string password, string address) => Tokens.Remove(address);
    }

    private static ObdenixBoxConnection Connection(TokenCache cache) => new(null, null, cache) { AllowLogError = false };

    private static BoxConnectionInfo Box => new("box", "127.0.0.1", "admin", "secret", false);

    /// <summary>Serves the given requests in order, one answer each, and records them.</summary>
    private static async Task<List<HttpListenerRequest>> ServeAsync(params Action<HttpListenerContext>[] answers)
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:40404/");
        listener.Start();
        var requests = new List<HttpListenerRequest>();
        foreach (var answer in answers)
        {
            var context = await listener.GetContextAsync();
            requests.Add(context.Request);
            answer(context);
            context.Response.Close();
        }
        return requests;
    }

    private static Action<HttpListenerContext> Answer(int status, string body, params (string, string)[] headers) => context =>
    {
        context.Response.StatusCode = status;
        foreach (var (name, value) in headers)
        {
            context.Response.Headers[name] = value;
        }
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.OutputStream.Write(bytes);
    };

    [Fact]
    public async Task Box_info_is_read_with_a_device_user_token_bought_with_the_credentials()
    {
        var cache = new TokenCache();
        var server = ServeAsync(
            Answer(200, "{\"UserAccessToken\":\"tok\",\"ValidUntil\":\"2099-01-01T00:00:00Z\"}"),
            Answer(200, "{\"RuntimeVersion\":\"3.1.0\",\"BoxId\":\"PB1234\"}", ("IsWindowsAdminUser", "True")));

        var info = await Connection(cache).GetBoxInfoAsync(Box);
        var requests = await server;

        Assert.Equal("PB1234", info.Data.BoxId);
        Assert.True(info.Data.IsWindowsAdminUser);
        Assert.Equal("/api/usertoken", requests[0].Url.AbsolutePath);
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")), requests[0].Headers["Authorization"]);
        Assert.Equal("/api/deviceinfo", requests[1].Url.AbsolutePath);
        Assert.Equal("DeviceUserAccessToken tok", requests[1].Headers["Authorization"]);
        Assert.Equal("tok", cache.GetAccessToken("admin", "secret", "http://127.0.0.1:40404"));
    }

    [Fact]
    public async Task Refusals_map_to_their_exceptions_and_drop_the_cached_token()
    {
        var cache = new TokenCache();
        cache.UpdateAccessToken("admin", "secret", "http://127.0.0.1:40404", new BoxUserTokenResponse { Token = "old", Expires = DateTime.MaxValue });
        var server = ServeAsync(
            Answer(401, "Authorization failed", ("TrustedBoxPermissionsNotFoundInHubServer", "True")),
            Answer(401, "Invalid Authorization"),
            Answer(403, "forbidden"));
        var connection = Connection(cache);

        var unauthorized = await Assert.ThrowsAsync<BoxUnauthorizedException>(() => connection.GetBoxUserRoleAsync(Box));
        Assert.True(unauthorized.ShouldDeactivateBox);
        Assert.Empty(cache.Tokens);
        // With the token gone a new one is asked for; the box hands out none, so the credentials
        // go along as Basic authorization.
        await Assert.ThrowsAsync<BoxForbiddenException>(() => connection.GetBoxUsersAsync(Box));
        var requests = await server;
        Assert.Equal("/api/usertoken", requests[1].Url.AbsolutePath);
        Assert.StartsWith("Basic ", requests[2].Headers["Authorization"]);
    }

    [Fact]
    public async Task Box_properties_come_as_a_name_value_list_and_an_unreachable_box_has_no_channel_state()
    {
        var cache = new TokenCache();
        cache.UpdateAccessToken("admin", "secret", "http://127.0.0.1:40404", new BoxUserTokenResponse { Token = "t", Expires = DateTime.MaxValue });
        var server = ServeAsync(Answer(200, "{\"License\":\"abc\",\"BoxID\":\"PB1\"}"));

        var properties = await Connection(cache).GetBoxPropertiesAsync(Box);
        await server;

        Assert.Equal("abc", properties.Data.Single(p => p.Name == "License").Value);
        Assert.False(properties.Data.Single(p => p.Name == "BoxID").Editable);
        Assert.Null(await Connection(cache).GetChannelEncryptionInfoAsync(new BoxConnectionInfo("none", "127.0.0.1", null, null, false)));
    }

    [Fact]
    public async Task A_new_password_goes_in_the_form_body_as_the_hash_the_box_stores()
    {
        var cache = new TokenCache();
        cache.UpdateAccessToken("admin", "secret", "http://127.0.0.1:40404", new BoxUserTokenResponse { Token = "t", Expires = DateTime.MaxValue });
        string body = null;
        var server = ServeAsync(context =>
        {
            body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Answer(200, "")(context);
        });
        var box = Box;
        box.RuntimeVersion = "3.1.0";

        Assert.True((await Connection(cache).SetPasswordAsync(box, "New#Passw0rd12")).Data);
        var request = (await server).Single();

        Assert.Equal("/api/v2/users/changepassword", request.Url.AbsolutePath);
        Assert.Empty(request.Url.Query);
        var form = System.Web.HttpUtility.ParseQueryString(body);
        Assert.Equal("New#Passw0rd12", form["newPassword"]);
        // The box decodes the hash once and stores it as users.json holds it: the base64 SHA-512.
        Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.SHA512.HashData(Encoding.UTF8.GetBytes("New#Passw0rd12"))), Encoding.UTF8.GetString(Convert.FromBase64String(form["passwordHash"])));
    }

    [Theory]
    [InlineData("box-01.plant.local", true, false)]
    [InlineData("192.168.0.10", false, false)]
    [InlineData("fe80::1", false, true)]
    [InlineData("-box", false, false)]
    public void Host_names_and_addresses_are_told_apart(string text, bool hostname, bool ipv6)
    {
        Assert.Equal(hostname, NetworkIdentifierHelper.IsValidHostname(text));
        Assert.Equal(ipv6, NetworkIdentifierHelper.IsIPv6(text));
    }
}
