using System.Security.Cryptography.X509Certificates;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Certificates;

/// <summary>
/// Adds a certificate file to a certificate store. Adding one that is already there changes
/// nothing.
/// </summary>
public class AddCertificateTask : ISetupTask
{
    public string CertificatePath { get; set; } = string.Empty;
    public StoreName StoreName { get; set; } = StoreName.Root;
    public StoreLocation StoreLocation { get; set; } = StoreLocation.LocalMachine;

    public AddCertificateTask() { }

    public AddCertificateTask(string certificatePath, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
    {
        CertificatePath = certificatePath;
        StoreName = storeName;
        StoreLocation = storeLocation;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string path = context.Resolve(CertificatePath);
        progress?.Report(new TaskProgress { Message = $"Adding certificate {path} to {StoreLocation}\\{StoreName}" });
        using X509Certificate2 certificate = X509CertificateLoader.LoadCertificateFromFile(path);
        AddToStore(certificate, StoreName, StoreLocation);
        return Task.CompletedTask;
    }

    internal static void AddToStore(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
    {
        using var store = new X509Store(storeName, storeLocation);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificate);
    }
}

/// <summary>Adds a certificate file to the machine's trusted root store.</summary>
public class AddCertificateToAuthRootStoreTask : AddCertificateTask
{
    public AddCertificateToAuthRootStoreTask() : base(string.Empty, StoreName.Root) { }

    public AddCertificateToAuthRootStoreTask(string certificatePath) : base(certificatePath, StoreName.Root) { }
}

/// <summary>Adds a certificate file to the machine's intermediate authorities store.</summary>
public class AddCertificateToIntermediateStoreTask : AddCertificateTask
{
    public AddCertificateToIntermediateStoreTask() : base(string.Empty, StoreName.CertificateAuthority) { }

    public AddCertificateToIntermediateStoreTask(string certificatePath) : base(certificatePath, StoreName.CertificateAuthority) { }
}
