using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core;

namespace Obdenix.WebServer.Certification
{
    /// <summary>
    /// Keeps the box's self-signed service certificate HOSTNAME.pfx, which serves HTTPS and is
    /// handed out by /api/webserver/certificate. It is made anew when it is missing, expires
    /// within 30 days, or its subject alternative names differ from the setting
    /// "CertificateSubjectAlternativeNames" ("IpAddress=..." or "DnsName=...", names separated by
    /// ',' or ';'), which the web server reads when it starts.
    /// </summary>
    public static class CertificationService
    {
        private const string ServerAuthenticationOid = "1.3.6.1.5.5.7.3.1";

        public static string CertificatePath => Path.Combine(Constants.ServiceCertificateDir, Dns.GetHostName() + ".pfx");

        /// <summary>
        /// Returns the path of a current certificate, after making one if needed.
        /// </summary>
        public static string EnsureServiceCertificate()
        {
            var hostName = Dns.GetHostName();
            var subjectAlternativeNames = GetSubjectAlternativeNames(hostName).ToAsnEncodedData();

            if (File.Exists(CertificatePath))
            {
                try
                {
                    using var existing = X509CertificateLoader.LoadPkcs12FromFile(CertificatePath, null);
                    var existingNames = existing.Extensions[SanDictionary.SanOid]?.RawData;
                    if (existing.NotAfter > DateTime.Now.AddDays(30) && existingNames != null && existingNames.SequenceEqual(subjectAlternativeNames.RawData))
                    {
                        return CertificatePath;
                    }
                }
                catch (CryptographicException exception)
                {
                    Log.Warning("The service certificate is made anew, it could not be read: " + exception.Message);
                }
            }

            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + hostName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(ServerAuthenticationOid) }, false));
            request.CertificateExtensions.Add(new X509Extension(subjectAlternativeNames, false));

            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
            var pfx = certificate.Export(X509ContentType.Pkcs12);
            Directory.CreateDirectory(Constants.ServiceCertificateDir);
            File.WriteAllBytes(CertificatePath, pfx);

            // The management service finds the certificate in the machine's personal store.
            try
            {
                using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine, OpenFlags.ReadWrite);
                store.Add(X509CertificateLoader.LoadPkcs12(pfx, null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
            }
            catch (CryptographicException exception)
            {
                Log.Warning(Messages.Get("Certification_Service_renewal_failed") + exception.Message);
            }

            return CertificatePath;
        }

        private static SanDictionary GetSubjectAlternativeNames(string hostName)
        {
            var names = new SanDictionary();
            names.AddDnsName(hostName);

            WebServerConfiguration.TryGetValue("CertificateSubjectAlternativeNames", out string setting);
            var separator = setting?.IndexOf('=') ?? -1;
            if (separator < 0)
            {
                return names;
            }

            var type = setting.Substring(0, separator).Trim();
            foreach (var name in setting.Substring(separator + 1).Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (type.Equals(nameof(TypeTag.IpAddress), StringComparison.OrdinalIgnoreCase) && IPAddress.TryParse(name, out var address))
                {
                    names.AddIpAddress(address);
                }
                else if (type.Equals(nameof(TypeTag.DnsName), StringComparison.OrdinalIgnoreCase))
                {
                    names.AddDnsName(name);
                }
            }

            return names;
        }
    }
}
