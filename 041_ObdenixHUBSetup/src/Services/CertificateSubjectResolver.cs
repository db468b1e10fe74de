using System;
using System.Security.Cryptography.X509Certificates;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Resolves the subject name behind a certificate thumbprint.
    /// </summary>
    internal static class CertificateSubjectResolver
    {
        /// <summary>
        /// Looks up <paramref name="thumbprint"/> in the local machine store <paramref name="storeName"/>
        /// and, on a match, returns its subject name and how many certificates in that same store
        /// carry that subject. Returns false when no matching certificate exists, when it has no
        /// subject name, and when reading the store fails.
        /// </summary>
        public static bool TryResolve(string thumbprint, string storeName, out string? subject, out int subjectMatchCount)
        {
            subject = null;
            subjectMatchCount = 0;

            if (string.IsNullOrWhiteSpace(thumbprint) || string.IsNullOrWhiteSpace(storeName))
            {
                return false;
            }

            try
            {
                // Only the local machine store is read, and it is opened read-only.
                using var store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);

                var matches = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false);
                if (matches.Count == 0)
                {
                    return false;
                }

                // With several certificates matching, only the first one's subject is used.
                using var certificate = matches[0];
                subject = certificate.GetNameInfo(X509NameType.SimpleName, false);
                if (string.IsNullOrWhiteSpace(subject))
                {
                    return false;
                }

                // Find by subject name matches substrings, so the count may include certificates
                // whose subject contains this name.
                var bySubject = store.Certificates.Find(X509FindType.FindBySubjectName, subject, validOnly: false);
                subjectMatchCount = bySubject.Count;
                return true;
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not resolve certificate {thumbprint} in store '{storeName}': {ex.Message}");
                // Outputs are reset because the subject may already have been set before the
                // failure.
                subject = null;
                subjectMatchCount = 0;
                return false;
            }
        }
    }
}
