using System.Reflection;
using System.Text.Json;

namespace ZalveLix.Tasks.Models;

/// <summary>
/// Product facts a setup program ships in its embedded manifest.json.
/// </summary>
public class ManifestInfo
{
    public string? ProductName { get; set; }
    public string? ProductVersion { get; set; }
    /// <summary>Full build version of the payload.</summary>
    public string? Version { get; set; }
    public string? Publisher { get; set; }
    public string? ProductWebSite { get; set; }
    public InstallerInfo? Installer { get; set; }

    public class InstallerInfo
    {
        public string? DefaultInstallPath { get; set; }
    }

    /// <summary>
    /// Reads the manifest from an embedded resource; a missing resource throws.
    /// </summary>
    public static ManifestInfo LoadFromEmbeddedResource(Assembly assembly, string resourceName)
    {
        using Stream stream = assembly.GetManifestResourceStream(resourceName)
            ?? throw new FileNotFoundException($"Embedded resource not found: {resourceName}");
        return JsonSerializer.Deserialize<ManifestInfo>(stream, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
            ?? new ManifestInfo();
    }
}
