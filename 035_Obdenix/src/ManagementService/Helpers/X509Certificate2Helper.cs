using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obdenix.ManagementService.Update;

namespace Obdenix.ManagementService.Helpers;

/// <summary>
/// Checks and stores the certificates that come with runtime updates, in the local machine's
/// certificate stores.
/// </summary>
public static class X509Certificate2Helper
{
    private const string CodeSigningOid = "1.3.6.1.5.5.7.3.3";

    /// <summary>
    /// True when the certificate is valid now, chains to a trusted root, is not in the disallowed
    /// store and, for CodeSigning, may sign code; otherwise the message tells why not.
    /// </summary>
    public static bool ValidateUpdateCertificate(X509Certificate2 certificate, X509ValidationReasons reasons, out string message)
    {
        if (certificate == null)
        {
            message = "No certificate given.";
            return false;
        }

        using (var disallowed = new X509Store(StoreName.Disallowed, StoreLocation.LocalMachine, OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly))
        {
            if (disallowed.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
            {
                message = $"The certificate '{certificate.Subject}' is revoked.";
                return false;
            }
        }

        if (reasons.HasFlag(X509ValidationReasons.CodeSigning))
        {
            var usages = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().SelectMany(e => e.EnhancedKeyUsages.Cast<Oid>());
            if (!usages.Any(usage => usage.Value == CodeSigningOid))
            {
                message = $"The certificate '{certificate.Subject}' may not sign code.";
                return false;
            }
        }

        using var chain = new X509Chain();
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        if (!chain.Build(certificate))
        {
            message = string.Join(Environment.NewLine, chain.ChainStatus.Select(status => status.StatusInformation.Trim()));
            return false;
        }

        message = string.Empty;
        return true;
    }

    /// <summary>
    /// Puts the certificate into the given store of the local machine.
    /// </summary>
    public static void InstallCertificate(X509Certificate2 certificate, StoreName storeName)
    {
        using var store = new X509Store(storeName, StoreLocation.LocalMachine, OpenFlags.ReadWrite);
        store.Add(certificate);
    }

    /// <summary>
    /// Takes the certificate out of the trusted stores of the local machine and puts it into the
    /// disallowed store.
    /// </summary>
    public static void RevokeCertificate(X509Certificate2 certificate)
    {
        foreach (var storeName in new[] { StoreName.My, StoreName.Root, StoreName.TrustedPeople, StoreName.CertificateAuthority })
        {
            using var store = new X509Store(storeName, StoreLocation.LocalMachine, OpenFlags.ReadWrite);
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
            if (found.Count > 0)
            {
                store.RemoveRange(found);
            }
        }

        InstallCertificate(certificate, StoreName.Disallowed);
    }
}
