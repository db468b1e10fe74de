// Stand-in for Opc.Ua.CertificateFactory: creates the self-signed application instance certificate an OPC UA
// client presents (RSA key, SHA-2 signature, subject alternative names holding the application URI and the
// domain names), with the .NET certificate API instead of the stack's own one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua
{
    public static class CertificateFactory
    {
        /// <summary>
        /// Creates a self-signed certificate (the issuer certificate and public key arguments of the real stack,
        /// which sign with a CA or wrap a foreign key, are not supported and must be null). The store arguments are
        /// ignored: the certificate is returned with an exportable private key, and the caller stores it.
        /// </summary>
        public static X509Certificate2 CreateCertificate(
            string storeType,
            string storePath,
            string password,
            string applicationUri,
            string applicationName,
            string subjectName,
            IList<string> domainNames,
            ushort keySize,
            DateTime startTime,
            ushort lifetimeInMonths,
            ushort hashSizeInBits,
            bool isCA,
            X509Certificate2 issuerCAKeyCert,
            byte[] publicKey,
            int pathLengthConstraint)
        {
            if (issuerCAKeyCert != null || publicKey != null)
                throw new NotSupportedException("Only self-signed certificates can be created.");

            if (string.IsNullOrWhiteSpace(subjectName)) subjectName = applicationName;
            if (!subjectName.Contains('=')) subjectName = "CN=" + subjectName;
            var hash = hashSizeInBits >= 512 ? HashAlgorithmName.SHA512 : hashSizeInBits >= 384 ? HashAlgorithmName.SHA384 : HashAlgorithmName.SHA256;

            using var rsa = RSA.Create(keySize == 0 ? 2048 : keySize);
            var request = new CertificateRequest(new X500DistinguishedName(subjectName), rsa, hash, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(isCA, isCA && pathLengthConstraint >= 0, Math.Max(pathLengthConstraint, 0), true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.KeyEncipherment |
                X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyCertSign, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.1"), new Oid("1.3.6.1.5.5.7.3.2") }, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

            var names = new SubjectAlternativeNameBuilder();
            if (!string.IsNullOrEmpty(applicationUri)) names.AddUri(new Uri(applicationUri));
            foreach (var name in (domainNames ?? Array.Empty<string>()).Where(n => !string.IsNullOrWhiteSpace(n)))
            {
                if (IPAddress.TryParse(name, out var address)) names.AddIpAddress(address);
                else names.AddDnsName(name);
            }
            request.CertificateExtensions.Add(names.Build());

            var notBefore = startTime == DateTime.MinValue ? DateTime.UtcNow.AddDays(-1) : startTime;
            using var certificate = request.CreateSelfSigned(notBefore, notBefore.AddMonths(lifetimeInMonths == 0 ? 12 : lifetimeInMonths));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12, password), password, X509KeyStorageFlags.Exportable);
        }
    }
}
