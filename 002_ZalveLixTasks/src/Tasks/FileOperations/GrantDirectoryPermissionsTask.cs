using System.Security.AccessControl;
using System.Security.Principal;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Grants a user or group rights on a directory, inherited by its files and subfolders.
/// A missing directory is created first.
/// </summary>
public class GrantDirectoryPermissionsTask : ISetupTask
{
    public string Directory { get; set; } = string.Empty;
    public string UserGroup { get; set; } = string.Empty;
    public FileSystemRights Rights { get; set; } = FileSystemRights.FullControl;

    public GrantDirectoryPermissionsTask() { }

    public GrantDirectoryPermissionsTask(string directory, string userGroup, FileSystemRights rights = FileSystemRights.FullControl)
    {
        Directory = directory;
        UserGroup = userGroup;
        Rights = rights;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string directory = context.Resolve(Directory);
        string userGroup = context.Resolve(UserGroup);
        progress?.Report(new TaskProgress { Message = $"Granting {Rights} on {directory} to {userGroup}" });

        var info = new DirectoryInfo(directory);
        if (!info.Exists)
            info.Create();

        // "Users" and "Everyone" are translated through their well-known names by NTAccount.
        DirectorySecurity security = info.GetAccessControl();
        security.AddAccessRule(new FileSystemAccessRule(
            new NTAccount(userGroup),
            Rights,
            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
            PropagationFlags.None,
            AccessControlType.Allow));
        info.SetAccessControl(security);
        return Task.CompletedTask;
    }
}
