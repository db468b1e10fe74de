using System.Net;
using System.Text.Json;

namespace HubServer.Tests;

[Collection(nameof(HubProcesses))]
public sealed class HubServerTests(HubProcesses hub)
{
    private static async Task<JsonElement> ReadAsync(HttpResponseMessage response)
        => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task Start_AnswersHealthSwaggerAndTheLiveUpdatesHub()
    {
        using var client = hub.Client(hub.Hub);

        Assert.Equal("Healthy", await client.GetStringAsync("health"));
        Assert.Contains("/api/external", await client.GetStringAsync("swagger/v1/swagger.json"));
        var negotiate = await hub.Admin.PostAsync("LiveUpdatesHub/negotiate?negotiateVersion=1", null);
        Assert.Contains("connectionToken", await negotiate.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SignIn_MakesOnlyTheFirstAccountAdmin()
    {
        using var user = hub.Client(hub.Hub);
        Assert.Equal(HttpStatusCode.OK, HubProcesses.SignIn(user, hub.UserAccount, HubProcesses.Password).StatusCode);

        var admin = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data");
        var other = (await ReadAsync(await user.PostAsync("api/Security/GetSecurity", null))).GetProperty("data");

        Assert.True(admin.GetProperty("isAdmin").GetBoolean());
        Assert.Contains("Admin", admin.GetProperty("accessRights").EnumerateArray().Select(r => r.GetString()));
        Assert.True(other.GetProperty("isLoggedIn").GetBoolean());
        Assert.False(other.GetProperty("isAdmin").GetBoolean());
    }

    [Fact]
    public async Task SignIn_RefusesAWrongPasswordAndMissingCredentials()
    {
        using var client = hub.Client(hub.Hub);

        var wrong = HubProcesses.SignIn(client, hub.AdminAccount, "not-the-password");
        var missing = HubProcesses.SignIn(client, hub.AdminAccount, "");

        Assert.Equal(419, (int)wrong.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
        Assert.False((await ReadAsync(await client.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("isLoggedIn").GetBoolean());
    }

    [Fact]
    public async Task ExternalToken_RefreshesOnce_AndRefusesAWrongPassword()
    {
        using var client = hub.Client(hub.Hub);

        var token = (await ReadAsync(await client.PostAsync("api/external/Auth/token", HubProcesses.Json(new { userName = hub.AdminAccount, userPassword = HubProcesses.Password })))).GetProperty("data");
        var refresh = HubProcesses.Json(new { refreshToken = token.GetProperty("refreshToken").GetString() });
        var renewed = await client.PostAsync("api/external/Auth/refresh-token", refresh);
        var reused = await client.PostAsync("api/external/Auth/refresh-token", HubProcesses.Json(new { refreshToken = token.GetProperty("refreshToken").GetString() }));
        var wrong = await ReadAsync(await client.PostAsync("api/external/Auth/token", HubProcesses.Json(new { userName = hub.AdminAccount, userPassword = "wrong" })));

        Assert.False(string.IsNullOrEmpty(token.GetProperty("accessToken").GetString()));
        Assert.NotEqual(token.GetProperty("refreshToken").GetString(), (await ReadAsync(renewed)).GetProperty("data").GetProperty("refreshToken").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, reused.StatusCode);
        Assert.Equal(400, wrong.GetProperty("statusCode").GetInt32());
    }

    [Fact]
    public async Task Logging_AnswersTheAdmin_AndRefusesOthers()
    {
        using var anonymous = hub.Client(hub.Hub);
        using var user = hub.Client(hub.Hub);
        HubProcesses.SignIn(user, hub.UserAccount, HubProcesses.Password);
        var request = new { pageNumber = 1, pageSize = 10 };

        var logs = await hub.Admin.PostAsync("api/Logging/GetLogs", HubProcesses.Json(request));

        Assert.Equal(HttpStatusCode.OK, logs.StatusCode);
        Assert.False((await ReadAsync(logs)).GetProperty("hasErrors").GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync("api/Logging/GetLogs", HubProcesses.Json(request))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("api/Logging/GetLogs", HubProcesses.Json(request))).StatusCode);
    }

    [Fact]
    public async Task GroupKey_OpensTheManagerApi_AndAnUnknownKeyIsRefused()
    {
        var key = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupKey").GetString();
        using var client = hub.Client(hub.Hub);
        client.DefaultRequestHeaders.Add("UserGroupKey", key);

        var boxes = await client.GetAsync("api/BoxManager/GetBoxes");
        var info = (await ReadAsync(await client.GetAsync("api/HubConnectionManager/GetHubInfo"))).GetProperty("data");
        client.DefaultRequestHeaders.Remove("UserGroupKey");
        client.DefaultRequestHeaders.Add("UserGroupKey", Guid.NewGuid().ToString());

        Assert.Equal(HttpStatusCode.OK, boxes.StatusCode);
        Assert.Equal(1883, info.GetProperty("mqttServerPort").GetInt32());
        Assert.False(info.GetProperty("serverRunning").GetBoolean());
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/BoxManager/GetBoxes")).StatusCode);
    }

    [Fact]
    public async Task Licence_KeepsItsStateWhenAKeyDoesNotDecode()
    {
        var before = (await ReadAsync(await hub.Admin.PostAsync("api/License/CheckLicense", null))).GetProperty("data");

        var update = await ReadAsync(await hub.Admin.PostAsync("api/License/UpdateLicense", HubProcesses.Json(new { value = "not-a-licence-key" })));
        var after = (await ReadAsync(await hub.Admin.PostAsync("api/License/CheckLicense", null))).GetProperty("data");

        Assert.False(update.GetProperty("data").GetProperty("isValid").GetBoolean());
        Assert.Equal(before.GetProperty("expirationDate").GetString(), after.GetProperty("expirationDate").GetString());
        Assert.Equal(before.GetProperty("isValid").GetBoolean(), after.GetProperty("isValid").GetBoolean());
    }

    [Fact]
    public async Task MqttBroker_WhenSwitchedOn_TakesTheGroupKeyAsPassword()
    {
        var key = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupKey").GetString();
        var database = Path.Combine(Path.GetDirectoryName(hub.DatabaseFile), "mqtt.db");
        using (var source = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={hub.DatabaseFile}"))
        using (var copy = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={database};Pooling=False"))
        {
            source.Open();
            source.BackupDatabase(copy);
        }

        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using (var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={database};Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "UPDATE Settings SET SettingValue = CASE SettingName WHEN 'MQTTServerEnabled' THEN 'Yes' ELSE $port END WHERE SettingName IN ('MQTTServerEnabled', 'MQTTServerPort')";
            command.Parameters.AddWithValue("$port", port.ToString());
            command.ExecuteNonQuery();
        }

        hub.Start("039_ObdenixHUB", "Obdenix.HUB.dll", "/health", database);
        async Task<MQTTnet.MqttClientConnectResultCode?> ConnectAsync(string password)
        {
            using var client = new MQTTnet.MqttClientFactory().CreateMqttClient();
            try
            {
                return (await client.ConnectAsync(new MQTTnet.MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithCredentials("any", password).Build())).ResultCode;
            }
            catch (MQTTnet.Adapter.MqttConnectingFailedException)
            {
                return null;
            }
        }

        Assert.Equal(MQTTnet.MqttClientConnectResultCode.Success, await ConnectAsync(key));
        Assert.NotEqual(MQTTnet.MqttClientConnectResultCode.Success, await ConnectAsync(Guid.NewGuid().ToString()));
    }

    [Fact]
    public async Task Start_WithoutItsDatabase_ServesTheStartupFailure()
    {
        // The start waits for the database six times five seconds before it gives up.
        var address = hub.Start("039_ObdenixHUB", "Obdenix.HUB.dll", "/", "/nonexistent/folder/ObdenixHub.db", HttpStatusCode.ServiceUnavailable);
        using var client = hub.Client(address);

        var page = await client.GetAsync("api/Security/GetSecurity");

        Assert.Equal(HttpStatusCode.ServiceUnavailable, page.StatusCode);
        Assert.Contains("could not start", await page.Content.ReadAsStringAsync());
    }
}
