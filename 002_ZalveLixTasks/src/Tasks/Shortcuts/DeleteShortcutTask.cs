using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Shortcuts;

/// <summary>
/// Deletes a shortcut, named either by its full path or by its folder and name without
/// ".lnk". A missing shortcut is nothing to do.
/// </summary>
public class DeleteShortcutTask : ISetupTask
{
    public string? ShortcutPath { get; set; }
    public string? Directory { get; set; }
    public string? ShortcutName { get; set; }

    public DeleteShortcutTask() { }

    public DeleteShortcutTask(string shortcutPath)
    {
        ShortcutPath = shortcutPath;
    }

    public DeleteShortcutTask(string directory, string shortcutName)
    {
        Directory = directory;
        ShortcutName = shortcutName;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string path = !string.IsNullOrEmpty(ShortcutPath)
            ? context.Resolve(ShortcutPath)
            : Path.Combine(context.Resolve(Directory ?? string.Empty), context.Resolve(ShortcutName ?? string.Empty) + ".lnk");

        if (File.Exists(path))
        {
            progress?.Report(new TaskProgress { Message = $"Deleting shortcut: {path}" });
            File.Delete(path);
        }
        return Task.CompletedTask;
    }
}
