/*
 * Static logger for the setup. Initialize picks a log directory, purges older setup logs down to a
 * limit and names a new timestamped file. Log, LogWarning and LogError prefix each entry with a
 * millisecond timestamp and a level tag, then append it. Until Initialize sets the file path,
 * entries go only to the console, and only when console output is enabled. Writes are serialized
 * by a lock, and any write error is swallowed, so a logging call never throws into its caller.
 */
using System;
using System.IO;

namespace Obdenix.Designer.Setup.Services
{
    internal static class LogService
    {
        private static readonly object _lock = new object();
        private const string LogFilePrefix = "ObdenixDesignerSetup";
        /// <summary>
        /// This is the limit handed to the shared purge routine for old log files matching the
        /// setup's name pattern.
        /// </summary>
        private const int MaxLogFiles = 10;
        private static string? _logFilePath;
        private static bool _logToConsole;

        public static void Initialize(string? logDirectory = null, bool logToConsole = false)
        {
            _logToConsole = logToConsole;

            if (string.IsNullOrEmpty(logDirectory))
            {
                logDirectory = "C:\\ProgramData\\Obdenix\\LocalState\\Logs\\Setup";
            }

            try
            {
                if (!Directory.Exists(logDirectory))
                    Directory.CreateDirectory(logDirectory);

                // The purge runs before the new file name is chosen, and any failure here falls
                // through to the temp folder fallback.
                Obdenix.Setup.Shared.SetupCleanup.PurgeOldLogFiles(logDirectory, "ObdenixDesignerSetup_*.log", MaxLogFiles);

                _logFilePath = Path.Combine(logDirectory, $"{LogFilePrefix}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            }
            catch
            {
                // If creating or purging the directory fails, the log goes to the user's temp
                // folder, using the same prefix_yyyyMMdd_HHmmss.log name pattern.
                _logFilePath = Path.Combine(Path.GetTempPath(), $"{LogFilePrefix}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            }

            Log("Obdenix Designer Setup started");
            Log($"Log file: {_logFilePath}");
            // SetupInfo may still be null at this point, so the version falls back to the text
            // unknown.
            Log($"Version: {App.SetupInfo?.Version ?? "unknown"}");
            Log($"OS Build: {Environment.OSVersion.Version.Build}");
        }

        public static void Log(string message)
        {
            var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [INFO] {message}";
            WriteEntry(logEntry);
        }

        public static void LogWarning(string message)
        {
            var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [WARN] {message}";
            WriteEntry(logEntry);
        }

        public static void LogError(string message, Exception? ex = null)
        {
            var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [ERROR] {message}";
            if (ex != null)
            {
                // Only one level of inner exception is recorded, and the stack trace is that of
                // the outer exception.
                logEntry += $"\n  Exception: [{ex.GetType().Name}] {ex.Message}";
                if (ex.InnerException != null)
                    logEntry += $"\n  Inner: [{ex.InnerException.GetType().Name}] {ex.InnerException.Message}";
                logEntry += $"\n  StackTrace: {ex.StackTrace}";
            }
            WriteEntry(logEntry);
        }

        private static void WriteEntry(string logEntry)
        {
            // Console output happens outside the lock, and even before a file path exists.
            if (_logToConsole)
                Console.WriteLine(logEntry);

            if (string.IsNullOrEmpty(_logFilePath))
                return;

            lock (_lock)
            {
                try
                {
                    // The file is opened and closed for every entry, so the log can be read while
                    // setup runs and nothing is left to flush at exit.
                    File.AppendAllText(_logFilePath, logEntry + Environment.NewLine);
                }
                catch
                {
                    // Ignore logging errors
                }
            }
        }
    }
}
