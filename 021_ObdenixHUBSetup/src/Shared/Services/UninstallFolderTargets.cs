using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Tasks.FileOperations;

namespace Obdenix.HUB.Setup.Shared.Services;

/// <summary>
/// Turns the uninstall manifest into the concrete folders the uninstaller removes —
/// and the ones it leaves behind when a component is left unchecked.
///
/// The folders come from the <see cref="UninstallComponent.Tasks"/> delete steps of each
/// component, so a component the user did not select keeps its own folder.
/// </summary>
public static class UninstallFolderTargets
{
    /// <summary>
    /// A manifest component that the chosen uninstall will leave its folder behind for,
    /// because its id is not among the selected component ids.
    /// </summary>
    public sealed class StrandedComponent
    {
        internal StrandedComponent(string title, string folder)
        {
            Title = title;
            Folder = folder;
        }

        /// <summary>The component's display title from the manifest.</summary>
        public string Title { get; }

        /// <summary>The full folder path that stays on disk.</summary>
        public string Folder { get; }
    }

    /// <summary>
    /// Resolves the folders the uninstaller should delete for a chosen set of components.
    /// </summary>
    /// <param name="installFolder">The installation root; the uninstall folder itself is always included.</param>
    /// <param name="manifest">The loaded uninstall manifest; <see langword="null"/> yields only the install folder.</param>
    /// <param name="selectedComponentIds">Ids of the components the user kept checked.</param>
    /// <param name="directoryExists">Existence probe; defaults to <see cref="Directory.Exists(string)"/> and exists so tests need no disk access.</param>
    /// <returns>Absolute, normalized paths in deletion order, without duplicates or nested entries.</returns>
    public static IReadOnlyList<string> Resolve(
        string installFolder,
        UninstallManifest? manifest,
        IEnumerable<string>? selectedComponentIds,
        Func<string, bool>? directoryExists = null)
    {
        // The probe can be injected so the rules can be tested without touching the disk.
        Func<string, bool> exists = directoryExists ?? Directory.Exists;
        var folders = new List<string>();

        // The install folder is added first and without the existence check, so it is always in
        // the list and later nested folders are folded into it.
        AddFolder(folders, installFolder, exists, false);

        // With no manifest or no selection, only the install folder is removed.
        if (manifest?.Components is null || selectedComponentIds is null)
            return folders;

        // Ids are matched case-insensitively; a component without an id is matched against the
        // empty string.
        var selected = new HashSet<string>(selectedComponentIds, StringComparer.OrdinalIgnoreCase);
        foreach (var component in manifest.Components)
        {
            // Note the inverted test against ResolveStranded: here only selected components
            // contribute folders.
            if (component?.Tasks is null || !selected.Contains(component.Id ?? string.Empty)) continue;

            // Only the folders the component's own delete steps name.
            foreach (var task in component.Tasks.OfType<DeleteDirectoryTask>())
                AddFolder(folders, task.Directory, exists, true);
        }

        return folders;
    }

