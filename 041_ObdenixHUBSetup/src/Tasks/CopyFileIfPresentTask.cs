using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks
{
    /// <summary>
    /// Copies one file into place by filesystem path, unless the source does not exist.
    /// This is how the Setup carries an existing configuration file into a new installation
    /// without re-entering anything. A missing source is not an error: that is exactly
    /// the fresh-installation case, where there is nothing to reuse.
    /// </summary>
    public class CopyFileIfPresentTask : ISetupTask
    {
        /// <summary>Path to the file to copy. Variable references (e.g. <c>{MigrationAppSettingsPath}</c>) are resolved at execution time.</summary>
        public string SourcePath { get; set; } = string.Empty;

        /// <summary>Path to copy the file to; parent directories are created as needed. Variable references are resolved at execution time.</summary>
        public string TargetPath { get; set; } = string.Empty;

        /// <summary>
        /// If <c>true</c>, an already-existing file is left alone instead of being overwritten.
        /// </summary>
        public bool SkipWhenTargetExists { get; set; }

        /// <summary>
        /// How long to keep retrying when the copy fails because the file is in use. See
        /// <see cref="RetryingCopyDirectoryTask.CopyFileWithRetryAsync"/>.
        /// <c>0</c> disables the retry and copies once.
        /// </summary>
        public int RetrySeconds { get; set; }

        /// <summary>Parameterless constructor required for deserialization from JSON recipe files. Set <see cref="SourcePath"/> and <see cref="TargetPath"/> before use.</summary>
        public CopyFileIfPresentTask() { }

        /// <summary>
        /// Convenience constructor.
        /// </summary>
        /// <param name="sourcePath">Path to the file to copy. Variable references are resolved at execution time.</param>
        /// <param name="targetPath">Path to copy the file to; parent directories are created as needed. Variable references are resolved at execution time.</param>
        /// <param name="skipWhenTargetExists">If <c>true</c>, an already-existing target file is left alone instead of being overwritten.</param>
        public CopyFileIfPresentTask(string sourcePath, string targetPath, bool skipWhenTargetExists = false)
        {
            this.SourcePath = sourcePath;
            this.TargetPath = targetPath;
            this.SkipWhenTargetExists = skipWhenTargetExists;
        }

        /// <inheritdoc />
        public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            // Both paths are resolved before any check, so the existence, equality and skip tests
            // all see the final file names rather than the variable references.
            string? source = context.Resolve(this.SourcePath);
            string? target = context.Resolve(this.TargetPath);

            // A blank or missing source returns without error; only a warning is logged, so a
            // fresh install passes through this step untouched.
            if (string.IsNullOrWhiteSpace(source) || !File.Exists(source))
            {
                // Fresh installation (or a source that simply isn't there): nothing to reuse,
                // and that is not a failure.
                LogService.LogWarning($"Nothing to reuse — source file not found: {source}");
                return;
            }

            // Source and target are the same file: nothing to copy.
            if (PathsEqual(source, target!))
            {
                return;
            }

            // This check runs after the source check, so a kept target is only reported when there
            // was something to carry over.
            if (this.SkipWhenTargetExists && File.Exists(target))
            {
                LogService.Log($"Keeping existing file (not overwritten by the carried-over copy): {target}");
                return;
            }

            string? directory = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(directory))
            {
                // File.Copy does not create folders, so the parent is created first; a bare file
                // name has no directory part and skips this.
                Directory.CreateDirectory(directory);
            }

            // With retries enabled, the copy goes through the shared retry helper so a file held
            // open briefly by another process does not fail the step.
            if (this.RetrySeconds > 0)
            {
                await RetryingCopyDirectoryTask.CopyFileWithRetryAsync(
                    source,
                    target!,
                    this.RetrySeconds,
                    progress,
                    cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Overwrite is true here because SkipWhenTargetExists was already handled above;
                // reaching this line means replacing is intended.
                File.Copy(source, target!, overwrite: true);
            }

            LogService.Log($"Reused existing configuration: {source} -> {target}");
            progress?.Report(new TaskProgress { Message = $"Reusing existing {Path.GetFileName(target)}" });
        }

        private static bool PathsEqual(string a, string b)
        {
            try
            {
                // Full paths are compared case-insensitively, matching Windows, so "C:\Hub\a.json"
                // and "c:\hub\.\A.json" count as the same file.
                return string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // If either path cannot be normalised, the raw strings are compared instead, so a
                // bad path gives "not equal" rather than an exception.
                return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
