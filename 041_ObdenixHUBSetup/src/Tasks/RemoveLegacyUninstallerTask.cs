using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Deletes the uninstaller an older installation left in the install folder.
///
/// <para>
/// The uninstaller the current installation uses is kept, and a leftover that cannot be deleted is
/// renamed instead of failing the step.
/// </para>
/// </summary>
public class RemoveLegacyUninstallerTask : ISetupTask
{
    public string InstallPath { get; set; } = string.Empty;

    /// <summary>The file name of the old uninstaller inside the install folder.</summary>
    public string FileName { get; set; } = "uninstall.exe";

    /// <summary>
    /// The uninstaller the current installation uses. When it is the same file as the leftover, nothing
    /// is deleted.
    /// </summary>
    public string CurrentUninstallerPath { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var installPath = context.Resolve(InstallPath);
            if (string.IsNullOrWhiteSpace(installPath))
            {
                return Task.CompletedTask;
            }

            // FileName is combined as given; a rooted FileName would make Path.Combine ignore
            // installPath.
            var legacyExe = Path.Combine(installPath, FileName);
            if (!File.Exists(legacyExe))
            {
                return Task.CompletedTask;
            }

            // Compared by full path, so an unrelated file sharing the name is still removed.
            if (IsCurrentUninstaller(legacyExe, context.Resolve(CurrentUninstallerPath)))
            {
                LogService.Log($"Keeping \"{legacyExe}\" — it is the uninstaller this installation uses.");
                return Task.CompletedTask;
            }

            // Remove never throws; the outer catch covers only path resolution and lookups.
            Remove(legacyExe);
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not remove the old uninstaller: {ex.Message}");
        }

        return Task.CompletedTask;
    }

    private static void Remove(string legacyExe)
    {
        try
        {
            // A read-only leftover would make the delete throw.
            File.SetAttributes(legacyExe, FileAttributes.Normal);
            File.Delete(legacyExe);
            LogService.Log($"Removed the old uninstaller left by a previous installation: \"{legacyExe}\".");
        }
        catch (Exception ex)
        {
            // Still locked by another process: take it out of the way instead.
            var superseded = legacyExe + ".superseded";
            try
            {
                if (File.Exists(superseded))
                {
                    File.Delete(superseded);
                }

                // A locked running executable can usually still be renamed, which frees the
                // original name.
                File.Move(legacyExe, superseded);
                LogService.LogWarning($"Could not delete the old uninstaller \"{legacyExe}\" ({ex.Message}) — renamed it to \"{superseded}\".");
            }
            catch (Exception ex2)
            {
                LogService.LogWarning($"The old uninstaller \"{legacyExe}\" could neither be deleted ({ex.Message}) nor renamed ({ex2.Message}).");
            }
        }
    }

    /// <summary>
    /// True when <paramref name="legacyExe"/> is the very uninstaller the current installation uses —
    /// matched by full path, never by the bare name.
    /// </summary>
    private static bool IsCurrentUninstaller(string legacyExe, string currentUninstaller)
    {
        // No known current uninstaller means nothing to protect, so the leftover is removed.
        if (string.IsNullOrWhiteSpace(currentUninstaller))
        {
            return false;
        }

        try
        {
            return string.Equals(Path.GetFullPath(legacyExe), Path.GetFullPath(currentUninstaller), StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            // GetFullPath can throw on malformed paths; the raw strings are then compared as a
            // weaker fallback.
            return string.Equals(legacyExe, currentUninstaller, StringComparison.OrdinalIgnoreCase);
        }
    }
}
