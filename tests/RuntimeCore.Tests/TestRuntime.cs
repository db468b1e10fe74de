using System.Collections.Concurrent;
using Obdenix.Runtime;
using Obdenix.Runtime.Scripting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RuntimeCore.Tests;

/// <summary>
/// Wires RuntimeApplication.Current the way a host does: data, flows, resources, the script
/// evaluator and the error handler. The file manager is the host's part: here it reads the path.
/// </summary>
internal static class TestRuntime
{
    public static readonly ConcurrentQueue<(Exception Error, string ScriptId)> ScriptErrors = new();

    private static bool _initialized;

    /// <summary>The flows the flow manager runs; a test adds its flows before FlowManager.Setup.</summary>
    public static FlowCollection Flows { get; } = new();

    public static RuntimeApplication Start()
    {
        var app = RuntimeApplication.Current;
        if (_initialized)
        {
            return app;
        }

        app.ProjectID = "tests";
        app.Data = new Data();
        app.ResourceManager = new ResourceManager();
        app.FileManager = new PathFileManager();
        app.FlowManager = new FlowManager(Flows, app.Data);
        app.ScriptEvaluator = new ScriptEvaluator(app.Data, Flows).Initialize();
        app.HandleScriptErrorAction = (error, id) => ScriptErrors.Enqueue((error, id));
        app.ApplyRulesByChangedDatasourceForConditionalFormattingAction = _ => { };
        // FlowManager starts flows only when the hub's MQTT settings are set; they point at this
        // machine and nothing here connects to them.
        app.ObdenixHubMQTTServer = "localhost";
        app.ObdenixHubMQTTServerPort = 1883;
        app.ObdenixHubIsMQTTSecureChannel = false;
        _initialized = true;
        return app;
    }

    public static string TempFile(string name, string content)
    {
        var path = Path.Combine(Path.GetTempPath(), "runtimecore-tests-" + Guid.NewGuid().ToString("N"), name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    private sealed class PathFileManager : IFileManager
    {
        public Task<byte[]> LoadBytesFromFileAsync(string source, string id) => File.ReadAllBytesAsync(source);
        public Task<byte[]> ReadFileAsync(string path) => File.ReadAllBytesAsync(path);
        public void CreateFile(string path, string content) => File.WriteAllText(path, content);
        public void CreateFileFromBytes(string path, byte[] content) => File.WriteAllBytes(path, content);
        public Task<string> SaveFileToLocalCacheAsync(string fileName, byte[] content) => throw new NotSupportedException();
        public string ConvertToLocalPath(string path) => path;
    }
}
