using System.Diagnostics;
using System.Reflection;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Archives;

/// <summary>
/// Extracts a .7z archive by running the 7-Zip command line tool: the copy embedded in the
/// setup program when <see cref="ConfigureEmbedded7z"/> named it, else 7z, 7zz or 7za found on
/// the PATH. With Overwrite false existing files are kept.
/// </summary>
public class Extract7zTask : ISetupTask
{
    private static Assembly? _toolAssembly;
    private static string? _exeResourceName;
    private static string? _dllResourceName;
    private static readonly object ToolLock = new();

    public string ArchivePath { get; set; } = string.Empty;
    public string DestinationDirectory { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;
    public bool DeleteAfterExtract { get; set; }

    public Extract7zTask() { }

    public Extract7zTask(string archivePath, string destinationDirectory, bool overwrite = true)
    {
        ArchivePath = archivePath;
        DestinationDirectory = destinationDirectory;
        Overwrite = overwrite;
    }

    /// <summary>
    /// Names the embedded 7z.exe and 7z.dll the extraction tasks unpack to a temporary folder
    /// and run.
    /// </summary>
    public static void ConfigureEmbedded7z(Assembly assembly, string exeResourceName, string dllResourceName)
    {
        lock (ToolLock)
        {
            _toolAssembly = assembly;
            _exeResourceName = exeResourceName;
            _dllResourceName = dllResourceName;
        }
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string archive = context.Resolve(ArchivePath);
        progress?.Report(new TaskProgress { Message = $"Extracting {archive}" });
        await ExtractAsync(archive, context.Resolve(DestinationDirectory), Overwrite, cancellationToken).ConfigureAwait(false);
        if (DeleteAfterExtract)
            File.Delete(archive);
    }

    internal static async Task ExtractAsync(string archive, string destination, bool overwrite, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(destination);

        // The embedded tool is unpacked into a "ZalveLix_7z_" folder for this extraction only;
        // the setups sweep such folders left behind by a run that was killed.
        string? toolFolder = null;
        try
        {
            await RunToolAsync(FindTool(ref toolFolder), archive, destination, overwrite, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            if (toolFolder is not null)
            {
                try { Directory.Delete(toolFolder, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }

    private static async Task RunToolAsync(string tool, string archive, string destination, bool overwrite, CancellationToken cancellationToken)
    {
        var startInfo = new ProcessStartInfo(tool)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // -aoa overwrites every existing file, -aos skips them.
        foreach (string argument in new[] { "x", archive, "-o" + destination, "-y", overwrite ? "-aoa" : "-aos" })
            startInfo.ArgumentList.Add(argument);

        using var process = System.Diagnostics.Process.Start(startInfo)
            ?? throw new InvalidOperationException("7-Zip could not be started.");
        Task<string> output = process.StandardOutput.ReadToEndAsync(cancellationToken);
        Task<string> error = process.StandardError.ReadToEndAsync(cancellationToken);
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        await output.ConfigureAwait(false);
        string errorText = await error.ConfigureAwait(false);

        // 7-Zip exits with 1 for warnings only; 2 and above are errors.
        if (process.ExitCode > 1)
            throw new InvalidOperationException($"7-Zip failed to extract {archive} (exit code {process.ExitCode}): {errorText.Trim()}");
    }

    private static string FindTool(ref string? toolFolder)
    {
        lock (ToolLock)
        {
            if (_toolAssembly is not null && _exeResourceName is not null)
            {
                toolFolder = Path.Combine(Path.GetTempPath(), "ZalveLix_7z_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(toolFolder);
                string exe = Path.Combine(toolFolder, "7z.exe");
                WriteResource(_exeResourceName, exe);
                if (_dllResourceName is not null)
                    WriteResource(_dllResourceName, Path.Combine(toolFolder, "7z.dll"));
                return exe;
            }
        }

        foreach (string name in new[] { "7z", "7zz", "7za" })
        {
            foreach (string directory in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (string candidate in new[] { Path.Combine(directory, name), Path.Combine(directory, name + ".exe") })
                {
                    if (File.Exists(candidate))
                        return candidate;
                }
            }
        }
        throw new FileNotFoundException("7-Zip was not found: no embedded tool is configured and none is on the PATH.");
    }

    private static void WriteResource(string resourceName, string path)
    {
        using Stream resource = EmbeddedResource.Open(_toolAssembly!, resourceName);
        using FileStream file = File.Create(path);
        resource.CopyTo(file);
    }
}
