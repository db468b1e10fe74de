namespace Setup.Tests;

/// <summary>A folder of its own for one test, deleted afterwards.</summary>
public sealed class TempFolder : IDisposable
{
    public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SetupTests_" + Guid.NewGuid().ToString("N"))).FullName;

    public string this[string relative] => Path.Combine(Root, relative);

    public string Write(string relative, string content)
    {
        string path = this[relative];
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>A ZIP holding the given entries (name, text).</summary>
    public string Zip(string relative, params (string Name, string Text)[] entries)
    {
        string path = this[relative];
        using var archive = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create);
        foreach (var (name, text) in entries)
        {
            using var writer = new StreamWriter(archive.CreateEntry(name).Open());
            writer.Write(text);
        }
        return path;
    }

    private readonly List<Action> _unlock = new();

    /// <summary>
    /// Makes the file impossible to delete while the test runs, as a file in use is on Windows:
    /// there it is held open; on Linux, where an open file can be deleted and root (CI) is stopped
    /// by no permission, it is bind-mounted onto itself, and a mount point cannot be removed (EBUSY).
    /// </summary>
    public void Lock(string relative)
    {
        string path = this[relative];
        if (OperatingSystem.IsWindows())
        {
            var handle = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
            _unlock.Add(handle.Dispose);
            return;
        }
        Run("mount", "--bind", path, path);
        _unlock.Add(() => Run("umount", path));
    }

    private static void Run(string command, params string[] arguments)
    {
        using var process = System.Diagnostics.Process.Start(command, arguments);
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{command} {string.Join(' ', arguments)} failed with exit code {process.ExitCode}.");
    }

    public void Dispose()
    {
        foreach (Action unlock in _unlock)
            unlock();
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }
}
