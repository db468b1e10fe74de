namespace Obdenix.HUB.Setup.Services
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides functionality to execute external processes (such as MSI installers)
    /// and capture their output and exit information.
    /// </summary>
    public static class ProcessRunner
    {
        /// <summary>
        /// Represents the result of a process execution.
        /// Contains the exit code and captured standard output/error.
        /// </summary>
        public sealed class Result
        {
            /// <summary>
            /// Exit code returned by the process.
            /// </summary>
            public int ExitCode { get; init; }

            /// <summary>
            /// Captured standard output (may be empty).
            /// </summary>
            public string StandardOutput { get; init; } = string.Empty;

            /// <summary>
            /// Captured standard error (may be empty).
            /// </summary>
            public string StandardError { get; init; } = string.Empty;
        }

        /// <summary>
        /// Executes a process asynchronously and waits for completion.
        /// Supports cancellation via CancellationToken.
        /// </summary>
        /// <param name="fileName">Executable name or path (e.g., msiexec.exe).</param>
        /// <param name="arguments">Command-line arguments (may be null or empty).</param>
        /// <param name="workingDirectory">Optional working directory. If null or not existing, current directory is used.</param>
        /// <param name="cancellationToken">Token used to cancel the process execution.</param>
        /// <returns>A <see cref="Result"/> containing exit code and captured IO.</returns>
        public static async Task<Result> ExecuteAsync(
            string fileName,
            string? arguments = null,
            string? workingDirectory = null,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("fileName must be provided.", nameof(fileName));
            }

            // Both streams are redirected and read asynchronously below, so a tool that fills one
            // pipe cannot block while the other is being waited on.
            var psi = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments ?? string.Empty,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            if (!string.IsNullOrEmpty(workingDirectory) && Directory.Exists(workingDirectory))
            {
                psi.WorkingDirectory = workingDirectory;
            }

            using var process = new Process { StartInfo = psi };

            var stdout = new StringBuilder();
            var stderr = new StringBuilder();

            // The handlers are attached before Start, so no early output line is missed.
            process.OutputDataReceived += (_, e) =>
            {
                if (e.Data != null)
                {
                    stdout.AppendLine(e.Data);
                }
            };

            process.ErrorDataReceived += (_, e) =>
            {
                if (e.Data != null)
                {
                    stderr.AppendLine(e.Data);
                }
            };

            // Start the process
            process.Start();

            // Begin asynchronous reading of output streams
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            try
            {
                // Wait asynchronously for process exit or cancellation
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation requested — try to terminate the process and its children
                try
                {
                    if (!process.HasExited)
                    {
                        // The whole process tree is killed so child processes an installer starts
                        // do not outlive the cancellation.
                        process.Kill(entireProcessTree: true);
                    }
                }
                catch
                {
                    // Ignore exceptions during forced termination
                }

                // After the kill attempt the cancellation still reaches the caller; no Result is
                // returned for a cancelled run.
                throw;
            }

            // Ensure all pending output and error data has been read
            try { process.WaitForExit(); } catch { }

            return new Result
            {
                ExitCode = process.ExitCode,
                StandardOutput = stdout.ToString(),
                StandardError = stderr.ToString()
            };
        }
    }
}
