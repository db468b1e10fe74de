using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Writes or appends text to a file, creating its folder. The context's variables are filled
/// into the content as into the path; a placeholder that names no variable stays as written.
/// With Overwrite false an existing file is kept.
/// </summary>
public class WriteTextFileTask : ISetupTask
{
    public string FilePath { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;
    public bool Append { get; set; }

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
        if (File.Exists(path) && !Overwrite && !Append)
        {
            progress?.Report(new TaskProgress { Message = $"File already exists, keeping it: {path}" });
            return Task.CompletedTask;
        }

        progress?.Report(new TaskProgress { Message = $"Writing file: {path}" });
        string? directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        string content = context.Resolve(Content ?? string.Empty);
        if (Append)
            File.AppendAllText(path, content);
        else
            File.WriteAllText(path, content);
        return Task.CompletedTask;
    }
}
