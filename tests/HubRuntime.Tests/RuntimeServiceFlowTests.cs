using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Common.PipeCommunication;
using MessageType = Obdenix.HUB.Flows.Common.PipeCommunication.MessageType;
using Xunit;

namespace HubRuntime.Tests;

/// <summary>
/// Flows as the runtime service (030) runs them, on packages the tests build: the order of the steps, return
/// values, disabled flows, failures, lists of the package and of an extension, and the HUB's file store.
/// </summary>
public sealed partial class RuntimeServicePipeTests
{
    private static readonly Guid OrderedFlow = Guid.NewGuid(), SharingFlow = Guid.NewGuid(), ReturningFlow = Guid.NewGuid(),
        DisabledFlow = Guid.NewGuid(), FailingFlow = Guid.NewGuid(), LoadingFlow = Guid.NewGuid(), ReadingFlow = Guid.NewGuid();

    [Fact]
    public async Task FlowsRunTheirStepsInOrderWithResultsFailuresAndPackageLists()
    {
        static XElement Flow(Guid id, string name, params object[] content) =>
            FlowPackage.Element("Flow", new XAttribute("ID", id), new XAttribute("Name", name), content);
        static XElement Steps(params object[] steps) => FlowPackage.Element("Steps", steps);
        static XElement Run(string name, string continuation = "Always") =>
            FlowPackage.Element("RunFunction", new XAttribute("Name", name), new XAttribute("Continuation", continuation));
        var kick = FlowPackage.Element("Triggers", FlowPackage.Element("Function", new XAttribute("Name", "kick")));
        var everySecond = FlowPackage.Element("Triggers", FlowPackage.Element("Periodic", new XAttribute("Delay", 0), new XAttribute("Interval", 1)));

        var project = FlowPackage.Element("Obdenix",
            FlowPackage.Element("Data", FlowPackage.ReadingsList(), FlowPackage.ReadingsList("Missing", "missing.csv")),
            FlowPackage.Element("Flows",
                Flow(OrderedFlow, "Ordered", kick, Steps(Run("slow"), Run("second"), Run("third"))),
                Flow(SharingFlow, "Sharing", kick, Steps(Run("other"))),
                Flow(ReturningFlow, "Returning", Steps(Run("answer", "True"), Run("continued"))),
                Flow(DisabledFlow, "Disabled", new XAttribute("IsEnabled", "False"), everySecond, Steps(Run("disabled"))),
                Flow(FailingFlow, "Failing", new XAttribute("FailureFunctionName", "onfail"), Steps(Run("fine"), Run("boom"))),
                Flow(LoadingFlow, "Loading", Steps(FlowPackage.Element("LoadList", new XAttribute("Name", "Missing")))),
                Flow(ReadingFlow, "Reading", Steps(FlowPackage.Element("LoadList", new XAttribute("Name", "Readings"), new XAttribute("ContinueOnlyOnDataChange", "False")), Run("countreadings")))));

        const string functions = """
            [
              { "Name": "kick", "CheckFlowTriggersInRuntime": true, "Script": "Log('kick')" },
              { "Name": "slow", "Script": "Log('slow start')\nlocal t = os.clock()\nwhile os.clock() - t < 1 do end\nLog('slow end')" },
              { "Name": "second", "Script": "Log('second')" },
              { "Name": "third", "Script": "Log('third')" },
              { "Name": "other", "Script": "Log('other')" },
              { "Name": "answer", "CheckFlowTriggersInRuntime": true, "Script": "return 42" },
              { "Name": "continued", "Script": "Log('continued')" },
              { "Name": "disabled", "Script": "Log('disabled ran')" },
              { "Name": "fine", "Script": "return true" },
              { "Name": "boom", "Script": "error('boom')" },
              { "Name": "onfail", "Script": "Log('failed at ' .. step)", "Parameters": [
                { "ParameterName": "flowName", "ParameterType": "String" }, { "ParameterName": "step", "ParameterType": "Number" },
                { "ParameterName": "message", "ParameterType": "String" } ] },
              { "Name": "countreadings", "Script": "Log('readings ' .. Data.Readings.Count .. ' ' .. Data.Readings.First.Sensor)" }
            ]
            """;

        var request = StartFlows(FlowPackage.Build(_applicationId, project, functions));

        // The CSV list of the package (ts-pbmxdata://) loads from the flow's folder. The worker loads in the
        // background, so the flow is started until it runs.
        await WaitUntilAsync(async () =>
        {
            await request(MessageType.StartFlow, ReadingFlow.ToString());
            await Task.Delay(300);
            return UserLog().Contains("USR: readings 2 T1");
        });

        // Started with its trigger function, only the flow asked for starts, once, and its steps run in order.
        var triggered = await request(MessageType.StartFlowWithTrigger, new { FlowId = OrderedFlow.ToString(), TriggerFunctionName = "kick" });
        Assert.True(triggered.IsSuccessful, triggered.ErrorMessage);
        await WaitUntilAsync(() => Task.FromResult(UserLog().Contains("USR: third")));
        await Task.Delay(500);
        Assert.Equal(["kick", "slow start", "slow end", "second", "third"], UserLogMessages().SkipWhile(m => m != "kick"));

        // A step's function returns its value through the flow trigger wrapping, and a true continuation goes on.
        await request(MessageType.StartFlow, ReturningFlow.ToString());
        await WaitUntilAsync(() => Task.FromResult(UserLog().Contains("USR: continued")));

        // The failure function hears the step that failed (the second, counted from one).
        await request(MessageType.StartFlow, FailingFlow.ToString());
        await WaitUntilAsync(() => Task.FromResult(UserLog().Contains("USR: failed at ")));
        Assert.Contains("USR: failed at 2", UserLog());

        // A LoadList step whose list fails keeps its error in the step states the HUB reads.
        await request(MessageType.StartFlow, LoadingFlow.ToString());
        JToken loadStep = null;
        await WaitUntilAsync(async () =>
        {
            var states = await request(MessageType.GetFlowStepStates, LoadingFlow.ToString());
            loadStep = ((JArray)states.Content).FirstOrDefault(s => !(bool)s["IsTrigger"] && (int)s["Index"] == 0);
            return loadStep != null;
        });
        await Task.Delay(500);
        var loadStates = (JArray)(await request(MessageType.GetFlowStepStates, LoadingFlow.ToString())).Content;
        Assert.NotEqual(JTokenType.Null, loadStates.Single(s => (int)s["Index"] == 0)["Error"].Type);

        // The disabled flow's periodic trigger (every second since the start) never ran it; no other flow shared the start.
        Assert.DoesNotContain("USR: disabled ran", UserLog());
        Assert.DoesNotContain("USR: other", UserLog());

        await request(MessageType.Shutdown);
        Assert.True(_service.WaitForExit(15000));
    }

