using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Obdenix.HUB.Common.PipeCommunication;

namespace HubServer.Tests;

/// <summary>
/// The HUB (039) and its public API (027) started from their output folders, as the README starts them, on free
/// loopback ports over one database file of the stand-in; two local accounts of this machine to sign in with.
/// </summary>
public sealed class HubProcesses : IDisposable
{
    public const string Password = "Hub#Passw0rd1";

    private readonly List<Process> _processes = [];
    private readonly string _folder = Directory.CreateTempSubdirectory("hub-tests-").FullName;
    private readonly CancellationTokenSource _stop = new();

    public HubProcesses()
    {
        var suffix = Environment.ProcessId % 100000;
        AdminAccount = $"hubadm{suffix}";
        UserAccount = $"hubusr{suffix}";
        AddAccount(AdminAccount, "Hub Admin");
        AddAccount(UserAccount, "Hub User");
        DatabaseFile = Path.Combine(_folder, "ObdenixHub.db");
        try
        {
            Hub = Start("039_ObdenixHUB", "Obdenix.HUB.dll", "/health");
            // The first account to sign in becomes the HUB's admin.
            Admin = Client(Hub, AdminCookies);
            SignIn(Admin, AdminAccount, Password).EnsureSuccessStatusCode();
            PublicApi = Start("027_ObdenixHUBPublicApi", "Obdenix.HUB.Public.Api.dll", "/.well-known/oauth-authorization-server");
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public string AdminAccount { get; }

    public string UserAccount { get; }

    public string DatabaseFile { get; }

    public Uri Hub { get; }

    public Uri PublicApi { get; }

    /// <summary>Signed in as the first account, the HUB's admin.</summary>
    public HttpClient Admin { get; }

    /// <summary>The admin's sign-in cookies, for a SignalR connection.</summary>
    public CookieContainer AdminCookies { get; } = new();

    public static HttpResponseMessage SignIn(HttpClient client, string userName, string password)
        => client.PostAsync("api/Auth/login", Json(new { userName, userPassword = password })).Result;

    public static StringContent Json(object value) => new(System.Text.Json.JsonSerializer.Serialize(value), System.Text.Encoding.UTF8, "application/json");

    public HttpClient Client(Uri baseAddress, CookieContainer cookies = null) => new(new HttpClientHandler { UseCookies = true, CookieContainer = cookies ?? new CookieContainer() }) { BaseAddress = baseAddress };

    public void Execute(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new SqliteConnection($"Data Source={DatabaseFile}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }

        command.ExecuteNonQuery();
    }

    public Uri Start(string part, string assembly, string readyPath, string databaseFile = null, HttpStatusCode ready = HttpStatusCode.OK)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Program.sln")))
        {
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
        }

        var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;
        var folder = Path.Combine(root, part, "bin", configuration, "net10.0");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var address = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        listener.Stop();

        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { Path.Combine(folder, assembly), $"--Kestrel:Endpoints:Http:Url={address}", $"--ConnectionStrings:ObdenixConnection=Data Source={databaseFile ?? DatabaseFile}" })
        {
            start.ArgumentList.Add(argument);
        }

        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _processes.Add(process);

        using var client = new HttpClient { BaseAddress = address };
        for (var attempt = 0; attempt < 120; attempt++)
        {
            try
            {
                if (client.GetAsync(readyPath).Result.StatusCode == ready)
                {
                    return address;
                }
            }
            catch (AggregateException)
            {
            }

            Thread.Sleep(500);
        }

        throw new InvalidOperationException($"{assembly} did not answer at {address}{readyPath}.");
    }

    /// <summary>
    /// A box: the box web server (040) on the loopback address given, at the ports the HUB's box connection calls,
    /// over a copy of its example local state (user ObdenixAdmin), and its runtime.
    /// </summary>
    public void StartBox(string address)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Program.sln")))
        {
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
        }

        var state = Path.Combine(_folder, "box-" + address);
        Directory.CreateDirectory(state);
        foreach (var file in Directory.GetFiles(Path.Combine(root, "040_ObdenixWebServer", "example", "LocalState"), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(state, Path.GetRelativePath(Path.Combine(root, "040_ObdenixWebServer", "example", "LocalState"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;
        var folder = Path.Combine(root, "040_ObdenixWebServer", "bin", configuration, "net10.0-windows10.0.19041.0");
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { Path.Combine(folder, "Obdenix.WebServer.dll"), "--urls", $"http://{address}:40404;https://{address}:40405", "--LocalStateDir", state })
        {
            start.ArgumentList.Add(argument);
        }

        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _processes.Add(process);

        // The box's management service (035, a Windows service that needs the Windows desktop runtime) keeps the box's
        // environment: its pipe answers here with the box id it holds, and refuses everything else.
        var environment = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{{\"BoxId\":\"{BoxId}\"}}"));
        _ = new NamedPipeServer("ManagementServerPipeName", "Management service", request => Task.FromResult(
            request.MessageType == "GetEnvironmentVariable" && Convert.ToString(request.Content) == "OBDENIX"
                ? new PipeServerResponse { IsSuccessful = true, Content = environment }
                : new PipeServerResponse { HasError = true, ErrorMessage = "The management service does not run here." })).RunAsync(_stop.Token);

        // The box's runtime (015, as 039's build ships it) serves the management pipe the web server relays to.
        var runtime = Path.Combine(root, "039_ObdenixHUB", "bin", configuration, "net10.0", "ObdenixRuntimeWeb", "Obdenix.Runtime.Web");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var runtimeUrl = $"--urls=http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        var box = Process.Start(new ProcessStartInfo("dotnet") { WorkingDirectory = runtime, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, ArgumentList = { Path.Combine(runtime, "Obdenix.Runtime.Web.dll"), runtimeUrl, "--headless" } })!;
        box.OutputDataReceived += (_, _) => { };
        box.ErrorDataReceived += (_, _) => { };
        box.BeginOutputReadLine();
        box.BeginErrorReadLine();
        _processes.Add(box);

        using var client = new HttpClient { BaseAddress = new Uri($"http://{address}:40404") };
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("ObdenixAdmin:Admin#Passw0rd12")));
        for (var attempt = 0; attempt < 60; attempt++)
        {
            try
            {
                // Ready once the web server reaches its runtime's management server.
                if (!client.GetStringAsync("/api/deviceinfo").Result.Contains("server is not reachable"))
                {
                    return;
                }
            }
            catch (AggregateException)
            {
            }

            Thread.Sleep(500);
        }

        throw new InvalidOperationException($"The box did not answer at {address}:40404.");
    }

    private static void AddAccount(string name, string fullName)
    {
        Run("useradd", "-M", "-c", fullName, name);
        RunWithInput("chpasswd", $"{name}:{Password}");
    }

    private static void Run(string file, params string[] arguments) => RunWithInput(file, null, arguments);

    private static void RunWithInput(string file, string input, params string[] arguments)
    {
        var start = new ProcessStartInfo(file) { UseShellExecute = false, RedirectStandardInput = true };
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        using var process = Process.Start(start)!;
        if (input != null)
        {
            process.StandardInput.WriteLine(input);
        }

        process.StandardInput.Close();
        process.WaitForExit();
    }

    /// <summary>The id of the box that <see cref="StartBox"/> starts.</summary>
    public string BoxId { get; } = Guid.NewGuid().ToString();

    public void Dispose()
    {
        _stop.Cancel();
        foreach (var process in _processes)
        {
            process.Kill(entireProcessTree: true);
            process.WaitForExit();
            process.Dispose();
        }

        Run("userdel", AdminAccount);
        Run("userdel", UserAccount);
        Directory.Delete(_folder, recursive: true);
    }
}

[CollectionDefinition(nameof(HubProcesses))]
public sealed class HubProcessesCollection : ICollectionFixture<HubProcesses>;
