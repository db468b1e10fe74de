using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.WebServer;
using Xunit;

namespace WebServer.Tests;

/// <summary>
/// The box web API through its real host; the tests share one box and run in order.
/// </summary>
[Collection(nameof(BoxFixture))]
public class WebServerTests(BoxFixture box)
{
    private static async Task<JToken> DataAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        return JObject.Parse(body)["data"];
    }

    [Fact]
    public async Task Users_AreListedForAnAdministrator_AndABadPasswordIsRefused()
    {
        var users = await DataAsync(await box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword).GetAsync("/api/users"));
        Assert.Equal([BoxFixture.AdminName, BoxFixture.ViewerName], users.Select(u => (string)u["Username"]));

        var refused = await box.Client(BoxFixture.AdminName, "wrong").GetAsync("/api/users");
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task Roles_AreListedForAnAdministrator_AndForbiddenWithoutCanManageUsers()
    {
        var roles = await DataAsync(await box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword).GetAsync("/api/roles"));
        Assert.Equal(["Administrator", "User"], roles.Select(r => (string)r["Name"]));

        var forbidden = await box.Client(BoxFixture.ViewerName, BoxFixture.ViewerPassword).GetAsync("/api/roles");
        Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
    }

    [Fact]
    public async Task UserRole_IsTheRoleOfTheSignedInUser()
    {
        var role = await DataAsync(await box.Client(BoxFixture.ViewerName, BoxFixture.ViewerPassword).GetAsync("/api/userrole"));

        Assert.Equal("User", (string)role["Name"]);
        Assert.True((bool)role["CanManageVisualizations"]);
        Assert.False((bool)role["CanManageUsers"]);
    }

    [Fact]
    public async Task UserToken_SignsInItsUser_AndAnAlteredTokenIsRefused()
    {
        var response = await box.Client(BoxFixture.ViewerName, BoxFixture.ViewerPassword).PostAsync("/api/usertoken", null);
        var body = JToken.Parse(await response.Content.ReadAsStringAsync());
        var token = (string)JObject.Parse(body.Type == JTokenType.String ? (string)body : body.ToString())["UserAccessToken"];

        var client = box.Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new("DeviceUserAccessToken", token);
        var role = await DataAsync(await client.GetAsync("/api/userrole"));
        Assert.Equal("User", (string)role["Name"]);

        client.DefaultRequestHeaders.Authorization = new("DeviceUserAccessToken", token[..^2] + (token[^2] == 'A' ? "BA" : "AA"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/userrole")).StatusCode);
    }

    [Fact]
    public async Task UsersUpdate_AddsAUserWithAStrongPassword_AndRefusesAWeakOne()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        var users = (JArray)await DataAsync(await admin.GetAsync("/api/v2/users"));

        var weak = new JArray(users.Concat([new JObject { ["ID"] = Guid.NewGuid().ToString(), ["Username"] = "weak", ["Password"] = "short1!A", ["RoleID"] = "c9b24dbd-de6c-4f24-a025-01649a935d93" }]));
        var refused = await admin.PostAsync("/api/v2/users", new StringContent(weak.ToString(), Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("at least 12 characters", await refused.Content.ReadAsStringAsync());

        var strong = new JArray(users.Concat([new JObject { ["ID"] = Guid.NewGuid().ToString(), ["Username"] = "operator", ["Password"] = "Operator#Passw0rd", ["RoleID"] = "c9b24dbd-de6c-4f24-a025-01649a935d93" }]));
        var added = await admin.PostAsync("/api/v2/users", new StringContent(strong.ToString(), Encoding.UTF8, "application/json"));
        Assert.True(added.IsSuccessStatusCode, await added.Content.ReadAsStringAsync());

        var role = await DataAsync(await box.Client("operator", "Operator#Passw0rd").GetAsync("/api/userrole"));
        Assert.Equal("User", (string)role["Name"]);
        Assert.Equal(HttpStatusCode.OK, (await box.Client(BoxFixture.ViewerName, BoxFixture.ViewerPassword).GetAsync("/api/userrole")).StatusCode);
    }

    [Fact]
    public async Task ChangePassword_TakesTheHashAndTheNewPasswordFromTheBody()
    {
        const string newPassword = "Viewer#Passw0rd34";
        async Task ChangeAsync(string current, string password)
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["passwordHash"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(BoxFixture.Hash(password))),
                ["newPassword"] = password
            });
            var response = await box.Client(BoxFixture.ViewerName, current).PostAsync("/api/v2/users/changepassword", form);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        }

        await ChangeAsync(BoxFixture.ViewerPassword, newPassword);
        try
        {
            Assert.Equal(HttpStatusCode.OK, (await box.Client(BoxFixture.ViewerName, newPassword).GetAsync("/api/userrole")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await box.Client(BoxFixture.ViewerName, BoxFixture.ViewerPassword).GetAsync("/api/userrole")).StatusCode);
        }
        finally
        {
            await ChangeAsync(newPassword, BoxFixture.ViewerPassword);
        }
    }

    [Fact]
    public async Task UsersUpdate_KeepsTheDefaultAdministrator()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        var users = (JArray)await DataAsync(await admin.GetAsync("/api/v2/users"));
        var withoutAdmin = new JArray(users.Where(u => (string)u["ID"] != Guid.Empty.ToString()));

        var refused = await admin.PostAsync("/api/v2/users", new StringContent(withoutAdmin.ToString(), Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("Deleting the default user", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Properties_AreAskedOfTheRuntime_WhoseFailureIsAnswered()
    {
        var response = await box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword).GetAsync("/api/properties");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("'Runtime Management' server is not reachable", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CloudId_StaysTheSame_AndIsNotRecreatedWhileTheCloudConnectionIsOff()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        var first = await admin.GetStringAsync("/api/webserver/BoxCloudID");
        Assert.True(Guid.TryParse(first.Trim('"'), out _), first);
        Assert.Equal(first, await admin.GetStringAsync("/api/webserver/BoxCloudID"));

        Assert.Equal("false", await admin.GetStringAsync("/api/webserver/CloudConnection"));
        Assert.Equal(HttpStatusCode.Conflict, (await admin.PostAsync("/api/webserver/RecreateCloudId", null)).StatusCode);
    }

    [Fact]
    public async Task DenyingTheUnsecureChannel_HidesTheApiOverHttp_UntilItIsAllowedAgain()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        Assert.True((await admin.PostAsync("/api/webserver/denyunsecurechannel", null)).IsSuccessStatusCode);
        try
        {
            Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/roles")).StatusCode);
            Assert.Equal("true", await admin.GetStringAsync("/api/webserver/ChannelEncryptionInfo"));
        }
        finally
        {
            Assert.True((await admin.PostAsync("/api/webserver/allowunsecurechannel", null)).IsSuccessStatusCode);
        }

        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/api/roles")).StatusCode);
    }

    [Fact]
    public async Task JoiningAHub_LetsItsTokensIn_AndLeavingItShutsThemOut()
    {
        using var hubKey = RSA.Create(2048);
        await using var hub = await StartHubAsync(Convert.ToBase64String(hubKey.ExportRSAPublicKey()));
        var hubUrl = hub.Urls.First() + "/";
        var token = HubToken(hubKey);

        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        admin.DefaultRequestHeaders.Add("UsernamePassword", Convert.ToBase64String(Encoding.UTF8.GetBytes(BoxFixture.AdminName + ":" + BoxFixture.AdminPassword)));
        var joined = await admin.PostAsync($"/api/webserver/JoinObdenixHub?hubUrl={Uri.EscapeDataString(hubUrl)}&boxId=box-1&authToken=hub-user-token", null);
        Assert.True(joined.IsSuccessStatusCode, await joined.Content.ReadAsStringAsync());

        var hubClient = box.Factory.CreateClient();
        hubClient.DefaultRequestHeaders.Authorization = new("Bearer", token);
        var role = await DataAsync(await hubClient.GetAsync("/api/userrole"));
        Assert.True((bool)role["CanUseCloudCommunication"]);

        var left = await admin.PostAsync($"/api/webserver/LeaveObdenixHub?hubUrl={Uri.EscapeDataString(hubUrl)}&boxId=box-1&authToken=hub-user-token", null);
        Assert.True(left.IsSuccessStatusCode, await left.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, (await hubClient.GetAsync("/api/userrole")).StatusCode);
    }

    [Fact]
    public async Task Certificate_IsTheBoxsOwn_ForItsHostName()
    {
        var response = await box.Factory.CreateClient().GetAsync("/api/webserver/certificate");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        using var certificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(await response.Content.ReadAsByteArrayAsync());
        Assert.Equal("CN=" + Dns.GetHostName(), certificate.Subject);
        Assert.Contains(Dns.GetHostName(), certificate.Extensions.OfType<System.Security.Cryptography.X509Certificates.X509SubjectAlternativeNameExtension>().Single().EnumerateDnsNames());
        Assert.True(certificate.NotAfter > DateTime.Now.AddDays(30));
    }

    [Fact]
    public async Task WebServerLogs_AreReadInPagesOfTheChosenLevels()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);

        var body = await admin.GetStringAsync("/api/webserver/logsall?logPeriod=All&source=Web&logLevels=1&pageSize=1&pageNumber=1");
        var page = JObject.Parse(body);

        var entry = Assert.Single(page["item1"]);
        Assert.Equal(1, (int)entry["level"]);
        Assert.Equal((int)page["item3"]["Web"], (int)page["item2"]);
        Assert.Contains(JArray.Parse(await admin.GetStringAsync("/api/webserver/logs?logPeriod=All")), e => (string)e["message"] == "The web server starts.");
        Assert.Equal(HttpStatusCode.Forbidden, (await box.Client(BoxFixture.ViewerName, BoxFixture.ViewerPassword).GetAsync("/api/webserver/logs?logPeriod=All")).StatusCode);
    }

    [Fact]
    public async Task PipeServer_AnswersItsCommands_AndReportsAnUnknownOne()
    {
        var pipeServer = new WebPipeServer();

        var state = await pipeServer.HandleClientRequestAsync(new PipeServerRequest { MessageType = "GetCloudConnectionState" });
        Assert.True(state.IsSuccessful);
        Assert.Equal(false, state.Content);

        var signIn = await pipeServer.HandleClientRequestAsync(new PipeServerRequest { MessageType = "Authenticate", Content = $$"""{"UserName":"{{BoxFixture.ViewerName}}","Password":"{{BoxFixture.ViewerPassword}}"}""" });
        Assert.True(signIn.IsSuccessful);
        var badSignIn = await pipeServer.HandleClientRequestAsync(new PipeServerRequest { MessageType = "Authenticate", Content = $$"""{"UserName":"{{BoxFixture.ViewerName}}","Password":"wrong"}""" });
        Assert.False(badSignIn.IsSuccessful);

        var unknown = await pipeServer.HandleClientRequestAsync(new PipeServerRequest { MessageType = "NoSuchCommand" });
        Assert.True(unknown.HasError);
        Assert.Equal(500, unknown.StatusCode);
    }

    [Fact]
    public async Task PipeServer_JoinsAHub_AndReportsTheJoinAsSuccessful()
    {
        using var hubKey = RSA.Create(2048);
        await using var hub = await StartHubAsync(Convert.ToBase64String(hubKey.ExportRSAPublicKey()));
        var hubUrl = hub.Urls.First() + "/";

        var joined = await new WebPipeServer().HandleClientRequestAsync(new PipeServerRequest { MessageType = "JoinObdenixHub", Content = JObject.FromObject(new { hubUrl, hubUsername = "hub-user", hubUserPassword = "hub-password", boxUsername = BoxFixture.AdminName, boxUserPassword = BoxFixture.AdminPassword, boxId = "box-1" }) });
        await Obdenix.WebServer.Services.ObdenixHubAuthentication.ObdenixHubPublicKeyService.RemoveObdenixHubKeyAsync(hubUrl);

        Assert.False(joined.HasError, joined.ErrorMessage);
        Assert.True(joined.IsSuccessful);
    }

    [Fact]
    public async Task LeavingAHub_ThatAnswersWithAnError_KeepsItsTokensIn()
    {
        using var hubKey = RSA.Create(2048);
        await using var hub = await StartHubAsync(Convert.ToBase64String(hubKey.ExportRSAPublicKey()), leaveStatusCode: StatusCodes.Status500InternalServerError);
        var hubUrl = hub.Urls.First() + "/";
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        admin.DefaultRequestHeaders.Add("UsernamePassword", Convert.ToBase64String(Encoding.UTF8.GetBytes(BoxFixture.AdminName + ":" + BoxFixture.AdminPassword)));
        Assert.True((await admin.PostAsync($"/api/webserver/JoinObdenixHub?hubUrl={Uri.EscapeDataString(hubUrl)}&boxId=box-1&authToken=hub-user-token", null)).IsSuccessStatusCode);
        var hubClient = box.Factory.CreateClient();
        hubClient.DefaultRequestHeaders.Authorization = new("Bearer", HubToken(hubKey));
        try
        {
            var left = await admin.PostAsync($"/api/webserver/LeaveObdenixHub?hubUrl={Uri.EscapeDataString(hubUrl)}&boxId=box-1&authToken=hub-user-token", null);

            Assert.False(left.IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.OK, (await hubClient.GetAsync("/api/userrole")).StatusCode);
        }
        finally
        {
            await Obdenix.WebServer.Services.ObdenixHubAuthentication.ObdenixHubPublicKeyService.RemoveObdenixHubKeyAsync(hubUrl);
        }
    }

    [Fact]
    public async Task CloudMessages_RunTheirAction_ForAUserAllowedToUseTheCloud()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        // No hub answers here, so the listener only retries in the background.
        Assert.True((await admin.PostAsync("/api/webserver/CloudHubUrlInfo?hubUrlInfo=" + Uri.EscapeDataString("http://127.0.0.1:9;true"), null)).IsSuccessStatusCode);
        Assert.True((await admin.PostAsync("/api/webserver/CloudConnection?state=true", null)).IsSuccessStatusCode);
        try
        {
            async Task<JObject> SendAsync(string user, string password, string action)
            {
                var properties = new Dictionary<string, object> { ["Authentication"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)) };
                if (action != null)
                {
                    properties["ActionName"] = action;
                }

                var (message, _) = await Obdenix.WebServer.Services.MessageBrokerService.MessageBrokerService.HandleReceivedMessage("{}", properties, CancellationToken.None);
                return JObject.Parse(message);
            }

            var roles = await SendAsync(BoxFixture.AdminName, BoxFixture.AdminPassword, "ApiGetRoles");
            for (var tries = 0; (int)roles["StatusCode"] == 404 && tries < 50; tries++)
            {
                await Task.Delay(100);
                roles = await SendAsync(BoxFixture.AdminName, BoxFixture.AdminPassword, "ApiGetRoles");
            }

            Assert.Equal(200, (int)roles["StatusCode"]);
            Assert.Equal(["Administrator", "User"], JObject.Parse((string)roles["Content"])["Roles"].Select(r => (string)r["Name"]));
            Assert.Equal(403, (int)(await SendAsync(BoxFixture.ViewerName, BoxFixture.ViewerPassword, "ApiGetRoles"))["StatusCode"]);
            Assert.Equal(401, (int)(await SendAsync(BoxFixture.AdminName, "wrong", "ApiGetRoles"))["StatusCode"]);
            Assert.Equal(404, (int)(await SendAsync(BoxFixture.AdminName, BoxFixture.AdminPassword, "NoSuchAction"))["StatusCode"]);
            Assert.Equal(400, (int)(await SendAsync(BoxFixture.AdminName, BoxFixture.AdminPassword, null))["StatusCode"]);
        }
        finally
        {
            Assert.True((await admin.PostAsync("/api/webserver/CloudConnection?state=false", null)).IsSuccessStatusCode);
        }
    }

    [Fact]
    public async Task SettingTheCertificateNames_RestartsTheWebServer_WhichAnswersAgainWithThem()
    {
        // A web server of its own, started as the README starts it, on the example local state.
        var localState = Path.Combine(Path.GetTempPath(), "obdenix-box-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.EnumerateFiles(Path.Combine(AppContext.BaseDirectory, "LocalState"), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(localState, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "LocalState"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }

        using var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var server = System.Diagnostics.Process.Start(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "Obdenix.WebServer.exe" : "Obdenix.WebServer"), ["--urls", url, "--LocalStateDir", localState]);
        try
        {
            using var client = new HttpClient { BaseAddress = new Uri(url) };
            client.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("ObdenixAdmin:Admin#Passw0rd12")));
            // The certificate's names, once the web server answers; it makes the certificate anew when it starts.
            async Task<string[]> CertificateNamesAsync(Func<string[], bool> awaited)
            {
                string[] names = [];
                for (var tries = 0; tries < 150 && !awaited(names); tries++, await Task.Delay(200))
                {
                    try
                    {
                        using var certificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(await client.GetByteArrayAsync("/api/webserver/certificate"));
                        names = certificate.Extensions.OfType<System.Security.Cryptography.X509Certificates.X509SubjectAlternativeNameExtension>().Single().EnumerateDnsNames().ToArray();
                    }
                    catch (HttpRequestException)
                    {
                    }
                }

                return names;
            }

            Assert.DoesNotContain("box.example", await CertificateNamesAsync(names => names.Length > 0));
            Assert.True((await client.PostAsync("/api/webserver/setcertificatenames?certificateNames=" + Uri.EscapeDataString("DnsName=box.example"), null)).IsSuccessStatusCode);

            Assert.Contains("box.example", await CertificateNamesAsync(names => names.Contains("box.example")));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/roles")).StatusCode);
        }
        finally
        {
            server.Kill(true);
            await server.WaitForExitAsync();
            Directory.Delete(localState, true);
        }
    }

    /// <summary>
    /// A hub that answers sign-in, join and leave requests, on a free local port; join hands out
    /// the given public key, and leave answers with the given status, without a body unless 200.
    /// </summary>
    private static async Task<WebApplication> StartHubAsync(string publicKey, int leaveStatusCode = StatusCodes.Status200OK)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var hub = builder.Build();
        hub.MapPost("/api/external/BoxAuth/join-hub", () => Results.Json(new { data = new { boxPublicKey = publicKey } }));
        hub.MapPost("/api/external/BoxAuth/leave-hub", () => leaveStatusCode == StatusCodes.Status200OK ? Results.Json(new { data = (object)null }) : Results.StatusCode(leaveStatusCode));
        hub.MapPost("/api/external/Auth/token", () => Results.Json(new { data = new { accessToken = "hub-user-token", userGroups = Array.Empty<object>() } }));
        await hub.StartAsync();
        return hub;
    }

    private static string HubToken(RSA hubKey)
    {
        var descriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim("HubFullAccessTrusted", "True")]),
            Issuer = "https://auth.example",
            Audience = "ObdenixHub",
            Expires = DateTime.UtcNow.AddHours(1),
            SigningCredentials = new SigningCredentials(new RsaSecurityKey(hubKey.ExportParameters(true)), SecurityAlgorithms.RsaSha256)
        };
        var handler = new JwtSecurityTokenHandler();
        return handler.WriteToken(handler.CreateToken(descriptor));
    }
}
