using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Removes the old, fixed-key registry entries — the product key plus the Add/Remove-Programs entry —
/// left behind by an older installation, but only when <see cref="LegacyInstallRegistry.IsStale"/> says they
/// no longer describe an existing installation. Otherwise they are kept.
/// </summary>
public class RemoveLegacyInstallRegistryTask : ISetupTask
{
    /// <summary>The fixed product key.</summary>
    public string ProductKey { get; set; } = string.Empty;

    /// <summary>The fixed Add/Remove-Programs entry.</summary>
    public string UninstallKey { get; set; } = string.Empty;

    public string InstallPath { get; set; } = string.Empty;

    /// <summary>
    /// The path the legacy entries were migrated from when this run started (empty when none).
    /// See <see cref="LegacyInstallRegistry.IsStale"/>.
    /// </summary>
    public string MigratedFromPath { get; set; } = string.Empty;

    /// <summary>
    /// The product name used in log lines only (e.g. "Hub", "Connect").
    /// </summary>
    public string ProductLabel { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var installPath = context.Resolve(InstallPath);
            var label = context.Resolve(ProductLabel);
            // Null means no legacy entries exist, so there is nothing to judge.
            var legacy = LegacyInstallRegistry.Read(ProductKey, UninstallKey);
            if (legacy is null)
            {
                return Task.CompletedTask;
            }

            // Entries are removed only when judged stale, so a second installation still described
            // by them keeps its entry.
            if (!LegacyInstallRegistry.IsStale(legacy.Value.InstallPath, installPath, FolderHoldsApp, context.Resolve(MigratedFromPath)))
            {
                LogService.Log(
                    $"Keeping the old {label} registry entry: it still describes the installation " +
                    $"in \"{legacy.Value.InstallPath}\".");
                return Task.CompletedTask;
            }

            LogService.Log(
                $"Removing the old {label} registry entries (recorded folder: " +
                $"\"{legacy.Value.InstallPath}\", this installation: \"{installPath}\").");

            // Reached only after the stale check; the log line above records both folders for
            // later diagnosis.
            LegacyInstallRegistry.Remove(ProductKey, UninstallKey);
        }
        catch (Exception ex)
        {
            // Cleanup only — never fail an otherwise complete installation over it.
            LogService.LogWarning($"Could not clean up the old {ProductLabel} registry entries: {ex.Message}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Passed as a delegate so IsStale can test whether the recorded folder still holds a deployed
    /// app.
    /// </summary>
    private static bool FolderHoldsApp(string path) => WizardState.FolderHasDeployedApp(path);
}
