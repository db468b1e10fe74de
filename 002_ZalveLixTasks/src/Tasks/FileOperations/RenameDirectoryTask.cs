using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Renames (moves) a directory. A missing source is nothing to do; an existing target is
/// deleted first. With ContinueOnFailure a failed rename is reported and the setup goes on.
/// </summary>
public class RenameDirectoryTask : ISetupTask
{
    public string SourceDirectory { get; set; } = string.Empty;
    public string TargetDirectory { get; set; } = string.Empty;
    public bool ContinueOnFailure { get; set; }

    public RenameDirectoryTask() { }

    public RenameDirectoryTask(string sourceDirectory, string targetDirectory, bool continueOnFailure = false)
    {
        SourceDirectory = sourceDirectory;
        TargetDirectory = targetDirectory;
        ContinueOnFailure = continueOnFailure;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string source = context.Resolve(SourceDirectory);
        string target = context.Resolve(TargetDirectory);

        if (!Directory.Exists(source))
        {
            progress?.Report(new TaskProgress { Message = $"Directory to rename does not exist: {source}" });
            return Task.CompletedTask;
        }

        progress?.Report(new TaskProgress { Message = $"Renaming directory: {source} -> {target}" });
        try
        {
            if (Directory.Exists(target))
                DeleteDirectoryTask.DeleteTree(target);
            Directory.Move(source, target);
        }
        catch (Exception ex) when (ContinueOnFailure && ex is IOException or UnauthorizedAccessException)
        {
            progress?.Report(new TaskProgress { Message = $"Could not rename {source}: {ex.Message}. Continuing..." });
        }

        return Task.CompletedTask;
    }
}
