/*
 * Runs one resolved command line through cmd.exe /S /C, optionally waiting with a timeout and
 * judging the exit code. Command, Arguments and WorkingDirectory are first resolved against the
 * task context, then joined into a single cmd.exe argument string. When waiting, both output
 * streams are drained while a linked token enforces TimeoutSeconds. A caller cancel propagates,
 * while a timeout or a disallowed exit code either throws or is only reported, depending on
 * FailOnNonZeroExitCode. Failure messages carry the last lines of stderr, or of stdout when stderr
 * is blank, built by FormatOutputTail.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Commands;

public class ExecuteCommandTask : ISetupTask
{
    public string Command { get; set; } = string.Empty;
    public string? Arguments { get; set; }
    public string? WorkingDirectory { get; set; }
    public bool WaitForExit { get; set; } = true;
    /// <summary>
    /// Seconds the child may run when WaitForExit is true; the default 300 allows five minutes
    /// before the process is killed.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 300;

    /// <summary>
    /// If true (default), a non-zero exit code fails the task. Set false for commands
    /// where non-zero exit is expected behavior — or pair this with AdditionalSuccessExitCodes.
    /// </summary>
    public bool FailOnNonZeroExitCode { get; set; } = true;

    /// <summary>Exit codes that count as success even when FailOnNonZeroExitCode is true.</summary>
    public List<int> AdditionalSuccessExitCodes { get; set; } = new();

    public ExecuteCommandTask()
    {
    }

    public ExecuteCommandTask(string command, string? arguments = null, string? workingDirectory = null, bool waitForExit = true, int timeoutSeconds = 300)
    {
        Command = command;
        Arguments = arguments;
        WorkingDirectory = workingDirectory;
        WaitForExit = waitForExit;
        TimeoutSeconds = timeoutSeconds;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var resolvedCommand = context.Resolve(Command);
        var resolvedArguments = Arguments != null ? context.Resolve(Arguments) : null;
        var resolvedWorkingDir = WorkingDirectory != null ? context.Resolve(WorkingDirectory) : null;

        progress?.Report(new TaskProgress { Message = $"Executing command: {resolvedCommand}" });

        // Wrap in cmd.exe so .cmd/.bat files run and piping/redirection works.
        // The whole command line is passed as one string: cmd.exe /S /C ""C:\path cli.cmd" -v"
        var commandWithQuotes = resolvedCommand.Contains(' ') && !resolvedCommand.StartsWith('"')
            ? $"\"{resolvedCommand}\""
            : resolvedCommand;
        // Before this, a command containing a space that is not already quoted gets wrapped, so
        // C:\Tools\my cli.cmd becomes "C:\Tools\my cli.cmd". Arguments are appended after a single
        // space only when they are non-empty.
        var commandLine = string.IsNullOrEmpty(resolvedArguments)
            ? commandWithQuotes
            : $"{commandWithQuotes} {resolvedArguments}";

        // Redirecting output needs UseShellExecute false, and CreateNoWindow keeps the console
        // hidden.
        var startInfo = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = $"/S /C \"{commandLine}\"",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        // A null or empty resolved directory leaves the child in the current process's working
        // directory.
        if (!string.IsNullOrEmpty(resolvedWorkingDir))
            startInfo.WorkingDirectory = resolvedWorkingDir;

        using var process = System.Diagnostics.Process.Start(startInfo);

        // Process.Start can return null. FailOnNonZeroExitCode decides whether that throws or is
        // only reported, the same rule applied to timeouts and disallowed exit codes.
        if (process == null)
        {
            if (FailOnNonZeroExitCode)
                throw new InvalidOperationException($"Failed to start command: {resolvedCommand}");
            progress?.Report(new TaskProgress { Message = $"Failed to start command: {resolvedCommand}" });
            return;
        }

        // With WaitForExit false, the task reports completion right after starting and never
        // inspects the exit code.
        if (WaitForExit)
        {
            // Start reading both streams before waiting, so full redirected pipes
            // can't block the child process.
            var outputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var errorTask = process.StandardError.ReadToEndAsync(cancellationToken);

            // Linking to the caller's token lets a single wait observe both user cancellation and
            // the timeout. The catch below tells them apart by checking the caller's token.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(TimeoutSeconds));

            try
            {
                await process.WaitForExitAsync(timeoutCts.Token);
            }
            catch (OperationCanceledException)
            {
                // Kill is attempted for both causes, and any exception it raises is ignored so the
                // cancellation or timeout outcome below still applies.
                try { process.Kill(); } catch { }
                cancellationToken.ThrowIfCancellationRequested(); // real user cancel → pass through

                // Otherwise it was our own timeout: treat like a non-zero exit.
                progress?.Report(new TaskProgress { Message = $"Command timed out: {resolvedCommand}" });
                if (FailOnNonZeroExitCode) throw new TimeoutException($"Command timed out after {TimeoutSeconds}s: {resolvedCommand}");
                return;
            }

            // The reads are awaited only after exit, when both streams have reached their end.
            var output = await outputTask;
            var error = await errorTask;
            var exitCode = process.ExitCode;

            // Example: exit code 3 with AdditionalSuccessExitCodes containing 3 counts as success.
            // Without that entry it throws, or is only reported when FailOnNonZeroExitCode is
            // false.
            bool success = exitCode == 0 || AdditionalSuccessExitCodes.Contains(exitCode);
            if (!success && FailOnNonZeroExitCode)
            {
                // The message shows the full commandLine including arguments, unlike the progress
                // messages, which show only the command.
                throw new InvalidOperationException(
                    $"Command failed with exit code {exitCode}: {commandLine}{FormatOutputTail(output, error)}");
            }
            if (!success)
                progress?.Report(new TaskProgress { Message = $"Command exited with code {exitCode} (ignored): {resolvedCommand}" });
        }

        progress?.Report(new TaskProgress { Message = $"Command executed: {resolvedCommand}" });
    }

    /// <summary>
    /// Prefers stderr, falls back to stdout only when stderr is blank, and keeps at most the last
    /// five lines. Example: twelve lines give lines[7..], the final five; three lines give
    /// Math.Max(0, -2) = 0, so all three are kept. The leading newline puts the tail below the
    /// exit-code message, and blank input yields an empty string so nothing is appended.
    /// </summary>
    private static string FormatOutputTail(string output, string error)
    {
        var blob = !string.IsNullOrWhiteSpace(error) ? error : output;
        if (string.IsNullOrWhiteSpace(blob)) return string.Empty;
        var lines = blob.Trim().Split('\n');
        var tail = string.Join("\n", lines[Math.Max(0, lines.Length - 5)..]).Trim();
        return "\n" + tail;
    }
}
