/*
 * Writes one registry value and can produce the task that undoes it. ExecuteAsync resolves the
 * path, value name and value text, and opens the 64-bit base hive through ParseRegistryPath. It
 * then creates or opens the subkey for writing, converts the text to the configured value kind and
 * sets the value. CreateReverseTask returns a DeleteRegistryValueTask for the same value.
 */
using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Registry;

/// <summary>
/// Writes a value to the Windows registry.
/// </summary>
public class WriteRegistryKeyTask : ISetupTask, IReversibleTask
{
    public string Path { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    /// <summary>
    /// Selects both the conversion done in ConvertValue and the kind stored in the registry.
    /// </summary>
    public RegistryValueKind ValueKind { get; set; } = RegistryValueKind.String;

    public WriteRegistryKeyTask() { }

    public WriteRegistryKeyTask(string path, string key, string value, RegistryValueKind valueKind = RegistryValueKind.String)
    {
        Path = path;
        Key = key;
        Value = value;
        ValueKind = valueKind;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string resolvedPath = context.Resolve(Path);
        string resolvedKey = context.Resolve(Key);
        string resolvedValue = context.Resolve(Value);

        if (progress != null)
        {
            progress.Report(new TaskProgress { Message = $"Writing registry key {resolvedPath}\\{resolvedKey}" });
        }

        // This call is outside the try, so an unknown root throws before any key is opened.
        var (rootKey, subPath) = ParseRegistryPath(resolvedPath);

        try
        {
            // Creates any missing subkeys along the path, or opens the subkey if it already
            // exists.
            using var systemKey = rootKey.CreateSubKey(subPath, writable: true);
            // A null key ends the task without writing, and the finally block still disposes the
            // base hive.
            if (systemKey == null)
                return Task.CompletedTask;

            object convertedValue = ConvertValue(resolvedValue, ValueKind);
            systemKey.SetValue(resolvedKey, convertedValue, ValueKind);
        }
        finally
        {
            rootKey.Dispose();
        }

        return Task.CompletedTask;
    }

    private static object ConvertValue(string value, RegistryValueKind kind)
    {
        // DWord text is parsed as unsigned, so values up to 4294967295 are accepted. In the
        // default unchecked context, the int cast keeps the same 32 bits, so 4294967295 is passed
        // as -1, which is the same DWORD bit pattern. Text that is not a number, or is negative,
        // makes Parse throw. QWord follows the same pattern with 64 bits, and every other kind
        // gets the resolved text as it is.
        return kind switch
        {
            RegistryValueKind.DWord => (int)uint.Parse(value),
            RegistryValueKind.QWord => (long)ulong.Parse(value),
            _ => value
        };
    }

    /// <summary>
    /// Internal here, unlike the private copies of this method in the other registry tasks.
    /// </summary>
    internal static (RegistryKey RootKey, string SubPath) ParseRegistryPath(string path)
    {
        string[] parts = path.Split('\\', 2);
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

    public ISetupTask CreateReverseTask(ITaskContext context)
    {
        // The reverse step deletes only the one value written under Path, and the key once it is
        // left empty. It passes the unresolved Path and Key, which are resolved again later.
        return new DeleteRegistryValueTask(Path, Key);
    }
}
