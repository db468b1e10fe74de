using System.IO.Compression;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Archives;

/// <summary>
/// Extracts a ZIP file into a directory. With Overwrite false existing files are kept.
/// </summary>
public class ExtractZipTask : ISetupTask
{
    public string ZipFilePath { get; set; } = string.Empty;
    public string DestinationDirectory { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;
    public bool DeleteAfterExtract { get; set; }

    public ExtractZipTask() { }

    public ExtractZipTask(string zipFilePath, string destinationDirectory, bool overwrite = true)
    {
        ZipFilePath = zipFilePath;
        DestinationDirectory = destinationDirectory;
        Overwrite = overwrite;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string zipPath = context.Resolve(ZipFilePath);
        progress?.Report(new TaskProgress { Message = $"Extracting {zipPath}" });

        using (FileStream stream = File.OpenRead(zipPath))
        {
            ExtractFrom(stream, context.Resolve(DestinationDirectory), Overwrite, progress, cancellationToken);
        }

        if (DeleteAfterExtract)
            File.Delete(zipPath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Extracts every entry of the archive under the destination; an entry whose path leads
    /// outside it is refused.
    /// </summary>
    internal static void ExtractFrom(Stream stream, string destination, bool overwrite,
        IProgress<TaskProgress>? progress, CancellationToken cancellationToken)
    {
        string root = Path.GetFullPath(destination);
        string rootWithSeparator = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(root);

        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
        int total = archive.Entries.Count;
        int done = 0;
        foreach (ZipArchiveEntry entry in archive.Entries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
            if (!target.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase) && target != root)
                throw new IOException($"Archive entry leads outside the destination: {entry.FullName}");

            if (string.IsNullOrEmpty(entry.Name))
            {
                Directory.CreateDirectory(target);
            }
            else
            {
                if (overwrite || !File.Exists(target))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    entry.ExtractToFile(target, overwrite: true);
                }
            }

            done++;
            progress?.Report(new TaskProgress { Message = $"Extracting {entry.FullName}", PercentComplete = done * 100 / total });
        }
    }
}
