/*
 * Decides, for each hub data folder setting, whether its effective path should move from the old
 * install into the data root, be left alone, or be flagged as pointing inside the new install.
 * Decide normalizes the old, install and data roots. It works out the effective path from the
 * settings row: the default subfolder, an absolute value, or a relative value resolved against the
 * old install. It then tests that path against the roots in a fixed order. IsUnder and PathsEqual
 * compare case-insensitively after Normalize, so trailing separators and relative segments do not
 * change results.
 */
using System.IO;

namespace Obdenix.HUB.Setup.Services;

/// Pure hub data-location migration planner; the hub settings row decides the effective
/// per-folder path.
internal static class HubDataMigrationPlanner
{
    /// <summary>
    /// Kind selects per-folder rules: only BoxUpdate treats a lone backslash as the default, and
    /// only FileStorage and Flows can get a legacy location.
    /// </summary>
    internal enum FolderKind { FileStorage, Flows, BoxUpdate, WebRuntimes }
    internal enum DecisionKind { Migrate, Skip, CrashSignatureProbe }

    internal sealed record FolderSpec(FolderKind Kind, string SettingName, string DefaultSubfolder,
        string SettingDescription, bool TrailingBackslash)
    {
        public FolderKind Kind { get; init; } = Kind;
        public string SettingName { get; init; } = SettingName;
        public string DefaultSubfolder { get; init; } = DefaultSubfolder;
        public string SettingDescription { get; init; } = SettingDescription;
        public bool TrailingBackslash { get; init; } = TrailingBackslash;
    }

    /// <summary>
    /// The four settings the planner handles; only FileStorage writes its new value with a trailing
    /// separator, so data D:\Data gives D:\Data\HubFileStorage\.
    /// </summary>
    internal static readonly IReadOnlyList<FolderSpec> Folders = new[]
    {
        new FolderSpec(FolderKind.FileStorage, "FileStorageRoot",
            "HubFileStorage", "Folder for storing files", TrailingBackslash: true),
        new FolderSpec(FolderKind.Flows, "HubFlowFolder",
            "ObdenixHubFlows", "Folder for storing active Hub Flow Applications", TrailingBackslash: false),
        new FolderSpec(FolderKind.BoxUpdate, "BoxUpdatePackageFolder",
            "Update", "Box update package folder", TrailingBackslash: false),
        new FolderSpec(FolderKind.WebRuntimes, "WebRuntimeFolder",
            "ObdenixHubWebRuntimes", "Folder for storing hosted Web Runtime projects", TrailingBackslash: false),
    };

    internal sealed record Decision(DecisionKind Kind, FolderSpec Spec, string? Source, string? Target,
        string? NewValue, bool AtDefault, string? Reason)
    {
        /// <summary>
        /// Set only when Decide migrates a relative value, through a with-expression; null in every
        /// other decision.
        /// </summary>
        public string? LegacySource { get; init; }

        public static Decision Migrate(FolderSpec spec, string source, string target, string newValue, bool atDefault) =>
            new(DecisionKind.Migrate, spec, source, target, newValue, atDefault, null);

        public static Decision Skip(FolderSpec spec, string reason) =>
            new(DecisionKind.Skip, spec, null, null, null, false, reason);

        /// <summary>
        /// Source here is the fallback default subfolder under the old install, not the resolved
        /// value, which appears only inside Reason.
        /// </summary>
        public static Decision CrashProbe(FolderSpec spec, string resolvedValue, string fallbackSource,
            string target, string newValue) =>
            new(DecisionKind.CrashSignatureProbe, spec, fallbackSource, target, newValue, false,
                "value points inside the new install folder (" + resolvedValue + ")");
    }

    /// The IIS inetsrv folder under the system directory.
    internal static string DefaultLegacyWorkingDirectory =>
        System.IO.Path.Combine(Environment.SystemDirectory, "inetsrv");