    [Fact]
    public async Task FlowLoadsAnExtensionListAndSavesAFileToTheHubFileStore()
    {
        // The HUB's file manager, on this machine, where the package's HUB URL points.
        using var hub = new HttpListener();
        var port = FreePort();
        hub.Prefixes.Add($"http://127.0.0.1:{port}/");
        hub.Start();
        var upload = Task.Run(async () =>
        {
            var context = await hub.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream);
            var body = await reader.ReadToEndAsync();
            var result = (context.Request.Url.AbsolutePath, context.Request.Headers["UserGroupKey"], body);
            context.Response.StatusCode = 200;
            context.Response.Close();
            return result;
        });

        var project = FlowPackage.Element("Obdenix",
            FlowPackage.Element("Data",
                FlowPackage.Element("CustomList", new XAttribute("Name", "Squares"), new XAttribute("ExtensionID", "Example"), new XAttribute("CustomListID", "Example.Squares"),
                    FlowPackage.Element("Columns",
                        FlowPackage.Element("Column", new XAttribute("Name", "Number"), new XAttribute("ElementName", "Number"), new XAttribute("DataType", "Number")),
                        FlowPackage.Element("Column", new XAttribute("Name", "Square"), new XAttribute("ElementName", "Square"), new XAttribute("DataType", "Number"))),
                    FlowPackage.Element("Properties", FlowPackage.Element("Property", new XAttribute("Name", "Count"), "4")))),
            FlowPackage.Element("ObdenixHubInfo",
                FlowPackage.Element("HubUrl", $"http://127.0.0.1:{port}/"),
                FlowPackage.Element("UserGroupKey", Obdenix.Common.CryptoBase.EncryptText("group-key"))),
            FlowPackage.Element("Flows",
                FlowPackage.Element("Flow", new XAttribute("ID", ReadingFlow), new XAttribute("Name", "Report"), FlowPackage.Element("Triggers"),
                    FlowPackage.Element("Steps", FlowPackage.Element("LoadList", new XAttribute("Name", "Squares"), new XAttribute("ContinueOnlyOnDataChange", "False")), FlowPackage.Element("RunFunction", new XAttribute("Name", "report"))))));
        const string functions = """
            [ { "Name": "report", "Script": "Log('squares ' .. Data.Squares.Count .. ' ' .. Data.Squares.Last.Square)\nobdenixhub.savebase64('reports', 'squares.txt', 'U1FVQVJFUw==')" } ]
            """;
        var request = StartFlows(FlowPackage.Build(_applicationId, project, functions,
            ("Extensions/Extensions.xml", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Extensions.xml"))),
            ("Extensions/ExampleExtension.dll", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ExampleExtension.dll")))));

        // The extension process the list runs in ships in the service's folder (Obdenix.ExtensionKit.Process64/).
        await WaitUntilAsync(async () =>
        {
            await request(MessageType.StartFlow, ReadingFlow.ToString());
            await Task.Delay(300);
            return UserLog().Contains("USR: squares 4 16");
        });

        // obdenixhub.savebase64 uploads the decoded file to the HUB's file manager with the package's group key.
        var (path, groupKey, body) = await upload.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal(("/api/FileManager/Upload", "group-key"), (path, groupKey));
        Assert.Contains("SQUARES", body);
        Assert.Contains("squares.txt", body);
        Assert.Contains("reports", body);

        await request(MessageType.Shutdown);
        Assert.True(_service.WaitForExit(15000));
    }

    private readonly string _applicationId = "flows" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Unpacks the package as the HUB does, starts the service on it and returns its pipe's requests.</summary>
    private delegate Task<PipeServerResponse> FlowRequest(string messageType, object content = null);

    private FlowRequest StartFlows(byte[] package)
    {
        using (var archive = new ZipArchive(new MemoryStream(package)))
        {
            archive.ExtractToDirectory(Path.Combine(_flowsFolder, _applicationId));
        }

        _service = StartRuntimeService(_applicationId);
        var pipe = new NamedPipeClient($"{Environment.ProcessId}_{_applicationId}", "Flow runtime service");
        return (messageType, content) => pipe.Request(new PipeServerRequest { MessageType = messageType, Content = content });
    }

    /// <summary>What the flows' scripts logged (logs/user), oldest first.</summary>
    private string UserLog()
    {
        var folder = Path.Combine(_flowsFolder, _applicationId, "logs", "user");
        return !Directory.Exists(folder) ? "" : string.Concat(Directory.GetFiles(folder, "*.log").Order().Select(f =>
        {
            using var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            return reader.ReadToEnd();
        }));
    }

    private IEnumerable<string> UserLogMessages() =>
        UserLog().Split("USR: ").Skip(1).Select(m => m.Split("<!!>")[0].Trim());

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
