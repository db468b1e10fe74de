using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.PipeCommunication;
using MessageType = Obdenix.HUB.Flows.Common.PipeCommunication.MessageType;
using Xunit;

namespace HubRuntime.Tests;

/// <summary>
/// Drives the flow runtime service (030) the way the hub does: the uploaded package is unpacked
/// into the hub's flows folder, the service is started with -appid, -workfolder and
/// -parentprocess, and every command goes over the pipe "{hub process id}_{application id}".
/// </summary>
public sealed partial class RuntimeServicePipeTests : IDisposable
{
    private readonly string _flowsFolder = Path.Combine(Path.GetTempPath(), "HubRuntimeTests_" + Guid.NewGuid().ToString("N"));
    private Process _service;

    [Fact]
    public async Task HubFlowRunsAndReportsItsStepStatesOverThePipe()
    {
        var applicationId = "flows" + Guid.NewGuid().ToString("N")[..8];
        using (var archive = new ZipArchive(new MemoryStream(FlowPackage.Build(applicationId))))
        {
            Assert.True(PackageHelper.GetFlowProjectErrors(archive, out var error), error);
            archive.ExtractToDirectory(Path.Combine(_flowsFolder, PackageHelper.GetPackageManifest(archive).Id));
        }

        // The hub's own pipe server, which the service tells about step changes once the flow's
        // update flag names it.
        var hubPipeName = "hub_" + applicationId;
        var hubMessages = new ConcurrentQueue<PipeServerRequest>();
        var hubPipe = new NamedPipeServer(hubPipeName, "Hub", request =>
        {
            hubMessages.Enqueue(request);
            return Task.FromResult(new PipeServerResponse { IsSuccessful = true });
        });
        using var hubPipeStop = new CancellationTokenSource();
        _ = hubPipe.RunAsync(hubPipeStop.Token);

        _service = StartRuntimeService(applicationId);
        var pipe = new NamedPipeClient($"{Environment.ProcessId}_{applicationId}", "Flow runtime service");
        Task<PipeServerResponse> Request(string messageType, object content = null) =>
            pipe.Request(new PipeServerRequest { MessageType = messageType, Content = content });

        await WaitUntilAsync(async () => (await Request(MessageType.PingData)).IsSuccessful);
        Assert.True((await Request(MessageType.SetFlowUpdateFlag, new { FlowId = FlowPackage.FlowId, Enabled = true, HubPipeName = hubPipeName })).IsSuccessful);

        // The worker and its project load in the background; a start before then does not run.
        await WaitUntilAsync(async () =>
        {
            await Request(MessageType.StartFlow, FlowPackage.FlowId);
            await Task.Delay(300);
            return (await StepStatesAsync(Request)).Contains((0, false));
        });
        await WaitUntilAsync(() => Task.FromResult(hubMessages.Any(m => m.MessageType == MessageType.FlowStepStateChanged
            && (int)((JObject)m.Content)["StepIndex"] == 0 && (string)((JObject)m.Content)["FlowId"] == FlowPackage.FlowId)));
        // What the step's script logs reaches the hub's live log too.
        await WaitUntilAsync(() => Task.FromResult(hubMessages.Any(m => m.MessageType == MessageType.FlowLogUpdated
            && (string)((JObject)m.Content)["Message"] == "USR: work done")));

        // The function trigger runs the trigger function, which starts the flow from its trigger.
        var triggered = await Request(MessageType.StartFlowWithTrigger,
            new { FlowId = FlowPackage.FlowId, TriggerFunctionName = "notify", Parameters = new Dictionary<string, object> { ["count"] = 3 } });
        Assert.True(triggered.IsSuccessful, triggered.ErrorMessage);
        await WaitUntilAsync(async () => (await StepStatesAsync(Request)).SetEquals([(0, true), (0, false)]));

        // What the service cannot serve answers with its error: a trigger function the project
        // does not hold, a malformed flow ID (a bad request) and a command it does not know.
        var unknown = await Request(MessageType.StartFlowWithTrigger, new { FlowId = FlowPackage.FlowId, TriggerFunctionName = "missing" });
        Assert.Equal((true, 500, "Function 'missing' not found."), (unknown.HasError, unknown.StatusCode, unknown.ErrorMessage));
        var malformed = await Request(MessageType.StartFlowWithTrigger, new { FlowId = "flow-1", TriggerFunctionName = "notify" });
        Assert.Equal((true, 400, "Flow ID could not be parsed."), (malformed.HasError, malformed.StatusCode, malformed.ErrorMessage));
        Assert.Equal("The method 'StopFlow' does not exist.", (await Request("StopFlow")).ErrorMessage);
        var badPort = await Request(MessageType.SetMqttBrokerPort, "none");
        Assert.Equal((true, 500), (badPort.HasError, badPort.StatusCode));

        // Those errors went to the flow's error log, which DeleteLogFiles removes with the others.
        var logsFolder = Path.Combine(_flowsFolder, applicationId, "logs");
        bool HasErrorLog() => Directory.GetFiles(logsFolder, "*.log", SearchOption.AllDirectories).Any(f => f.StartsWith(Path.Combine(logsFolder, "error")));
        await WaitUntilAsync(() => Task.FromResult(HasErrorLog()));
        Assert.True((await Request(MessageType.DeleteLogFiles)).IsSuccessful);
        Assert.False(HasErrorLog());

        // The service stops its host while it answers, so only its exit is awaited, as the hub does.
        await Request(MessageType.Shutdown);
        Assert.True(_service.WaitForExit(15000));
        hubPipeStop.Cancel();
    }

    private static async Task<HashSet<(int Index, bool IsTrigger)>> StepStatesAsync(Func<string, object, Task<PipeServerResponse>> request)
    {
        var response = await request(MessageType.GetFlowStepStates, FlowPackage.FlowId);
        Assert.True(response.IsSuccessful, response.ErrorMessage);
        return ((JArray)response.Content).Select(s => ((int)s["Index"], (bool)s["IsTrigger"])).ToHashSet();
    }

    private Process StartRuntimeService(string applicationId)
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "RuntimeService");
        var startInfo = new ProcessStartInfo(Path.Combine(folder, OperatingSystem.IsWindows() ? "Obdenix.HUB.RuntimeService.exe" : "Obdenix.HUB.RuntimeService"))
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        startInfo.ArgumentList.Add("-appid");
        startInfo.ArgumentList.Add(applicationId);
        startInfo.ArgumentList.Add("-workfolder");
        startInfo.ArgumentList.Add(_flowsFolder);
        startInfo.ArgumentList.Add("-parentprocess");
        startInfo.ArgumentList.Add(Environment.ProcessId.ToString());
        var process = Process.Start(startInfo);
        process.OutputDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        return process;
    }

    private static async Task WaitUntilAsync(Func<Task<bool>> condition)
    {
        var timeout = Stopwatch.StartNew();
        while (!await condition())
        {
            Assert.True(timeout.Elapsed < TimeSpan.FromSeconds(30), "Timed out waiting for the runtime service.");
            await Task.Delay(200);
        }
    }

    public void Dispose()
    {
        if (_service is { HasExited: false })
        {
            _service.Kill(true);
        }
        _service?.Dispose();
        try { Directory.Delete(_flowsFolder, true); } catch (IOException) { }
        DisposeHubDatabase();
    }

    partial void DisposeHubDatabase();
}
