/*
 * Tries to delete every .log file anywhere under the logs folder of the given logging path, then
 * recreates the global Serilog logger on that same path.
 */
using Obdenix.HUB.Flows.Common.Logging;
using Serilog;

namespace Obdenix.HUB.RuntimeService.Helpers
{
    internal static class LogHelper
    {
        public static Task DeleteAllLogFilesAsync(string? loggingPath)
        {
            var logFiles = Directory.GetFiles(Path.Combine(loggingPath, "logs"), "*.log", SearchOption.AllDirectories);

            // The logger is closed first so that it releases its open log files. A file that still
            // cannot be deleted is skipped without any message.
            Serilog.Log.CloseAndFlush();
            foreach (var file in logFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch {}
            }

            Log.Logger = HostLoggerProvider.CreateLogger(loggingPath);
            return Task.CompletedTask;
        }
    }
}
