using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

// Copies a whole source directory over a target directory, recursing into subdirectories and
// retrying every file copy when another process briefly holds the target.
//
// The retry window is configurable (RetrySeconds); 0 disables it. Errors that are not transient
// surface immediately, transient ones once the window has expired.
public class RetryingCopyDirectoryTask : ISetupTask
{
    // First retry after a quarter second, doubling up to the cap.
    internal const int InitialDelayMilliseconds = 250;
    /// <summary>
    /// The sequence is 250, 500, 1000 and then 2000 ms repeatedly, so a 30 s window gives roughly
    /// 17 attempts.
    /// </summary>
    internal const int MaxDelayMilliseconds = 2000;

    // Win32 error codes in the low word of a transient IOException's HRESULT: 0x0020 sharing violation,
    // 0x0021 lock violation, 0x04C8 user-mapped-file conflict.
    private const int ErrorSharingViolation = 32;
    private const int ErrorLockViolation = 33;
    private const int ErrorUserMappedFile = 1224;

    public string SourceDirectory { get; set; } = string.Empty;
    public string TargetDirectory { get; set; } = string.Empty;
    public int RetrySeconds { get; set; } = 30; // seconds a locked file may take to become copyable; 0 = fail immediately

    public RetryingCopyDirectoryTask()
    {
    }

    public RetryingCopyDirectoryTask(string sourceDirectory, string targetDirectory)
    {
        SourceDirectory = sourceDirectory;
        TargetDirectory = targetDirectory;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var resolvedSource = context.Resolve(SourceDirectory);
        var resolvedTarget = context.Resolve(TargetDirectory);

        progress?.Report(new TaskProgress { Message = "Copying directory: " + resolvedSource + " -> " + resolvedTarget });

        if (!Directory.Exists(resolvedSource))
        {
            progress?.Report(new TaskProgress { Message = "Source directory does not exist: " + resolvedSource });
            return;
        }

        await CopyDirectoryAsync(resolvedSource, resolvedTarget, progress, cancellationToken).ConfigureAwait(false);

        progress?.Report(new TaskProgress { Message = "Directory copied: " + resolvedSource + " -> " + resolvedTarget });
    }

    private async Task CopyDirectoryAsync(string sourceDir, string targetDir, IProgress<TaskProgress>? progress, CancellationToken cancellationToken)
    {
        // Directory.CreateDirectory succeeds on an existing directory, so copying over a previous
        // install merges into it.
        Directory.CreateDirectory(targetDir);

        // Files are copied before subdirectories, and target files that do not exist in the source
        // are never deleted.
        foreach (var file in Directory.GetFiles(sourceDir))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var targetFile = Path.Combine(targetDir, Path.GetFileName(file));
            await CopyFileWithRetryAsync(file, targetFile, RetrySeconds, progress, cancellationToken).ConfigureAwait(false);
        }

        foreach (var dir in Directory.GetDirectories(sourceDir))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await CopyDirectoryAsync(dir, Path.Combine(targetDir, Path.GetFileName(dir)), progress, cancellationToken).ConfigureAwait(false);
        }
    }

    // Overwrites the target, retrying transient failures (sharing violations, read-only targets) with a
    // doubling backoff until the window expires; non-transient errors propagate immediately.
    public static async Task CopyFileWithRetryAsync(string source, string target, int retrySeconds, IProgress<TaskProgress>? progress, CancellationToken cancellationToken)
    {
        // A negative RetrySeconds is treated as 0, so the first transient failure is thrown at
        // once unless clearing read-only helps.
        var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(Math.Max(0, retrySeconds));
        var delay = InitialDelayMilliseconds;
        var retried = false;
        var clearedReadOnly = false;

        while (true)
        {
            try
            {
                File.Copy(source, target, overwrite: true);
                if (retried)
                {
                    progress?.Report(new TaskProgress { Message = "Copied after retrying: " + target });
                }
                return;
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                // Clearing the read-only attribute is tried once and does not use up the window;
                // the immediate retry is made without any delay.
                if (!clearedReadOnly && TryClearReadOnly(target))
                {
                    // A read-only target becomes writable once the attribute is cleared: try again right away.
                    clearedReadOnly = true;
                    continue;
                }
                if (DateTime.UtcNow >= deadline)
                {
                    // Any read-only attribute that was cleared is restored before the error
                    // propagates.
                    if (clearedReadOnly)
                    {
                        TrySetReadOnly(target);
                    }
                    // The exception is rethrown through ExceptionDispatchInfo so the original
                    // stack trace is kept.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
                if (!retried)
                {
                    progress?.Report(new TaskProgress { Message = $"Retrying \"{target}\" for up to {retrySeconds} s: {ex.Message}" });
                    retried = true;
                }
                // Cancellation during the wait throws a TaskCanceledException rather than the copy
                // error.
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                delay = Math.Min(delay * 2, MaxDelayMilliseconds);
            }
        }
    }

    internal static bool IsTransient(Exception ex)
    {
        if (ex is UnauthorizedAccessException)
        {
            // Every UnauthorizedAccessException is retried until the deadline, including denials
            // that are permanent.
            return true; // read-only attribute or a transiently denied open
        }
        // The IOException subclasses a missing source produces (FileNotFoundException, DirectoryNotFoundException)
        // are never transient.
        return ex is IOException &&
            ex is not FileNotFoundException &&
            ex is not DirectoryNotFoundException
            && (ex.HResult & 0xFFFF) is ErrorSharingViolation or ErrorLockViolation or ErrorUserMappedFile;
    }

    private static bool TryClearReadOnly(string path)
    {
        try
        {
            var attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.ReadOnly) == 0)
            {
                return false;
            }
            File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void TrySetReadOnly(string path)
    {
        try
        {
            File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
        }
        catch
        {
            // Best-effort restore before the original error propagates.
        }
    }
}
