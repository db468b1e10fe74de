using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Logging;

namespace Obdenix.ManagementService.ExitPoints;

/// <summary>
/// Steps run around a runtime update. Before the installer starts, the version being installed
/// is noted in persistedVersions.json (the file the setup writes with "RuntimeVersion"); after the
/// next start of the service, the note is compared with the runtime that now answers and cleared.
/// </summary>
public static class UpdateExitPoint
{
    private const string PendingVersionKey = "PendingRuntimeVersion";
    private const string RuntimeVersionKey = "RuntimeVersion";

    internal static string PersistedVersionsFilePath { get; set; } = StringConstants.ManagementServerDir + "persistedVersions.json";

    public static async Task BeforeInstallingUpdateExitPointAsync(ProductVersion newVersion)
    {
        var versions = await ReadAsync().ConfigureAwait(false);
        versions[PendingVersionKey] = newVersion?.ToString();
        await WriteAsync(versions).ConfigureAwait(false);
        await Log.Info($"Runtime update to version {newVersion} starts.").ConfigureAwait(false);
    }

    public static async Task AfterInstallingUpdateExitPointAsync()
    {
        var versions = await ReadAsync().ConfigureAwait(false);
        var pendingVersion = (string)versions[PendingVersionKey];
        if (string.IsNullOrEmpty(pendingVersion))
        {
            return;
        }

        var runtimeVersion = await Program.ManagementServer.GetRuntimeVersionAsync().ConfigureAwait(false);
        if (runtimeVersion != null && runtimeVersion.ToString() == new ProductVersion(pendingVersion).ToString())
        {
            versions[RuntimeVersionKey] = pendingVersion;
            await Log.Info($"Runtime update to version {pendingVersion} finished.").ConfigureAwait(false);
        }
        else
        {
            await Log.Warning($"Runtime update to version {pendingVersion} did not finish; the runtime reports {runtimeVersion?.ToString() ?? "no version"}.").ConfigureAwait(false);
        }

        versions.Remove(PendingVersionKey);
        await WriteAsync(versions).ConfigureAwait(false);
    }

    private static async Task<JObject> ReadAsync()
    {
        if (!File.Exists(PersistedVersionsFilePath))
        {
            return new JObject();
        }

        var json = await File.ReadAllTextAsync(PersistedVersionsFilePath).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
    }

    private static async Task WriteAsync(JObject versions)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(PersistedVersionsFilePath)));
        await File.WriteAllTextAsync(PersistedVersionsFilePath, versions.ToString()).ConfigureAwait(false);
    }
}
