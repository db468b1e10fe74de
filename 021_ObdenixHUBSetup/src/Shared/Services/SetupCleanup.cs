using System.Runtime.InteropServices;
using System.Text;

namespace Obdenix.HUB.Setup.Shared.Services;

/// <summary>
/// Cleanup logic for stale bundle-extraction folders, leftover 7-Zip tool folders in the
/// temp directories and old log files.
///
/// Kept as a pure-static helper so unit tests can drive it against a fake temp
/// tree.
/// </summary>
public static class SetupCleanup
{
    /// <summary>
    /// Folder names that belong to Obdenix bundle-extraction artifacts. Used
    /// to filter .net/&lt;container&gt;/* to our own dirs only.
    /// </summary>
    private static readonly string[] ProductFolderPatterns =
    {
        "Obdenix*",   // ZalveLix
        "uninstall",    // VelopackUninstall
        "api_uninstall" // VelopackApiUninstall
    };

    /// <summary>
    /// Name prefix of the product folders that hold nothing but our own extractions.
    /// </summary>
    private const string ProductFolderPrefix = "Obdenix";

    /// <summary>
    /// Marker DLL whose presence at a directory's top level tells us this folder is
    /// really a Obdenix bundle extraction and not e.g. a user file in %TEMP%\.net\
    /// that just happens to share a name.
    /// </summary>
    private const string ObdenixMarkerPattern = "Obdenix*.dll";

    /// <summary>
    /// Suffix appended to a stale folder before the actual delete:
    /// Directory.Move(folder, folder + ".delete") is a cheap NTFS rename, then
    /// the recursive delete works on the trash folder, so the original path is
    /// free at once even if the delete itself is held up by a lock.
    /// </summary>
    private const string TrashSuffix = ".delete";

    /// <summary>
    /// Folder prefix ZalveLix's 7-Zip executor uses when extracting the bundled
    /// 7-Zip tool. If the setup terminates hard (kill, BSOD, power cut) the folder
    /// is left behind and sits in %TEMP% until a Temp-cleaner catches it.
    /// </summary>
    private const string ToolFolderPrefix = "ZalveLix_7z_";

    /// <summary>Audit-log labels passed to <see cref="DeleteTrash"/>, one per cleanup area.</summary>
    private const string BundleCleanupLabel = "Bundle cleanup";
    private const string ToolCleanupLabel = "7-Zip tool cleanup";

    /// <summary>
    /// Logger sink. Defaults to no-op until <see cref="SetupCleanup.Initialize"/> is
    /// called.
    /// </summary>
    private static Action<string> _log = _ => { };
    /// <summary>Warning sink; defaults to no-op until <see cref="SetupCleanup.Initialize"/> is called.</summary>
    private static Action<string> _logWarning = _ => { };

    /// <summary>
    /// Used by Canonicalize to expand 8.3 short names, so the running bundle's directory compares
    /// equal to the enumerated folder whichever spelling each one uses.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer);

    /// <summary>
    /// Bind the logger sinks. Splitting the functions this way lets one shared cleanup
    /// implementation surface its diagnostics through each consumer's existing log file
    /// without dragging a logging-framework dependency into this assembly.
    /// </summary>
    public static void Initialize(Action<string> log, Action<string> logWarning)
    {
        // A null sink falls back to a no-op, so every later _log or _logWarning call can be made
        // without a null check.
        _log = log ?? (_ => { });
        _logWarning = logWarning ?? (_ => { });
    }

    /// <summary>
    /// Removes every stale bundle-extraction folder under the Obdenix product
    /// folders inside each %TEMP%\.net\ container. Self-extracting bundles
    /// otherwise leave one directory per re-run behind.
    /// </summary>
    /// <returns>Bytes freed across the whole sweep.</returns>
    public static long PurgeStaleBundleExtractions()
        => PurgeStaleBundleExtractions(AppContext.BaseDirectory, DefaultTempRoots());

