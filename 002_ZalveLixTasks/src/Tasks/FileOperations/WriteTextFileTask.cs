using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Writes or appends text to a file, creating its folder. Variables in the content are left
/// as written. With Overwrite false an existing file is kept. Its reverse deletes the file when
/// this run created it.
/// </summary>
public class WriteTextFileTask : ISetupTask, IReversibleTask
{
    public string FilePath { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;
    public bool Append { get; set; }

    private string? _createdFile;

    public WriteTextFileTask() { }

    public WriteTextFileTask(string filePath, string content, bool overwrite = true)
    {
        FilePath = filePath;
        Content = content;
        Overwrite = overwrite;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string path = context.Resolve(FilePath);
        bool exists = File.Exists(path);
        _createdFile = null;

        if (exists && !Overwrite && !Append)
        {
            progress?.Report(new TaskProgress { Message = $"File already exists, keeping it: {path}" });
            return Task.CompletedTask;
        }

        progress?.Report(new TaskProgress { Message = $"Writing file: {path}" });
        string? directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        if (Append)
            File.AppendAllText(path, Content ?? string.Empty);
        else
            File.WriteAllText(path, Content ?? string.Empty);

        if (!exists)
            _createdFile = path;
        return Task.CompletedTask;
    }

    public ISetupTask? CreateReverseTask(ITaskContext context)
        => _createdFile is null ? null : new DeleteFilesTask(Path.GetDirectoryName(_createdFile)!, Path.GetFileName(_createdFile));
}
