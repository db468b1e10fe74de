using System.IO;
using System;

namespace Obdenix.Runtime.UiSetup.Services
{
    /// <summary>
    /// File-based logging service for troubleshooting setup issues.
    /// Logs are written to C:\ProgramData\Obdenix\LocalState\Logs\Setup\ObdenixSetup_*.log
    /// </summary>
    static class LogService
    {
        /// <summary>
        /// Stays null until Initialize runs, and WriteEntry skips the file while it is null, so
        /// entries logged before Initialize reach only the console.
        /// </summary>
        private static string _logFilePath;
        private static bool _logToConsole;
        private const string LogFilePrefix = "ObdenixSetup";
        private const int MaxLogFiles = 10;

        /// <summary>
        /// Initializes the logging service. Call this at application startup.
        /// </summary>
        /// <param name="logDirectory">Target directory for log file. Defaults to C:\ProgramData\Obdenix\LocalState\Logs\Setup.</param>
        /// <param name="logToConsole">If true, log messages are also written to the console (stdout).</param>
        public static void Initialize(string logDirectory = null, bool logToConsole = false)
        {
            _logToConsole = logToConsole;

            if (string.IsNullOrEmpty(logDirectory))
            {
                logDirectory = @"C:\ProgramData\Obdenix\LocalState\Logs\Setup";
            }

            // Any failure creating the folder or purging old logs switches to the temp folder, so
            // the log is still written when the shared folder cannot be used.
            try
            {
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }

                // Cleanup old log files to prevent unlimited accumulation
                Obdenix.Setup.Shared.SetupCleanup.PurgeOldLogFiles(logDirectory, "ObdenixSetup_*.log", MaxLogFiles);

                // The name has second resolution, for example ObdenixSetup_20240105_093012.log,
                // so two starts within the same second append to one file.
                _logFilePath = Path.Combine(logDirectory, $"{LogFilePrefix}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            }
            catch
            {
                // Fallback to temp directory
                _logFilePath = Path.Combine(Path.GetTempPath(), $"{LogFilePrefix}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            }

            // These lines are written only after the path is set, so they land in the chosen file.
            Log("Obdenix Runtime Setup started");
            Log("Log file: " + _logFilePath);
            Log("Version: " + (App.SetupInfo?.Version ?? "unknown"));
            Log($"OS Build: {Environment.OSVersion.Version.Build}");
        }

        /// <summary>
        /// Writes an informational message to the log file.
        /// </summary>
        public static void Log(string message)
        {
            string logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [INFO] {message}";
            WriteEntry(logEntry);
        }

        /// <summary>
        /// Writes a warning message to the log file.
        /// </summary>
        public static void LogWarning(string message)
        {
            string logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [WARN] {message}";
            WriteEntry(logEntry);
        }

        /// <summary>
        /// Writes an error message to the log file.
        /// </summary>
        public static void LogError(string message, Exception ex = null)
        {
            string logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [ERROR] {message}";
            if (ex != null)
            {
                // Entries with an exception span several lines, and only the first line carries
                // the timestamp and level prefix.
                logEntry += $"\n  Exception: [{ex.GetType().Name}] {ex.Message}";
                if (ex.InnerException != null)
                {
                    logEntry += $"\n  Inner: [{ex.InnerException.GetType().Name}] {ex.InnerException.Message}";
                }
                logEntry += $"\n  StackTrace: {ex.StackTrace}";
            }
            WriteEntry(logEntry);
        }

        /// <summary>
        /// Serializes appends so entries from concurrent threads do not interleave within the file.
        /// </summary>
        private static readonly object _lock = new object();

        private static void WriteEntry(string logEntry)
        {
            // Console output happens before the path check, so it works even when no file is set.
            if (_logToConsole) Console.WriteLine(logEntry);
            
            if (string.IsNullOrEmpty(_logFilePath))
            {
                return;
            }

            lock (_lock)
            {
                try
                {
                    // Each entry opens and closes the file, so nothing is buffered and earlier
                    // entries survive a crash.
                    File.AppendAllText(_logFilePath, logEntry + Environment.NewLine);
                }
                catch
                {
                    // Silently fail if logging fails (e.g., access denied)
                }
            }
        }
    }
}