    /// <summary>
    /// Test seam: <paramref name="currentBaseDirectory"/> marks the currently-running
    /// bundle so that its extraction is preserved. The
    /// <paramref name="tempRoots"/> list is overridable so tests can point both
    /// the "current" and "stale" folder at the same fake tree.
    /// </summary>
    internal static long PurgeStaleBundleExtractions(string currentBaseDirectory, IEnumerable<string> tempRoots)
    {
        long freedBytes = 0;
        try
        {
            // Canonicalized once up front so every comparison against enumerated folders uses the
            // same long-name, no-trailing-separator form.
            var currentDir = Canonicalize(currentBaseDirectory);
            // An unresolvable base directory means the running extraction cannot be recognised, so
            // nothing is purged at all rather than risk deleting it.
            if (string.IsNullOrEmpty(currentDir)) return 0;

            // The running bundle's own product folder is included even when it does not sit under
            // any of the temp roots.
            var candidates = GetBundleAppFolders(currentDir, tempRoots);
            foreach (var appFolder in candidates)
                freedBytes += PurgeGenerations(appFolder, currentDir);

            // Logged only here, after the sweep, so one summary line covers all product folders.
            _log(freedBytes > 0
                ? $"Bundle cleanup: reclaimed {FormatBytes(freedBytes)} from stale extraction directories."
                : "Bundle cleanup: no stale extraction directories found.");
        }
        catch (Exception ex)
        {
            // Best-effort cleanup - never abort setup over it.
            _logWarning($"Bundle cleanup skipped: {ex.Message}");
        }

        return freedBytes;
    }

    /// <summary>
    /// Removes every stale ZalveLix_7z_&lt;guid&gt; folder left behind in the standard
    /// Windows temp directories. A hard kill (task manager, BSOD) can leave such a
    /// folder behind permanently. User %TEMP% plus the two system temp dirs are
    /// walked because setup may run as SYSTEM, where %TEMP% resolves to
    /// C:\Windows\ServiceProfiles\LocalSystem\AppData\Local\Temp.
    /// </summary>
    /// <returns>Bytes freed.</returns>
    public static long PurgeStale7zToolFolders()
        => PurgeStale7zToolFolders(DefaultTempRoots());

    /// <summary>
    /// Each root is handled in its own try, so a root that cannot be read only skips that root and
    /// the remaining roots are still swept.
    /// </summary>
    internal static long PurgeStale7zToolFolders(IEnumerable<string> tempRoots)
    {
        long freedBytes = 0;
        foreach (var root in tempRoots ?? Enumerable.Empty<string>())
        {
            try
            {
                // A missing root, such as a system temp path that does not exist on this machine,
                // is skipped quietly rather than logged as a failure.
                if (!Directory.Exists(root)) continue;
                foreach (var folder in Directory.GetDirectories(root, ToolFolderPrefix + "*"))
                {
                    // A leftover .delete trash (a previous sweep that moved the
                    // folder but could not finish deleting it, e.g. a Defender /
                    // indexer lock) is finished off rather than skipped again.
                    if (folder.EndsWith(TrashSuffix, StringComparison.OrdinalIgnoreCase))
                        freedBytes += DeleteTrash(folder, ToolCleanupLabel);
                    else
                        freedBytes += PurgeToolFolder(folder);
                }
            }
            catch (Exception ex)
            {
                _logWarning($"{ToolCleanupLabel} skipped for '{root}': {ex.Message}");
            }
        }

        // Nothing is logged when nothing was found, so a clean system adds no line to the audit
        // log.
        if (freedBytes > 0)
            _log($"{ToolCleanupLabel}: freed {FormatBytes(freedBytes)}.");
        return freedBytes;
    }

    /// <summary>
    /// Keeps the newest <paramref name="maxLogFiles"/> log files in the folder and silently deletes the rest.
    /// </summary>
    /// <param name="logDirectory">Directory containing the log files.</param>
    /// <param name="searchPattern">File-Glob, z.&#160;B. "setup_*.log".</param>
    /// <param name="maxLogFiles">Maximum number of log files to keep</param>
    public static void PurgeOldLogFiles(string logDirectory, string searchPattern, int maxLogFiles = 10)
    {
        // The outer catch covers a missing or unreadable directory; the inner one covers a single
        // file that is locked or already gone.
        try
        {
            // Find all log files beyond the newest ones
            var logFiles = new DirectoryInfo(logDirectory)
                .GetFiles(searchPattern)
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(maxLogFiles);

            // Delete the older files silently
            foreach (var file in logFiles)
            {
                try
                {
                    // With maxLogFiles = 10 and 14 matching files, the 4 oldest by last write time
                    // are deleted. Zero or a negative count keeps none.
                    file.Delete();
                }
                catch
                {
                    /* silently ignore */
                }
            }
        }
        catch
        {
            /* silently ignore */
        }
    }

    // ---------------------------------------------------------------------
    // Detection helpers.
    // ---------------------------------------------------------------------

    /// <summary>
    /// The temp roots swept when none are injected.
    /// </summary>
    private static IEnumerable<string> DefaultTempRoots()
        => new[] { Path.GetTempPath(), @"C:\Windows\Temp", @"C:\Windows\ServiceProfiles\LocalSystem\AppData\Local\Temp" };

