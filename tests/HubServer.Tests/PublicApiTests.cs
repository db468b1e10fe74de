using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace HubServer.Tests;

[Collection(nameof(HubProcesses))]
public sealed class PublicApiTests(HubProcesses hub)
{
    private Task<string> TokenForAsync(string scopes) => TokenForAsync(hub, scopes);

    /// <summary>A public API token for the admin's group with the scopes given.</summary>
    internal static async Task<string> TokenForAsync(HubProcesses hub, string scopes)
    {
        // An API key of the admin's group, made by the HUB's API key job once the group holds that right.
        var group = JsonDocument.Parse(await (await hub.Admin.PostAsync("api/Security/GetSecurity", null)).Content.ReadAsStringAsync()).RootElement.GetProperty("data").GetProperty("userGroupID").GetInt32();
        await hub.Admin.PostAsync("api/UserManagement/SaveUserGroupAccessRight", HubProcesses.Json(new { userGroupId = group, accessRightId = (int)Obdenix.HUB.Data.Common.Enums.AccessRightEnum.ApiKeys, selected = true }));
        var created = await hub.Admin.PostAsync("api/ApiKeys/Create", HubProcesses.Json(new { expiresInDays = 1, scopes, userGroupId = group }));
        var key = JsonDocument.Parse(await created.Content.ReadAsStringAsync()).RootElement.GetProperty("data").GetProperty("key").GetString();
        using var client = hub.Client(hub.PublicApi);
        client.DefaultRequestHeaders.Add("apiKey", key);
        var body = JsonDocument.Parse(await client.GetStringAsync("v1/auth/token")).RootElement;
        return body.GetProperty("accessToken").GetString();
    }

    [Fact]
    public async Task Start_ServesItsDocsAndOAuthDiscovery()
    {
        using var client = hub.Client(hub.PublicApi);

        Assert.Contains("/v1/lists", await client.GetStringAsync("public-api/docs/v1/docs.json"));
        var discovery = JsonDocument.Parse(await client.GetStringAsync(".well-known/oauth-authorization-server")).RootElement;
        Assert.Equal(hub.PublicApi.ToString().TrimEnd('/'), discovery.GetProperty("issuer").GetString());
        Assert.EndsWith("/oauth/token", discovery.GetProperty("token_endpoint").GetString());
    }

    [Fact]
    public async Task Files_TakeAnUploadOnce_WithinTheTokensScopes()
    {
        using var client = hub.Client(hub.PublicApi);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await TokenForAsync("read:files,write:files"));
        MultipartFormDataContent Upload() => new() { { new StringContent("hello"), "File", "report.txt" }, { new StringContent("/"), "Path" } };

        var created = await client.PostAsync("v1/files", Upload());
        var again = await client.PostAsync("v1/files", Upload());
        var files = JsonDocument.Parse(await client.GetStringAsync("v1/files")).RootElement.GetProperty("data").GetProperty("files");

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
        Assert.Contains(files.EnumerateArray(), f => f.GetProperty("name").GetString() == "report.txt" && f.GetProperty("size").GetInt32() == 5);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("v1/box")).StatusCode);
    }

    [Fact]
    public async Task Mcp_CallsToolsWithinTheTokensScopes()
    {
        using var client = hub.Client(hub.PublicApi);
        client.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        async Task<JsonElement> CallAsync(string tool) => JsonDocument.Parse(await (await client.PostAsync("mcp",
            new StringContent("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"tools/call\",\"params\":{\"name\":\"" + tool + "\",\"arguments\":{\"path\":\"/\"}}}", System.Text.Encoding.UTF8, "application/json")))
            .Content.ReadAsStringAsync()).RootElement.GetProperty("result").GetProperty("content")[0].GetProperty("text");

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsync("mcp", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"))).StatusCode);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await TokenForAsync("read:files"));

        Assert.Contains("\"HasErrors\": false", (await CallAsync("list_files")).GetString());
        Assert.Contains("Missing required scopes: read:box", (await CallAsync("get_boxes")).GetString());
    }

    [Fact]
    public async Task Alerts_AreListedForTheTokensGroup_AndOneWithoutADescriptionIsRefused()
    {
        using var client = hub.Client(hub.PublicApi);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await TokenForAsync("write:alerts,read:alerts"));
        Task<HttpResponseMessage> SendAsync(string description) => client.PostAsync("v1/alerts", HubProcesses.Json(new { sender = "Line 1", description, priority = 2 }));
        var pressureText = "Pressure high " + Guid.NewGuid();
        var doorText = "Door open " + Guid.NewGuid();

        var pressure = await SendAsync(pressureText);
        var door = await SendAsync(doorText);
        var empty = await SendAsync("");
        var listed = await client.GetStringAsync("v1/alerts?pageNumber=0&pageSize=100");

        Assert.Equal(HttpStatusCode.OK, pressure.StatusCode);
        Assert.Equal(HttpStatusCode.OK, door.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Contains(pressureText, listed);
        Assert.Contains(doorText, listed);
    }

    [Fact]
    public async Task Requests_WithoutAValidTokenOrKey_AreRefused()
    {
        using var client = hub.Client(hub.PublicApi);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("v1/files")).StatusCode);

        var token = await TokenForAsync("read:files");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token[..^4] + "AAAA");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("v1/files")).StatusCode);

        client.DefaultRequestHeaders.Authorization = null;
        client.DefaultRequestHeaders.Add("apiKey", "no-such-key");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("v1/auth/token")).StatusCode);
    }
}
