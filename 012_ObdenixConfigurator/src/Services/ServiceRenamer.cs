using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Services;
using ZalveLix.Tasks.Tasks.Services;

namespace Obdenix.Configurator.Services;

/// <summary>A rename whose old service is removed and whose new one was not created yet, as recorded on disk.</summary>
public sealed class PendingRename
{
    public string OldName { get; set; }
    public string NewName { get; set; }
    public string InstallPath { get; set; }
    public string DisplayName { get; set; }
    public string BinaryPath { get; set; }
    public ServiceStartType StartType { get; set; }
    public bool WasRunning { get; set; }
}

public sealed class RenameResult
{
    public bool Success { get; set; }
    public string Error { get; set; }
    public List<string> Warnings { get; } = new();
}

/// <summary>
/// Renames the Windows service of one installation: the old service is stopped and removed and a
/// new one with the same program, display name and start type is created under the new name. The
/// uninstall manifests that name the service are updated. Between removing and creating, a record
/// on disk lets the next start finish a rename that was cut off.
/// </summary>
public static class ServiceRenamer
{
    private static string RecordPath => Path.Combine(BackupService.EnsuredRoot, "rename-in-progress.json");

    /// <summary>Null when <paramref name="newName"/> can replace <paramref name="currentName"/>, otherwise why not.</summary>
    public static string ValidateName(string newName, string currentName, string installPath, string exeName)
    {
        var name = (newName ?? string.Empty).Trim();
        if (name.Length == 0) return "Enter a service name.";
        if (name.Length > 256 || name.IndexOfAny(['/', '\\', '"']) >= 0 || name.Any(char.IsControl))
            return "The service name must be at most 256 characters and must not contain slashes or quotes.";
        if (string.Equals(name, currentName, StringComparison.OrdinalIgnoreCase))
            return "The new name is the current name.";
        var owner = ResolveServiceNamesTask.FindForeignOwner(name, installPath, exeName);
        return owner == null ? null : $"The name is already used by the service '{owner}'.";
    }

    public static async Task<RenameResult> RenameAsync(InstalledSide side, string exeName, string newName,
        string pairedPath, IProgress<string> progress)
    {
        var result = new RenameResult();
        var oldName = side.ServiceName;
        try
        {
            var record = ReadServiceConfig(oldName, side.InstallPath, exeName);
            record.NewName = newName;
            record.WasRunning = ServiceStatusMonitor.Query(oldName).IsRunning;

            progress?.Report("Stopping " + oldName);
            await new StopServiceTask(oldName, 90).ExecuteAsync(new TaskContext());
            File.WriteAllText(RecordPath, JsonSerializer.Serialize(record));
            progress?.Report("Removing " + oldName);
            await new RemoveServiceTask(oldName).ExecuteAsync(new TaskContext());

            var error = await FinishUnfinishedAsync(record, progress);
            if (error != null)
            {
                result.Error = error;
                return result;
            }

            foreach (var folder in new[] { side.InstallPath, pairedPath }.Where(f => !string.IsNullOrEmpty(f)))
            {
                if (!UpdateManifest(folder, oldName, newName, out var warning) && warning != null) result.Warnings.Add(warning);
            }
            result.Success = true;
        }
        catch (Exception ex)
        {
            LogService.LogError($"Renaming '{oldName}' to '{newName}' failed", ex);
            result.Error = ex.Message;
        }
        return result;
    }

    /// <summary>The recorded rename that lost its service half way, or null.</summary>
    public static PendingRename FindUnfinished()
    {
        if (!File.Exists(RecordPath)) return null;
        try
        {
            return JsonSerializer.Deserialize<PendingRename>(File.ReadAllText(RecordPath));
        }
        catch (Exception ex)
        {
            LogService.LogWarning("Unreadable rename record ignored: " + ex.Message);
            return null;
        }
    }

    /// <summary>Creates the new service of a recorded rename; null on success, otherwise the error.</summary>
    public static async Task<string> FinishUnfinishedAsync(PendingRename pending, IProgress<string> progress)
    {
        try
        {
            progress?.Report("Creating " + pending.NewName);
            await new InstallServiceTask(pending.NewName, pending.DisplayName ?? pending.NewName, pending.BinaryPath, pending.StartType)
                .ExecuteAsync(new TaskContext());
            File.Delete(RecordPath);
            if (pending.WasRunning)
            {
                progress?.Report("Starting " + pending.NewName);
                await new StartServiceTask(pending.NewName, 60).ExecuteAsync(new TaskContext());
            }
            LogService.Log($"Service '{pending.OldName}' is now '{pending.NewName}'.");
            return null;
        }
        catch (Exception ex)
        {
            LogService.LogError($"Creating the service '{pending.NewName}' failed", ex);
            return $"The service '{pending.NewName}' could not be created: {ex.Message}";
        }
    }

    /// <summary>Reads display name, program and start type of the service from its registry key.</summary>
    private static PendingRename ReadServiceConfig(string serviceName, string installPath, string exeName)
    {
        var record = new PendingRename
        {
            OldName = serviceName,
            InstallPath = installPath,
            DisplayName = serviceName,
            BinaryPath = Path.Combine(installPath, exeName),
            StartType = ServiceStartType.Auto,
        };
        using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
        if (key == null) return record;
        record.DisplayName = key.GetValue("DisplayName") as string ?? serviceName;
        if (key.GetValue("ImagePath") is string image && image.Length > 0) record.BinaryPath = image.Trim('"');
        bool delayed = key.GetValue("DelayedAutostart") is int d && d == 1;
        record.StartType = key.GetValue("Start") switch
        {
            3 => ServiceStartType.Manual,
            4 => ServiceStartType.Disabled,
            _ => delayed ? ServiceStartType.Delayed : ServiceStartType.Auto,
        };
        return record;
    }

    /// <summary>Points the stop and remove steps of an installation's uninstall manifest at the new name.</summary>
    private static bool UpdateManifest(string installFolder, string oldName, string newName, out string warning)
    {
        warning = null;
        var path = Path.Combine(installFolder, "Uninstall", "uninstall.json");
        try
        {
            var manifest = TaskSerializer.LoadFromFile(path);
            if (manifest == null) return false;
            bool changed = false;
            foreach (var task in manifest.Tasks.Concat(manifest.Components.SelectMany(c => c.Tasks)))
            {
                if (task is StopServiceTask stop && string.Equals(stop.ServiceName, oldName, StringComparison.OrdinalIgnoreCase))
                {
                    stop.ServiceName = newName;
                    changed = true;
                }
                else if (task is RemoveServiceTask remove && string.Equals(remove.ServiceName, oldName, StringComparison.OrdinalIgnoreCase))
                {
                    remove.ServiceName = newName;
                    changed = true;
                }
            }
            foreach (var entry in manifest.Variables.Where(v => string.Equals(v.Value, oldName, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                manifest.Variables[entry.Key] = newName;
                changed = true;
            }
            if (changed) TaskSerializer.SaveToFile(manifest, path);
            return changed;
        }
        catch (Exception ex)
        {
            warning = $"The uninstall information in {installFolder} still names '{oldName}': {ex.Message}";
            return false;
        }
    }
}