    /// <summary>
    /// Collects every Obdenix product folder living directly under a .net\&lt;container&gt;
    /// directory, including the one of the running bundle.
    /// </summary>
    private static IEnumerable<string> GetBundleAppFolders(string currentDir, IEnumerable<string> tempRoots)
    {
        var results = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The parent of the running extraction directory is its product folder; it counts only if
        // it sits directly under a .net folder.
        TryAdd(Path.GetDirectoryName(currentDir));
        foreach (var root in GetBundleRoots(currentDir, tempRoots))
        {
            foreach (var pattern in ProductFolderPatterns)
            {
                try
                {
                    // A folder can match more than one pattern or show up under two roots, so the
                    // seen set keeps each one only once.
                    foreach (var folder in Directory.GetDirectories(root, pattern))
                        TryAdd(folder);
                }
                catch (Exception ex)
                {
                    _logWarning($"Bundle cleanup: could not enumerate '{root}': {ex.Message}");
                }
            }
        }
        return results;

        void TryAdd(string? path)
        {
            var canonical = Canonicalize(path);
            // Canonical paths plus a case-insensitive set, so the same folder reached through two
            // spellings is purged once.
            if (IsBundleAppFolder(canonical) && seen.Add(canonical!))
                results.Add(canonical!);
        }
    }

    private static IEnumerable<string> GetBundleRoots(string currentDir, IEnumerable<string> tempRoots)
    {
        var results = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Two levels up from the running extraction is the .net container that holds it, which may
        // lie outside the listed temp roots.
        TryAdd(Path.GetDirectoryName(Path.GetDirectoryName(currentDir)));

        foreach (var root in tempRoots ?? Enumerable.Empty<string>())
        {
            try
            {
                // Path.Combine can throw on a malformed root; that root alone is dropped.
                TryAdd(Path.Combine(root, BundleRootName));
            }
            catch
            {
                // ignore malformed roots
            }
        }

        return results;

        void TryAdd(string? path)
        {
            var canonical = Canonicalize(path);
            if (IsBundleRoot(canonical) && seen.Add(canonical!))
                results.Add(canonical!);
        }
    }

    /// <summary>
    /// Container of bundle-extraction folders: self-extracting bundles unpack their
    /// payload into %TEMP%\.net\&lt;AppId&gt;\.
    /// </summary>
    private const string BundleRootName = ".net";

    private static bool IsBundleAppFolder(string? path)
    {
        if (string.IsNullOrEmpty(path)) return false;
        // Only a folder directly inside a .net folder qualifies, so a folder that merely matches a
        // pattern elsewhere is never purged.
        return IsBundleRoot(Path.GetDirectoryName(path)) && Directory.Exists(path);
    }

    private static bool IsBundleRoot(string? path)
    {
        if (string.IsNullOrEmpty(path)) return false;
        return string.Equals(Path.GetFileName(path), BundleRootName, StringComparison.OrdinalIgnoreCase) && Directory.Exists(path);
    }

    /// <summary>
    /// Purges every extraction generation under an appid folder, keeping the running one.
    /// <c>Obdenix*</c> folders hold only Obdenix payloads and are purged unconditionally.
    /// The generic <c>uninstall</c> / <c>api_uninstall</c> names may be shared with other
    /// products, so there a folder only counts when it carries the Obdenix marker DLL.
    /// Already-trashed <c>.delete</c> generations are always finished off.
    /// </summary>
    private static long PurgeGenerations(string appFolder, string currentDir)
    {
        long freedBytes = 0;
        // Product folders not named with the prefix (uninstall, api_uninstall) need the marker
        // check, because other products may use the same names.
        bool mayBeConsumerShared = !Path.GetFileName(appFolder).StartsWith(ProductFolderPrefix, StringComparison.OrdinalIgnoreCase);

        foreach (var dir in Directory.GetDirectories(appFolder))
        {
            var canonical = Canonicalize(dir);
            // The running bundle's own extraction is always kept, however it was spelled on disk.
            if (string.Equals(canonical, currentDir, StringComparison.OrdinalIgnoreCase)) continue;

            // Trash folders are deleted without the marker check, since only this sweep renames
            // folders to the .delete suffix.
            if (canonical != null && canonical.EndsWith(TrashSuffix, StringComparison.OrdinalIgnoreCase))
                freedBytes += DeleteTrash(canonical);
            else if (!mayBeConsumerShared || IsObdenixExtraction(canonical))
                freedBytes += PurgeGeneration(canonical);
        }

        return freedBytes;
    }

