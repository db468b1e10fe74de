using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Serialization;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Tasks.Archives;

namespace ZalveLix.Tasks.Tasks.Certificates;

/// <summary>
/// Adds a certificate read from a stream, such as an embedded resource, to a certificate store.
/// </summary>
public class AddCertificateFromStreamTask : ISetupTask
{
    [JsonIgnore]
    public Func<Stream> StreamFactory { get; set; }
    public StoreName StoreName { get; set; }
    public StoreLocation StoreLocation { get; set; }
    public string? DisplayName { get; set; }

    public AddCertificateFromStreamTask(Func<Stream> streamFactory, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
    {
        StreamFactory = streamFactory;
        StoreName = storeName;
        StoreLocation = storeLocation;
    }

    public static AddCertificateFromStreamTask FromEmbeddedResource(Assembly assembly, string resourceName, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
        => new(() => EmbeddedResource.Open(assembly, resourceName), storeName, storeLocation) { DisplayName = resourceName };

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        progress?.Report(new TaskProgress { Message = $"Adding certificate {DisplayName} to {StoreLocation}\\{StoreName}" });
        using Stream stream = StreamFactory();
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        using X509Certificate2 certificate = X509CertificateLoader.LoadCertificate(buffer.ToArray());
        AddCertificateTask.AddToStore(certificate, StoreName, StoreLocation);
        return Task.CompletedTask;
    }
}

/// <summary>Adds a certificate read from a stream to the machine's trusted root store.</summary>
public class AddCertificateToAuthRootStoreFromStreamTask : AddCertificateFromStreamTask
{
    public AddCertificateToAuthRootStoreFromStreamTask(Func<Stream> streamFactory) : base(streamFactory, StoreName.Root) { }

    public static AddCertificateToAuthRootStoreFromStreamTask FromEmbeddedResource(Assembly assembly, string resourceName)
        => new(() => EmbeddedResource.Open(assembly, resourceName)) { DisplayName = resourceName };
}

/// <summary>Adds a certificate read from a stream to the machine's intermediate authorities store.</summary>
public class AddCertificateToIntermediateStoreFromStreamTask : AddCertificateFromStreamTask
{
    public AddCertificateToIntermediateStoreFromStreamTask(Func<Stream> streamFactory) : base(streamFactory, StoreName.CertificateAuthority) { }

    public static AddCertificateToIntermediateStoreFromStreamTask FromEmbeddedResource(Assembly assembly, string resourceName)
        => new(() => EmbeddedResource.Open(assembly, resourceName)) { DisplayName = resourceName };
}
