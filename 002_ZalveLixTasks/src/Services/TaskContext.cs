using System.Text.RegularExpressions;
using ZalveLix.Tasks.Interfaces;

namespace ZalveLix.Tasks.Services;

/// <summary>
/// Variable store shared by the tasks of one setup run. Placeholders are written
/// <c>{Name}</c> (or <c>${Name}</c>); a placeholder whose name is not a variable, such as a
/// registry GUID, is left as written.
/// </summary>
public class TaskContext : ITaskContext
{
    private static readonly Regex Placeholder = new(@"\$?\{([A-Za-z_][A-Za-z0-9_]*)\}", RegexOptions.Compiled);

    // A value may name another variable ("{HKLM}\Software\{ProductName}"); this bounds the
    // passes so a variable that names itself cannot loop forever.
    private const int MaxResolvePasses = 16;

    private readonly Dictionary<string, string> _variables = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Starts with the machine's folders and registry roots, the names an uninstall manifest
    /// leaves out so that they are resolved afresh.
    /// </summary>
    public TaskContext()
    {
        _variables["WinDir"] = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        _variables["ProgramFiles"] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        _variables["ProgramFilesX86"] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        _variables["CommonProgramFiles"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
        _variables["AppData"] = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        _variables["LocalAppData"] = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _variables["UserProfile"] = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        _variables["Desktop"] = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        _variables["StartMenuProgramsDir"] = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        _variables["CommonStartMenuProgramsDir"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
        _variables["CommonStartupDir"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
        _variables["HKLM"] = "HKEY_LOCAL_MACHINE";
        _variables["HKCU"] = "HKEY_CURRENT_USER";
    }

    public string this[string key]
    {
        get => GetVariable(key) ?? string.Empty;
        set => SetVariable(key, value);
    }

    public string Resolve(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value ?? string.Empty;

        string current = value;
        for (int pass = 0; pass < MaxResolvePasses; pass++)
        {
            string next = Placeholder.Replace(current, m =>
                _variables.TryGetValue(m.Groups[1].Value, out var v) ? v ?? string.Empty : m.Value);
            if (next == current)
                break;
            current = next;
        }
        return current;
    }

    public bool HasVariable(string key) => _variables.ContainsKey(key);

    public IEnumerable<string> GetVariableNames() => _variables.Keys.ToList();

    public string? GetVariable(string key) => _variables.TryGetValue(key, out var value) ? value : null;

    public void SetVariable(string key, string value) => _variables[key] = value;

    /// <summary>A copy: changing it leaves the context as it is.</summary>
    public Dictionary<string, string> GetVariables() => new(_variables, StringComparer.OrdinalIgnoreCase);
}
