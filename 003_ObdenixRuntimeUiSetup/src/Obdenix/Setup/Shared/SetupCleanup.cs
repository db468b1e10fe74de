/*
 * Frees disk space left by earlier runs. It removes stale bundle extraction folders, the update
 * staging folder, and log files beyond a kept count. Bundle cleanup takes the running extraction
 * directory and treats its parent as the product folder. It also looks for ".net" roots beside it
 * and under three temp locations. In each "Obdenix*" app folder, every generation except the
 * running one is renamed with ".delete" and then removed. Logging goes through delegates set by
 * Initialize; before that call, messages are discarded. The public methods catch exceptions and
 * log or ignore them rather than throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obdenix.Setup.Shared;

internal static class SetupCleanup
{
    private const string ProductFolderPrefix = "Obdenix";
    private const string BundleRootName = ".net";
    private const string TrashSuffix = ".delete";
    /// <summary>
    /// Fixed folder that PurgeUpdateStagingFolder deletes as a whole.
    /// </summary>
    private const string UpdateStagingFolder = @"C:\temp\RuntimeUpdateFilesFolder";

    private static Action<string> _log = _ => { };
    private static Action<string> _logWarning = _ => { };

    /// <summary>
    /// A null delegate is replaced with a no-op, so logging calls never hit null.
    /// </summary>
    public static void Initialize(Action<string> log, Action<string> logWarning)
    {
        _log = log ?? (_ => { });
        _logWarning = logWarning ?? (_ => { });
    }

    /// <summary>
    /// Returns the total bytes counted for deleted folders, or 0 when nothing was removed or the
    /// sweep failed. An exception in one app folder ends the sweep, and folders already done keep
    /// their count.
    /// </summary>
    public static long PurgeStaleBundleExtractions()
    {
        long reclaimed = 0;
        try
        {
            // BaseDirectory normally ends with a separator. Trimming it makes GetDirectoryName
            // return the real parent. It also lets the generation paths below be compared with it,
            // since they carry no trailing separator.
            string currentDir = AppContext.BaseDirectory?.TrimEnd(Path.DirectorySeparatorChar);
            if (string.IsNullOrEmpty(currentDir))
            {
                return 0;
            }

            foreach (var appFolder in GetBundleAppFolders(currentDir))
            {
                reclaimed += PurgeGenerations(appFolder, currentDir);
            }

            if (reclaimed > 0)
            {
                _log("Bundle cleanup: reclaimed " + FormatBytes(reclaimed) + " from stale extraction directories.");
            }
            else
            {
                _log("Bundle cleanup: no stale extraction directories found.");
            }
        }
        catch (Exception ex)
        {
            _logWarning("Bundle cleanup skipped: " + ex.Message);
        }
        return reclaimed;
    }

    public static void PurgeUpdateStagingFolder()
    {
        try
        {
            if (!Directory.Exists(UpdateStagingFolder))
            {
                return;
            }

            // Size is measured before deletion because the folder is gone afterwards.
            long size = GetDirectorySize(UpdateStagingFolder);
            Directory.Delete(UpdateStagingFolder, true);
            _log($"Update staging cleanup: removed '{UpdateStagingFolder}' ({FormatBytes(size)}).");
        }
        catch (Exception ex)
        {
            _logWarning("Update staging cleanup skipped for '" + UpdateStagingFolder + "': " + ex.Message);
        }
    }

    /// <summary>
    /// Keeps the maxLogFiles newest files by last write time and deletes the rest. For example, 13
    /// matches with the default 10 delete the 3 oldest. A value of 0 deletes all matches. Files
    /// that cannot be deleted are skipped silently.
    /// </summary>
    public static void PurgeOldLogFiles(string logDirectory, string searchPattern, int maxLogFiles = 10)
    {
        try
        {
            var oldFiles = new DirectoryInfo(logDirectory)
                .GetFiles(searchPattern)
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(maxLogFiles);

            foreach (var file in oldFiles)
            {
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Collects distinct existing app folders, compared without case. These are the running product
    /// folder plus every "Obdenix*" directory found in each bundle root. For example,
    /// "...\Temp\.net\ObdenixSetup\gen1" as currentDir yields "...\Temp\.net\ObdenixSetup".
    /// </summary>
    private static IEnumerable<string> GetBundleAppFolders(string currentDir)
    {
        var folders = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void AddFolder(string path)
        {
            // The HashSet stops a folder found through two roots from being purged twice.
            if (!string.IsNullOrEmpty(path) && IsBundleAppFolder(path) && Directory.Exists(path) && seen.Add(path))
            {
                folders.Add(path);
            }
        }

        string currentProductFolder = Path.GetDirectoryName(currentDir);
        AddFolder(currentProductFolder);

        foreach (var root in GetBundleRoots(currentProductFolder))
        {
            try
            {
                foreach (var dir in Directory.GetDirectories(root, ProductFolderPrefix + "*"))
                {
                    AddFolder(dir);
                }
            }
            catch (Exception ex)
            {
                _logWarning("Bundle cleanup: could not enumerate '" + root + "': " + ex.Message);
            }
        }

        return folders;
    }

    /// <summary>
    /// Accepts a path only if its name starts with "Obdenix" and its parent is named ".net",
    /// ignoring case. Malformed paths give false.
    /// </summary>
    private static bool IsBundleAppFolder(string path)
    {
        try
        {
            string name = Path.GetFileName(path);
            string parentName = Path.GetFileName(Path.GetDirectoryName(path));
            return !string.IsNullOrEmpty(name)
                && name.StartsWith(ProductFolderPrefix, StringComparison.OrdinalIgnoreCase)
                && string.Equals(parentName, BundleRootName, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    private static IEnumerable<string> GetBundleRoots(string currentProductFolder)
    {
        var roots = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void AddRoot(string path)
        {
            if (!string.IsNullOrEmpty(path)
                && string.Equals(Path.GetFileName(path), BundleRootName, StringComparison.OrdinalIgnoreCase)
                && Directory.Exists(path)
                && seen.Add(path))
            {
                roots.Add(path);
            }
        }

        // The root beside the running extraction is the product folder's parent, and it is kept
        // only if it is named ".net".
        AddRoot(Path.GetDirectoryName(currentProductFolder));

        var tempFolders = new[]
        {
            Path.GetTempPath(),
            @"C:\Windows\Temp",
            @"C:\Windows\ServiceProfiles\LocalSystem\AppData\Local\Temp"
        };

        foreach (var temp in tempFolders)
        {
            try
            {
                // A failure building or checking one temp path only skips that location.
                AddRoot(Path.Combine(temp, BundleRootName));
            }
            catch
            {
            }
        }

        return roots;
    }

    /// <summary>
    /// Walks the generation folders of one app folder. Leftover ".delete" folders from earlier
    /// failed runs are deleted. The running generation is skipped. Every other generation is
    /// purged.
    /// </summary>
    private static long PurgeGenerations(string appFolder, string currentDir)
    {
        long reclaimed = 0;
        foreach (var dir in Directory.GetDirectories(appFolder))
        {
            string generation = dir.TrimEnd(Path.DirectorySeparatorChar);
            if (generation.EndsWith(TrashSuffix, StringComparison.OrdinalIgnoreCase))
            {
                reclaimed += DeleteTrash(generation);
            }
            else
            {
                if (string.Equals(generation, currentDir, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                reclaimed += PurgeGeneration(generation);
            }
        }
        return reclaimed;
    }

    /// <summary>
    /// The folder is renamed before deletion. If the rename fails, nothing is deleted and 0 is
    /// returned. If the delete after a successful rename fails, the ".delete" folder stays and a
    /// later run removes it through the trash branch.
    /// </summary>
    private static long PurgeGeneration(string path)
    {
        long size = GetDirectorySize(path);
        string trash = path + TrashSuffix;
        try
        {
            // An earlier trash folder with the same name is removed first because Directory.Move
            // fails when the target exists.
            if (Directory.Exists(trash))
            {
                DeleteTrash(trash);
            }
            Directory.Move(path, trash);
        }
        catch (Exception ex)
        {
            _logWarning("Bundle cleanup: could not remove '" + path + "': " + ex.Message);
            return 0;
        }

        DeleteTrash(trash);
        _log($"Bundle cleanup: removed stale extraction '{path}' ({FormatBytes(size)}).");
        return size;
    }

    /// <summary>
    /// Returns the measured size only when the recursive delete succeeds. A partial delete counts
    /// as 0.
    /// </summary>
    private static long DeleteTrash(string trash)
    {
        long size = GetDirectorySize(trash);
        try
        {
            Directory.Delete(trash, true);
            return size;
        }
        catch (Exception ex)
        {
            _logWarning("Bundle cleanup: could not fully remove '" + trash + "': " + ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Sums the sizes of all files below path. Files that cannot be read add nothing, and a failed
    /// enumeration gives 0.
    /// </summary>
    private static long GetDirectorySize(string path)
    {
        try
        {
            long size = 0;
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    size += new FileInfo(file).Length;
                }
                catch
                {
                }
            }
            return size;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Sizes of 1 GiB and above are shown in GB with two decimals, and smaller ones in whole MB.
    /// For example, 1,610,612,736 becomes "1.50 GB" and 5,242,880 becomes "5 MB". Anything under
    /// about half a MB shows as "0 MB".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes >= 1024L * 1024L * 1024L)
        {
            return $"{bytes / 1024d / 1024d / 1024d:F2} GB";
        }
        return $"{bytes / 1024d / 1024d:F0} MB";
    }
}
