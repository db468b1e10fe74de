/*
 * Associates a file extension with a ProgId and an executable by writing the Software\Classes
 * keys, first in HKLM through the 64-bit registry view and then in HKCU. Both hives receive
 * identical keys from RegisterInClassesKey. An HKLM failure, including missing admin rights, is
 * only reported, so the HKCU write still happens. After writing, the shell is told that
 * associations changed. The reverse, UnregisterFileExtensionTask, deletes the extension and ProgId
 * trees from both hives on a best-effort basis and notifies the shell the same way.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileAssociations;

public class RegisterFileExtensionTask : ISetupTask, IReversibleTask
{
    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

    /// <summary>
    /// SHCNE_ASSOCCHANGED tells the shell that file associations changed; with SHCNF_IDLIST, both
    /// item pointers are passed as IntPtr.Zero.
    /// </summary>
    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const int SHCNF_IDLIST = 0x0000;

    public string ExecutablePath { get; set; } = string.Empty;
    public string Extension { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string ProgId { get; set; } = string.Empty;
    public string? IconPath { get; set; }

    public RegisterFileExtensionTask()
    {
    }

    public RegisterFileExtensionTask(string executablePath, string extension, string description, string progId, string? iconPath = null)
    {
        ExecutablePath = executablePath;
        Extension = extension;
        Description = description;
        ProgId = progId;
        IconPath = iconPath;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var exePath = context.Resolve(ExecutablePath);
        var ext = context.Resolve(Extension);
        var desc = context.Resolve(Description);
        var progId = context.Resolve(ProgId);
        // Without IconPath, the executable's own icon at index 0 is used.
        var iconPath = IconPath != null ? context.Resolve(IconPath) : exePath;

        // Both "txt" and ".txt" end up as ".txt".
        if (!ext.StartsWith('.'))
            ext = "." + ext;

        progress?.Report(new TaskProgress { Message = $"Registering file extension {ext}" });

        // Try HKLM first (machine-wide, available for all users)
        try
        {
            // Registry64 targets the 64-bit view even when the process itself is 32-bit.
            using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var classesKey = hklm.CreateSubKey(@"Software\Classes");
            RegisterInClassesKey(classesKey, ext, progId, desc, exePath, iconPath);
            progress?.Report(new TaskProgress { Message = $"Registered {ext} in HKLM" });
        }
        catch (UnauthorizedAccessException)
        {
            progress?.Report(new TaskProgress { Message = $"Warning: No admin rights for HKLM, skipping machine-wide registration" });
        }
        catch (Exception ex)
        {
            progress?.Report(new TaskProgress { Message = $"Warning: HKLM registration failed: {ex.Message}" });
        }

        // Also register in HKCU (user-specific, higher priority in Windows associations)
        try
        {
            using var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            using var classesKey = hkcu.CreateSubKey(@"Software\Classes");
            RegisterInClassesKey(classesKey, ext, progId, desc, exePath, iconPath);
            progress?.Report(new TaskProgress { Message = $"Registered {ext} in HKCU" });
        }
        catch (Exception ex)
        {
            progress?.Report(new TaskProgress { Message = $"Warning: HKCU registration failed: {ex.Message}" });
        }

        // Notify Windows Shell of association changes
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Writes the extension key with its default value set to progId and an OpenWithProgids value
    /// named after progId. It then writes the ProgId key with the description, DefaultIcon
    /// "&lt;icon&gt;",0, a default verb "open", and the open command "&lt;exe&gt;" "%1", where the
    /// shell substitutes the opened file's path for %1. Existing values are overwritten. If
    /// CreateSubKey returns null, the null-conditional calls skip that key and everything under it
    /// without error.
    /// </summary>
    private static void RegisterInClassesKey(RegistryKey classesKey, string extension, string progId, string description, string exePath, string iconPath)
    {
        // 1. Extension key  -> points to ProgId
        using (var extKey = classesKey.CreateSubKey(extension))
        {
            extKey?.SetValue(string.Empty, progId);

            // Add to OpenWithProgids
            using var openWith = extKey?.CreateSubKey("OpenWithProgids");
            openWith?.SetValue(progId, string.Empty);
        }

        // 2. ProgId key -> describes the application
        using (var progIdKey = classesKey.CreateSubKey(progId))
        {
            progIdKey?.SetValue(string.Empty, description);
            progIdKey?.SetValue("FriendlyTypeName", description);

            using (var iconKey = progIdKey?.CreateSubKey("DefaultIcon"))
            {
                iconKey?.SetValue(string.Empty, $"\"{iconPath}\",0");
            }

            using (var shellKey = progIdKey?.CreateSubKey("shell"))
            {
                shellKey?.SetValue(string.Empty, "open");
                using (var openKey = shellKey?.CreateSubKey("open"))
                {
                    // FriendlyAppName is a fixed string, not taken from Description or the
                    // executable.
                    openKey?.SetValue("FriendlyAppName", "Obdenix Designer");
                    using (var cmdKey = openKey?.CreateSubKey("command"))
                    {
                        cmdKey?.SetValue(string.Empty, $"\"{exePath}\" \"%1\"");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passes the unresolved Extension and ProgId; the unregister task resolves them against the
    /// context when it runs.
    /// </summary>
    public ISetupTask? CreateReverseTask(ITaskContext context)
    {
        return new UnregisterFileExtensionTask(Extension, ProgId);
    }
}

/// <summary>
/// Undoes RegisterFileExtensionTask by deleting the extension and ProgId keys under
/// Software\Classes in HKLM and HKCU. Every failure inside each hive is swallowed, so the task
/// completes even without admin rights or when nothing was registered.
/// </summary>
public class UnregisterFileExtensionTask : ISetupTask
{
    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const int SHCNF_IDLIST = 0x0000;

    public string Extension { get; set; } = string.Empty;
    public string ProgId { get; set; } = string.Empty;

    public UnregisterFileExtensionTask()
    {
    }

    public UnregisterFileExtensionTask(string extension, string progId)
    {
        Extension = extension;
        ProgId = progId;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var ext = context.Resolve(Extension);
        var progId = context.Resolve(ProgId);

        if (!ext.StartsWith('.'))
            ext = "." + ext;

        progress?.Report(new TaskProgress { Message = $"Unregistering file extension {ext}" });

        // Remove from HKLM
        try
        {
            using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // OpenSubKey with writable true returns null when Software\Classes is missing, which
            // skips this hive.
            using var classesKey = hklm.OpenSubKey(@"Software\Classes", true);
            if (classesKey != null)
            {
                UnregisterFromClassesKey(classesKey, ext, progId);
            }
        }
        catch { /* best-effort */ }

        // Remove from HKCU
        try
        {
            using var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            using var classesKey = hkcu.OpenSubKey(@"Software\Classes", true);
            if (classesKey != null)
            {
                UnregisterFromClassesKey(classesKey, ext, progId);
            }
        }
        catch { /* best-effort */ }

        // Notify Windows Shell of association changes
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes the whole extension key, not only the value pointing at progId, and then the whole
    /// ProgId tree. throwOnMissingSubKey false makes an absent key a no-op, and each delete has its
    /// own catch, so an ArgumentException from the first still lets the second run.
    /// </summary>
    private static void UnregisterFromClassesKey(RegistryKey classesKey, string extension, string progId)
    {
        try { classesKey.DeleteSubKeyTree(extension, throwOnMissingSubKey: false); } catch (ArgumentException) { }
        try { classesKey.DeleteSubKeyTree(progId, throwOnMissingSubKey: false); } catch (ArgumentException) { }
    }
}
