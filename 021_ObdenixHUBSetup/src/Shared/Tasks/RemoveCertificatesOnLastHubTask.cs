using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System.Security.Cryptography.X509Certificates;

namespace Obdenix.HUB.Setup.Shared.Tasks;

/// <summary>
/// Removes the shared root and intermediate certificates from the machine's
/// certificate stores. This happens only when no other Hub installation remains
/// on this machine, because every Hub shares the same certificates.
///
/// Installations are counted from the Hub key's subkeys plus a legacy key's
/// <c>InstallPath</c> value, in both registry views. If the registry cannot be
/// read, the certificates are left in place.
/// </summary>
public class RemoveCertificatesOnLastHubTask : ISetupTask
{
    /// <summary>The Hub's key under HKLM. Its subkeys enumerate Hub installations.</summary>
    public string HubRegRoot { get; set; } = @"Software\Obdenix\Hub";

    /// <summary>Legacy HKLM key whose <c>InstallPath</c> value identifies an older Hub
    /// installation.</summary>
    public string LegacyHubKey { get; set; } = @"Software\Obdenix Hub";

    public string RootCertPath { get; set; } = string.Empty;
    public string IntermediateCertPath { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Any remaining count, including the 1 from a read failure, keeps the certificates for the
        // other Hubs.
        if (RemainingHubCount() > 0)
        {
            progress?.Report(new TaskProgress { Message = "Other Hubs still installed — keeping shared certificates." });
            return Task.CompletedTask;
        }

        // Each certificate is removed independently; a failure on the root does not stop the
        // intermediate.
        RemoveCertificate(context.Resolve(RootCertPath), StoreName.Root, progress);
        RemoveCertificate(context.Resolve(IntermediateCertPath), StoreName.CertificateAuthority, progress);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Counts Hub installations still registered on this machine: the subkeys of
    /// <see cref="HubRegRoot"/> plus a non-empty legacy <c>InstallPath</c> value,
    /// in both registry views. A read failure counts as one installation, so the
    /// potentially shared certificates are kept.
    /// </summary>
    private int RemainingHubCount()
    {
        try
        {
            var count = 0;
            // Both views are read because a Hub may have registered under either; a key visible in
            // both is counted twice, which only errs toward keeping.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using (var hubKey = baseKey.OpenSubKey(HubRegRoot))
                {
                    // A missing Hub key contributes zero rather than failing.
                    count += hubKey?.GetSubKeyNames().Length ?? 0;
                    using var legacyKey = baseKey.OpenSubKey(LegacyHubKey);
                    if (legacyKey?.GetValue("InstallPath") is string legacy && !string.IsNullOrWhiteSpace(legacy))
                    {
                        count++;
                    }
                }
            }

            return count;
        }
        catch
        {
            return 1; // cannot know → keep the potentially-shared certificates
        }
    }

    private static void RemoveCertificate(string certPath, StoreName storeName, IProgress<TaskProgress>? progress)
    {
        try
        {
            // The file is only used to learn the thumbprint; with no file nothing can be matched,
            // so nothing is removed.
            if (string.IsNullOrEmpty(certPath) || !File.Exists(certPath)) return;
            using var cert = new X509Certificate2(certPath);
            using var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            // Matching by thumbprint with validOnly false also removes expired or untrusted
            // copies.
            foreach (var existing in store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, validOnly: false))
            {
                store.Remove(existing);
            }

            progress?.Report(new TaskProgress { Message = $"Removed certificate {Path.GetFileName(certPath)} from {storeName}." });
        }
        catch (Exception ex)
        {
            // Best-effort.
            progress?.Report(new TaskProgress { Message = $"Certificate removal skipped ({Path.GetFileName(certPath)}): {ex.Message}" });
        }
    }
}
