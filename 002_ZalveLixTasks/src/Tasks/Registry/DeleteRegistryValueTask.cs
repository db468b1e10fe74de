using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Registry;

/// <summary>
/// Deletes one value from a Windows registry key, and the key itself once nothing is left in it.
/// </summary>
public class DeleteRegistryValueTask : ISetupTask
{
    public string Path { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;

    public DeleteRegistryValueTask() { }

    public DeleteRegistryValueTask(string path, string key)
    {
        Path = path;
        Key = key;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string resolvedPath = context.Resolve(Path);
        string resolvedKey = context.Resolve(Key);

        if (progress != null)
        {
            progress.Report(new TaskProgress { Message = $"Deleting registry value {resolvedPath}\\{resolvedKey}" });
        }

        var (rootKey, subPath) = WriteRegistryKeyTask.ParseRegistryPath(resolvedPath);

        try
        {
            using (var systemKey = rootKey.OpenSubKey(subPath, writable: true))
            {
                if (systemKey == null)
                    return Task.CompletedTask;

                systemKey.DeleteValue(resolvedKey, throwOnMissingValue: false);
                if (systemKey.ValueCount > 0 || systemKey.SubKeyCount > 0)
                    return Task.CompletedTask;
            }

            rootKey.DeleteSubKey(subPath, throwOnMissingSubKey: false);
        }
        finally
        {
            rootKey.Dispose();
        }

        return Task.CompletedTask;
    }
}
