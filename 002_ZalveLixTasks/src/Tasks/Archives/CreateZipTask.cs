using System.IO.Compression;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Archives;

/// <summary>
/// Packs a directory into a ZIP file, replacing an existing one.
/// </summary>
public class CreateZipTask : ISetupTask
{
    public string ZipFilePath { get; set; } = string.Empty;
    public string SourceDirectory { get; set; } = string.Empty;
    public bool IncludeBaseDirectory { get; set; }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string zipPath = context.Resolve(ZipFilePath);
        string source = context.Resolve(SourceDirectory);
        progress?.Report(new TaskProgress { Message = $"Creating archive {zipPath}" });

        string? directory = Path.GetDirectoryName(zipPath);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        if (File.Exists(zipPath))
            File.Delete(zipPath);

        ZipFile.CreateFromDirectory(source, zipPath, CompressionLevel.Optimal, IncludeBaseDirectory);
        return Task.CompletedTask;
    }
}
