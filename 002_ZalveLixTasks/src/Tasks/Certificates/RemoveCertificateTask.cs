using System.Security.Cryptography.X509Certificates;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Certificates;

/// <summary>
/// Removes the certificates with the given thumbprint from a certificate store; none found is
/// nothing to do.
/// </summary>
public class RemoveCertificateTask : ISetupTask
{
    public string Thumbprint { get; set; } = string.Empty;
    public StoreName StoreName { get; set; } = StoreName.Root;
    public StoreLocation StoreLocation { get; set; } = StoreLocation.LocalMachine;

    public RemoveCertificateTask() { }

    public RemoveCertificateTask(string thumbprint, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
    {
        Thumbprint = thumbprint;
        StoreName = storeName;
        StoreLocation = storeLocation;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string thumbprint = context.Resolve(Thumbprint).Replace(" ", string.Empty);
        progress?.Report(new TaskProgress { Message = $"Removing certificate {thumbprint} from {StoreLocation}\\{StoreName}" });

        using var store = new X509Store(StoreName, StoreLocation);
        store.Open(OpenFlags.ReadWrite);
        foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false))
        {
            store.Remove(certificate);
            certificate.Dispose();
        }
        return Task.CompletedTask;
    }
}
