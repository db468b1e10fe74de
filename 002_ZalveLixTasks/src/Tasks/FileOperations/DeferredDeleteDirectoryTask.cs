using System.Diagnostics;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Deletes a directory after this process has ended, for an uninstaller that lives inside
/// the folder it removes: a detached shell waits DelaySeconds, optionally deletes the running
/// executable, then removes the directory.
/// </summary>
public class DeferredDeleteDirectoryTask : ISetupTask
{
    public string Directory { get; set; } = string.Empty;
    public int DelaySeconds { get; set; } = 2;
    public bool DeleteCurrentExecutable { get; set; }

    public DeferredDeleteDirectoryTask() { }

    public DeferredDeleteDirectoryTask(string directory, int delaySeconds = 2)
    {
        Directory = directory;
        DelaySeconds = delaySeconds;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string directory = context.Resolve(Directory);
        progress?.Report(new TaskProgress { Message = $"Scheduling deletion of {directory} in {DelaySeconds}s" });

        string? executable = DeleteCurrentExecutable ? Environment.ProcessPath : null;
        // ping waits without needing a console, unlike timeout.
        string deleteExe = executable is null ? string.Empty : $"del /f /q \"{executable}\" & ";
        var startInfo = new ProcessStartInfo("cmd.exe",
            $"/C \"ping localhost -n {DelaySeconds + 1} >nul & {deleteExe}rd /s /q \"{directory}\"\"");
        startInfo.CreateNoWindow = true;
        startInfo.UseShellExecute = false;
        System.Diagnostics.Process.Start(startInfo)?.Dispose();
        return Task.CompletedTask;
    }
}
