using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.SystemOperations;

/// <summary>
/// Task to create an uninstaller by copying the current installer executable.
/// </summary>
public class CreateUninstallerTask : ISetupTask, IReversibleTask
{
    public string UninstallerFilename { get; set; } = string.Empty;
    public string? SourceInstallerPath { get; set; }

    public CreateUninstallerTask()
    {
    }

    /// <summary>
    /// A null sourceInstallerPath makes ExecuteAsync copy the running executable.
    /// </summary>
    public CreateUninstallerTask(string uninstallerFilename, string? sourceInstallerPath = null)
    {
        UninstallerFilename = uninstallerFilename;
        SourceInstallerPath = sourceInstallerPath;
    }

    public Task ExecuteAsync(
        ITaskContext context,
        IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var uninstallerPath = context.Resolve(UninstallerFilename);
        
        // Determine source: either specified path or current process
        string sourcePath;
        // Null picks the running process as the source. An empty string is not null, so it is
        // passed through Resolve.
        if (SourceInstallerPath != null)
        {
            sourcePath = context.Resolve(SourceInstallerPath);
        }
        else
        {
            // Get current executable path
            sourcePath = Environment.ProcessPath 
                ?? throw new InvalidOperationException("Cannot determine current process path");
        }

        progress?.Report(new TaskProgress { Message = $"Creating uninstaller at {uninstallerPath}" });

        // Ensure target directory exists
        var targetDir = Path.GetDirectoryName(uninstallerPath);
        // An empty directory name means a bare filename. That needs no folder, and CreateDirectory
        // would throw on it.
        if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
        {
            Directory.CreateDirectory(targetDir);
        }

        // Copy the installer executable to create the uninstaller
        File.Copy(sourcePath, uninstallerPath, overwrite: true);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The reverse task is built from the unresolved UninstallerFilename, not the path that was
    /// copied to, so it relies on DeleteFilesTask resolving it. With no directory part in the name,
    /// it falls back to ".".
    /// </summary>
    public ISetupTask CreateReverseTask(ITaskContext context)
    {
        // Get directory and filename
        var directory = Path.GetDirectoryName(UninstallerFilename) ?? ".";
        var filename = Path.GetFileName(UninstallerFilename);

        return new Tasks.FileOperations.DeleteFilesTask(directory, filename, recursive: false);
    }
}
