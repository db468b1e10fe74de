using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Creates a directory when it does not exist.
/// </summary>
public class CreateDirectoryTask : ISetupTask
{
    public string Path { get; set; } = string.Empty;

    public CreateDirectoryTask() { }

    public CreateDirectoryTask(string path)
    {
        Path = path;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string path = context.Resolve(Path);
        if (Directory.Exists(path))
            return Task.CompletedTask;

        progress?.Report(new TaskProgress { Message = $"Creating directory: {path}" });
        Directory.CreateDirectory(path);
        return Task.CompletedTask;
    }
}
