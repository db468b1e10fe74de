using System.Diagnostics;
using System.Text.Json.Serialization;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Process;

/// <summary>
/// Starts a program and goes on without waiting for it.
/// </summary>
public class StartProcessTask : ISetupTask
{
    public string FileName { get; set; } = string.Empty;
    public string? Arguments { get; set; }

    /// <summary>Last changes to the start info before the program starts.</summary>
    [JsonIgnore]
    public Action<ProcessStartInfo>? ConfigureStartInfo { get; set; }

    public StartProcessTask() { }

    public StartProcessTask(string fileName, string? arguments = null, Action<ProcessStartInfo>? configureStartInfo = null)
    {
        FileName = fileName;
        Arguments = arguments;
        ConfigureStartInfo = configureStartInfo;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string fileName = context.Resolve(FileName);
        progress?.Report(new TaskProgress { Message = $"Starting {fileName}" });

        var startInfo = new ProcessStartInfo(fileName)
        {
            Arguments = Arguments != null ? context.Resolve(Arguments) : string.Empty,
            WorkingDirectory = System.IO.Path.GetDirectoryName(fileName) ?? string.Empty,
            UseShellExecute = true
        };
        ConfigureStartInfo?.Invoke(startInfo);
        System.Diagnostics.Process.Start(startInfo)?.Dispose();
        return Task.CompletedTask;
    }
}
