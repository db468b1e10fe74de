using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Decides where this installation keeps its data and publishes the answer into the
/// <see cref="TargetVariable"/> variable for the deployment tasks:
/// <list type="bullet">
///   <item>an explicit path wins;</item>
///   <item>otherwise an existing installation's own <c>FileStorageRoot</c>, when it lies inside the data
///   root, keeps its first subfolder;</item>
///   <item>otherwise <c>&lt;DataRoot&gt;\&lt;leaf&gt;</c>, the leaf derived from the installation folder's
///   own name and disambiguated against folders of other installations.</item>
/// </list>
/// The data subfolders are pre-created and the folder is marked as owned by this installation.
/// </summary>
public class ResolveHubDataPathTask : ISetupTask
{
    /// <summary>File marking a data folder as owned by one installation; its content is that
    /// installation's folder.</summary>
    internal const string OwnerMarkerFileName = "installation.owner";

    /// <summary>Leaf used when the installation folder's own name cannot serve as a directory name.</summary>
    internal const string FallbackLeaf = "ObdenixHub";

    /// <summary>
    /// The installation folder the data folder belongs to.
    /// </summary>
    public string InstallPath { get; set; } = string.Empty;

    /// <summary>The existing installation's <c>appsettings.json</c>, used to detect a prior data folder
    /// that must be kept.</summary>
    public string ExistingAppSettingsPath { get; set; } = string.Empty;

    /// <summary>The setup variable to publish the resolved path under, e.g. <c>HubDataPath</c>.</summary>
    public string TargetVariable { get; set; } = "HubDataPath";

    /// <summary>
    /// A data path chosen by the user, wins over derivation and detection; empty means derive it.
    /// </summary>
    public string ExplicitPath { get; set; } = string.Empty;

    /// <summary>Reads the existing settings' connection string; overridable for tests.</summary>
    internal Func<string, string?> ReadConnectionString { get; set; } = Shared.Services.HubConnectionString.TryRead;

    /// <summary>Opens a settings store for it; overridable for tests.</summary>
    internal Func<string, CancellationToken, Task<IHubSettingsStore>> OpenStore { get; set; } = HubSettingsSql.OpenAsync;

    /// <summary>Whether an unmarked candidate folder already holds files; overridable for tests.</summary>
    internal Func<string, bool> LeafOccupied { get; set; } = IsNonEmptyDirectory;

    /// <summary>Who claimed a data folder (null: nobody); overridable for tests.</summary>
    internal Func<string, string?> ReadOwner { get; set; } = ReadOwnerMarker;

    /// <summary>Overridable for tests.</summary>
    internal string DataRoot { get; set; } = DefaultPaths.DefaultDataRoot;

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // A whitespace-only explicit path counts as unset and falls through to derivation.
        var explicitPath = (context.Resolve(ExplicitPath) ?? string.Empty).Trim();
        var installPath = NormalizeFolder(context.Resolve(InstallPath));

        string resolved;
        if (explicitPath.Length > 0)
        {
            // Trailing separators are trimmed so "D:\Data\" and "D:\Data" publish the same
            // variable value.
            resolved = Path.GetFullPath(explicitPath)
                          .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            LogService.Log($"Hub data folder chosen by the user: \"{resolved}\".");
        }
        else
        {
            var existingSettings = context.Resolve(ExistingAppSettingsPath);
            // A pin from existing settings always wins over deriving a new leaf, so an upgrade
            // keeps its databases.
            var leaf = await TryPinFromExistingSettingsAsync(existingSettings, cancellationToken).ConfigureAwait(false)
                ?? DeriveLeaf(installPath, DataRoot, LeafOccupied, ReadOwner);
            resolved = Path.Combine(DataRoot, leaf);
            LogService.Log($"Hub data folder: \"{resolved}\" (installation folder \"{installPath}\").");
        }

        // Published before folders are created, so a failed pre-create still leaves the deployment
        // a path.
        context.SetVariable(TargetVariable, resolved);

