using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

// The web server, its runtime and the management service talk over pipes of fixed names, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebServer.Tests;

internal static class PipeFolder
{
    /// <summary>
    /// Off Windows a pipe is a socket file in the temp folder: a folder of their own keeps these
    /// tests' pipes apart from other test runs on this machine.
    /// </summary>
    [ModuleInitializer]
    internal static void Isolate()
    {
        if (!OperatingSystem.IsWindows())
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obdenix-web-server-tests")).FullName);
    }
}

/// <summary>
/// The tests that use the one web server.
/// </summary>
[CollectionDefinition(nameof(BoxFixture))]
public sealed class BoxCollection : ICollectionFixture<BoxFixture>;

/// <summary>
/// One web server for all tests, on a LocalState folder of its own that holds an administrator
/// and a user with the "User" role, as users.json and roles.json are laid out on a box.
/// </summary>
public sealed class BoxFixture : IDisposable
{
    public const string AdminName = "ObdenixAdmin";
    public const string AdminPassword = "Admin#Passw0rd12";
    public const string ViewerName = "viewer";
    public const string ViewerPassword = "Viewer#Passw0rd12";

    public string LocalStateDir { get; } = Path.Combine(Path.GetTempPath(), "obdenix-box-" + Guid.NewGuid().ToString("N"));

    public WebApplicationFactory<Program> Factory { get; }

    public BoxFixture()
    {
        Directory.CreateDirectory(LocalStateDir);
        var admin = new Dictionary<string, object> { ["ID"] = Guid.Empty.ToString(), ["Username"] = AdminName, ["PasswordHash"] = Hash(AdminPassword), ["RoleID"] = Guid.Empty.ToString() };
        var viewer = new Dictionary<string, object> { ["ID"] = "c0ffee00-0000-0000-0000-000000000001", ["Username"] = ViewerName, ["PasswordHash"] = Hash(ViewerPassword), ["RoleID"] = "c9b24dbd-de6c-4f24-a025-01649a935d93" };
        File.WriteAllText(Path.Combine(LocalStateDir, "users.json"), JsonSerializer.Serialize(new[] { admin, viewer }));

        string[] permissions = ["CanManageLogs", "CanManageUsers", "CanManageVisualizations", "CanReadData", "CanWriteData", "CanSetProperties", "CanSetResources", "CanSetResolution", "CanTakeScreenshot", "CanSetSystemSettings", "CanUseCloudCommunication"];
        var administrator = new Dictionary<string, object> { ["ID"] = Guid.Empty.ToString(), ["Name"] = "Administrator" };
        var user = new Dictionary<string, object> { ["ID"] = "c9b24dbd-de6c-4f24-a025-01649a935d93", ["Name"] = "User" };
        foreach (var permission in permissions)
        {
            administrator[permission] = true;
            user[permission] = permission == "CanManageVisualizations";
        }
        File.WriteAllText(Path.Combine(LocalStateDir, "roles.json"), JsonSerializer.Serialize(new[] { administrator, user }));

        // Program reads the setting before the host is built, where the factory's own settings
        // do not reach yet; environment variables do.
        Environment.SetEnvironmentVariable("LocalStateDir", LocalStateDir);
        Factory = new WebApplicationFactory<Program>();
        Factory.CreateClient().Dispose();
    }

    public static string Hash(string password) => Convert.ToBase64String(SHA512.HashData(Encoding.UTF8.GetBytes(password)));

    public HttpClient Client(string user, string password)
    {
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
        return client;
    }

    public void Dispose()
    {
        Factory.Dispose();
        Directory.Delete(LocalStateDir, true);
    }
}
