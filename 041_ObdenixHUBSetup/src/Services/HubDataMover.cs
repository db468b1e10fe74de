namespace Obdenix.HUB.Setup.Services;

/// Idempotent data mover.
internal static class HubDataMover
{
    /// Moves the legacy folder CONTENTS into the existing target folder. Collisions keep the
    /// target version and are counted. Returns the number of entries moved.
    public static int MoveDirectory(string source, string target, Action<int, int>? onProgress,
        out int conflictCount, CancellationToken cancellationToken)
    {
        conflictCount = 0;
        var src = new DirectoryInfo(source);
        var dst = new DirectoryInfo(target);
        if (!src.Exists) throw new DirectoryNotFoundException("Move source does not exist: " + source);
        if (!dst.Exists)
        {
            // Directory.Move needs the parent of the destination to exist and the destination
            // itself not to exist.
            Directory.CreateDirectory(dst.Parent!.FullName);
            Directory.Move(src.FullName, dst.FullName);
            // A whole-folder move counts as one entry, whatever it contains.
            return 1;
        }
        if (!dst.EnumerateFileSystemInfos().Any())
        {
            // An empty target is deleted first so the cheap single rename can still be used.
            dst.Delete();
            Directory.Move(src.FullName, dst.FullName);
            return 1;
        }
        // Counted once up-front; the recursive merge updates a shared counter.
        int total = CountEntries(src);
        int moved = 0;
        MergeInto(src, dst, ref moved, total, ref conflictCount, onProgress, cancellationToken);
        // Remove the (possibly empty) source tree.
        if (!src.EnumerateFileSystemInfos().Any()) src.Delete();
        return moved;
    }

    /// Moves exactly the named relative entries from source into target. Entries that resolve
    /// outside source are skipped; collisions keep the target version and are counted.
    /// Returns the number of entries moved.
    public static int MoveEntries(string source, string target, IEnumerable<string> relativeEntries,
        out int conflictCount, CancellationToken cancellationToken)
    {
        conflictCount = 0;
        int moved = 0;
        string sourceFull = Path.GetFullPath(source);
        foreach (string relative in relativeEntries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!TryResolveUnder(sourceFull, relative, out string fromPath)) continue;
            // The relative part is recomputed from the resolved path, so "a\..\b" lands at "b"
            // under target.
            string toPath = Path.Combine(Path.GetFullPath(target), Path.GetRelativePath(sourceFull, fromPath));
            if (File.Exists(fromPath))
            {
                // A directory at the file's target path also counts as a conflict; nothing is
                // overwritten.
                if (File.Exists(toPath) || Directory.Exists(toPath))
                {
                    conflictCount++;
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(toPath)!);
                File.Move(fromPath, toPath);
                moved++;
            }
            else if (Directory.Exists(fromPath))
            {
                // A directory entry is merged recursively and its conflicts are added to the
                // total.
                moved += MoveDirectory(fromPath, toPath, null, out int inner, cancellationToken);
                conflictCount += inner;
            }
        }
        // Runs after all moves so folders emptied by several entries are removed once.
        DeleteEmptyAncestorsUpTo(sourceFull, relativeEntries);
        return moved;
    }

    /// Copies source files whose path does NOT already exist under target; a file already in
    /// target is left untouched and the source tree stays in place.
    /// Returns the number of files copied.
    public static int CopyMissingFiles(string source, string target, CancellationToken cancellationToken)
    {
        if (!Directory.Exists(source)) return 0; // nothing to copy
        int copied = 0;
        foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            cancellationToken.ThrowIfCancellationRequested();
            string to = Path.Combine(target, Path.GetRelativePath(source, file));
            if (File.Exists(to)) continue; // target's own version — preserved, never overwritten
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(file, to);
            copied++;
        }
        return copied;
    }

    /// Resolves a relative path strictly under root, rejecting rooted/empty values and any
    /// resolution that escapes via .. .
    private static bool TryResolveUnder(string root, string relative, out string full)
    {
        full = null!;
        if (string.IsNullOrWhiteSpace(relative)) return false;
        if (Path.IsPathRooted(relative)) return false;
        try { full = Path.GetFullPath(Path.Join(root, relative)); } catch { return false; }
        // The root must be followed by a separator, so a value resolving to the root itself is
        // rejected.
        return full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    private static void DeleteEmptyAncestorsUpTo(string sourceFull, IEnumerable<string> relativeEntries)
    {
        // Only the entries' own parent folders (deepest first) and the source root are removed,
        // and only when empty; other folders under source stay untouched.
        try
        {
            foreach (string parent in relativeEntries
                .Select(r => TryResolveUnder(sourceFull, r, out string f) ? Path.GetDirectoryName(f) : null)
                .Where(p => p is not null)
                .Distinct(StringComparer.OrdinalIgnoreCase!)
                .OrderByDescending(p => p!.Length)
                .Append(sourceFull!))
            {
                if (Directory.Exists(parent) && !Directory.EnumerateFileSystemEntries(parent).Any())
                    Directory.Delete(parent);
            }
        }
        catch { /* cosmetic cleanup of emptied source folders — never fatal */ }
    }

    private static void MergeInto(DirectoryInfo source, DirectoryInfo target, ref int moved, int total,
        ref int conflictCount, Action<int, int>? onProgress, CancellationToken ct)
    {
        if (!target.Exists) target.Create();
        foreach (var file in source.EnumerateFiles())
        {
            ct.ThrowIfCancellationRequested();
            string dest = Path.Combine(target.FullName, file.Name);
            if (File.Exists(dest)) { conflictCount++; continue; } // keep the target version
            file.MoveTo(dest);
            moved++;
            // Progress is reported every 50 files only; a total below 50 never reports.
            if (moved % 50 == 0) onProgress?.Invoke(moved, total);
        }
        foreach (var dir in source.EnumerateDirectories())
        {
            ct.ThrowIfCancellationRequested();
            var destDir = new DirectoryInfo(Path.Combine(target.FullName, dir.Name));
            MergeInto(dir, destDir, ref moved, total, ref conflictCount, onProgress, ct);
            // A subfolder that kept conflicting files is kept; emptied ones are removed as the
            // merge unwinds.
            if (!dir.EnumerateFileSystemInfos().Any()) dir.Delete();
        }
    }

    private static int CountEntries(DirectoryInfo dir)
    {
        // Counts files only, not folders; any enumeration error gives 0, which affects only the
        // progress total.
        try { return dir.EnumerateFiles("*", SearchOption.AllDirectories).Count(); }
        catch { return 0; }
    }
}
