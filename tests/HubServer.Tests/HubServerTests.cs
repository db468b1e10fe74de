using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using MQTTnet;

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
        Assert.False(info.GetProperty("isMQTTRunning").GetBoolean());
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

    /// <summary>A second HUB over a copy of the database with its MQTT broker switched on; its address and broker port.</summary>
    private (Uri Address, int Port) StartWithBroker()
    {
        var database = Path.Combine(Path.GetDirectoryName(hub.DatabaseFile), $"mqtt-{Guid.NewGuid():N}.db");
        using (var source = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={hub.DatabaseFile}"))
        using (var copy = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={database};Pooling=False"))
        {
            source.Open();
            source.BackupDatabase(copy);
        }

        var port = FreePort();
        using (var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={database};Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "UPDATE Settings SET SettingValue = CASE SettingName WHEN 'MQTTServerEnabled' THEN 'Yes' ELSE $port END WHERE SettingName IN ('MQTTServerEnabled', 'MQTTServerPort')";
            command.Parameters.AddWithValue("$port", port.ToString());
            command.ExecuteNonQuery();
        }

        return (hub.Start("039_ObdenixHUB", "Obdenix.HUB.dll", "/health", database), port);
    }

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task MqttBroker_WhenSwitchedOn_TakesTheGroupKeyAsPassword()
    {
        var key = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupKey").GetString();
        var (_, port) = StartWithBroker();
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

    /// <summary>The admin gives its own group the named rights through the access-right job; returns the group.</summary>
    private async Task<int> GrantAsync(params string[] names)
    {
        var data = (await ReadAsync(await hub.Admin.PostAsync("api/UserManagement/GetUserManagementData", null))).GetProperty("data");
        var rights = data.GetProperty("accessRights").EnumerateArray().ToDictionary(r => r.GetProperty("name").GetString(), r => r.GetProperty("id").GetInt32());
        var group = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupID").GetInt32();
        foreach (var name in names)
        {
            // A right the group holds already is refused (400) and stays.
            await hub.Admin.PostAsync("api/UserManagement/SaveUserGroupAccessRight", HubProcesses.Json(new { userGroupId = group, accessRightId = rights[name], selected = true }));
        }

        return group;
    }

    [Fact]
    public async Task ApiKeys_AreMadeForTheGroup_AndAnUnknownScopeIsRefused()
    {
        using var user = hub.Client(hub.Hub);
        HubProcesses.SignIn(user, hub.UserAccount, HubProcesses.Password);
        var group = await GrantAsync("ApiKeys");
        var refused = await user.PostAsync("api/ApiKeys/GetAll", HubProcesses.Json(new { userGroupId = group }));

        async Task<JsonElement> CreateAsync(string scopes)
            => await ReadAsync(await hub.Admin.PostAsync("api/ApiKeys/Create", HubProcesses.Json(new { expiresInDays = 30, scopes, userGroupId = group })));
        var lists = await CreateAsync("read:lists");
        var files = await CreateAsync("read:files,write:files");
        var unknown = await CreateAsync("read:everything");
        var all = (await ReadAsync(await hub.Admin.PostAsync("api/ApiKeys/GetAll", HubProcesses.Json(new { userGroupId = group })))).GetProperty("data");

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.False(lists.GetProperty("hasErrors").GetBoolean());
        Assert.False(files.GetProperty("hasErrors").GetBoolean());
        Assert.True(unknown.GetProperty("hasErrors").GetBoolean());
        var ids = all.EnumerateArray().Select(k => k.GetProperty("apiKeyId").GetInt32()).ToList();
        Assert.Contains(lists.GetProperty("data").GetProperty("apiKeyId").GetInt32(), ids);
        Assert.Contains(files.GetProperty("data").GetProperty("apiKeyId").GetInt32(), ids);
    }

    [Fact]
    public async Task Notifications_KeepEachEmailSettingOfTheGroup_AndAnUnknownOneIsNotDeleted()
    {
        var refused = await hub.Admin.PostAsync("api/Notification/AddEmailNotificationSetting", HubProcesses.Json(new { emailAddress = "ops@example.com", isEnabled = true }));
        await GrantAsync("AllowNotAssignedUserAccessNotifications");

        foreach (var address in new[] { "ops@example.com", "night@example.com" })
        {
            Assert.False((await ReadAsync(await hub.Admin.PostAsync("api/Notification/AddEmailNotificationSetting", HubProcesses.Json(new { emailAddress = address, isEnabled = true })))).GetProperty("hasErrors").GetBoolean());
        }

        var unknown = await hub.Admin.PostAsync("api/Notification/DeleteEmailNotificationSetting", HubProcesses.Json(new { emailNotificationSettingId = 999999 }));
        var page = (await ReadAsync(await hub.Admin.PostAsync("api/Notification/GetNotificationPageData", HubProcesses.Json(new { pageIndex = 0, pageSize = 10 })))).GetProperty("data").GetProperty("emailNotificationSettings").ToString();

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.NotEqual(HttpStatusCode.OK, unknown.StatusCode);
        Assert.Contains("ops@example.com", page);
        Assert.Contains("night@example.com", page);
    }

    [Fact]
    public async Task AccessRights_ShipWithTheSchema_AndTheAdminGrantsThemToGroups()
    {
        var data = (await ReadAsync(await hub.Admin.PostAsync("api/UserManagement/GetUserManagementData", null))).GetProperty("data");
        var rights = data.GetProperty("accessRights").EnumerateArray().ToDictionary(r => r.GetProperty("name").GetString(), r => r.GetProperty("id").GetInt32());
        var adminGroup = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupID").GetInt32();
        using var user = hub.Client(hub.Hub);
        HubProcesses.SignIn(user, hub.UserAccount, HubProcesses.Password);

        var refusedBefore = await hub.Admin.PostAsync("api/SharedConnection/SaveSharedConnection", HubProcesses.Json(new { name = "" }));
        var grants = new[] { "Connections", "Lists" }.Select(name => hub.Admin.PostAsync("api/UserManagement/SaveUserGroupAccessRight", HubProcesses.Json(new { userGroupId = adminGroup, accessRightId = rights[name], selected = true })).Result).ToList();
        var adminRight = await hub.Admin.PostAsync("api/UserManagement/SaveUserGroupAccessRight", HubProcesses.Json(new { userGroupId = adminGroup, accessRightId = 1, selected = false }));

        Assert.Equal((int)Obdenix.HUB.Data.Common.Enums.AccessRightEnum.Settings, rights["Settings"]);
        Assert.Equal(HttpStatusCode.Forbidden, refusedBefore.StatusCode);
        Assert.All(grants, g => Assert.Equal(HttpStatusCode.OK, g.StatusCode));
        Assert.True((await ReadAsync(await hub.Admin.PostAsync("api/SharedConnection/SaveSharedConnection", HubProcesses.Json(new { name = "" })))).GetProperty("hasErrors").GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, adminRight.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("api/UserManagement/GetUserManagementData", null)).StatusCode);
    }

    [Fact]
    public async Task Settings_SavesEachValue_AndRefusesAnExternalUrlThatDoesNotParse()
    {
        async Task<JsonElement> SaveAsync(string name, string value)
            => await ReadAsync(await hub.Admin.PostAsync("api/Settings/Save", HubProcesses.Json(new { originalName = name, name, value })));

        var url = await SaveAsync("ExternalHubUrl", "http://127.0.0.1:20588");
        var smtp = await SaveAsync("SMTPServer", "127.0.0.1");
        var wrong = await SaveAsync("ExternalHubUrl", "not a url");
        var list = await (await hub.Admin.PostAsync("api/Settings/List", null)).Content.ReadAsStringAsync();

        Assert.False(url.GetProperty("hasErrors").GetBoolean());
        Assert.False(smtp.GetProperty("hasErrors").GetBoolean());
        Assert.True(wrong.GetProperty("hasErrors").GetBoolean());
        Assert.Contains("http://127.0.0.1:20588", list);
        Assert.Contains("127.0.0.1", list);
        Assert.DoesNotContain("BoxUpdatePackageFolder", list);
    }

    [Fact]
    public async Task Boxes_AreAddedThroughTheBoxesWebServer_AndAnInvalidAddressIsRefused()
    {
        var refused = await hub.Admin.PostAsync("api/Box/Add", HubProcesses.Json(new { hostnameOrIPAddress = "127.0.0.1", username = "ObdenixAdmin", password = "Admin#Passw0rd12" }));
        await GrantAsync("Read", "Create");
        hub.StartBox("127.0.0.1");

        async Task<JsonElement> AddAsync(string address)
            => await ReadAsync(await hub.Admin.PostAsync("api/Box/Add", HubProcesses.Json(new { hostnameOrIPAddress = address, username = "ObdenixAdmin", password = "Admin#Passw0rd12" })));
        var box = await AddAsync("127.0.0.1");
        var invalid = await AddAsync("not a host!");

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.False(box.GetProperty("hasErrors").GetBoolean(), box.ToString());
        Assert.True(invalid.GetProperty("hasErrors").GetBoolean());

        // The list answers for the admin's group with the added box, and details of a box the HUB does not hold
        // are refused.
        var list = await ReadAsync(await hub.Admin.PostAsync("api/Box/List", null));
        var details = await ReadAsync(await hub.Admin.PostAsync("api/Box/GetDetails", HubProcesses.Json(new { boxID = 999999 })));
        Assert.False(list.GetProperty("hasErrors").GetBoolean(), list.ToString());
        Assert.Contains(list.GetProperty("data").GetProperty("groups").EnumerateArray().SelectMany(g => g.GetProperty("items").EnumerateArray()),
            item => item.GetProperty("boxID").GetInt32() == box.GetProperty("data").GetProperty("boxDbId").GetInt32());
        Assert.True(details.GetProperty("hasErrors").GetBoolean(), details.ToString());

        // The certificate and the logs of a box the HUB does not hold are answered as errors, not as a text file.
        await GrantAsync("WebModuleBoxes");
        var certificate = await hub.Admin.PostAsync("api/Box/DownloadBoxCertificate", HubProcesses.Json(new { boxID = 999999 }));
        var logs = await hub.Admin.PostAsync("api/Box/ExportBoxLogs", HubProcesses.Json(new { boxID = 999999, exportAll = true }));
        Assert.Equal(HttpStatusCode.InternalServerError, certificate.StatusCode);
        Assert.True((await ReadAsync(certificate)).GetProperty("hasErrors").GetBoolean());
        Assert.Equal(HttpStatusCode.InternalServerError, logs.StatusCode);
        Assert.True((await ReadAsync(logs)).GetProperty("hasErrors").GetBoolean());

        // The group's manager API lists the box with the runtime version its web runtime (015) reports.
        using var manager = hub.Client(hub.Hub);
        manager.DefaultRequestHeaders.Add("UserGroupKey", (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupKey").GetString());
        Assert.Contains((await ReadAsync(await manager.GetAsync("api/BoxManager/GetBoxes"))).GetProperty("data").EnumerateArray(),
            item => item.GetProperty("boxDbId").GetInt32() == box.GetProperty("data").GetProperty("boxDbId").GetInt32() && !string.IsNullOrEmpty(item.GetProperty("runtimeVersion").GetString()));
    }

    [Fact]
    public async Task HubFlows_AreUploadedStartedAndReportTheirStepStates_FillTheirOutputList_AndAnUnknownFlowIsRefused()
    {
        var key = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupKey").GetString();
        await GrantAsync("ManageHubFlows", "FlowUse");
        using var designer = hub.Client(hub.Hub);
        designer.DefaultRequestHeaders.Add("UserGroupKey", key);
        var applicationId = "flows" + Guid.NewGuid().ToString("N")[..8];

        // The HUB's own trial licence (made at its first check, with ten flows) lets the Designer's upload in.
        // The CSV list that the output-list flow writes reads a file on this machine.
        var readings = Path.GetTempFileName();
        await File.WriteAllTextAsync(readings, "Sensor;Value\nT1;21.5\nT2;19\n");
        using var package = new MemoryStream();
        package.Write(HubRuntime.Tests.FlowPackage.Build(applicationId));
        using (var archive = new System.IO.Compression.ZipArchive(package, System.IO.Compression.ZipArchiveMode.Update, leaveOpen: true))
        {
            var entry = archive.GetEntry("Obdenix.xml");
            System.Xml.Linq.XDocument xml;
            using (var read = entry.Open())
            {
                xml = System.Xml.Linq.XDocument.Load(read);
            }

            xml.Descendants().Single(e => e.Name.LocalName == "CsvList").SetAttributeValue("Source", readings);
            entry.Delete();
            using var writer = new StreamWriter(archive.CreateEntry("Obdenix.xml").Open());
            writer.Write(xml.ToString());
        }

        // The runtime service reads the HUB's connection string from the HUB's appsettings.json (RuntimeService/../).
        var settingsFile = Path.Combine(AppContext.BaseDirectory, "../../../../../039_ObdenixHUB/bin", new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent!.Name, "net10.0/appsettings.json");
        var settings = await File.ReadAllTextAsync(settingsFile);
        var ours = System.Text.Json.Nodes.JsonNode.Parse(settings)!;
        ours["ConnectionStrings"]!["ObdenixConnection"] = $"Data Source={hub.DatabaseFile}";
        await File.WriteAllTextAsync(settingsFile, ours.ToJsonString());
        JsonElement upload;
        try
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(package.ToArray()), "Obdenix.pbfx", "Obdenix.pbfx" } };
            upload = await ReadAsync(await designer.PostAsync("api/FlowManager/UploadFlow", form));
            await Task.Delay(5000);
        }
        finally
        {
            await File.WriteAllTextAsync(settingsFile, settings);
        }

        Assert.False(upload.GetProperty("hasErrors").GetBoolean(), upload.ToString());
        var project = (await ReadAsync(await hub.Admin.PostAsync("api/Flow/GetFlowProjects", null))).GetProperty("data").EnumerateArray().Single(p => p.GetProperty("applicationId").GetString() == applicationId);
        var flowId = project.GetProperty("child").EnumerateArray().Single(f => f.GetProperty("name").GetString() == "Work flow").GetProperty("hubFlowId").GetInt32();

        // The runtime service (030, from RuntimeService/ beside the HUB) loads the project in the background.
        JsonElement started = default, details = default;
        for (var attempt = 0; attempt < 30; attempt++)
        {
            started = await ReadAsync(await hub.Admin.PostAsync("api/Flow/StartFlowManually", HubProcesses.Json(new { hubFlowId = flowId })));
            await Task.Delay(500);
            details = (await ReadAsync(await hub.Admin.PostAsync("api/Flow/GetFlowDetails", HubProcesses.Json(new { hubFlowId = flowId })))).GetProperty("data");
            if (details.GetProperty("steps").EnumerateArray().Any(s => s.GetProperty("data").GetString() == "work" && s.GetProperty("state").GetInt32() == 1))
            {
                break;
            }
        }

        var unknown = await ReadAsync(await hub.Admin.PostAsync("api/Flow/StartFlowManually", HubProcesses.Json(new { hubFlowId = 999999 })));
        // A trigger function the project does not hold is refused by the runtime service.
        var unknownTrigger = await ReadAsync(await hub.Admin.PostAsync("api/Flow/StartFlowManually", HubProcesses.Json(new { hubFlowId = flowId, triggerFunctionName = "missing" })));
        // The public API starts flows through the HUB's named pipe.
        using var publicApi = hub.Client(hub.PublicApi);
        publicApi.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await PublicApiTests.TokenForAsync(hub, "write:hubflows"));
        var startedByApi = await publicApi.PostAsync($"v1/hubflows/startflow?hubFlowId={flowId}", HubProcesses.Json(new { }));
        var unknownByApi = await publicApi.PostAsync("v1/hubflows/startflow?hubFlowId=999999", HubProcesses.Json(new { }));
        var unknownTriggerByApi = await publicApi.PostAsync($"v1/hubflows/startflow?hubFlowId={flowId}&triggerFunctionName=missing", HubProcesses.Json(new { }));

        // The upload made the output flow's list; the flow, started by hand, writes the CSV list's rows to it.
        var outputFlowId = project.GetProperty("child").EnumerateArray().Single(f => f.GetProperty("name").GetString() == "Output flow").GetProperty("hubFlowId").GetInt32();
        var outputList = (await ReadAsync(await hub.Admin.PostAsync("api/Flow/GetFlowLists", null))).GetProperty("data").EnumerateArray().Single(p => p.GetProperty("applicationId").GetString() == applicationId)
            .GetProperty("child").EnumerateArray().Single(f => f.GetProperty("hubFlowId").GetInt32() == outputFlowId).GetProperty("child")[0];
        var listId = outputList.GetProperty("hubFlowOutputListId").GetInt32();
        await hub.Admin.PostAsync("api/Flow/StartFlowManually", HubProcesses.Json(new { hubFlowId = outputFlowId }));
        List<List<string>> rows = [];
        for (var attempt = 0; attempt < 30 && rows.Count == 0; attempt++)
        {
            await Task.Delay(500);
            rows = (await ReadAsync(await hub.Admin.PostAsync("api/Flow/GetFlowListData", HubProcesses.Json(new { sharedVariableListID = listId, pageIndex = 0, pageSize = 10 })))).GetProperty("data").GetProperty("rows").EnumerateArray()
                .Select(r => r.GetProperty("items").EnumerateArray().Skip(1).Select(i => i.GetProperty("value").ToString()).ToList()).ToList();
        }

        publicApi.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await PublicApiTests.TokenForAsync(hub, "read:hubflows"));
        var byApi = await publicApi.GetStringAsync($"v1/hubflows/list?listId={listId}");
        File.Delete(readings);

        Assert.False(started.GetProperty("hasErrors").GetBoolean(), started.ToString());
        Assert.Equal(HttpStatusCode.OK, startedByApi.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, unknownByApi.StatusCode);
        Assert.Contains(details.GetProperty("steps").EnumerateArray(), s => s.GetProperty("data").GetString() == "work" && s.GetProperty("state").GetInt32() == 1);
        Assert.Equal(400, unknown.GetProperty("statusCode").GetInt32());
        Assert.Equal((400, "Function 'missing' not found."), (unknownTrigger.GetProperty("statusCode").GetInt32(), unknownTrigger.GetProperty("errors")[0].GetString()));
        Assert.Equal(HttpStatusCode.BadRequest, unknownTriggerByApi.StatusCode);
        Assert.Equal("Readings", outputList.GetProperty("name").GetString());
        Assert.Equal([["T1", "21.5"], ["T2", "19"]], rows);
        Assert.Contains("\"value\":\"T2\"", byApi);
    }

    [Fact]
    public async Task FileManagement_CreatesFolders_AndRefusesASecondFolderOfTheSameName()
    {
        async Task<JsonElement> CreateAsync(string name)
            => await ReadAsync(await hub.Admin.PostAsync("api/FileManagement/CreateDirectory", HubProcesses.Json(new { location = "/", directoryName = name })));
        using var user = hub.Client(hub.Hub);
        HubProcesses.SignIn(user, hub.UserAccount, HubProcesses.Password);

        var reports = await CreateAsync("reports");
        var exports = await CreateAsync("exports");
        var again = await CreateAsync("reports");
        var list = await (await hub.Admin.PostAsync("api/FileManagement/List", HubProcesses.Json(new { location = "/" }))).Content.ReadAsStringAsync();

        Assert.False(reports.GetProperty("hasErrors").GetBoolean(), reports.ToString());
        Assert.False(exports.GetProperty("hasErrors").GetBoolean());
        Assert.True(again.GetProperty("hasErrors").GetBoolean());
        Assert.Contains("reports", list);
        Assert.Contains("exports", list);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("api/FileManagement/List", HubProcesses.Json(new { location = "/" }))).StatusCode);
    }

    [Fact]
    public async Task FileManagement_AGroupThatOnlyReadsAFolder_WritesNothingIntoIt_AndReachesNoVersionOfAnotherFile()
    {
        var suffix = Guid.NewGuid().ToString("N")[..8];
        async Task<JsonElement> DataAsync()
            => (await ReadAsync(await hub.Admin.PostAsync("api/UserManagement/GetUserManagementData", null))).GetProperty("data");
        async Task<long> HeadIdAsync(HttpClient client, string location, string name)
            => (await ReadAsync(await client.PostAsync("api/FileManagement/List", HubProcesses.Json(new { location })))).GetProperty("data").GetProperty("files").EnumerateArray().Single(f => f.GetProperty("name").GetString() == name).GetProperty("headId").GetInt64();
        MultipartFormDataContent Upload(string name, string text) => new() { { new StringContent(text), "file", name }, { new StringContent("/"), "path" } };
        using var user = hub.Client(hub.Hub);
        HubProcesses.SignIn(user, hub.UserAccount, HubProcesses.Password);
        await hub.Admin.PostAsync("api/UserManagement/SaveUserGroup", HubProcesses.Json(new { name = $"Readers{suffix}", key = Guid.NewGuid().ToString() }));
        var data = await DataAsync();
        var group = data.GetProperty("userGroups").EnumerateArray().Single(g => g.GetProperty("name").GetString() == $"Readers{suffix}").GetProperty("userGroupID").GetInt32();
        var userId = data.GetProperty("ungroupedUsers").EnumerateArray().Single(u => u.GetProperty("userName").GetString() == hub.UserAccount).GetProperty("userID").GetInt32();
        var upload = data.GetProperty("accessRights").EnumerateArray().Single(r => r.GetProperty("name").GetString() == "PbtUploadPublish").GetProperty("id").GetInt32();
        await hub.Admin.PostAsync("api/UserManagement/SaveUserGroupAccessRight", HubProcesses.Json(new { userGroupId = group, accessRightId = upload, selected = true }));
        await hub.Admin.PostAsync("api/UserManagement/ChangeUserGroup", HubProcesses.Json(new { userID = userId, userGroupID = group }));
        try
        {
            // The admin's folder, which the group may only read, and the admin's own file.
            await hub.Admin.PostAsync("api/FileManagement/CreateDirectory", HubProcesses.Json(new { location = "/", directoryName = $"shared{suffix}" }));
            await hub.Admin.PostAsync("api/FileManagement/Upload", Upload($"plan{suffix}.txt", "the admin's plan"));
            var shared = await HeadIdAsync(hub.Admin, "/", $"shared{suffix}");
            await hub.Admin.PostAsync("api/FileManagement/UpdateAccessRights", HubProcesses.Json(new { fileId = shared, accessRights = new[] { new { userGroupId = group, accessRights = 0 } } }));
            var plan = await HeadIdAsync(hub.Admin, "/", $"plan{suffix}.txt");
            var planVersion = (await ReadAsync(await hub.Admin.PostAsync("api/FileManagement/GetFileVersions", HubProcesses.Json(new { fileId = plan })))).GetProperty("data").GetProperty("versions")[0].GetProperty("id").GetInt64();
            // The user's own file and folder at the root.
            await user.PostAsync("api/FileManagement/Upload", Upload($"notes{suffix}.txt", "the user's notes"));
            await user.PostAsync("api/FileManagement/CreateDirectory", HubProcesses.Json(new { location = "/", directoryName = $"own{suffix}" }));
            var notes = await HeadIdAsync(user, "/", $"notes{suffix}.txt");

            var read = await user.PostAsync("api/FileManagement/List", HubProcesses.Json(new { location = $"/shared{suffix}/" }));
            var created = await user.PostAsync("api/FileManagement/CreateDirectory", HubProcesses.Json(new { location = $"/shared{suffix}/", directoryName = "drafts" }));
            var copied = await user.PostAsync("api/FileManagement/Copy", HubProcesses.Json(new { fileIds = new[] { notes }, destination = $"/shared{suffix}/", fullPaths = new[] { $"/notes{suffix}.txt" }, overwrite = false }));
            var moved = await user.PostAsync("api/FileManagement/Move", HubProcesses.Json(new { fileIds = new[] { notes }, destination = $"/shared{suffix}/", fullPaths = Array.Empty<string>(), overwrite = false }));
            var version = await user.PostAsync("api/FileManagement/DownloadFileVersion", HubProcesses.Json(new { fileId = notes, versionId = planVersion }));
            var movedToOwn = await user.PostAsync("api/FileManagement/Move", HubProcesses.Json(new { fileIds = new[] { notes }, destination = $"/own{suffix}/", fullPaths = Array.Empty<string>(), overwrite = false }));

            Assert.Equal(HttpStatusCode.OK, read.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, created.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, copied.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, moved.StatusCode);
            Assert.DoesNotContain("the admin's plan", await version.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.OK, movedToOwn.StatusCode);
        }
        finally
        {
            // The user leaves the group again, as the other jobs take it: in no group.
            hub.Execute("DELETE FROM UserGroupUsers WHERE UserID = $user", ("$user", userId));
        }
    }

    [Fact]
    public async Task SharedConnections_AreSavedWithTheirTypes_AndReachTheDesignerByGroupKey_AndOneWithoutATypeIsRefused()
    {
        var key = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupKey").GetString();
        await GrantAsync("Connections");
        var types = (await ReadAsync(await hub.Admin.PostAsync("api/SharedConnection/GetSharedConnectionTypes", null))).GetProperty("data").EnumerateArray()
            .ToDictionary(t => t.GetProperty("typeName").GetString(), t => t.GetProperty("sharedConnectionTypeID").GetInt32());
        async Task<JsonElement> SaveAsync(string name, int? type, string properties)
            => await ReadAsync(await hub.Admin.PostAsync("api/SharedConnection/SaveSharedConnection", HubProcesses.Json(new { name, sharedConnectionTypeID = type, propertiesJSON = properties })));

        await SaveAsync("Mailbox", types["Mail"], "{\"Server\":\"imap.local\"}");
        await SaveAsync("Intranet", types["UrlResource"], "{\"Url\":\"http://intranet.local\"}");
        var untyped = await SaveAsync("Untyped", null, "{}");
        using var designer = hub.Client(hub.Hub);
        designer.DefaultRequestHeaders.Add("UserGroupKey", key);
        var connections = (await ReadAsync(await designer.GetAsync("api/ConnectionManager/GetConnections"))).GetProperty("data").EnumerateArray().ToList();

        Assert.Equal(7, types.Count);
        var mailbox = Assert.Single(connections, c => c.GetProperty("name").GetString() == "Mailbox");
        Assert.Equal(types["Mail"], mailbox.GetProperty("sharedConnectionTypeID").GetInt32());
        Assert.Equal("{\"Server\":\"imap.local\"}", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(mailbox.GetProperty("propertiesJSONBase64").GetString())));
        Assert.Contains(connections, c => c.GetProperty("name").GetString() == "Intranet" && c.GetProperty("sharedConnectionTypeName").GetString() == "UrlResource");
        Assert.True(untyped.GetProperty("hasErrors").GetBoolean());
        Assert.DoesNotContain(connections, c => c.GetProperty("name").GetString() == "Untyped");
    }

    [Fact]
    public async Task UserGroups_AreSavedEachUnderItsName_AndADuplicateNameIsRefused()
    {
        async Task<JsonElement> SaveAsync(string name)
            => await ReadAsync(await hub.Admin.PostAsync("api/UserManagement/SaveUserGroup", HubProcesses.Json(new { name, key = Guid.NewGuid().ToString() })));

        var operators = await SaveAsync("Operators");
        var viewers = await SaveAsync("Viewers");
        var duplicate = await SaveAsync("operators");
        var groups = (await ReadAsync(await hub.Admin.PostAsync("api/UserManagement/GetUserManagementData", null))).GetProperty("data").GetProperty("userGroups").ToString();

        Assert.False(operators.GetProperty("hasErrors").GetBoolean(), operators.ToString());
        Assert.False(viewers.GetProperty("hasErrors").GetBoolean());
        Assert.Contains("There is already a user group with name: Operators", duplicate.GetProperty("errors")[0].GetString());
        Assert.Contains("\"Operators\"", groups);
        Assert.Contains("\"Viewers\"", groups);
    }
    [Fact]
    public async Task SharedVariableLists_KeepTheirFoldersPerGroup_AndAnInvalidInstructionSetIsRefused()
    {
        var key = (await ReadAsync(await hub.Admin.PostAsync("api/Security/GetSecurity", null))).GetProperty("data").GetProperty("userGroupKey").GetString();
        var group = await GrantAsync("Lists");
        async Task<JsonElement> FolderAsync(string name)
            => await ReadAsync(await hub.Admin.PostAsync("api/SharedVariableList/CreateListGroup", HubProcesses.Json(new { userGroupId = group, name })));

        var plant = await FolderAsync(" Plant A ");
        var lab = await FolderAsync("Lab");
        var duplicate = await FolderAsync("plant a");
        var folders = (await ReadAsync(await hub.Admin.PostAsync("api/SharedVariableList/GetVariableLists", HubProcesses.Json(new { userGroupId = group })))).GetProperty("data").GetProperty("listGroups");
        // The list manager API (Designer, runtimes) checks an instruction set before it writes: an append names no row.
        using var manager = hub.Client(hub.Hub);
        manager.DefaultRequestHeaders.Add("UserGroupKey", key);
        var append = await ReadAsync(await manager.PostAsync("api/VariableListManager/SaveVariableListData", HubProcesses.Json(new { ListInstructions = new[] { new { DataSourceName = "Orders", OpCode = 0, LineNumber = 5 } } })));

        Assert.Equal("Plant A", plant.GetProperty("data").GetProperty("name").GetString());
        Assert.False(lab.GetProperty("hasErrors").GetBoolean());
        Assert.Contains("already exists", duplicate.GetProperty("errors")[0].GetString());
        Assert.Equal(["Lab", "Plant A"], folders.EnumerateArray().Select(f => f.GetProperty("name").GetString()));
        Assert.Equal("Invalid line number for append instruction.", append.GetProperty("errors")[0].GetString());
    }

    [Fact]
    public async Task ListManager_CreatesFillsEditsReadsSavesAndDeletesAHeldList()
    {
        var group = await GrantAsync("Lists");
        async Task<JsonElement> PostAsync(string path, object body) => await ReadAsync(await hub.Admin.PostAsync(path, HubProcesses.Json(body)));
        async Task<List<List<string>>> PageAsync(int pageSize)
            => (await PostAsync("api/SharedVariableList/GetVariableListData", new { sharedVariableListID = await ListIdAsync(), pageIndex = 0, pageSize })).GetProperty("data").GetProperty("rows").EnumerateArray()
                .Select(r => r.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("value").ToString()).ToList()).ToList();
        async Task<int> ListIdAsync() => (await PostAsync("api/SharedVariableList/GetVariableLists", new { userGroupId = group })).GetProperty("data").GetProperty("variableLists").EnumerateArray()
            .Single(l => l.GetProperty("name").GetString() == "Presses").GetProperty("sharedVariableListID").GetInt32();

        var created = await PostAsync("api/SharedVariableList/SaveVariableListProperties", new { name = "Presses", description = "", userGroupId = group, columns = new[] { new { name = "Name", type = "String" }, new { name = "Speed", type = "Number" } } });
        var listId = await ListIdAsync();
        // The list page sends its rows with their ID; a new row carries one below 1.
        var filled = await PostAsync("api/SharedVariableList/SaveVariableListData", new { sharedVariableListID = listId, jsonData = "[{\"ID\":-1,\"Name\":\"Press\",\"Speed\":12.5},{\"ID\":-2,\"Name\":\"Lathe\",\"Speed\":3}]", deletedRowIDs = Array.Empty<int>() });
        var ids = (await PageAsync(10)).Select(r => int.Parse(r[0])).ToList();
        var speed = await PostAsync("api/SharedVariableList/UpdateVariableListCell", new { sharedVariableListID = listId, rowId = ids[1], column = "Speed", jsonValue = "44.5" });
        var name = await PostAsync("api/SharedVariableList/UpdateVariableListCell", new { sharedVariableListID = listId, rowId = ids[0], column = "Name", jsonValue = "\"Mill\"" });
        var unsorted = await PageAsync(10);
        await hub.Admin.PostAsync("api/SharedVariableList/UpdateSorting", HubProcesses.Json(new { sharedVariableListId = listId, columnParams = new[] { new { sharedVariableListId = listId, sortColumn = "Speed", sortAscending = false, sortOrder = 0 } } }));
        var sorted = await PageAsync(1);
        var saved = await PostAsync("api/SharedVariableList/SaveVariableListData", new { sharedVariableListID = listId, jsonData = $"[{{\"ID\":{ids[0]},\"Speed\":7}}]", deletedRowIDs = new[] { ids[1] } });
        var afterSave = await PageAsync(10);
        using var publicApi = hub.Client(hub.PublicApi);
        publicApi.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await PublicApiTests.TokenForAsync(hub, "read:lists"));
        var listed = await publicApi.GetStringAsync("v1/lists");
        var deleted = await PostAsync("api/SharedVariableList/DeleteVariableList", new { lists = new[] { new { sharedVariableListID = listId } } });
        var remaining = (await PostAsync("api/SharedVariableList/GetVariableLists", new { userGroupId = group })).GetProperty("data").GetProperty("variableLists").ToString();

        Assert.True(created.GetProperty("data").GetBoolean(), created.ToString());
        Assert.False(filled.GetProperty("hasErrors").GetBoolean(), filled.ToString());
        Assert.False(speed.GetProperty("hasErrors").GetBoolean(), speed.ToString());
        Assert.False(name.GetProperty("hasErrors").GetBoolean(), name.ToString());
        Assert.Equal([[$"{ids[0]}", "Mill", "12.5"], [$"{ids[1]}", "Lathe", "44.5"]], unsorted);
        Assert.Equal([[$"{ids[1]}", "Lathe", "44.5"]], sorted);
        Assert.False(saved.GetProperty("hasErrors").GetBoolean(), saved.ToString());
        Assert.Equal([[$"{ids[0]}", "Mill", "7"]], afterSave);
        Assert.Contains("\"Presses\"", listed);
        Assert.True(deleted.GetProperty("data")[0].GetProperty("success").GetBoolean(), deleted.ToString());
        Assert.DoesNotContain("\"Presses\"", remaining);
    }

    [Fact]
    public async Task Users_AUserInNoGroupIsDeleted()
    {
        using (var user = hub.Client(hub.Hub))
        {
            HubProcesses.SignIn(user, hub.UserAccount, HubProcesses.Password);
        }

        async Task<long> CountAsync()
        {
            using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={hub.DatabaseFile}");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM Users WHERE UserName = $name";
            command.Parameters.AddWithValue("$name", hub.UserAccount);
            return (long)command.ExecuteScalar();
        }

        var data = (await ReadAsync(await hub.Admin.PostAsync("api/UserManagement/GetUserManagementData", null))).GetProperty("data");
        var userId = data.GetProperty("ungroupedUsers").EnumerateArray().Single(u => u.GetProperty("userName").GetString() == hub.UserAccount).GetProperty("userID").GetInt32();
        var before = await CountAsync();

        var deleted = await ReadAsync(await hub.Admin.PostAsync("api/UserManagement/DeleteUser", HubProcesses.Json(new { userID = userId })));

        Assert.Equal(1, before);
        Assert.False(deleted.GetProperty("hasErrors").GetBoolean(), deleted.ToString());
        Assert.Equal(0, await CountAsync());
    }

    [Fact]
    public async Task BackgroundOperations_TellTheirUserHowAQueuedImportEnded()
    {
        await GrantAsync("Lists");
        await using var live = new HubConnectionBuilder()
            .WithUrl(new Uri(hub.Hub, "LiveUpdatesHub"), options => options.Cookies = hub.AdminCookies).Build();
        var completed = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        live.On<string>("OperationCompleted", json => completed.TrySetResult(JsonDocument.Parse(json).RootElement));
        await live.StartAsync();

        // A file of a type the import does not read: queued, then reported failed.
        var file = new ByteArrayContent("{}"u8.ToArray()) { Headers = { ContentType = new("application/json") } };
        var form = new MultipartFormDataContent { { file, "file", "parts.json" }, { new StringContent("Parts"), "name" }, { new StringContent(";"), "delimiter" }, { new StringContent("create"), "mode" } };
        var queued = await hub.Admin.PostAsync("api/SharedVariableList/ImportSharedVariableListData", form);
        var operation = (await ReadAsync(queued)).GetProperty("data").GetProperty("operationId").GetString();
        var done = await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(HttpStatusCode.Accepted, queued.StatusCode);
        Assert.Equal(operation, done.GetProperty("operationId").GetString());
        Assert.Equal("ListImport", done.GetProperty("operationType").GetString());
        Assert.Equal("Failed", done.GetProperty("status").GetString());
        Assert.StartsWith("Filetype not supported", done.GetProperty("error").GetString());
        Assert.Empty((await ReadAsync(await hub.Admin.GetAsync("api/BackgroundOperations/Mine"))).EnumerateArray());
    }

    [Fact]
    public async Task MqttVariables_StoreWhatIsPublished_AndTheDataExchangeHandsItOn()
    {
        var group = await GrantAsync("AllowNotAssignedUserAccessProcesses", "Lists");
        // The data exchange's broker: a peer on this machine that keeps what it is sent.
        var exchangePort = FreePort();
        var sent = new TaskCompletionSource<MqttApplicationMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        var cellSent = new TaskCompletionSource<MqttApplicationMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var peer = new MQTTnet.Server.MqttServerFactory().CreateMqttServer(new MQTTnet.Server.MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(exchangePort).Build());
        peer.InterceptingPublishAsync += e =>
        {
            if (e.ApplicationMessage.Topic == "site/speed")
            {
                sent.TrySetResult(e.ApplicationMessage);
            }

            if (e.ApplicationMessage.Topic == "site/belts")
            {
                cellSent.TrySetResult(e.ApplicationMessage);
            }

            return Task.CompletedTask;
        };
        await peer.StartAsync();
        var (address, _) = StartWithBroker();
        using var admin = hub.Client(address, hub.AdminCookies);
        async Task<JsonElement> PostAsync(string path, object body) => await ReadAsync(await admin.PostAsync(path, HubProcesses.Json(body)));
        async Task<JsonElement> SpeedAsync() => (await PostAsync("api/MqttVariables/GetMqttVariables", null)).GetProperty("data").GetProperty("mqttVariables").EnumerateArray().Single(v => v.GetProperty("topic").GetString() == "line/speed");

        var noBroker = await PostAsync("api/MqttDataExchange/SaveConfig", new { enabled = true, brokerUrl = "127.0.0.1", port = FreePort(), baseTopic = "site", authType = "None" });
        var exchange = await PostAsync("api/MqttDataExchange/SaveConfig", new { enabled = true, brokerUrl = "127.0.0.1", port = exchangePort, baseTopic = "site", authType = "None" });
        var speed = await PostAsync("api/MqttVariables/AddMqttVariable", new { topic = "line/speed", dataType = "number", initialValue = "fast", mqttDataExchangeConfig = new { enabled = true, topic = "speed" } });
        var state = await PostAsync("api/MqttVariables/AddMqttVariable", new { topic = "line/state", dataType = "string", initialValue = "running" });
        var duplicate = await PostAsync("api/MqttVariables/AddMqttVariable", new { topic = "line/speed", dataType = "number", initialValue = "1" });
        var before = await SpeedAsync();
        var update = await PostAsync("api/MqttVariables/UpdateMqttVariable", new { mqttVariableId = before.GetProperty("mqttVariableId").GetInt32(), value = "42" });
        var handedOn = await sent.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // A cell edit of a list with a data exchange topic is handed on with the id of its row.
        await PostAsync("api/SharedVariableList/SaveVariableListProperties", new { name = "Belts", description = "", userGroupId = group, columns = new[] { new { name = "Speed", type = "Number" } } });
        var beltsId = (await PostAsync("api/SharedVariableList/GetVariableLists", new { userGroupId = group })).GetProperty("data").GetProperty("variableLists").EnumerateArray()
            .Single(l => l.GetProperty("name").GetString() == "Belts").GetProperty("sharedVariableListID").GetInt32();
        await PostAsync("api/SharedVariableList/SaveVariableListData", new { sharedVariableListID = beltsId, jsonData = "[{\"ID\":-1,\"Speed\":1}]", deletedRowIDs = Array.Empty<int>() });
        await PostAsync("api/MqttDataExchange/SaveListConfig", new { sharedVariableListId = beltsId, topic = "belts" });
        await PostAsync("api/SharedVariableList/UpdateVariableListCell", new { sharedVariableListID = beltsId, rowId = 1, column = "Speed", jsonValue = "2" });
        var cellEdit = JsonDocument.Parse(JsonDocument.Parse((await cellSent.Task.WaitAsync(TimeSpan.FromSeconds(20))).ConvertPayloadToString()).RootElement.GetProperty("value").GetString()).RootElement;

        Assert.True(noBroker.GetProperty("hasErrors").GetBoolean());
        Assert.False(exchange.GetProperty("hasErrors").GetBoolean(), exchange.ToString());
        Assert.False(speed.GetProperty("hasErrors").GetBoolean());
        Assert.False(state.GetProperty("hasErrors").GetBoolean());
        Assert.Contains("already exists", duplicate.GetProperty("errors")[0].GetString());
        // An initial value that is no number starts the number variable at 0.
        Assert.Equal("0", before.GetProperty("lastValue").GetString());
        Assert.False(update.GetProperty("hasErrors").GetBoolean(), update.ToString());
        Assert.Equal("42", (await SpeedAsync()).GetProperty("lastValue").GetString());
        Assert.Equal("42", JsonDocument.Parse(handedOn.ConvertPayloadToString()).RootElement.GetProperty("value").GetString());
        Assert.Equal("1", cellEdit[0].GetProperty("id").GetString());
    }
    [Fact]
    public async Task WebRuntimes_StartAnInstanceThatPlaysItsProject_AndAnUnknownInstanceIsRefused()
    {
        // A project file as the Designer saves it: manifest, definition with one list, thumbnail.
        var applicationId = "board" + Guid.NewGuid().ToString("N")[..8];
        using var package = new MemoryStream();
        using (var archive = new System.IO.Compression.ZipArchive(package, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (name, content) in new[]
            {
                ("Manifest.xml", $"<Manifest xmlns=\"http://schemas.wellano-software.com/pbmx/2015/manifest\"><ID>{applicationId}</ID><Title>Line board</Title></Manifest>"),
                ("Obdenix.xml", "<Obdenix xmlns=\"http://schemas.wellano-software.com/pbmx/2015\"><Data><CsvList Name=\"Readings\" FileSource=\"File\" Source=\"ts-pbmxdata://Resources/readings.csv\" /></Data></Obdenix>"),
                ("Resources/readings.csv", "Sensor;Value\nT1;21.5\n"),
                ("Thumb.png", "png")
            })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(content);
            }
        }

        async Task<JsonElement> PostAsync(string path, object body) => await ReadAsync(await hub.Admin.PostAsync(path, HubProcesses.Json(body)));
        var upload = await ReadAsync(await hub.Admin.PostAsync("api/FileManagement/Upload", new MultipartFormDataContent { { new ByteArrayContent(package.ToArray()), "file", $"{applicationId}.pbmx" }, { new StringContent("/"), "path" } }));
        var headId = (await PostAsync("api/FileManagement/List", new { location = "/" })).GetProperty("data").GetProperty("files").EnumerateArray().Single(f => f.GetProperty("name").GetString() == $"{applicationId}.pbmx").GetProperty("headId").GetInt64();
        var created = await PostAsync("api/WebRuntime/CreateFromFile", new { fileManagementBlobHeadId = headId });
        var again = await PostAsync("api/WebRuntime/CreateFromFile", new { fileManagementBlobHeadId = headId });
        var instanceId = (await PostAsync("api/WebRuntime/CreateWebRuntimeInstance", new { applicationId })).GetProperty("data").GetString();
        var started = await PostAsync("api/WebRuntime/StartWebRuntimeInstance", new { instanceId });
        async Task<JsonElement> InstanceAsync() => (await PostAsync("api/WebRuntime/GetWebRuntimes", null)).GetProperty("data").EnumerateArray().Single(p => p.GetProperty("applicationId").GetString() == applicationId).GetProperty("instances")[0];
        var running = await InstanceAsync();

        // The web runtime (015) the HUB started listens on the instance's pipe and plays the project it was handed.
        var socket = Path.Combine(Path.GetTempPath(), $"CoreFxPipe_ObdenixWebRuntime_{instanceId}");
        using var runtime = new HttpClient(new SocketsHttpHandler
        {
            ConnectCallback = async (_, token) =>
            {
                var client = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.Unix, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Unspecified);
                await client.ConnectAsync(new System.Net.Sockets.UnixDomainSocketEndPoint(socket), token);
                return new System.Net.Sockets.NetworkStream(client, ownsSocket: true);
            }
        });
        var board = await ReadAsync(await runtime.GetAsync($"http://localhost/api/boards/{applicationId}"));
        var stopped = await PostAsync("api/WebRuntime/StopWebRuntimeInstance", new { instanceId });
        var unknown = await PostAsync("api/WebRuntime/StartWebRuntimeInstance", new { instanceId = new string('0', 32) });

        Assert.True(upload.GetProperty("data").GetBoolean(), upload.ToString());
        Assert.Equal(applicationId, created.GetProperty("data").GetString());
        Assert.Equal(409, again.GetProperty("statusCode").GetInt32());
        Assert.False(started.GetProperty("hasErrors").GetBoolean(), started.ToString());
        Assert.True(running.GetProperty("isRunning").GetBoolean());
        Assert.Equal("Line board", board.GetProperty("title").GetString());
        Assert.False(stopped.GetProperty("hasErrors").GetBoolean());
        Assert.False((await InstanceAsync()).GetProperty("isRunning").GetBoolean());
        Assert.Equal(404, unknown.GetProperty("statusCode").GetInt32());
    }

    [Fact]
    public async Task PushNotifications_ServeTheKey_AndAnAlertIsPushedToTheGroupsSubscription()
    {
        var key = (await ReadAsync(await hub.Admin.GetAsync("api/PushNotification/GetPushNotificationPublicKey"))).GetProperty("data").GetString();
        // The browser's push service: a peer on this machine that keeps the headers of what it is sent.
        var port = FreePort();
        using var pushService = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        pushService.Start();
        var pushed = pushService.GetContextAsync().ContinueWith(t =>
        {
            var headers = t.Result.Request.Headers.ToString();
            t.Result.Response.StatusCode = 201;
            t.Result.Response.Close();
            return headers;
        });
        using var browser = System.Security.Cryptography.ECDiffieHellman.Create(System.Security.Cryptography.ECCurve.NamedCurves.nistP256);
        var point = browser.ExportParameters(false).Q;
        static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var subscribed = await hub.Admin.PostAsync("api/PushNotification/SubscribeToPushNotifications", HubProcesses.Json(new { endpoint = $"http://127.0.0.1:{port}/push", key = Base64Url([4, .. point.X, .. point.Y]), auth = Base64Url(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)) }));
        using var publicApi = hub.Client(hub.PublicApi);
        publicApi.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await PublicApiTests.TokenForAsync(hub, "write:alerts"));

        var alert = await publicApi.PostAsync("v1/alerts", HubProcesses.Json(new { sender = "Line 2", description = "Temperature high", priority = 1 }));

        Assert.False(string.IsNullOrEmpty(key));
        Assert.Equal(HttpStatusCode.OK, subscribed.StatusCode);
        Assert.Equal(HttpStatusCode.OK, alert.StatusCode);
        Assert.Contains(key, await pushed.WaitAsync(TimeSpan.FromSeconds(20)));
    }

    [Fact]
    public async Task FlowProjectDownload_OfAProjectTheHubDoesNotHold_Fails()
    {
        await GrantAsync("FlowUse");
        var download = await hub.Admin.PostAsync("api/Flow/DownloadFlowProjectFile", HubProcesses.Json(new { applicationId = Guid.NewGuid().ToString() }));

        Assert.Equal(HttpStatusCode.InternalServerError, download.StatusCode);
    }

    [Fact]
    public async Task LiveUpdates_AGroupThatReadsAListJoinsItsUpdates()
    {
        var group = await GrantAsync("Lists");
        await hub.Admin.PostAsync("api/SharedVariableList/SaveVariableListProperties", HubProcesses.Json(new { name = "Live", description = "", userGroupId = group, columns = new[] { new { name = "Reading", type = "Number" } } }));
        var listId = (await ReadAsync(await hub.Admin.PostAsync("api/SharedVariableList/GetVariableLists", HubProcesses.Json(new { userGroupId = group }))))
            .GetProperty("data").GetProperty("variableLists").EnumerateArray().Single(l => l.GetProperty("name").GetString() == "Live").GetProperty("sharedVariableListID").GetInt32();
        await using var live = new HubConnectionBuilder()
            .WithUrl(new Uri(hub.Hub, "LiveUpdatesHub"), options => options.Cookies = hub.AdminCookies).Build();
        var joined = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        live.On<string>("ListGroupJoinConfirmed", groupName => joined.TrySetResult(groupName));
        await live.StartAsync();

        await live.InvokeAsync("AddToListUpdateGroup", listId, false);

        Assert.Equal($"listGroup-{listId}", await joined.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task BoxUpdates_APackagePlacedInTheUpdateFolderIsFoundAndExtracted()
    {
        // The admin names the update folder with a setting of its own: the schema ships none.
        var folder = Directory.CreateTempSubdirectory("hub-update-").FullName;
        async Task<JsonElement> SaveAsync(object setting) => await ReadAsync(await hub.Admin.PostAsync("api/Settings/Save", HubProcesses.Json(setting)));
        var added = await SaveAsync(new { name = "BoxUpdatePackageFolder", value = folder, isNew = true });
        string version = null;
        try
        {
            using (var package = System.IO.Compression.ZipFile.Open(Path.Combine(folder, "package.zip"), System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(package.CreateEntry("version.txt").Open()))
            {
                writer.Write("4.2.1.0.77");
            }

            File.Move(Path.Combine(folder, "package.zip"), Path.Combine(folder, "ObdenixRuntime.pbux"));
            for (var attempt = 0; attempt < 40 && version == null; attempt++)
            {
                await Task.Delay(500);
                version = (await ReadAsync(await hub.Admin.PostAsync("api/Settings/List", null))).GetProperty("data").GetProperty("boxUpdateAvailableVersion").GetString();
            }
        }
        finally
        {
            await SaveAsync(new { name = "BoxUpdatePackageFolder", isDeleting = true });
        }

        Assert.False(added.GetProperty("hasErrors").GetBoolean(), added.ToString());
        Assert.Equal("4.2.1.0", version);
        Assert.True(File.Exists(Path.Combine(folder, "Extracted", "version.txt")));
        Directory.Delete(folder, recursive: true);
    }
}
