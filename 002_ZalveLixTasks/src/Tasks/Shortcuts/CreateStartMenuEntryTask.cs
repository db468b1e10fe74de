#pragma warning disable CA1416 // Validate platform compatibility

using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Shortcuts;

/// <summary>
/// Creates the shortcut "&lt;StartMenuDir&gt;\&lt;ShortcutName&gt;.lnk" to an executable, creating
/// the folder when needed. Its reverse deletes the shortcut.
/// </summary>
public class CreateStartMenuEntryTask : ISetupTask, IReversibleTask
{
    public string StartMenuDir { get; set; } = string.Empty;
    public string ShortcutName { get; set; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
    public string? WorkingDirectory { get; set; }
    public string? Arguments { get; set; }
    public string? Description { get; set; }
    public string? IconPath { get; set; }

    public CreateStartMenuEntryTask() { }

    public CreateStartMenuEntryTask(string startMenuDir, string shortcutName, string executablePath)
    {
        StartMenuDir = startMenuDir;
        ShortcutName = shortcutName;
        ExecutablePath = executablePath;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string startMenuDir = context.Resolve(StartMenuDir);
        string shortcutName = context.Resolve(ShortcutName);
        string executablePath = context.Resolve(ExecutablePath);
        string? workingDirectory = WorkingDirectory != null ? context.Resolve(WorkingDirectory) : Path.GetDirectoryName(executablePath);

        progress?.Report(new TaskProgress { Message = $"Creating Start Menu entry: {shortcutName}" });
        Directory.CreateDirectory(startMenuDir);
        CreateDesktopShortcutTask.CreateShortcut(
            Path.Combine(startMenuDir, shortcutName + ".lnk"),
            executablePath,
            workingDirectory!,
            Arguments != null ? context.Resolve(Arguments) : null,
            Description != null ? context.Resolve(Description) : null,
            IconPath != null ? context.Resolve(IconPath) : null);
        return Task.CompletedTask;
    }

    /// <summary>Keeps the unresolved names, so the uninstaller resolves them on its machine.</summary>
    public ISetupTask CreateReverseTask(ITaskContext context) => new DeleteShortcutTask(StartMenuDir, ShortcutName);
}
