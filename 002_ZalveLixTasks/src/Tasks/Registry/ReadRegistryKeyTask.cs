/*
 * Reads one registry value into a context variable. ParseRegistryPath splits the path into a
 * 64-bit base hive and a subkey, and the subkey is opened read-only. The value's text form is
 * stored under VariableName. If the key or value is missing, DefaultValue is used, and if that is
 * null too, an empty string.
 */
using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Registry;

/// <summary>
/// Reads a value from the Windows registry and stores it in a variable.
/// Supports an optional default value that is set when the key is not found or fails to read.
/// </summary>
public class ReadRegistryKeyTask : ISetupTask
{
    public string Path { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string VariableName { get; set; } = string.Empty;
    /// <summary>
    /// When set, it is also used if reading throws; when null, read errors are rethrown.
    /// </summary>
    public string? DefaultValue { get; set; }

    public ReadRegistryKeyTask() { }

    public ReadRegistryKeyTask(string path, string key, string variableName, string? defaultValue = null)
    {
        Path = path;
        Key = key;
        VariableName = variableName;
        DefaultValue = defaultValue;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string resolvedPath = context.Resolve(Path);
        string resolvedKey = context.Resolve(Key);

        if (progress != null)
        {
            progress.Report(new TaskProgress { Message = $"Reading registry key {resolvedPath}\\{resolvedKey}" });
        }

        // This call is outside the try, so an unknown root throws even when DefaultValue is set.
        var (rootKey, subPath) = ParseRegistryPath(resolvedPath);

        try
        {
            using var systemKey = rootKey.OpenSubKey(subPath, writable: false);
            // A missing subkey gives null from OpenSubKey, and a missing value gives null from
            // GetValue, so both end as null here. Non-string values become text through ToString.
            string? value = systemKey?.GetValue(resolvedKey)?.ToString();
            // VariableName is used as given, without resolving it through the context.
            context.SetVariable(VariableName, value ?? DefaultValue ?? string.Empty);
        }
        catch
        {
            // Catches any exception thrown while opening or reading, such as denied access.
            if (DefaultValue != null)
            {
                context.SetVariable(VariableName, DefaultValue);
            }
            else
            {
                throw;
            }
        }
        finally
        {
            rootKey.Dispose();
        }

        return Task.CompletedTask;
    }

    private static (RegistryKey RootKey, string SubPath) ParseRegistryPath(string path)
    {
        // Splits at the first backslash only: "HKCU\Software\App" gives root "HKCU" and subkey
        // "Software\App".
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
}
