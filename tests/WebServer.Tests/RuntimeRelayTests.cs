using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.Web.Sidecar;
using Xunit;

namespace WebServer.Tests;

/// <summary>
/// The web runtime (015) beside the web server, started as the sidecar starts it, playing the
/// board in the Board folder.
/// </summary>
public sealed class RuntimeFixture : IDisposable
{
    private readonly ObdenixWebRuntime _runtime;

    public string BoardId { get; }

    /// <summary>The folder the runtime keeps its boards in, beside the program.</summary>
    public string BoardsFolder { get; }

    public RuntimeFixture()
    {
        var dll = typeof(RuntimeFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "WebRuntimeDll").Value!;
        BoardsFolder = Path.Combine(Path.GetDirectoryName(dll)!, "Boards");
        _runtime = ObdenixWebRuntime.Start(new ObdenixWebRuntimeOptions { ExecutablePath = OperatingSystem.IsWindows() ? Path.ChangeExtension(dll, ".exe") : Path.ChangeExtension(dll, null) });
        using var client = new HttpClient { BaseAddress = new Uri(_runtime.BaseUrl) };
        var posted = client.PostAsync("/api/board", new ByteArrayContent(Package())).Result;
        BoardId = JObject.Parse(posted.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result).Value<string>("id");
    }

    public static byte[] Package()
    {
        var board = Path.Combine(AppContext.BaseDirectory, "Board");
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var file in Directory.EnumerateFiles(board, "*", SearchOption.AllDirectories))
                zip.CreateEntryFromFile(file, Path.GetRelativePath(board, file).Replace('\\', '/'));
        }

        return stream.ToArray();
    }

    public void Dispose() => _runtime.Dispose();
}

/// <summary>
/// Calls the web server hands on to the runtime over its management pipe.
/// </summary>
[Collection(nameof(BoxFixture))]
public class RuntimeRelayTests(BoxFixture box, RuntimeFixture runtime) : IClassFixture<RuntimeFixture>
{
    private static async Task<string> ValueAsync(HttpClient client, string query) =>
        (string)JObject.Parse(await client.GetStringAsync("/api/data?" + query))["ScalarData"][0]["Value"];

    [Fact]
    public async Task PortalSessionOfTheAdmin_ActivatesTheBoard_AndRunsItsGlobalFunction()
    {
        var client = box.Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var withoutSession = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, withoutSession.StatusCode);
        Assert.Equal("/login", withoutSession.Headers.Location.AbsolutePath);

        var signIn = await client.PostAsync("/login/", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = BoxFixture.AdminName, ["password"] = BoxFixture.AdminPassword }));
        Assert.Equal(HttpStatusCode.Redirect, signIn.StatusCode);
        var page = await client.GetStringAsync("/");
        Assert.Contains("onclick=\"openGlobalFunctionModal('Greet')\"", page);
        Assert.Contains("async function openGlobalFunctionModal(name)", page);
        Assert.Contains(".variable-row[data-writable=\"true\"] .variable-value", page);
        Assert.Equal("image/x-icon", (await client.GetAsync("/favicon.ico")).Content.Headers.ContentType?.MediaType);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/activate?id=" + runtime.BoardId, null)).StatusCode);
        var result = await client.PostAsync("/api/functions/Greet", JsonContent.Create(new { who = "portal" }));
        Assert.Equal("Hello portal", await result.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DataWrittenWithABoardsId_LandsInThatBoard_AndNotInTheRunningOne()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        async Task<string[]> BoardsAsync() => JObject.Parse(await admin.GetStringAsync("/api/obdenixs"))["obdeNixs"].Select(board => (string)board["id"]).ToArray();
        var before = await BoardsAsync();
        var upload = new MultipartFormDataContent
        {
            { new ByteArrayContent(RuntimeFixture.Package()), "file", "Box.pbmx" },
            { new StringContent("{\"Variables\":{\"Note\":\"uploaded\"}}"), "file", "UploadDefinedData.json" }
        };
        Assert.True((await admin.PostAsync("/api/upload", upload)).IsSuccessStatusCode);
        var other = (await BoardsAsync()).Except(before).Single();
        Assert.Equal("uploaded", await ValueAsync(admin, "name=Note"));
        Assert.True((await admin.PostAsync("/api/activate?id=" + runtime.BoardId, null)).IsSuccessStatusCode);

        var written = await admin.PostAsync("/api/data?obdenixId=" + other, new StringContent("{\"ScalarInstructions\":[{\"DataSourceName\":\"Note\",\"OpCode\":\"Set\",\"Data\":\"stored\"}]}", Encoding.UTF8, "application/json"));

        Assert.Contains("OK.", await written.Content.ReadAsStringAsync());
        Assert.Equal("stored", await ValueAsync(admin, "name=Note&obdenixId=" + other));
        Assert.Equal("-", await ValueAsync(admin, "name=Note"));
        Assert.True((await admin.PostAsync("/api/activate?id=" + other, null)).IsSuccessStatusCode);
        Assert.Equal("stored", await ValueAsync(admin, "name=Note"));
    }

    [Fact]
    public async Task ARefusedPackage_IsAnswered500_AndLeavesTheBoardThatPlays()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        Assert.True((await admin.PostAsync("/api/activate?id=" + runtime.BoardId, null)).IsSuccessStatusCode);
        var folders = Directory.GetDirectories(runtime.BoardsFolder);

        var refused = await admin.PostAsync("/api/upload", new MultipartFormDataContent { { new ByteArrayContent("no zip"u8.ToArray()), "file", "Box.pbmx" } });

        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Equal("Hello", await ValueAsync(admin, "name=Greeting"));
        Assert.Equal(folders, Directory.GetDirectories(runtime.BoardsFolder));
    }

    [Fact]
    public async Task DataPush_SetsTheNamedElementOfTheRunningBoard()
    {
        var admin = box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword);
        Assert.True((await admin.PostAsync("/api/activate?id=" + runtime.BoardId, null)).IsSuccessStatusCode);

        var pushed = await admin.PostAsync("/api/datapush?datakey=Pushed", new ByteArrayContent("from a push"u8.ToArray()));

        Assert.Contains("OK.", await pushed.Content.ReadAsStringAsync());
        Assert.Equal("from a push", await ValueAsync(admin, "name=Pushed"));

        // A CSV pushed to a list becomes its rows.
        var listPushed = await admin.PostAsync("/api/datapush?datakey=PushedList", new ByteArrayContent("Name,Price\nPear,2.5"u8.ToArray()));

        Assert.Contains("OK.", await listPushed.Content.ReadAsStringAsync());
        var row = JObject.Parse(await admin.GetStringAsync("/api/data?name=PushedList"))["ListData"][0]["Items"].Single();
        Assert.Equal(new[] { "Pear", "2.5" }, row.Select(cell => (string)cell["Value"]).ToArray());
    }

    [Fact]
    public async Task AFailureInTheRuntime_IsAnsweredAsAFailure()
    {
        var response = await box.Client(BoxFixture.AdminName, BoxFixture.AdminPassword).GetAsync("/api/data?name=NoSuchElement");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("NoSuchElement", await response.Content.ReadAsStringAsync());
    }
}
