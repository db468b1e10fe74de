/*
 * Writes an uninstall manifest to a resolved file path. It takes the reverse tasks already
 * gathered in UninstallTasks and may append a task that deletes the install folder. It records the
 * resolved app name, version and install path, plus the current UTC time. It may also store the
 * context variables, minus an exclusion list, and then saves the whole manifest with
 * TaskSerializer.
 */
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Services;

namespace ZalveLix.Tasks.Tasks.Manifest;

/// <summary>
/// Saves an uninstall manifest with reverse tasks for a completed installation.
/// </summary>
public class SaveUninstallManifestTask : ISetupTask
{
    public string ManifestPath { get; set; } = string.Empty;
    public string? AppName { get; set; }
    public string? AppVersion { get; set; }
    public string? InstallPath { get; set; }
    public bool DeleteInstallDirectory { get; set; } = true;
    public bool SaveVariables { get; set; } = true;
    /// <summary>
    /// Names left out of the saved variables when SaveVariables is true; each listed name is
    /// removed from the variables before saving.
    /// </summary>
    public List<string> ExcludeVariables { get; set; } = new()
    {
        "WinDir", "ProgramFiles", "ProgramFilesX86", "CommonProgramFiles",
        "AppData", "LocalAppData", "UserProfile", "Desktop",
        "StartMenuProgramsDir", "CommonStartMenuProgramsDir", "CommonStartupDir",
        "HKLM", "HKCU"
    };

    /// <summary>
    /// Internal, so it is set from inside the assembly rather than from configuration; null means
    /// the manifest starts with no reverse tasks.
    /// </summary>
    internal List<ISetupTask>? UninstallTasks { get; set; }

    public SaveUninstallManifestTask() { }

    public SaveUninstallManifestTask(string manifestPath)
    {
        ManifestPath = manifestPath;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string resolvedPath = context.Resolve(ManifestPath);

        if (progress != null)
        {
            progress.Report(new TaskProgress { Message = $"Saving uninstall manifest to {resolvedPath}" });
        }

        // Build the uninstall task list: generated reverse tasks + optional delete install dir
        var tasks = UninstallTasks ?? new List<ISetupTask>();

        // When UninstallTasks is set, the list here is that same list, so the delete task is
        // appended to it. The delete task gets the already resolved install path, so it does not
        // depend on variables at uninstall time.
        if (DeleteInstallDirectory && !string.IsNullOrEmpty(InstallPath))
        {
            string resolvedInstallPath = context.Resolve(InstallPath);
            tasks.Add(new Tasks.FileOperations.DeleteDirectoryTask(resolvedInstallPath));
        }

        // Unset name, version and install path stay null instead of being resolved to text, and
        // InstallPath is resolved a second time here.
        var manifest = new UninstallManifest
        {
            AppName = AppName != null ? context.Resolve(AppName) : null,
            AppVersion = AppVersion != null ? context.Resolve(AppVersion) : null,
            InstallPath = InstallPath != null ? context.Resolve(InstallPath) : null,
            InstalledAt = DateTime.UtcNow,
            Tasks = tasks
        };

        if (SaveVariables)
        {
            var variables = context.GetVariables();
            foreach (var excluded in ExcludeVariables)
            {
                // Removal happens on the dictionary returned by GetVariables before it is attached
                // to the manifest.
                variables.Remove(excluded);
            }
            manifest.Variables = variables;
        }

        TaskSerializer.SaveToFile(manifest, resolvedPath);

        return Task.CompletedTask;
    }
}
