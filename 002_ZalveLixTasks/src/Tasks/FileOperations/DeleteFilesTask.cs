using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Deletes the files matching a pattern in a directory. A missing directory is nothing to do.
/// </summary>
public class DeleteFilesTask : ISetupTask
{
    public string Directory { get; set; } = string.Empty;
    public string Pattern { get; set; } = "*";
    public bool Recursive { get; set; }

    public DeleteFilesTask() { }

    public DeleteFilesTask(string directory, string pattern, bool recursive = false)
    {
        Directory = directory;
        Pattern = pattern;
        Recursive = recursive;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string directory = context.Resolve(Directory);
        string pattern = context.Resolve(Pattern);

        if (!System.IO.Directory.Exists(directory))
            return Task.CompletedTask;

        progress?.Report(new TaskProgress { Message = $"Deleting files: {Path.Combine(directory, pattern)}" });

        var option = Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        foreach (string file in System.IO.Directory.GetFiles(directory, pattern, option))
        {
            cancellationToken.ThrowIfCancellationRequested();
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        return Task.CompletedTask;
    }
}
