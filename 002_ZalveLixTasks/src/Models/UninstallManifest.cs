using ZalveLix.Tasks.Interfaces;

namespace ZalveLix.Tasks.Models;

/// <summary>
/// What an uninstaller needs to undo an installation: the saved variables, the tasks that
/// always run and the optional components. Written and read by <see cref="Services.TaskSerializer"/>.
/// </summary>
public class UninstallManifest
{
    /// <summary>Manifest schema; 1 for a manifest that names none.</summary>
    public int Version { get; set; } = 1;
    public string? AppName { get; set; }
    public string? AppVersion { get; set; }
    public string? InstallPath { get; set; }
    public DateTime InstalledAt { get; set; }
    public Dictionary<string, string> Variables { get; set; } = new();
    public List<ISetupTask> Tasks { get; set; } = new();
    public List<UninstallComponent> Components { get; set; } = new();
}
