using System.Reflection;
using System.Text.Json.Serialization;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Archives;

/// <summary>
/// Extracts a ZIP archive read from a stream, such as an embedded resource. The factory is
/// called once per run and its stream disposed afterwards.
/// </summary>
public class ExtractZipFromStreamTask : ISetupTask
{
    [JsonIgnore]
    public Func<Stream> StreamFactory { get; set; }
    public string DestinationDirectory { get; set; } = string.Empty;
    public bool Overwrite { get; set; } = true;
    public string? DisplayName { get; set; }

    public ExtractZipFromStreamTask(Func<Stream> streamFactory, string destinationDirectory, bool overwrite = true)
    {
        StreamFactory = streamFactory;
        DestinationDirectory = destinationDirectory;
        Overwrite = overwrite;
    }

    public static ExtractZipFromStreamTask FromEmbeddedResource(Assembly assembly, string resourceName, string destinationDirectory, bool overwrite = true)
        => new(() => EmbeddedResource.Open(assembly, resourceName), destinationDirectory, overwrite) { DisplayName = resourceName };

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        progress?.Report(new TaskProgress { Message = $"Extracting {DisplayName ?? "archive"}" });
        using Stream stream = StreamFactory();
        ExtractZipTask.ExtractFrom(stream, context.Resolve(DestinationDirectory), Overwrite, progress, cancellationToken);
        return Task.CompletedTask;
    }
}