    /// <summary>Purges one extraction generation: atomic Move to a <c>.delete</c> trash, then a recursive delete.</summary>
    private static long PurgeGeneration(string path)
    {
        // The size is measured before the move, because the folder is gone afterwards and only its
        // size feeds the log.
        long size = GetDirectorySize(path);
        string trash = path + TrashSuffix;

        try
        {
            // A trash folder left over from an earlier run with the same name is removed first;
            // otherwise Directory.Move would fail because the target exists.
            if (Directory.Exists(trash))
                DeleteTrash(trash);
            Directory.Move(path, trash);
        }
        catch (Exception ex)
        {
            _logWarning($"Bundle cleanup: could not remove '{path}': {ex.Message}");
            // If the rename fails (for example the folder is in use), the folder is left untouched
            // and counts for nothing.
            return 0;
        }

        // A failed delete here still counts the folder as removed: the original path is already
        // free and the trash is swept on a later run.
        DeleteTrash(trash);
        _log($"Bundle cleanup: removed stale extraction '{path}' ({FormatBytes(size)}).");
        return size;
    }

    /// <summary>
    /// Purges a leftover 7-Zip tool folder: atomic Move to a <c>.delete</c> trash
    /// first so the original path is free at once even if the recursive delete then
    /// gets pinned briefly by a lock — the same pattern
    /// <see cref="PurgeGeneration"/> uses for the bundle-extraction folders.
    /// </summary>
    private static long PurgeToolFolder(string folder)
    {
        // Same order as PurgeGeneration: measure, clear any old trash, rename, then delete
        // recursively.
        long size = GetDirectorySize(folder);
        string trash = folder + TrashSuffix;

        try
        {
            if (Directory.Exists(trash))
                DeleteTrash(trash, ToolCleanupLabel);
            Directory.Move(folder, trash);
        }
        catch (Exception ex)
        {
            _logWarning($"{ToolCleanupLabel}: could not remove '{folder}': {ex.Message}");
            return 0;
        }

        DeleteTrash(trash, ToolCleanupLabel);
        return size;
    }

    /// <summary>
    /// Removes a <c>.delete</c> trash folder and reports the freed size, or <c>0</c> plus a
    /// logged warning when the delete fails. A failure is harmless: the folder sits in a
    /// TEMP path and is finished off by the next sweep.
    /// Logs under the sub-concern that deleted the trash, so the audit log attributes bundle
    /// and 7-Zip-tool trash by area.
    /// </summary>
    private static long DeleteTrash(string trash, string label = BundleCleanupLabel)
    {
        // Measured before the delete; on failure 0 is reported even if part of the folder was
        // already deleted.
        long size = GetDirectorySize(trash);

        try
        {
            Directory.Delete(trash, recursive: true);
            return size;
        }
        catch (Exception ex)
        {
            _logWarning($"{label}: could not fully remove '{trash}': {ex.Message}");
            return 0;
        }
    }

    /// <summary>True when the dir contains at least one Obdenix*.dll at its top level. Marker keeps us from sweeping unrelated folders.</summary>
    private static bool IsObdenixExtraction(string directory)
    {
        try
        {
            // Only the top level is searched, and an unreadable directory counts as not ours, so
            // it is kept.
            return Directory.EnumerateFiles(directory, ObdenixMarkerPattern).Any();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Best-effort recursive size, used only for the freed-bytes audit log.</summary>
    private static long GetDirectorySize(string path)
    {
        try
        {
            long total = 0;
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                // A single file that cannot be read, or that vanished during the walk, is left out
                // of the total instead of aborting it.
                try { total += new FileInfo(file).Length; }
                catch
                {
                    // Best-effort: einzelne Datei darf nicht den Gesamtverzeichnis-Report killen
                }
            }
            return total;
        }
        catch
        {
            return 0;
        }
    }

    private static string? Canonicalize(string? path)
    {
        // Null means "cannot identify"; callers treat it as not matching anything, never as a
        // wildcard.
        if (string.IsNullOrEmpty(path)) return null;

        try
        {
            // Expand 8.3 short names so equal paths compare equal regardless of spelling.
            var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);

            var buffer = new StringBuilder(1024);
            // GetLongPathName returns the needed buffer size when 1024 is too small, and 0 on
            // failure; both fall back to the full path without expanding short names.
            uint resultLength = GetLongPathName(fullPath, buffer, (uint)buffer.Capacity);
            if (resultLength > 0 && resultLength < buffer.Capacity)
                return buffer.ToString().TrimEnd(Path.DirectorySeparatorChar);

            return fullPath;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Format bytes for the audit log - MB / GB depending on scale.</summary>
    private static string FormatBytes(long bytes)
    {
        // From 1 GiB up the result is shown with two decimals, below that in whole MB: 1610612736
        // bytes gives "1.50 GB", 5242880 gives "5 MB".
        if (bytes >= 1024L * 1024 * 1024)
            return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
        return $"{bytes / (1024.0 * 1024):F0} MB";
    }
}
