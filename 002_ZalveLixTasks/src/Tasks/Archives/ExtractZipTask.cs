using System.IO.Compression;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Archives;

/// <summary>
/// Extracts a ZIP file into a directory. With Overwrite false existing files are kept. Its
/// reverse deletes the files this run created.
/// </summary>
public class ExtractZipTask : ISetupTask, IReversibleTask
{
    public string ZipFilePath { get; set; } = string.Empty;
    public string DestinationDirectory { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;
    public bool DeleteAfterExtract { get; set; }

    private readonly List<string> _createdFiles = new();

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
            ExtractFrom(stream, context.Resolve(DestinationDirectory), Overwrite, _createdFiles, progress, cancellationToken);
        }

        if (DeleteAfterExtract)
            File.Delete(zipPath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Extracts every entry of the archive under the destination; an entry whose path leads
    /// outside it is refused. The files that did not exist before are added to createdFiles.
    /// </summary>
    internal static void ExtractFrom(Stream stream, string destination, bool overwrite, List<string> createdFiles,
        IProgress<TaskProgress>? progress, CancellationToken cancellationToken)
    {
        createdFiles.Clear();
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
                bool exists = File.Exists(target);
                if (!exists || overwrite)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    entry.ExtractToFile(target, overwrite: true);
                    if (!exists)
                        createdFiles.Add(target);
                }
            }

            done++;
            progress?.Report(new TaskProgress { Message = $"Extracting {entry.FullName}", PercentComplete = done * 100 / total });
        }
    }

    internal static ISetupTask? DeleteCreatedFiles(List<string> createdFiles)
    {
        if (createdFiles.Count == 0)
            return null;
        var composite = new ControlFlow.CompositeTask();
        foreach (string file in createdFiles)
            composite.Add(new FileOperations.DeleteFilesTask(Path.GetDirectoryName(file)!, Path.GetFileName(file)));
        return composite;
    }

    public ISetupTask? CreateReverseTask(ITaskContext context) => DeleteCreatedFiles(_createdFiles);
}
