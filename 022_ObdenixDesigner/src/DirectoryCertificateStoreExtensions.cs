/*
 * Filters an OPC UA directory certificate store by subject: each certificate from Enumerate is
 * kept when X509Utils.CompareDistinguishedName matches its Subject. A null store or empty subject
 * gives an empty collection, never null.
 */
using Opc.Ua;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Obdenix.Designer
{
    internal static class DirectoryCertificateStoreExtensions
    {
        public static async Task<X509Certificate2Collection> FindBySubject(this DirectoryCertificateStore value, string subject)
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection();
            if (value != null && !subject.IsNullOrEmpty())
            {
                foreach (X509Certificate2 certificate in await value.Enumerate())
                {
                    if (X509Utils.CompareDistinguishedName(certificate.Subject, subject))
                    {
                        certificates.Add(certificate);
                    }
                }
            }

            return certificates;
        }
    }
}
