using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Deletes a directory with all its contents. A missing directory is nothing to do. A file that
/// cannot be deleted because it is in use (the running uninstaller, a backup a process still
/// holds) is left with the folders above it, is reported, and the run goes on: everything else is
/// gone, and what is left is removed later (the uninstaller's deferred cleanup, the next setup).
/// </summary>
public class DeleteDirectoryTask : ISetupTask
{
    public string Directory { get; set; } = string.Empty;

    public DeleteDirectoryTask() { }

    public DeleteDirectoryTask(string directory)
    {
        Directory = directory;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string directory = context.Resolve(Directory);
        if (!System.IO.Directory.Exists(directory))
            return Task.CompletedTask;

        progress?.Report(new TaskProgress { Message = $"Deleting directory: {directory}" });
        try
        {
            DeleteTree(directory);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            int left = DeleteWhatCanBeDeleted(directory);
            progress?.Report(new TaskProgress { Message = $"Could not delete {left} item(s) in {directory}, left for later: {ex.Message}" });
        }
        return Task.CompletedTask;
    }

    /// <summary>Read-only files would make Directory.Delete throw, so their flag is cleared first.</summary>
    internal static void DeleteTree(string directory)
    {
        foreach (string file in System.IO.Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories))
        {
            File.SetAttributes(file, FileAttributes.Normal);
        }
        System.IO.Directory.Delete(directory, recursive: true);
    }

    /// <summary>Deletes every file and then every emptied folder that can go; returns how many entries are left.</summary>
    private static int DeleteWhatCanBeDeleted(string directory)
    {
        foreach (string file in System.IO.Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
        {
            try { File.Delete(file); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        // Deepest first, so each folder is empty by the time it is reached unless something in it stayed.
        foreach (string folder in System.IO.Directory.GetDirectories(directory, "*", SearchOption.AllDirectories)
                     .OrderByDescending(d => d.Length).Append(directory))
        {
            try { System.IO.Directory.Delete(folder); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return System.IO.Directory.Exists(directory)
            ? System.IO.Directory.GetFileSystemEntries(directory, "*", SearchOption.AllDirectories).Length
            : 0;
    }
}
