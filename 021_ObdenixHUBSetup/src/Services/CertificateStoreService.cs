using System.Security.Cryptography.X509Certificates;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// Reads usable TLS server certificates from the local computer's personal store
/// (<c>LocalMachine\My</c>).
/// </summary>
public static class CertificateStoreService
{
    /// <summary>
    /// Enumerates certificates in <c>LocalMachine\My</c> that have a private key and allow
    /// server authentication. With <paramref name="includeExpired"/>, already-expired
    /// certificates are included too.
    /// </summary>
    public static IReadOnlyList<StoreCertificate> GetServerCertificates(bool includeExpired = false)
    {
        List<StoreCertificate> result = new();
        try
        {
            using X509Store store =
                new(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 certificate in store.Certificates)
            {
                try
                {
                    if (!certificate.HasPrivateKey)
                        continue;
                    // NotAfter is local time, so it is compared with DateTime.Now rather than
                    // UtcNow. A certificate that expires exactly now counts as expired.
                    if (!includeExpired && certificate.NotAfter <= DateTime.Now)
                        continue;
                    if (!AllowsServerAuthentication(certificate))
                        continue;
                    string subject = certificate.GetNameInfo(
                        X509NameType.SimpleName, forIssuer: false);
                    // Entries without a readable subject name are dropped, so every returned
                    // Subject is non-blank.
                    if (string.IsNullOrWhiteSpace(subject))
                        continue;
                    result.Add(new StoreCertificate
                    {
                        Subject = subject,
                        Thumbprint = certificate.Thumbprint ?? string.Empty,
                        NotAfter = certificate.NotAfter,
                    });
                }
                catch
                {
                    // One unreadable certificate doesn't break the others.
                }
            }
        }
        catch (Exception ex)
        {
            LogService.LogWarning(
                $"Could not enumerate the machine certificate store: {ex.Message}");
        }

        // Sorting happens outside the try, so it runs even when enumeration failed; in that case
        // the list is empty and is returned sorted as is. Latest NotAfter comes first.
        result.Sort((a, b) => b.NotAfter.CompareTo(a.NotAfter)); // longest-valid first
        return result;
    }

    /// <summary>Counts certificates whose subject contains <paramref name="subject"/> (case-insensitive).</summary>
    public static int CountServerCertificatesMatching(string subject)
    {
        // A blank filter would match every subject, so it returns 0 instead.
        if (string.IsNullOrWhiteSpace(subject))
            return 0;
        int count = 0;
        // Expired certificates are counted too, so the count can be higher than what
        // GetServerCertificates() returns by default.
        foreach (StoreCertificate found in GetServerCertificates(includeExpired: true))
        {
            // A substring match, so "hub" also matches "hub.example" and "myhub". A single
            // certificate adds at most one to the count.
            if (found.Subject.IndexOf(subject, StringComparison.OrdinalIgnoreCase) >= 0)
                count++;
        }
        return count;
    }

    /// <summary>A TLS server certificate found in the machine certificate store.</summary>
    public sealed record StoreCertificate
    {
        /// <summary>Subject display name (common name).</summary>
        public string Subject { get; init; } = string.Empty;

        /// <summary>Thumbprint — unique identifier and display value.</summary>
        public string Thumbprint { get; init; } = string.Empty;

        /// <summary>Expiry date.</summary>
        public DateTime NotAfter { get; init; }

        /// <summary>
        /// Shows at most the first 8 thumbprint characters, followed by an ellipsis.
        /// </summary>
        public override string ToString() =>
            $"{Subject}  ({(Thumbprint.Length > 8 ? Thumbprint[..8] : Thumbprint)}…, expires {NotAfter:d})";
    }

    private static bool AllowsServerAuthentication(X509Certificate2 certificate)
    {
        // If any EKU extension is present, it restricts usage and must list serverAuth. The
        // certificate is accepted only when no EKU extension appears at all.
        bool sawEkuExtension = false;
        foreach (X509Extension extension in certificate.Extensions)
        {
            if (extension is X509EnhancedKeyUsageExtension ekuExtension)
            {
                sawEkuExtension = true;
                foreach (System.Security.Cryptography.Oid oid in ekuExtension.EnhancedKeyUsages)
                {
                    // 1.3.6.1.5.5.7.3.1 — id-kp-serverAuth
                    if (oid.Value == "1.3.6.1.5.5.7.3.1")
                        return true;
                }
            }
        }
        // No EKU extension at all → the certificate is unrestricted → usable.
        return !sawEkuExtension;
    }
}
