using System.Diagnostics;

namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Runs the Windows service control tool (sc.exe) and returns its exit code and output.
/// </summary>
internal static class ServiceControlCommand
{
    public const int ServiceDoesNotExist = 1060;
    public const int ServiceExists = 1073;
    public const int ServiceMarkedForDelete = 1072;

    public static async Task<(int ExitCode, string Output)> RunAsync(IEnumerable<string> arguments, CancellationToken cancellationToken)
    {
        var startInfo = new ProcessStartInfo("sc.exe")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (string argument in arguments)
            startInfo.ArgumentList.Add(argument);

        using var process = System.Diagnostics.Process.Start(startInfo)
            ?? throw new InvalidOperationException("sc.exe could not be started.");
        Task<string> output = process.StandardOutput.ReadToEndAsync(cancellationToken);
        Task<string> error = process.StandardError.ReadToEndAsync(cancellationToken);
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        return (process.ExitCode, ((await output.ConfigureAwait(false)) + (await error.ConfigureAwait(false))).Trim());
    }
}
