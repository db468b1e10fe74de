namespace Obdenix.HUB.Setup.Services
{
    using System;
    using System.IO;
    using System.Text;
    using Obdenix.HUB.Setup.Shared.Services;

    /// <summary>
    /// Provides centralized logging functionality for the setup process.
    /// Logs to a file and, optionally, to the console.
    /// </summary>
    public static class LogService
    {
        private static string? _logFile;
        private static StreamWriter? _writer;
        private static readonly object _lock = new();
        private static bool _logToConsole = false;
        private static bool _initialized = false;
        private const string DefaultLogFilePrefix = "ObdenixHubSetup";
        private const int MaxLogFiles = 10;

        /// <summary>Full path of the current log file (for surfacing in error messages).</summary>
        public static string? LogFilePath => _logFile;

        /// <summary>
        /// Initializes the log file. Creates a log file in C:\ProgramData\Obdenix\LocalState\Logs\Setup
        /// (or the given directory) and keeps only the most recent log files of the same prefix.
        /// </summary>
        /// <param name="logDirectory">Directory to store log files.</param>
        /// <param name="logToConsole">If true, copy log messages to console as well.</param>
        /// <param name="logFilePrefix">File name prefix for the log file (e.g. "ObdenixHubSetup" or "14654_PkgInst").</param>
        public static void Initialize(string? logDirectory = null, bool logToConsole = false, string? logFilePrefix = null)
        {
            // A second call is ignored, so the first caller's directory, prefix and console
            // setting stay for the whole process.
            if (_initialized) return;
            var prefix = string.IsNullOrEmpty(logFilePrefix) ? DefaultLogFilePrefix : logFilePrefix;
            _logToConsole = logToConsole;
            var dir = logDirectory
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Obdenix", "LocalState", "Logs", "Setup");
            // If the requested directory cannot be created, logging moves to a folder under the
            // temp path; a failure there is not caught and escapes Initialize.
            try { Directory.CreateDirectory(dir); } catch { dir = Path.Combine(Path.GetTempPath(), DefaultLogFilePrefix); Directory.CreateDirectory(dir); }

            // Enforce the log retention bound before this run creates its own file, so the cap holds
            // even on machines where setup is re-run under a new per-run name (pkginst_*.log).
            SetupCleanup.PurgeOldLogFiles(dir, prefix + "_*.log", MaxLogFiles);

            // Local time to the second is in the name, so two runs with one prefix in the same
            // second share a file; Append mode adds to it instead of truncating.
            var fileName = $"{prefix}_{DateTime.Now:yyyyMMdd_HHmmss}.log";
            _logFile = Path.Combine(dir, fileName);
            try
            {
                // FileShare.ReadWrite lets the log be opened and read while setup still writes to
                // it.
                var fs = new FileStream(_logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                _writer = new StreamWriter(fs, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true))
                {
                    AutoFlush = true
                };
            }
            catch
            {
                // fallback: disable stream writer and append directly
                _writer = null;
            }
            // The flag is set even when no writer could be opened; WriteEntry then falls back to
            // appending to the file per line.
            _initialized = true;
            try
            {
                var process = System.Diagnostics.Process.GetCurrentProcess();
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                WriteEntry("INFO", $"Logger initialized. File: {_logFile}");
                WriteEntry("INFO", $"Assembly version: {assembly.GetName().Version}");
                WriteEntry("INFO", $"OS: {Environment.OSVersion}, 64-bit: {Environment.Is64BitOperatingSystem}");
                WriteEntry("INFO", $"Current dir: {Environment.CurrentDirectory}");
                WriteEntry("INFO", $"Process: {process.MainModule?.FileName}");
            }
            catch { }
        }

        /// <summary>Writes an informational log entry (INFO).</summary>
        public static void Log(string message) => WriteEntry("INFO", message);

        public static void LogWarning(string message) => WriteEntry("WARN", message);

        public static void LogError(string message, Exception? ex = null)
        {
            if (ex == null) {
                WriteEntry("ERROR", message);
            } else {
                var sb = new StringBuilder();
                sb.Append(message);
                sb.Append(" | ")
                  .Append(ex.GetType().Name)
                  .Append(": ")
                  .Append(ex.Message);
                if (ex.InnerException != null) {
                    sb.Append(" | Inner: ")
                      .Append(ex.InnerException.GetType().Name)
                      .Append(": ")
                      .Append(ex.InnerException.Message);
                }
                sb.AppendLine();
                sb.Append(ex.StackTrace);
                WriteEntry("ERROR", sb.ToString());
            }
        }

        private static void WriteEntry(string level, string message)
        {
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{level}] {message}";

            // Console output happens before the initialized check, so messages logged before
            // Initialize reach only the console.
            if (_logToConsole) {
                try { Console.WriteLine(line); } catch { }
            }

            if (!_initialized || _logFile is null) return;

            try {
                // The lock serializes writers, because a StreamWriter is not safe for concurrent
                // writes.
                lock (_lock) {
                    if (_writer is not null) {
                        _writer.WriteLine(line);
                    } else {
                        // Each fallback write opens and closes the file, and any failure is
                        // swallowed so logging never throws to its caller.
                        File.AppendAllText(_logFile, line + Environment.NewLine, Encoding.UTF8);
                    }
                }
            } catch {
            }
        }
    }
}
