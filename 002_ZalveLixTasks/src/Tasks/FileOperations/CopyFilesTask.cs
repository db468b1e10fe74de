using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Copies single files and whole file collections (a directory, a pattern, optionally its
/// subfolders). With Overwrite false a target that already exists is kept.
/// </summary>
public class CopyFilesTask : ISetupTask
{
    public bool Overwrite { get; set; } = true;
    public List<FileEntry> Files { get; set; } = new();
    public List<FileCollection> Collections { get; set; } = new();

    public class FileEntry
    {
        public string Source { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;
    }

    public class FileCollection
    {
        public string SourceDirectory { get; set; } = string.Empty;
        public string TargetDirectory { get; set; } = string.Empty;
        public string? Include { get; set; }
        public bool Recursive { get; set; }
    }

    public CopyFilesTask AddFile(string source, string target)
    {
        Files.Add(new FileEntry { Source = source, Target = target });
        return this;
    }

    public CopyFilesTask AddFileCollection(string sourceDirectory, string targetDirectory, string? include = null, bool recursive = false)
    {
        Collections.Add(new FileCollection { SourceDirectory = sourceDirectory, TargetDirectory = targetDirectory, Include = include, Recursive = recursive });
        return this;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        foreach (FileEntry entry in Files)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Copy(context.Resolve(entry.Source), context.Resolve(entry.Target), progress);
        }

        foreach (FileCollection collection in Collections)
        {
            string sourceDir = context.Resolve(collection.SourceDirectory);
            string targetDir = context.Resolve(collection.TargetDirectory);
            string pattern = string.IsNullOrEmpty(collection.Include) ? "*" : context.Resolve(collection.Include);
            var option = collection.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            foreach (string file in Directory.GetFiles(sourceDir, pattern, option))
            {
                cancellationToken.ThrowIfCancellationRequested();
                Copy(file, Path.Combine(targetDir, Path.GetRelativePath(sourceDir, file)), progress);
            }
        }

        return Task.CompletedTask;
    }

    private void Copy(string source, string target, IProgress<TaskProgress>? progress)
    {
        bool exists = File.Exists(target);
        if (exists && !Overwrite)
        {
            progress?.Report(new TaskProgress { Message = $"Keeping existing file: {target}" });
            return;
        }

        progress?.Report(new TaskProgress { Message = $"Copying {source} -> {target}" });
        string? directory = Path.GetDirectoryName(target);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        File.Copy(source, target, overwrite: true);
    }
}
