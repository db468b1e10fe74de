using System.Reflection;
using System.Text.Json.Serialization;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Archives;

/// <summary>
/// Extracts a .7z archive read from a stream: the stream is copied to a temporary file, which
/// 7-Zip then extracts, and the file is deleted afterwards.
/// </summary>
public class Extract7zFromStreamTask : ISetupTask
{
    [JsonIgnore]
    public Func<Stream> StreamFactory { get; set; }
    public string DestinationDirectory { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;
    public string? DisplayName { get; set; }

    public Extract7zFromStreamTask(Func<Stream> streamFactory, string destinationDirectory, bool overwrite = true)
    {
        StreamFactory = streamFactory;
        DestinationDirectory = destinationDirectory;
        Overwrite = overwrite;
    }

    public static Extract7zFromStreamTask FromEmbeddedResource(Assembly assembly, string resourceName, string destinationDirectory, bool overwrite = true)
        => new(() => EmbeddedResource.Open(assembly, resourceName), destinationDirectory, overwrite) { DisplayName = resourceName };

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        progress?.Report(new TaskProgress { Message = $"Extracting {DisplayName ?? "archive"}" });
        string temp = Path.Combine(Path.GetTempPath(), "ZalveLix_" + Guid.NewGuid().ToString("N") + ".7z");
        try
        {
            using (Stream source = StreamFactory())
            using (FileStream file = File.Create(temp))
            {
                await source.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
            }
            await Extract7zTask.ExtractAsync(temp, context.Resolve(DestinationDirectory), Overwrite, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            File.Delete(temp);
        }
    }
}
