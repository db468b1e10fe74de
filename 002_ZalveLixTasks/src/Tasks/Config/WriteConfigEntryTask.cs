/*
 * Sets one name=value line in a plain-text file, creating the file and its directory when missing.
 * All lines are read, the first line starting with "name=" is replaced or a new line is appended
 * at the end, and the whole file is rewritten. With Overwrite false, an existing entry leaves the
 * file untouched.
 */
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Config;

public class WriteConfigEntryTask : ISetupTask
{
    public string Path { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;

    public WriteConfigEntryTask()
    {
    }

    public WriteConfigEntryTask(string path, string name, string value, bool overwrite = true)
    {
        Path = path;
        Name = name;
        Value = value;
        Overwrite = overwrite;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var resolvedPath = context.Resolve(Path);
        var resolvedName = context.Resolve(Name);
        var resolvedValue = context.Resolve(Value);

        progress?.Report(new TaskProgress { Message = $"Writing config entry '{resolvedName}' to {resolvedPath}" });

        var directory = System.IO.Path.GetDirectoryName(resolvedPath);
        // GetDirectoryName returns an empty string for a bare file name, so a file in the current
        // directory skips creation.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        var lines = new List<string>();

        if (File.Exists(resolvedPath))
            lines = new List<string>(File.ReadAllLines(resolvedPath));

        // Ordinal, case-sensitive prefix match on the name plus '=': for Name "Port", "Port=80"
        // matches but "port=80", "Port = 80" and "PortX=1" do not. Only the first matching line is
        // replaced.
        var existingIndex = lines.FindIndex(l => l.StartsWith(resolvedName + "=", StringComparison.Ordinal));

        if (existingIndex >= 0)
        {
            if (!Overwrite)
            {
                progress?.Report(new TaskProgress { Message = $"Config entry '{resolvedName}' already exists, skipping (overwrite=false)" });
                return Task.CompletedTask;
            }
            lines[existingIndex] = $"{resolvedName}={resolvedValue}";
        }
        else
        {
            lines.Add($"{resolvedName}={resolvedValue}");
        }

        // Writes every line back, so all other lines keep their content and order.
        File.WriteAllLines(resolvedPath, lines);
        progress?.Report(new TaskProgress { Message = $"Config entry '{resolvedName}' written to {resolvedPath}" });

        return Task.CompletedTask;
    }
}
