using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Services;
using System;
using System.IO;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Carries a single <c>Variables</c> entry forward from the uninstall manifest of the installation the
/// current setup run is upgrading.
/// </summary>
internal static class PreviousManifestVariable
{
    /// <summary>
    /// The value stored under <paramref name="name"/> in the manifest at <paramref name="manifestPath"/>,
    /// or an empty string when the file does not exist, does not hold such an entry, or cannot be read.
    /// </summary>
    public static string For(string manifestPath, string name)
    {
        // A missing manifest is the normal first-install case, so it yields an empty value, not an
        // error.
        if (string.IsNullOrEmpty(manifestPath) || !File.Exists(manifestPath))
        {
            return string.Empty;
        }

        try
        {
            var manifest = TaskSerializer.LoadFromFile(manifestPath);
            // A null stored value and a missing key both come back as an empty string, so callers
            // cannot tell them apart.
            return manifest?.Variables != null && manifest.Variables.TryGetValue(name, out var value)
                ? value ?? string.Empty
                : string.Empty;
        }
        catch (Exception ex)
        {
            // Any read or parse failure is only logged; the upgrade continues without the carried
            // value.
            LogService.LogWarning($"Could not read the existing uninstall manifest to carry the '{name}' entry forward: {ex.Message}");
            return string.Empty;
        }
    }
}