    /// <summary>
    /// Lists every manifest component whose folder stays on disk because its id is not
    /// among the selected component ids, skipping folders the uninstall already removed
    /// and components that bring their own uninstaller.
    /// </summary>
    /// <param name="deletedFolders">Folders the uninstall already removed.</param>
    /// <param name="manifest">The loaded uninstall manifest; <see langword="null"/> yields an empty list.</param>
    /// <param name="selectedComponentIds">Ids of the components the user kept checked.</param>
    public static IReadOnlyList<StrandedComponent> ResolveStranded(
        IReadOnlyList<string>? deletedFolders,
        UninstallManifest? manifest,
        IEnumerable<string>? selectedComponentIds,
        Func<string, bool>? directoryExists = null,
        Func<string, bool>? hasOwnUninstaller = null)
    {
        Func<string, bool> exists = directoryExists ?? Directory.Exists;
        // Defaults to looking for a deployed uninstall.exe or api_uninstall.exe in the folder's
        // Uninstall subfolder.
        Func<string, bool> isSelfUninstalling = hasOwnUninstaller ?? HasDeployedUninstaller;
        var stranded = new List<StrandedComponent>();

        if (manifest?.Components is null || selectedComponentIds is null)
            return stranded;

        // Folders the initial uninstall already removed take any nested component folder
        // with them, so such a folder is not reported.
        var alreadyDeleted = deletedFolders ?? new List<string>();
        var selected = new HashSet<string>(selectedComponentIds, StringComparer.OrdinalIgnoreCase);
        foreach (var component in manifest.Components)
        {
            // Only unselected components can leave a folder behind.
            if (component?.Tasks is null || selected.Contains(component.Id ?? string.Empty)) continue;

            // Same scoping as the initial removal: only folders the component's own
            // delete steps name.
            foreach (var task in component.Tasks.OfType<DeleteDirectoryTask>())
            {
                var folder = Normalize(task.Directory);
                // The same filters as AddFolder: relative paths and paths with unresolved braces
                // are not reported.
                if (folder is null || folder.IndexOf('{') >= 0 || folder.IndexOf('}') >= 0) continue;
                if (!SafeExists(exists, folder)) continue;
                // Example: with C:\App deleted, C:\App\Data is not reported, but C:\AppData is,
                // because the match requires a separator after the prefix.
                if (alreadyDeleted.Any(f => IsSameOrUnder(folder, f))) continue;
                // Two components that name the same folder produce one entry, carrying the first
                // component's title.
                if (stranded.Any(s => s.Folder.Equals(folder, StringComparison.OrdinalIgnoreCase))) continue;

                // A component that removes itself through its own uninstaller is not a leftover.
                if (SafeExists(isSelfUninstalling, folder))
                    continue;

                stranded.Add(new StrandedComponent(component.Title, folder));
            }
        }

        return stranded;
    }

    private static readonly string[] DeployedUninstallerNames = { "uninstall.exe", "api_uninstall.exe" };

    private static bool HasDeployedUninstaller(string folder)
    {
        foreach (var name in DeployedUninstallerNames)
            if (File.Exists(Path.Combine(folder, "Uninstall", name))) return true;
        return false;
    }

    /// <summary>
    /// Appending the separator keeps sibling folders that share a prefix, such as C:\App and
    /// C:\Apps, from matching.
    /// </summary>
    private static bool IsSameOrUnder(string candidate, string other)
        => candidate.Equals(other, StringComparison.OrdinalIgnoreCase)
           || candidate.StartsWith(other + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

    private static void AddFolder(List<string> folders, string? candidate, Func<string, bool> exists, bool requireExisting)
    {
        var normalized = Normalize(candidate);
        if (normalized is null) return;

        // Paths that still contain unresolved placeholders are skipped.
        if (normalized.IndexOf('{') >= 0 || normalized.IndexOf('}') >= 0) return;

        // A path the manifest never resolved (an environment variable the manifest does not know yet)
        // must not reach Directory.Delete, where it would abort the uninstall with an unrelated message.
        if (requireExisting && !SafeExists(exists, normalized)) return;

        // Earlier entries win: a later folder equal to or nested under one already listed is
        // dropped. A parent added after its child does not remove the child.
        if (folders.Any(folder =>
                normalized.Equals(folder, StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)))
            return;

        folders.Add(normalized);
    }

    private static bool SafeExists(Func<string, bool> exists, string path)
    {
        // A probe that throws counts as false, so a folder that cannot be checked is neither
        // deleted nor reported.
        try { return exists(path); }
        catch { return false; }
    }

    private static string? Normalize(string? path)
    {
        try
        {
            // Relative paths are rejected so they cannot be resolved against the current
            // directory. Trailing separators are trimmed so the same folder compares equal with or
            // without one.
            if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path)) return null;
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch
        {
            return null;
        }
    }
}
