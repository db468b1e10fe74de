/*
 * Copies a directory tree from a resolved source path to a resolved target path. ExecuteAsync
 * resolves both paths through the context, reports progress, and hands off to
 * CopyDirectoryRecursive. That method creates each target folder, copies that folder's files, then
 * descends into its subfolders. All the work runs synchronously, and the method returns an already
 * completed Task.
 */
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Recursively copies an entire directory tree from source to target.
/// </summary>
public class CopyDirectoryTask : ISetupTask
{
    public string SourceDirectory { get; set; } = string.Empty;
    public string TargetDirectory { get; set; } = string.Empty;
    /// <summary>
    /// When false, files that already exist in the target are left as they are instead of being
    /// replaced.
    /// </summary>
    public bool Overwrite { get; set; } = true;

    public CopyDirectoryTask() { }

    public CopyDirectoryTask(string sourceDirectory, string targetDirectory, bool overwrite = true)
    {
        SourceDirectory = sourceDirectory;
        TargetDirectory = targetDirectory;
        Overwrite = overwrite;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string resolvedSource = context.Resolve(SourceDirectory);
        string resolvedTarget = context.Resolve(TargetDirectory);

        if (progress != null)
        {
            progress.Report(new TaskProgress { Message = $"Copying directory: {resolvedSource} -> {resolvedTarget}" });
        }

        // A missing source is reported and then treated as done, not as an error, and the target
        // is not created in that case.
        if (!Directory.Exists(resolvedSource))
        {
            if (progress != null)
            {
                progress.Report(new TaskProgress { Message = $"Source directory does not exist: {resolvedSource}" });
            }
            return Task.CompletedTask;
        }

        // Cancellation throws out of the copy partway through, and whatever was copied so far
        // stays in place.
        CopyDirectoryRecursive(resolvedSource, resolvedTarget, Overwrite, cancellationToken);

        if (progress != null)
        {
            progress.Report(new TaskProgress { Message = $"Directory copied: {resolvedSource} -> {resolvedTarget}" });
        }

        return Task.CompletedTask;
    }

    private static void CopyDirectoryRecursive(string sourceDir, string targetDir, bool overwrite, CancellationToken cancellationToken)
    {
        // Creates the target folder and any missing parents, even when the source folder is empty,
        // and does nothing if the folder already exists.
        Directory.CreateDirectory(targetDir);

        // Copy files
        foreach (string file in Directory.GetFiles(sourceDir))
        {
            cancellationToken.ThrowIfCancellationRequested();
            string fileName = Path.GetFileName(file);
            string destPath = Path.Combine(targetDir, fileName);
            // With overwrite false, an existing file is skipped here, because File.Copy with
            // overwrite false would throw for it.
            if (overwrite || !File.Exists(destPath))
            {
                File.Copy(file, destPath, overwrite);
            }
        }

        // Recurse into subdirectories
        foreach (string dir in Directory.GetDirectories(sourceDir))
        {
            cancellationToken.ThrowIfCancellationRequested();
            string dirName = Path.GetFileName(dir);
            string destDir = Path.Combine(targetDir, dirName);
            // Subfolder names are kept, so source\a\b becomes target\a\b.
            CopyDirectoryRecursive(dir, destDir, overwrite, cancellationToken);
        }
    }
}
