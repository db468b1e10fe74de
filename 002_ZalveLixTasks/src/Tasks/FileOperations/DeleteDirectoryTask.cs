using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Deletes a directory with all its contents. A missing directory is nothing to do.
/// </summary>
public class DeleteDirectoryTask : ISetupTask
{
    public string Directory { get; set; } = string.Empty;

    public DeleteDirectoryTask() { }

    public DeleteDirectoryTask(string directory)
    {
        Directory = directory;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string directory = context.Resolve(Directory);
        if (!System.IO.Directory.Exists(directory))
            return Task.CompletedTask;

        progress?.Report(new TaskProgress { Message = $"Deleting directory: {directory}" });
        DeleteTree(directory);
        return Task.CompletedTask;
    }

    /// <summary>Read-only files would make Directory.Delete throw, so their flag is cleared first.</summary>
    internal static void DeleteTree(string directory)
    {
        foreach (string file in System.IO.Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories))
        {
            File.SetAttributes(file, FileAttributes.Normal);
        }
        System.IO.Directory.Delete(directory, recursive: true);
    }
}
