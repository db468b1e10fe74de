using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Creates a directory when it does not exist. Its reverse deletes the directory when this run
/// created it.
/// </summary>
public class CreateDirectoryTask : ISetupTask, IReversibleTask
{
    public string Path { get; set; } = string.Empty;

    private string? _createdDirectory;

    public CreateDirectoryTask() { }

    public CreateDirectoryTask(string path)
    {
        Path = path;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string path = context.Resolve(Path);
        _createdDirectory = null;
        if (Directory.Exists(path))
            return Task.CompletedTask;

        progress?.Report(new TaskProgress { Message = $"Creating directory: {path}" });
        Directory.CreateDirectory(path);
        _createdDirectory = path;
        return Task.CompletedTask;
    }

    public ISetupTask? CreateReverseTask(ITaskContext context)
        => _createdDirectory is null ? null : new DeleteDirectoryTask(_createdDirectory);
}
