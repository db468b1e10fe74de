namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// The checks the folder page runs on an install or data folder before it accepts it.
/// Comparisons ignore case, as Windows paths do.
/// </summary>
internal static class InstallPathValidation
{
    internal enum NetworkShare { NotNetwork, Reachable, Unusable }

    /// <summary>Trims blanks and trailing separators; a drive root keeps its separator ("C:\").</summary>
    public static string NormalizeTrailingSeparator(string? raw)
    {
        var path = (raw ?? string.Empty).Trim().TrimEnd('\\', '/');
        return path.Length == 2 && path[1] == ':' ? path + "\\" : path;
    }

    /// <summary>True for a UNC path or a folder on a mapped network drive.</summary>
    public static bool IsNetworkPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return false;
        path = path.Trim();
        if (path.StartsWith(@"\\") || path.StartsWith("//")) return true;
        try
        {
            return path.Length >= 2 && path[1] == ':' && new DriveInfo(path.Substring(0, 1)).DriveType == DriveType.Network;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>True when <paramref name="path"/> is one of the install folders or lies inside one; that folder is returned.</summary>
    public static bool IsInsideInstallFolder(string path, IEnumerable<string?> installFolders, out string ancestor)
    {
        ancestor = string.Empty;
        var candidate = Full(path);
        if (candidate == null) return false;
        foreach (var folder in installFolders)
        {
            var root = Full(folder);
            if (root != null && IsSameOrInside(candidate, root))
            {
                ancestor = folder!;
                return true;
            }
        }
        return false;
    }

    /// <summary>The Windows folder is no place for a program.</summary>
    public static bool IsProtectedSystemPath(string path, out string protectedFolder)
        => IsInsideAny(path, out protectedFolder, Environment.GetFolderPath(Environment.SpecialFolder.Windows));

    /// <summary>Data belongs neither in the Windows folder nor among the programs.</summary>
    public static bool IsProtectedDataPath(string path, out string protectedFolder)
        => IsInsideAny(path, out protectedFolder,
            Environment.GetFolderPath(Environment.SpecialFolder.Windows),
            Environment.GetEnvironmentVariable("ProgramW6432"),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));

    /// <summary>True when the path names a drive letter that this computer does not have.</summary>
    public static bool DriveIsUnavailable(string path, out string missingDrive)
    {
        missingDrive = string.Empty;
        if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':') return false;
        var drive = path.Substring(0, 2).ToUpperInvariant();
        try
        {
            if (new DriveInfo(drive).IsReady) return false;
        }
        catch
        {
            // An invalid drive letter counts as unavailable.
        }
        missingDrive = drive;
        return true;
    }

    /// <summary>
    /// For a UNC path, checks within <paramref name="timeoutMs"/> that its share can be reached;
    /// the share is returned when it cannot.
    /// </summary>
    public static NetworkShare ProbeNetworkShare(string path, out string unreachableShare, int timeoutMs)
    {
        unreachableShare = string.Empty;
        if (string.IsNullOrEmpty(path) || !(path.StartsWith(@"\\") || path.StartsWith("//"))) return NetworkShare.NotNetwork;
        var parts = path.Substring(2).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        var share = parts.Length >= 2 ? @"\\" + parts[0] + @"\" + parts[1] : path;
        var probe = Task.Run(() => Directory.Exists(share));
        if (probe.Wait(timeoutMs) && probe.Result) return NetworkShare.Reachable;
        unreachableShare = share;
        return NetworkShare.Unusable;
    }

    /// <summary>True when both paths resolve to different drives or shares.</summary>
    public static bool OnDifferentVolume(string path, string other)
    {
        var a = Full(path);
        var b = Full(other);
        if (a == null || b == null) return false;
        return !string.Equals(Path.GetPathRoot(a), Path.GetPathRoot(b), StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsInsideAny(string path, out string protectedFolder, params string?[] folders)
    {
        protectedFolder = string.Empty;
        var candidate = Full(path);
        if (candidate == null) return false;
        foreach (var folder in folders)
        {
            var root = Full(folder);
            if (root != null && IsSameOrInside(candidate, root))
            {
                protectedFolder = folder!;
                return true;
            }
        }
        return false;
    }

    private static bool IsSameOrInside(string candidate, string root)
        => string.Equals(candidate, root, StringComparison.OrdinalIgnoreCase)
           || candidate.StartsWith(root.EndsWith(Path.DirectorySeparatorChar) ? root : root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

    private static string? Full(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        try
        {
            var full = Path.GetFullPath(path.Trim());
            var root = Path.GetPathRoot(full);
            return full.Length > (root?.Length ?? 0) ? full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : full;
        }
        catch
        {
            return null;
        }
    }
}