    /// Any effective path under the old install is a Migrate to the default subfolder under the
    /// data root; a relative value also carries its location resolved against the given legacy
    /// working directory.
    internal static Decision Decide(FolderSpec spec, bool rowExists, string? value,
        string? oldPath, string? newInstallPath, string? dataPath, string? legacyWorkingDirectory = null)
    {
        // Normalize turns null or blank roots into empty strings, so a blank data root makes
        // target just the bare subfolder name.
        string old = Normalize(oldPath);
        string data = Normalize(dataPath);
        string install = Normalize(newInstallPath);
        string target = Path.Combine(data, spec.DefaultSubfolder);
        string newValueString = FormatNewValue(spec, data);

        // No row, a blank value or a BoxUpdate "\" -> the default subfolder under the old install.
        bool defaulted = !rowExists || string.IsNullOrWhiteSpace(value)
            || (spec.Kind == FolderKind.BoxUpdate && value!.Trim() == "\\");
        string effective;
        string? legacySource = null;

        if (defaulted)
        {
            effective = Path.Combine(old, spec.DefaultSubfolder);
        }
        else
        {
            // Stripping trailing separators lets a value made only of slashes collapse to empty
            // and fall back to the default, like a blank row.
            string v = value!.Trim();
            v = v.TrimEnd('\\', '/');
            if (v.Length == 0)
            {
                effective = Path.Combine(old, spec.DefaultSubfolder);
                defaulted = true;
            }
            else if (Path.IsPathFullyQualified(v))
            {
                effective = Normalize(v);
            }
            else
            {
                // Relative values resolve against the old install with .. segments collapsed: old
                // C:\Hub and value Files\ give C:\Hub\Files, which then migrates to the data
                // root's HubFileStorage.
                effective = Normalize(Path.GetFullPath(Path.Join(old, v)));
                legacySource = LegacyLocation(spec, v, legacyWorkingDirectory, effective, data);
            }
        }

        // Order matters: the install folder itself is rejected before the under-old test, and the
        // under-old test precedes the data-root test, so a path under both roots still migrates.
        if (PathsEqual(effective, old)) return Decision.Skip(spec, "the setting points at the install folder itself — left untouched (warning)");
        if (IsUnder(old, effective)) return Decision.Migrate(spec, effective, target, newValueString, defaulted) with { LegacySource = legacySource };
        if (PathsEqual(effective, target) || IsUnder(data, effective)) return Decision.Skip(spec, "already at the new data location — nothing to do");
        // An empty install root skips this case, so callers that pass a null install path never
        // get a CrashSignatureProbe.
        if (!string.IsNullOrEmpty(install) && IsUnder(install, effective))
        {
            // The value points inside the new install folder.
            return Decision.CrashProbe(spec, effective, Path.Combine(old, spec.DefaultSubfolder), target, newValueString);
        }
        return Decision.Skip(spec, "custom location, left untouched");
    }

    /// Resolves a relative FileStorage or Flows value against the given working directory.
    /// Returns null when no fully qualified working directory is given or the result is not
    /// a usable separate location.
    private static string? LegacyLocation(FolderSpec spec, string value, string? workingDirectory,
        string effective, string data)
    {
        // Returns null for BoxUpdate and WebRuntimes, and for a missing or relative working
        // directory, before any resolution happens.
        if (spec.Kind is not (FolderKind.FileStorage or FolderKind.Flows)) return null;
        if (string.IsNullOrWhiteSpace(workingDirectory) || !Path.IsPathFullyQualified(workingDirectory)) return null;
        string leg;
        // A GetFullPath failure on an odd value ends in null rather than an exception; results
        // equal to the effective path, the data root, anything under it, or a root are also null.
        try { leg = Normalize(Path.GetFullPath(value, workingDirectory)); } catch { return null; }
        // Reject an empty result and a drive/UNC root so a parent-resolving or root value is
        // never returned as a source.
        if (leg.Length == 0 || PathsEqual(leg, effective) || PathsEqual(leg, data) || IsUnder(data, leg)
            || PathsEqual(leg, Path.GetPathRoot(leg))) return null;
        return leg;
    }

    internal static string FormatNewValue(FolderSpec spec, string dataPath)
    {
        // Uses the same Normalize as Decide, so the written value matches the target path apart
        // from the optional trailing separator.
        string rooted = Path.Combine(Normalize(dataPath), spec.DefaultSubfolder);
        return spec.TrailingBackslash ? rooted + Path.DirectorySeparatorChar : rooted;
    }

    internal static bool IsUnder(string ancestor, string candidate)
    {
        // Appending the separator keeps C:\Hub2 from counting as under C:\Hub; equal paths and
        // blank inputs give false.
        if (string.IsNullOrWhiteSpace(ancestor) || string.IsNullOrWhiteSpace(candidate)) return false;
        string a = Normalize(ancestor);
        string c = Normalize(candidate);
        return c.StartsWith(a + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    internal static bool PathsEqual(string? left, string? right) =>
        string.Equals(Normalize(left), Normalize(right), StringComparison.OrdinalIgnoreCase);

    private static string Normalize(string? path)
    {
        // Blank input becomes empty; GetFullPath resolves relative input against the process
        // current directory, and if it throws, the raw string is only stripped of trailing
        // separators.
        if (string.IsNullOrWhiteSpace(path)) return string.Empty;
        try { return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        catch { return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
    }
}
