using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obdenix.Designer.Core.X509Certificates;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// A certificate with its private key exported as the certificate dialog's export saves it
/// (DirectoryX509Certificate2.ExportToCertFile).
/// </summary>
public class CertificateExportTests
{
    [Fact]
    public void A_pfx_archive_is_protected_by_the_password_given()
    {
        using var rsa = RSA.Create(2048);
        using var created = new CertificateRequest("CN=Export", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        // The export takes the folder up to the last backslash, as on Windows.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var file = folder + "\\export.pfx";
        try
        {
            new DirectoryX509Certificate2(created).ExportToCertFile(file, "archive password");

            Assert.ThrowsAny<CryptographicException>(() => X509CertificateLoader.LoadPkcs12FromFile(file, null));
            using var loaded = X509CertificateLoader.LoadPkcs12FromFile(file, "archive password");
            Assert.True(loaded.HasPrivateKey);
        }
        finally
        {
            File.Delete(file);
            Directory.Delete(folder, true);
        }
    }
}
