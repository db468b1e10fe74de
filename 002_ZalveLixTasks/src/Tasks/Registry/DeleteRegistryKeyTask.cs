/*
 * Deletes a registry key together with its whole subtree. ExecuteAsync resolves the path, and
 * ParseRegistryPath splits it into a base hive and a subkey path. The hive is always opened in the
 * 64-bit view. The subtree is deleted under that hive, which is disposed afterwards, and a missing
 * subkey counts as success.
 */
using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Registry;

/// <summary>
/// Deletes a Windows registry key, including all subkeys.
/// </summary>
public class DeleteRegistryKeyTask : ISetupTask
{
    public string Path { get; set; } = string.Empty;

    public DeleteRegistryKeyTask() { }

    public DeleteRegistryKeyTask(string path)
    {
        Path = path;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string resolvedPath = context.Resolve(Path);

        if (progress != null)
        {
            progress.Report(new TaskProgress { Message = $"Deleting registry key {resolvedPath}" });
        }

        // This call is outside the try, so an unknown root name throws to the caller.
        var (rootKey, subPath) = ParseRegistryPath(resolvedPath);

        try
        {
            rootKey.DeleteSubKeyTree(subPath, throwOnMissingSubKey: false);
        }
        catch (ArgumentException)
        {
            // Subkey doesn't exist — treat as success
        }
        finally
        {
            rootKey.Dispose();
        }

        return Task.CompletedTask;
    }

    private static (RegistryKey RootKey, string SubPath) ParseRegistryPath(string path)
    {
        // Splits only at the first backslash: "HKLM\Software\App" gives root "HKLM" and subkey
        // "Software\App", and a bare root gives an empty subkey.
        string[] parts = path.Split('\\', 2);
        // Uppercased so that "hklm" and "HKLM" match the same case.
        string rootName = parts[0].ToUpperInvariant();
        string subPath = parts.Length > 1 ? parts[1] : string.Empty;

        RegistryKey rootKey = rootName switch
        {
            "HKEY_LOCAL_MACHINE" or "HKLM" or "HKLM64" => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64),
            "HKCU" or "HKEY_CURRENT_USER" => RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64),
            "HKCR" or "HKEY_CLASSES_ROOT" => RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64),
            "HKEY_USERS" or "HKU" => RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64),
            _ => throw new ArgumentException($"Unknown registry root: {rootName}")
        };

        return (rootKey, subPath);
    }
}
