/*
 * Resolves the install path, the kept install id and the log label through the task context, then
 * walks each entry InstallIdService.Enumerate yields under RegRoot and deletes both the product
 * key and the Add/Remove-Programs key of any entry that points at the same folder under another
 * id. An error while resolving or enumerating ends the step with a warning; DeleteKey catches its
 * own errors, so one failed delete does not stop the loop.
 */
using Microsoft.Win32;
using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Removes superseded registry entries that describe the same installation: same normalized install path
/// as the kept entry, but a different install id. Both the product entry and its Add/Remove-Programs
/// entry are removed; the kept id is never touched.
/// </summary>
public class RemoveDuplicateInstallEntriesTask : ISetupTask
{
    /// <summary>
    /// Both roots are opened under HKLM, and an entry's key under each is named by its install id,
    /// so RegRoot\id and ArpRoot\id belong to the same installation.
    /// </summary>
    private const string ArpRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

    public string RegRoot { get; set; } = string.Empty;

    public string InstallPath { get; set; } = string.Empty;

    public string KeepInstallId { get; set; } = string.Empty;

    public string ProductLabel { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var installPath = context.Resolve(InstallPath);
            var keepId = context.Resolve(KeepInstallId);
            var label = context.Resolve(ProductLabel);

            // Without a path or a kept id there is nothing to match against, so the registry is
            // left untouched.
            if (string.IsNullOrWhiteSpace(installPath) || string.IsNullOrWhiteSpace(keepId))
            {
                return Task.CompletedTask;
            }

            foreach (var entry in InstallIdService.Enumerate(RegRoot))
            {
                if (string.Equals(entry.InstallId, keepId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Entries with no recorded folder never count as duplicates; both paths go through
                // InstallIdService.NormalizePath and are compared ignoring case.
                if (string.IsNullOrEmpty(entry.InstallPath) ||
                    !string.Equals(InstallIdService.NormalizePath(entry.InstallPath),
                                   InstallIdService.NormalizePath(installPath), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                LogService.Log(
                    $"Removing the duplicate {label} registry entry '{entry.InstallId}' (version {entry.Version}, " +
                    $"folder \"{entry.InstallPath}\") — this installation is recorded as '{keepId}'.");

                DeleteKey(RegRoot + @"\" + entry.InstallId);
                DeleteKey(ArpRoot + @"\" + entry.InstallId);
            }
        }
        catch (Exception ex)
        {
            // Cleanup only — never fail the installation here.
            LogService.LogWarning($"Could not clean up duplicate {ProductLabel} registry entries: {ex.Message}");
        }

        return Task.CompletedTask;
    }

    private static void DeleteKey(string subKey)
    {
        try
        {
            // The 64-bit view reaches the same keys whether the setup runs as a 32-bit or a 64-bit
            // process.
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using (var probe = baseKey.OpenSubKey(subKey))
            {
                // A key that is already gone is skipped without a log line; the probe is disposed
                // before the delete, and throwOnMissingSubKey: false also covers a key removed in
                // between.
                if (probe is null)
                {
                    return;
                }
            }

            baseKey.DeleteSubKeyTree(subKey, throwOnMissingSubKey: false);
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not remove the duplicate registry entry HKLM\\{subKey}: {ex.Message}");
        }
    }
}
