/*
 * Appends timestamped, level-tagged lines to a single log file per run. The path is chosen on
 * first use and then kept: under ProgramData, otherwise under temp, and as a last resort a bare
 * file name. Older uninstaller logs in the chosen folder are pruned to MaxLogFiles at that moment.
 * One lock serialises both the path creation and the writes, and every write failure is swallowed.
 */
namespace Obdenix.Uninstaller.Services;

internal static class LogService
{
    private const string LogFilePrefix = "ObdenixHubUninstaller";

    private const int MaxLogFiles = 10;

    private static readonly object Lock = new();

    private static string? _logFile;

    /// <summary>
    /// Shared setup log folder under ProgramData (LocalState\Logs\Setup); a folder in the user temp
    /// directory when that is not writable.
    /// </summary>
    public static string LogFilePath
    {
        get
        {
            // Fast path once the path exists; the ??= inside the lock makes sure only one thread
            // creates it.
            if (_logFile is not null)
            {
                return _logFile;
            }

            lock (Lock)
            {
                _logFile ??= CreateLogFilePath();
            }

            return _logFile;
        }
    }

    private static string CreateLogFilePath()
    {
        string logFolder;
        try
        {
            logFolder = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                "Obdenix", "LocalState", "Logs", "Setup");
            System.IO.Directory.CreateDirectory(logFolder);
        }
        catch
        {
            try
            {
                logFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ObdenixHubSetup");
                System.IO.Directory.CreateDirectory(logFolder);
            }
            catch
            {
                // A relative name, resolved against the current working directory; no pruning
                // happens in this case.
                return $"{LogFilePrefix}.log";
            }
        }

        Obdenix.HUB.Setup.Shared.Services.SetupCleanup.PurgeOldLogFiles(
            logFolder,
            "ObdenixHubUninstaller_*.log",
            MaxLogFiles);

        // The timestamp has one-second resolution and records when the path was first requested.
        return System.IO.Path.Combine(
            logFolder,
            $"{LogFilePrefix}_{System.DateTime.Now:yyyyMMdd_HHmmss}.log");
    }

    public static void Log(string message)
    {
        Write("INFO ", message);
    }

    public static void LogWarning(string message)
    {
        Write("WARN ", message);
    }

    public static void LogError(string message, System.Exception? ex = null)
    {
        // The exception goes on the next line in its full ToString form, including the stack
        // trace.
        Write("ERROR", ex is null ? message : $"{message}{System.Environment.NewLine}{ex}");
    }

    private static void Write(string level, string message)
    {
        try
        {
            // The LogFilePath getter locks the same object again; C# lock is re-entrant, so this
            // cannot deadlock.
            lock (Lock)
            {
                System.IO.File.AppendAllText(
                    LogFilePath,
                    $"{System.DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{System.Environment.NewLine}",
                    System.Text.Encoding.UTF8);
            }
        }
        catch
        {
            // Logging must never break uninstall flow.
        }
    }
}
