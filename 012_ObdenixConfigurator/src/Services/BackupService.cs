/*
 * Copies an installation's hub and API appsettings files, plus the HTTPS certificate staged beside
 * each, into a timestamped folder under a per-install directory, and can copy them back. Create
 * returns a BackupHandle that RestoreFiles later uses. WriteJournal records the same handle in a
 * single journal file at the backup root, so TryReadJournal can rebuild it on the next launch, and
 * ClearJournal removes that file. Create, EnsuredRoot and the journal methods first call
 * EnsureProtectedRoot, which replaces the inherited ACL with SYSTEM and Administrators full
 * control once per process. Create prunes the install folder to its nine newest backups first, so
 * at most ten remain when pruning succeeds.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Paths and service states for one backup. A null *Backup property means that file did not exist
/// when the backup was made, so restore leaves that side alone. The *TargetPath values are the live
/// appsettings paths, and the staged certificate locations are derived from them.
/// </summary>
public sealed class BackupHandle
{
    public string? Folder { get; set; }
    public string? HubFileBackup { get; set; }
    public string? ApiFileBackup { get; set; }
    public string? HubCertBackup { get; set; }
    public string? ApiCertBackup { get; set; }
    public string? HubTargetPath { get; set; }
    public string? ApiTargetPath { get; set; }
    public bool HubWasRunning { get; set; }
    public bool ApiWasRunning { get; set; }
}

public static class BackupService
{
    /// <summary>
    /// Prune keeps this many minus one existing folders, which leaves room for the backup about to
    /// be created.
    /// </summary>
    private const int MaxBackupsPerInstall = 10;
    private const string JournalFileName = "apply-in-progress.json";

    /// <summary>
    /// Set after the first EnsureProtectedRoot attempt, whether or not it succeeded; later calls
    /// skip the ACL work as long as the root still exists.
    /// </summary>
    private static bool _rootEnsured;

    /// <summary>
    /// The backup root, with its protected ACL ensured (an existing root is
    /// repaired) before the path is returned.
    /// </summary>
    public static string EnsuredRoot
    {
        get
        {
            EnsureProtectedRoot();
            return BackupRoot;
        }
    }

    /// <summary>
    /// Backup root — under ProgramData (not Program Files).
    /// </summary>
    public static string BackupRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                     "Obdenix", "LocalState", "Backups", "Configurator");

    public static BackupHandle Create(string installKey, string? changeSummary,
        string? hubAppSettings, string? apiAppSettings, bool hubWasRunning, bool apiWasRunning)
    {
        // Sanitize turns the key into a single folder name; for example, "a/b" becomes "a_b".
        var installRoot = Path.Combine(BackupRoot, Sanitize(installKey));
        // The root is protected before the install folder is created, so that folder and
        // everything below it inherit the SYSTEM/Administrators rules.
        EnsureProtectedRoot();
        Directory.CreateDirectory(installRoot);
        // Pruning runs before the new folder exists, so it cannot delete the backup being created.
        Prune(installRoot);

        // Local time to the second. Two backups made within the same second get the same name,
        // which the loop below resolves.
        var stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        var folder = Path.Combine(installRoot, stamp);
        int seq = 2;
        // On a name clash the suffix starts at 2: the second backup in one second gets stamp_2,
        // the third gets stamp_3.
        while (Directory.Exists(folder))
            folder = Path.Combine(installRoot, $"{stamp}_{seq++}");
        Directory.CreateDirectory(folder);

        var handle = new BackupHandle
        {
            Folder = folder,
            HubTargetPath = hubAppSettings,
            ApiTargetPath = apiAppSettings,
            HubWasRunning = hubWasRunning,
            ApiWasRunning = apiWasRunning
        };

        // A null or missing path leaves the backup property null, which RestoreFiles treats as
        // nothing to restore for that side.
        if (hubAppSettings != null && File.Exists(hubAppSettings))
        {
            handle.HubFileBackup = Path.Combine(folder, "hub.appsettings.json");
            File.Copy(hubAppSettings, handle.HubFileBackup);
        }
        if (apiAppSettings != null && File.Exists(apiAppSettings))
        {
            handle.ApiFileBackup = Path.Combine(folder, "api.appsettings.json");
            File.Copy(apiAppSettings, handle.ApiFileBackup);
        }

        // The staged HTTPS certificate lives beside the appsettings
        // (install root). It must be in the backup too, or a rollback restores
        // the old setting while leaving the newly staged .pfx behind.
        handle.HubCertBackup = BackupStagedCertificate(hubAppSettings, folder, "hub.https.pfx");
        handle.ApiCertBackup = BackupStagedCertificate(apiAppSettings, folder, "api.https.pfx");

        // backup.json holds descriptive metadata only; TryReadJournal finds the copies by their
        // fixed file names and does not read this file.
        File.WriteAllText(Path.Combine(folder, "backup.json"), JsonSerializer.Serialize(new
        {
            createdUtc = DateTime.UtcNow.ToString("o"),
            configuratorVersion = App.ProductVersion,
            change = changeSummary,
            hubFile = hubAppSettings,
            apiFile = apiAppSettings,
            hubWasRunning,
            apiWasRunning
        }, new JsonSerializerOptions { WriteIndented = true }));

        LogService.Log($"Backup created: {folder}");
        return handle;
    }

    /// <summary>Restore files only — the apply flow handles process/service stop, start and rollback.</summary>
    public static void RestoreFiles(BackupHandle handle)
    {
        // Each side is restored only when both its backup copy and its target path are known; the
        // two sides are handled independently.
        if (handle.HubFileBackup != null && handle.HubTargetPath != null)
            JsonConfigFile.WriteAtomic(handle.HubTargetPath, File.ReadAllText(handle.HubFileBackup));
        if (handle.ApiFileBackup != null && handle.ApiTargetPath != null)
            JsonConfigFile.WriteAtomic(handle.ApiTargetPath, File.ReadAllText(handle.ApiFileBackup));
        // Certificates are restored after the settings. A null backup is skipped, and a failed
        // copy is logged without throwing.
        RestoreStagedCertificate(handle.HubCertBackup, handle.HubTargetPath);
        RestoreStagedCertificate(handle.ApiCertBackup, handle.ApiTargetPath);
        LogService.Log($"Backup restored from: {handle.Folder}");
    }

    /// <summary>
    /// Maps an appsettings path to the Certificates\https.pfx file in the same directory. A null or
    /// empty input, or a path with no directory part, yields null.
    /// </summary>
    private static string? StagedCertificatePath(string? appSettingsPath)
    {
        var dir = string.IsNullOrEmpty(appSettingsPath) ? null : Path.GetDirectoryName(appSettingsPath);
        return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "Certificates", "https.pfx");
    }

    /// <summary>
    /// Copies the currently staged HTTPS certificate into the backup
    /// so rollback/restore can put it back. Returns null when no staged cert
    /// exists (nothing to back up — nothing was staged yet either).
    /// </summary>
    private static string? BackupStagedCertificate(string? appSettingsPath, string folder, string backupName)
    {
        // Any copy failure is logged and reported as null, so Create still finishes without a
        // certificate backup.
        try
        {
            var staged = StagedCertificatePath(appSettingsPath);
            if (staged == null || !File.Exists(staged)) return null;
            var dest = Path.Combine(folder, backupName);
            File.Copy(staged, dest);
            return dest;
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not back up the staged certificate: {ex.Message}");
            return null;
        }
    }

    private static void RestoreStagedCertificate(string? backup, string? appSettingsPath)
    {
        if (backup == null || !File.Exists(backup)) return;
        try
        {
            var staged = StagedCertificatePath(appSettingsPath);
            if (staged == null) return;
            // Recreates the Certificates folder if it is gone, then overwrites whatever is staged
            // there now.
            Directory.CreateDirectory(Path.GetDirectoryName(staged)!);
            File.Copy(backup, staged, overwrite: true);
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not restore the staged certificate: {ex.Message}");
        }
    }

    /// <summary>
    /// Repair journal: survives a crash/kill mid-apply so the
    /// validated-but-unrestarted installation can be completed — or rolled back —
    /// on the next launch. Stored beside the backups.
    /// </summary>
    public static void WriteJournal(BackupHandle handle, string affectedServices)
    {
        // One journal serves all installations, so writing it replaces any earlier journal.
        // affectedServices is recorded here but is not read back by TryReadJournal.
        File.WriteAllText(JournalPath, JsonSerializer.Serialize(new
        {
            createdUtc = DateTime.UtcNow.ToString("o"),
            backupFolder = handle.Folder,
            hubTarget = handle.HubTargetPath,
            apiTarget = handle.ApiTargetPath,
            hubWasRunning = handle.HubWasRunning,
            apiWasRunning = handle.ApiWasRunning,
            affectedServices
        }, new JsonSerializerOptions { WriteIndented = true }));
    }

    public static void ClearJournal()
    {
        // A failure only logs a warning, so a leftover journal is read again by TryReadJournal on
        // the next launch.
        try { if (File.Exists(JournalPath)) File.Delete(JournalPath); }
        catch (Exception ex) { LogService.LogWarning($"Could not clear the apply journal: {ex.Message}"); }
    }

    /// <summary>Returns a BackupHandle reconstructed from the journal (if present and valid).</summary>
    public static BackupHandle? TryReadJournal()
    {
        try
        {
            if (!File.Exists(JournalPath)) return null;
            using var doc = JsonDocument.Parse(File.ReadAllText(JournalPath));
            var root = doc.RootElement;
            // GetProperty throws when backupFolder is missing, and the catch turns that into null.
            // A backup folder that no longer exists also yields null.
            var folder = root.GetProperty("backupFolder").GetString();
            if (folder == null || !Directory.Exists(folder)) return null;
            // Only the appsettings copies are looked up, using the fixed names Create writes.
            var hubBackup = Path.Combine(folder, "hub.appsettings.json");
            var apiBackup = Path.Combine(folder, "api.appsettings.json");
            return new BackupHandle
            {
                Folder = folder,
                HubFileBackup = File.Exists(hubBackup) ? hubBackup : null,
                ApiFileBackup = File.Exists(apiBackup) ? apiBackup : null,
                HubTargetPath = root.TryGetProperty("hubTarget", out var ht) ? ht.GetString() : null,
                ApiTargetPath = root.TryGetProperty("apiTarget", out var at) ? at.GetString() : null,
                HubWasRunning = root.TryGetProperty("hubWasRunning", out var hw) && hw.GetBoolean(),
                ApiWasRunning = root.TryGetProperty("apiWasRunning", out var aw) && aw.GetBoolean()
            };
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Unreadable apply journal ignored: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Each access runs EnsureProtectedRoot, so the root exists and has had its ACL attempt before
    /// the journal is read, written or deleted.
    /// </summary>
    private static string JournalPath { get { EnsureProtectedRoot(); return Path.Combine(BackupRoot, JournalFileName); } }

    /// <summary>
    /// Creates the backup root explicitly with a SYSTEM/Administrators-only ACL instead of
    /// letting Directory.CreateDirectory inherit the permissive ProgramData ACL
    /// — the backups (and their appsettings.json copies) contain connection
    /// strings and must not be readable/writable by standard users.
    /// Idempotent; an already-existing root is repaired (ACL reset) too.
    /// </summary>
    private static void EnsureProtectedRoot()
    {
        if (_rootEnsured && Directory.Exists(BackupRoot)) return;

        // CreateDirectory also returns an existing directory, so an existing root gets the same
        // ACL reset.
        var dir = Directory.CreateDirectory(BackupRoot);
        try
        {
            var sec = new DirectorySecurity();
            // Protecting the ACL drops every inherited ProgramData rule, leaving only the two
            // explicit rules added below.
            sec.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
            // ContainerInherit and ObjectInherit carry this rule down to each install folder,
            // backup folder and file.
            sec.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow));
            sec.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow));
            dir.SetAccessControl(sec);
            _rootEnsured = true;
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not protect the backup folder ACL: {ex.Message}");
            // Marked done even on failure, so later calls do not retry the ACL while the folder
            // exists; the folder then keeps its inherited ACL.
            _rootEnsured = true;
        }
    }

    private static void Prune(string installRoot)
    {
        // Example: with 12 existing folders, the newest-first ordinal order skips 9 and deletes
        // the 3 oldest; with 9 or fewer nothing is deleted. A failure is logged and stops pruning
        // without blocking the new backup.
        try
        {
            // Timestamped names (collision case "_2") keep ordinal order = chronological.
            var dirs = new DirectoryInfo(installRoot).GetDirectories()
                .OrderByDescending(d => d.Name, StringComparer.Ordinal)
                .Skip(MaxBackupsPerInstall - 1)
                .ToList();
            foreach (var d in dirs)
                d.Delete(recursive: true);
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Backup pruning failed: {ex.Message}");
        }
    }

    private static string Sanitize(string key)
    {
        // Every character that is invalid in a file name becomes '_'; the rest of the key is kept
        // as written.
        foreach (var c in Path.GetInvalidFileNameChars())
            key = key.Replace(c, '_');
        return key;
    }
}
