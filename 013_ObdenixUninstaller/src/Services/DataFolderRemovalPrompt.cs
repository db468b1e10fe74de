using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Windows;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.Uninstaller.Services;

/// <summary>
/// Asks whether the Hub's data folder should be deleted during uninstall, and deletes it
/// once every guard has agreed.
/// </summary>
internal static class DataFolderRemovalPrompt
{
    /// <summary>
    /// How long files that are still in use are retried before the rest is scheduled for deletion
    /// at the next restart.
    /// </summary>
    internal static TimeSpan RetryWindow { get; set; } = TimeSpan.FromSeconds(30);

    internal static readonly string[] HubProcessNames = ["Obdenix.HUB", "Obdenix.HUB.RuntimeService", "configurator"];

    /// <summary>
    /// <c>MOVEFILE_DELAY_UNTIL_REBOOT</c> without a target: the item is deleted at the next restart.
    /// </summary>
    private const int MoveFileDelayUntilReboot = 0x4;

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool MoveFileEx(string lpExistingFileName, string? lpNewFileName, int dwFlags);

    /// <summary>
    /// Asks the user whether the data folder should be deleted. Returns false when there is no
    /// deletable data folder or the user declines.
    /// </summary>
    public static bool AskInteractive()
    {
        var dataPath = ReadDeletableDataPath();
        if (dataPath is null) return false;

        // No is the default button, so pressing Enter keeps the data.
        var answer = MessageBox.Show(
            $"Also delete the Hub's data folder?\n\n{dataPath}\n\n" +
            "It holds the uploaded files, Hub Flows and update packages of this installation. " +
            "Keeping it preserves them for a later reinstall.",
            $"Uninstall {App.ProductName}", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

        LogService.Log(answer == MessageBoxResult.Yes
            ? "Data folder removal: accepted by the user."
            : "Data folder removal: declined — the data folder is kept.");
        return answer == MessageBoxResult.Yes;
    }

    public static void Execute(bool remove)
    {
        try
        {
            // Declining skips everything, including the guards, so nothing is read or logged.
            if (!remove) return;

            // The guards run again at execution time because the folder or database state may have
            // changed since the prompt.
            var dataPath = ReadDeletableDataPath();
            if (dataPath is null)
            {
                LogService.Log("Data folder removal skipped: no deletable data folder (guards refused or none recorded).");
                return;
            }

            // When leftovers were scheduled for restart, the vendor folder is left alone since it
            // is not empty yet.
            if (!RemoveDirectory(dataPath, RetryWindow)) return;

            // The parent folder goes too once it is left empty.
            var vendorRoot = Path.GetDirectoryName(dataPath);
            // The vendor folder is removed only when nothing else is in it, so other products'
            // data in it is left alone.
            if (vendorRoot is not null && Directory.Exists(vendorRoot)
                && !Directory.EnumerateFileSystemEntries(vendorRoot).Any())
            {
                Directory.Delete(vendorRoot);
                LogService.Log($"Removed the now-empty vendor folder: {vendorRoot}");
            }
        }
        catch (Exception ex)
        {
            // Best effort and never a wizard error.
            LogService.Log($"Data folder removal failed (kept): {ex.Message}");
        }
    }

    /// <summary>
    /// Deletes <paramref name="dataPath"/>, stopping Hub processes that still hold files in it and
    /// retrying until <paramref name="retryWindow"/> has passed. What is left then is scheduled for
    /// deletion at the next restart.
    /// </summary>
    internal static bool RemoveDirectory(string dataPath, TimeSpan retryWindow)
    {
        var deadline = Stopwatch.StartNew();
        var stuck = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var ownProcesses = new HashSet<int>();
        List<string> rootBlockers;

        while (true)
        {
            rootBlockers = DeleteTree(dataPath);
            if (!Directory.Exists(dataPath))
            {
                LogService.Log(deadline.Elapsed.TotalSeconds >= 1
                    ? $"Data folder removed after {deadline.Elapsed.TotalSeconds:F1} s: {dataPath}"
                    : $"Data folder removed: {dataPath}");
                return true;
            }

            // Lock lookup is capped at 500 paths per pass to keep each query bounded when many
            // files are held.
            foreach (var process in FileLockers.Find(rootBlockers.Take(500).ToList()))
            {
                using (process)
                {
                    var name = SafeName(process);
                    // Only the listed Hub processes are killed; any other holder is logged once
                    // and waited for until the window closes.
                    if (HubProcessNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                    {
                        // A Hub process is stopped at most once; if it survives the kill, later
                        // passes only wait for it.
                        if (!ownProcesses.Add(process.Id)) continue;
                        StopHubProcess(process, name);
                    }
                    else if (stuck.Add($"{name} ({process.Id})"))
                    {
                        LogService.Log($"Data folder: \"{name}\" (process {process.Id}) still uses files in it — waiting for it.");
                    }
                }
            }

            // The deadline is checked after a deletion attempt, so even a zero window makes one
            // full pass before scheduling leftovers.
            if (deadline.Elapsed >= retryWindow) break;
            // Half a second between passes gives stopped processes time to release their handles.
            Thread.Sleep(500);
        }

        // The count covers only items that MoveFileEx accepted; scheduling needs rights to write
        // the pending-rename list, so it can fall short of what remains.
        var unhandled = ScheduleForRestart(dataPath);
        LogService.Log($"Data folder could not be removed completely: {rootBlockers.Count} file(s) still in use " +
            $"after {retryWindow.TotalSeconds:F0} s" +
            (stuck.Count > 0 ? " by " + string.Join(", ", stuck) : string.Empty) +
            $". {unhandled} remaining item(s) are deleted at the next restart: {dataPath}");
        foreach (var file in rootBlockers.Take(20)) LogService.Log($"  in use: {file}");
        return false;
    }

    /// <summary>
    /// One deletion pass: all files first, then every empty directory, deepest first. Returns the
    /// files that could not be deleted.
    /// </summary>
    private static List<string> DeleteTree(string root)
    {
        var locked = new List<string>();
        if (!Directory.Exists(root)) return locked;

        foreach (var file in SafeEnumerate(() => Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)))
        {
            try
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            catch { locked.Add(file); }
        }

        // Longer paths are deeper paths, so sorting by length descending deletes children before
        // parents, and the root is tried last.
        foreach (var directory in SafeEnumerate(() => Directory.EnumerateDirectories(root, "*", SearchOption.AllDirectories))
                     .OrderByDescending(d => d.Length).Append(root))
        {
            try
            {
                // Only empty directories are deleted; one still holding a locked file stays until
                // a later pass.
                if (Directory.EnumerateFileSystemEntries(directory).Any()) continue;
                // Resetting the attributes clears read-only and similar flags that would otherwise
                // block Directory.Delete.
                File.SetAttributes(directory, FileAttributes.Directory);
                Directory.Delete(directory);
            }
            catch { /* a busy child keeps its directories alive — the next pass takes them */ }
        }

        return locked;
    }

    private static List<string> SafeEnumerate(Func<IEnumerable<string>> enumerate)
    {
        // An enumeration failure, such as the root vanishing mid-pass, yields an empty list so the
        // pass goes on.
        try { return enumerate().ToList(); }
        catch { return new List<string>(); }
    }

    /// <summary>
    /// Stops a Hub process that still uses files in the data folder and waits up to five seconds
    /// for it to exit.
    /// </summary>
    private static void StopHubProcess(Process process, string name)
    {
        try
        {
            LogService.Log($"Data folder: stopping \"{name}\" (process {process.Id}), which still uses files in it.");
            process.Kill(entireProcessTree: true);
            // Waiting at most five seconds keeps one unresponsive process from using up the retry
            // window alone.
            process.WaitForExit(5000);
        }
        catch (Exception ex)
        {
            LogService.Log($"Data folder: could not stop \"{name}\" (process {process.Id}): {ex.Message}");
        }
    }

    private static string SafeName(Process process)
    {
        // ProcessName throws once the process has exited; a placeholder keeps the logging going.
        try { return process.ProcessName; }
        catch { return "process"; }
    }

    /// <summary>
    /// Schedules all remaining files, then the directories deepest first, then the root itself for
    /// deletion at the next restart. Returns how many items were scheduled.
    /// </summary>
    private static int ScheduleForRestart(string root)
    {
        var handled = 0;
        foreach (var item in SafeEnumerate(() => Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                     .Concat(SafeEnumerate(() => Directory.EnumerateDirectories(root, "*", SearchOption.AllDirectories))
                         .OrderByDescending(d => d.Length))
                     .Append(root))
        {
            // A null target with this flag queues a delete at restart; the files were listed first
            // and directories deepest first so each directory is empty when its turn comes.
            if (MoveFileEx(item, null, MoveFileDelayUntilReboot)) handled++;
        }

        return handled;
    }

    /// <summary>
    /// Reads the recorded data folder and returns its full path only if every guard allows deleting it.
    /// </summary>
    internal static string? ReadDeletableDataPath()
    {
        try
        {
            var exeDir = Path.GetDirectoryName(Environment.ProcessPath);
            var dataPath = ReadManifestVariable(exeDir, "DataPath");
            // No recorded path, or one that no longer exists, means there is nothing to delete.
            if (string.IsNullOrWhiteSpace(dataPath) || !Directory.Exists(dataPath)) return null;

            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obdenix");
            var dataFull = Path.GetFullPath(dataPath).TrimEnd('\\', '/');
            var rootFull = Path.GetFullPath(root).TrimEnd('\\', '/');
            // Appending the separator keeps a sibling such as "Obdenix2" from passing as inside
            // the root, and because only paths strictly below the root pass, the vendor folder
            // itself is never returned.
            if (!dataFull.StartsWith(rootFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                LogService.Log($"Data folder \"{dataPath}\" is outside \"{root}\" — not touched.");
                return null;
            }

            var appSettingsPath = Path.Combine(ReadManifestVariable(exeDir, "InstallPath") ?? string.Empty, "appsettings.json");

            // Deleting the folder is refused unless ownership of the database is proven; a missing
            // or unreadable appsettings.json therefore keeps the folder.
            if (!HubDatabaseOwnership.IsProvenSoleOwnerByAppSettings(appSettingsPath))
            {
                LogService.Log("Data folder kept: this installation is not provably the sole owner of its database.");
                return null;
            }

            // The Hub's live settings may point to folders outside the recorded data folder.
            if (LiveRowPointsElsewhere(appSettingsPath, dataFull))
            {
                LogService.Log("Data folder kept: the Hub's live settings reference folders outside it.");
                return null;
            }

            return dataFull;
        }
        catch (Exception ex)
        {
            LogService.Log($"Data folder check failed — keeping the folder: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Any folder setting in the database that points outside the data folder vetoes the removal.
    /// Unreadable database → false.
    /// </summary>
    private static bool LiveRowPointsElsewhere(string appSettingsPath, string dataPathFull)
    {
        try
        {
            var connectionString = HubConnectionString.TryRead(appSettingsPath);
            if (connectionString is null) return false;

            using var connection = new SqlConnection(connectionString);
            connection.Open();
            foreach (var name in new[] { "FileStorageRoot",
                                         "HubFlowFolder",
                                         "BoxUpdatePackageFolder",
                                         "WebRuntimeFolder" })
            {
                using var command = new SqlCommand("SELECT SettingValue FROM Settings WHERE SettingName = @n", connection);
                command.Parameters.AddWithValue("@n", name);
                // Missing rows, non-string values and blanks place no constraint on the removal.
                if (command.ExecuteScalar() is not string value || string.IsNullOrWhiteSpace(value)) continue;
                // A lone backslash is treated as the application's own folder, so it is skipped
                // instead of being resolved to the root of the current drive.
                if (value.Trim() == "\\") continue; // `\` = the same application folder
                var trimmed = value.Trim().TrimEnd('\\', '/');
                // Relative values resolve inside the application folder, so they cannot point
                // outside the data folder.
                if (!Path.IsPathFullyQualified(trimmed)) continue; // relative = the same application folder
                var candidateFull = Path.GetFullPath(trimmed).TrimEnd('\\', '/');
                // Equality or a separator-bounded prefix: "C:\Data\Hub" matches itself and
                // "C:\Data\Hub\Flows", but not "C:\Data\HubOld".
                var under = candidateFull.Equals(dataPathFull, StringComparison.OrdinalIgnoreCase)
                            || candidateFull.StartsWith(dataPathFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
                if (!under) return true;
            }

            return false;
        }
        catch
        {
            // An unreadable database never vetoes removal here; the ownership guard has already
            // passed by the time this runs.
            return false;
        }
    }

    private static string? ReadManifestVariable(string? exeDir, string name)
    {
        try
        {
            if (string.IsNullOrEmpty(exeDir)) return null;
            var path = Path.Combine(exeDir, "uninstall.json");
            if (!File.Exists(path)) return null;
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (doc.RootElement.TryGetProperty("variables", out var variables)
                && variables.TryGetProperty(name, out var value))
                return value.GetString();
        }
        catch { }
        return null;
    }
}