        try
        {
            // Failure here is only a warning; the deployment can still create the folders itself.
            foreach (var spec in HubDataMigrationPlanner.Folders)
            {
                Directory.CreateDirectory(Path.Combine(resolved, spec.DefaultSubfolder));
            }
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not pre-create the data folders under \"{resolved}\": {ex.Message}");
        }

        // Claimed even for an explicit path, so later derivations by other installations skip it.
        ClaimDataFolder(resolved, installPath);
    }

    /// <summary>The installation folder's own name as a leaf, or the fallback when the name is empty or
    /// not a valid file name.</summary>
    internal static string LeafBase(string installPath)
    {
        string? name;
        try
        {
            name = Path.GetFileName(NormalizeFolder(installPath));
        }
        catch
        {
            name = null;
        }

        // For example "C:\Apps\Hub\" gives "Hub"; a drive root gives an empty name and so the
        // fallback.
        return string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            ? FallbackLeaf
            : name.Trim();
    }

    /// <summary>
    /// First candidate leaf that the installation may write into: a folder marked for this installation,
    /// or an unmarked folder holding no files. Folders marked for another installation are skipped. When
    /// no candidate fits, the leaf gets a random suffix.
    /// </summary>
    internal static string DeriveLeaf(string installPath, string dataRoot, Func<string, bool> leafOccupied, Func<string, string?> readOwner)
    {
        var baseName = LeafBase(installPath);
        var ours = NormalizeFolder(installPath);

        // Tries "Hub", then "Hub_2" up to "Hub_99"; a number is never given to the first
        // candidate.
        for (var i = 1; i < 100; i++)
        {
            var candidate = i == 1 ? baseName : $"{baseName}_{i}";
            var candidatePath = Path.Combine(dataRoot, candidate);
            var owner = SafeOwner(readOwner, candidatePath);

            if (owner is not null)
            {
                // An empty install folder never counts as owning a marked folder, even one whose
                // marker is blank.
                if (ours.Length > 0 && string.Equals(owner, ours, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate; // our own folder — a reinstall keeps its databases
                }

                continue; // another installation's
            }

            if (!SafeOccupied(leafOccupied, candidatePath))
            {
                return candidate; // unclaimed and empty
            }
        }

        // After 98 refusals a random 8-hex suffix makes a collision very unlikely; for example
        // "Hub_1a2b3c4d".
        return baseName + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    /// <summary>Never throws — a leaf whose occupancy can not be determined is treated as occupied.</summary>
    private static bool SafeOccupied(Func<string, bool> leafOccupied, string path)
    {
        try
        {
            return leafOccupied(path);
        }
        catch
        {
            // Treating unknown as occupied avoids writing into a folder that may hold another
            // installation's files.
            return true;
        }
    }

    /// <summary>Never throws either; a marker without content is no owner at all.</summary>
    private static string? SafeOwner(Func<string, string?> readOwner, string path)
    {
        try
        {
            var owner = NormalizeFolder(readOwner(path));
            return owner.Length == 0 ? null : owner;
        }
        catch
        {
            // An unreadable marker counts as no owner, so the folder then falls to the occupancy
            // check.
            return null;
        }
    }

    /// <summary>The content of the folder's owner marker, or null when there is none.</summary>
    private static string? ReadOwnerMarker(string dataFolder)
    {
        var marker = Path.Combine(dataFolder, OwnerMarkerFileName);
        if (!File.Exists(marker))
        {
            return null;
        }

        return File.ReadAllText(marker);
    }

    /// <summary>Marks <paramref name="dataPath"/> as belonging to <paramref name="installPath"/> when it
    /// carries no marker yet.</summary>
    private static void ClaimDataFolder(string dataPath, string installPath)
    {
        // Without an install folder the marker would have empty content, which SafeOwner reads as
        // no owner at all.
        if (string.IsNullOrEmpty(installPath))
        {
            return;
        }

        try
        {
            var marker = Path.Combine(dataPath, OwnerMarkerFileName);
            // An existing marker is never overwritten, so a folder stays with its first owner.
            if (!File.Exists(marker))
            {
                File.WriteAllText(marker, installPath);
            }
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not mark \"{dataPath}\" as the data folder of \"{installPath}\": {ex.Message}");
        }
    }

    private static string NormalizeFolder(string? path) =>
        (path ?? string.Empty).Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

    private static bool IsNonEmptyDirectory(string path)
    {
        try
        {
            return Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).Any();
        }
        catch
        {
            // When the contents can't be listed, an existing folder is assumed non-empty.
            return Directory.Exists(path);
        }
    }

    /// <summary>
    /// The first subfolder of a valid <c>FileStorageRoot</c> inside <see cref="DataRoot"/> — that keeps an
    /// installation on the folder it already uses; null means "derive". Unreadable or missing settings,
    /// and a folder outside the data root, are "nothing to pin".
    /// </summary>
    private async Task<string?> TryPinFromExistingSettingsAsync(string? appSettingsPath, CancellationToken ct)
    {
        try
        {
            // ReadConnectionString and OpenStore are both inside the try; any failure means
            // "derive".
            var connectionString = ReadConnectionString(appSettingsPath!);
            if (connectionString is null)
            {
                return null;
            }

            await using var store = await OpenStore(connectionString, ct).ConfigureAwait(false);
            var (found, root) = await store.ReadAsync("FileStorageRoot", ct).ConfigureAwait(false);
            if (!found || string.IsNullOrWhiteSpace(root))
            {
                return null;
            }

            var normalized = root.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // A relative root has no defined relation to DataRoot, so it cannot pin a leaf.
            if (!Path.IsPathFullyQualified(normalized))
            {
                return null;
            }

            if (!HubDataMigrationPlanner.IsUnder(DataRoot, normalized))
            {
                return null;
            }

            var relative = Path.GetRelativePath(DataRoot, normalized);
            // Only the first segment is kept: with DataRoot "D:\Data" and root "D:\Data\Hub\files"
            // the leaf is "Hub".
            var leaf = relative.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)[0];
            // Guards against a root equal to DataRoot (".") or a relative path escaping it.
            if (string.IsNullOrWhiteSpace(leaf) || leaf == "." || leaf == "..")
            {
                return null;
            }

            LogService.Log($"Hub data folder pinned from the existing installation's settings: leaf \"{leaf}\".");
            return leaf;
        }
        catch
        {
            return null;
        }
    }
}
