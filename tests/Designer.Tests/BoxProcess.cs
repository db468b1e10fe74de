using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Obdenix.HUB.Common.PipeCommunication;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A box for the Designer's box calls: the box web server (040) started from its output folder at
/// the box ports of 127.0.0.1, which the Designer's box address always names, on a copy of its
/// example LocalState whose service certificate also names 127.0.0.1. The Designer's HTTP client
/// checks the certificate, so this user trusts it while the tests run. The web server's pipes to
/// the box's runtime and management service lead to peers of the test, in a temp folder of their
/// own, which keep every request and answer it with <see cref="Answer"/>.
/// </summary>
public sealed class BoxProcess : IDisposable
{
    public const string UserName = "ObdenixAdmin";
    public const string Password = "Admin#Passw0rd12";

    private readonly string _folder = Directory.CreateTempSubdirectory("designer-box-").FullName;
    private readonly CancellationTokenSource _stop = new();
    private readonly Process _process;
    private readonly X509Certificate2 _certificate;

    public BoxProcess()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Program.sln")))
        {
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        }

        var example = Path.Combine(root, "040_ObdenixWebServer", "example", "LocalState");
        var state = Path.Combine(_folder, "LocalState");
        foreach (var file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(state, Path.GetRelativePath(example, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        var config = Path.Combine(state, "WebServer", "WebServer.config");
        File.WriteAllText(config, File.ReadAllText(config).Replace("</Settings>", "<Setting Name=\"CertificateSubjectAlternativeNames\">IpAddress=127.0.0.1</Setting></Settings>"));

        var pipes = Directory.CreateDirectory(Path.Combine(_folder, "pipes")).FullName;
        foreach (var pipe in new[] { "RuntimeManagementServerPipeName", "ManagementServerPipeName" })
        {
            _ = new NamedPipeServer(Path.Combine(pipes, "CoreFxPipe_" + pipe), pipe, request =>
            {
                Requests.Enqueue(request);
                return Task.FromResult(Answer(request));
            }).RunAsync(_stop.Token);
        }

        var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;
        var folder = Path.Combine(root, "040_ObdenixWebServer", "bin", configuration, "net10.0-windows10.0.19041.0");
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { Path.Combine(folder, "Obdenix.WebServer.dll"), "--urls", "http://127.0.0.1:40404;https://127.0.0.1:40405", "--LocalStateDir", state })
        {
            start.ArgumentList.Add(argument);
        }

        // Off Windows a pipe is a socket file in the temp folder.
        start.Environment["TMPDIR"] = pipes;
        _process = Process.Start(start)!;
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var client = new HttpClient();
        for (var attempt = 0; _certificate == null; attempt++)
        {
            try
            {
                client.GetAsync("http://127.0.0.1:40404/api/webserver/ChannelEncryptionInfo").Result.EnsureSuccessStatusCode();
                var pfx = Directory.GetFiles(Path.Combine(state, "Certificates"), "*.pfx").Single();
                _certificate = X509CertificateLoader.LoadCertificate(X509CertificateLoader.LoadPkcs12FromFile(pfx, null).Export(X509ContentType.Cert));
            }
            catch (Exception) when (attempt < 120 && !_process.HasExited)
            {
                Thread.Sleep(500);
            }
        }

        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
        store.Add(_certificate);
    }

    /// <summary>What reached the box's runtime and management service, in order.</summary>
    public ConcurrentQueue<PipeServerRequest> Requests { get; } = new();

    /// <summary>The answer of the box's runtime or management service to a request.</summary>
    public Func<PipeServerRequest, PipeServerResponse> Answer { get; set; } = _ => new PipeServerResponse { HasError = true, ErrorMessage = "not answered" };

    public void Dispose()
    {
        if (_certificate != null)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
            store.Remove(_certificate);
        }

        _process.Kill(true);
        _process.WaitForExit();
        _stop.Cancel();
        Directory.Delete(_folder, true);
    }
}
