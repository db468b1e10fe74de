using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Obdenix.HUB.BLL.Helpers;

/// <summary>
/// Checks certificate bundles (.hubcert files) before they go to boxes. A bundle is a CMS
/// (PKCS #7) signed-data message whose content is the certificate data for the boxes; it counts
/// only when its signature holds and was made with the hub's own certificate.
/// </summary>
public static class CertificateSigner
{
    /// <summary>A parsed bundle; CertBundle is the signed message as it goes on to the boxes.</summary>
    public sealed class CertBundleFile
    {
        public byte[] CertBundle { get; init; }
    }

    public static CertBundleFile ParsePCX10Certbundle(byte[] fileBytes) => new() { CertBundle = fileBytes };

    /// <summary>The certificate with this serial number from the current user's or the machine's personal store; null when there is none.</summary>
    public static X509Certificate2 Load(string serialNumber)
    {
        if (string.IsNullOrWhiteSpace(serialNumber))
        {
            return null;
        }
        foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
        {
            using var store = new X509Store(StoreName.My, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
            }
            catch (CryptographicException)
            {
                continue;
            }
            var found = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);
            if (found.Count > 0)
            {
                return found[0];
            }
        }
        return null;
    }

    /// <summary>True only for a well-formed signed message whose signature holds and whose signer is the given certificate.</summary>
    public static bool VerifyCertbundle(byte[] certBundle, X509Certificate2 signerCertificate)
    {
        if (certBundle == null || signerCertificate == null)
        {
            return false;
        }
        try
        {
            var signedCms = new SignedCms();
            signedCms.Decode(certBundle);
            signedCms.CheckSignature(new X509Certificate2Collection(signerCertificate), true);
            return signedCms.SignerInfos.Count > 0 && signedCms.SignerInfos.Cast<SignerInfo>().All(s => s.Certificate?.Thumbprint == signerCertificate.Thumbprint);
        }
        catch (CryptographicException)
        {
            return false;
        }
    }
}
