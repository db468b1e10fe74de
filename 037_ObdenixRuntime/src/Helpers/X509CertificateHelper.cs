using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Helpers
{
    /// <summary>
    /// Provides methods to work with <see cref="X509Certificate2"/>.
    /// </summary>
    public static class X509CertificateHelper
    {
        /// <summary>
        /// Loads <see cref="X509Certificate2"/>.
        /// </summary>
        /// <param name="certPath">Path to the certificate.</param>
        /// <param name="password">Password.</param>
        public static X509Certificate2 LoadCertificate(string certPath, string password)
        {
            // The access check must pass before the project folder and ID are read.
            RuntimeApplication.Current.CheckAccess(new[] { RA.ProjectID, RA.FolderManager });

            // certPath is relative to the project folder; if it is absolute, Path.Combine ignores
            // the project folder.
            return new X509Certificate2(Path.Combine(RuntimeApplication.Current.FolderManager.GetProjectFolder(RuntimeApplication.Current.ProjectID), certPath),
                password);
        }

        /// <summary>
        /// Retrieves the certificate.
        /// </summary>
        /// <param name="type"><see cref="CertificateType"/>.</param>
        /// <param name="store"><see cref="StoreName.Root"/></param>
        /// <param name="thumbprint">Thumbprint.</param>
        public static X509Certificate2 GetCertificate(CertificateType type, StoreName store, string thumbprint)
        {
            // Returns null when no certificate matches the thumbprint.
            return GetCertificates(type, store)?.Find(thumbprint);
        }

        /// <summary>
        /// Retrieves the certificates.
        /// </summary>
        /// <param name="type"><see cref="CertificateType"/>.</param>
        /// <param name="store"><see cref="StoreName.Root"/></param>
        /// <param name="obdenixId">(optional) The obdenix identifier.</param>
        public static DirectoryX509Certificate2Collection GetCertificates(CertificateType type, StoreName store, string obdenixId = null)
        {
            DirectoryX509Certificate2Collection certificates = null;

            // All is not a folder of its own; it is the union of the folders of every other type.
            if (type == CertificateType.All)
            {
                certificates = new DirectoryX509Certificate2Collection();
                foreach (CertificateType certificateType in Enum.GetValues(typeof(CertificateType)))
                {
                    if (certificateType != CertificateType.All)
                    {
                        certificates.AddFromDirectory(GetCertificateStoreFolderName(certificateType, store, obdenixId));
                    }
                }
            }
            else
            {
                certificates = new DirectoryX509Certificate2Collection(GetCertificateStoreFolderName(type, store, obdenixId));
            }

            return certificates;
        }

        /// <summary>
        /// Builds folder name for the <see cref="CertificateType"/> and <see cref="StoreName"/>.
        /// </summary>
        /// <param name="type">The <see cref="CertificateType"/>(excludes <see cref="CertificateType.All"/>.)</param>
        /// <param name="storeName">The <see cref="StoreName"/>.</param>
        /// <param name="obdenixId">(optional) The obdenix identifier.</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static string GetCertificateStoreFolderName(CertificateType type, StoreName storeName, string obdenixId = null)
        {
            // The access check and folder lookup run before type is validated, so a failed check
            // throws even for All.
            RuntimeApplication.Current.CheckAccess(new[] { RA.ProjectID, RA.FolderManager });

            var rootFolder = RuntimeApplication.Current.FolderManager.GetProjectFolder(RuntimeApplication.Current.ProjectID);

            if (type == CertificateType.All)
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            // For example, store Root and type LocalMachine give "{project
            // folder}\System\CertificateStores\Root\LocalMachine".
            return $@"{rootFolder}\System\CertificateStores\{storeName.ToString()}\{type.ToString()}";
        }

        /// <summary>
        /// Installs the dedicated certificates.
        /// </summary>
        /// <param name="obdenixId">The obdenix identifier.</param>
        public static async Task InstallLocalMachineCertificatesAsync(string obdenixId)
        {
            // Walks every StoreName member and calls the service once for each store that holds at
            // least one certificate.
            foreach (StoreName storeName in Enum.GetValues(typeof(StoreName)))
            {
                var certificates = GetCertificates(CertificateType.LocalMachine, storeName, obdenixId);

                if (certificates != null && certificates.Count > 0)
                {
                    // Access is checked only when there is something to send, so stores with no
                    // certificates need no service client.
                    RuntimeApplication.Current.CheckAccess(new[] { RA.ManagementServiceClient });
                    var result =
                        await RuntimeApplication.Current.ManagementServiceClientCallAddLocalCertificatesAsyncFunc
                            .Invoke(storeName, certificates).ConfigureAwait(true);

                    if (!string.IsNullOrEmpty(result))
                    {
                        Log.Verbose(result);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the local machine certificates.
        /// </summary>
        public static async Task RemoveLocalMachineCertificatesAsync()
        {
            foreach (StoreName storeName in Enum.GetValues(typeof(StoreName)))
            {
                var existingCertificates = GetCertificates(CertificateType.LocalMachine, storeName, null);

                // The certificates are copied into a new collection, and that copy is what gets
                // passed to the removal call.
                var certificatesToBeRemoved = new DirectoryX509Certificate2Collection();

                foreach (var certificate in existingCertificates)
                {
                    certificatesToBeRemoved.Add(certificate);
                }

                if (certificatesToBeRemoved != null && certificatesToBeRemoved.Count > 0)
                {
                    RuntimeApplication.Current.CheckAccess(new[] { RA.ManagementServiceClient });
                    var result = await RuntimeApplication.Current.ManagementServiceClientCallRemoveLocalCertificatesAsyncFunc.Invoke(storeName, certificatesToBeRemoved).ConfigureAwait(true);

                    if (!string.IsNullOrEmpty(result))
                    {
                        Log.Verbose(result);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the edge data signing certificates a package ships, keyed by edge ID: the files
        /// "{edge ID}.cer" in the package's System\EdgeDataSigningCertificates folder.
        /// </summary>
        /// <param name="obdenixId">The obdenix identifier of the package.</param>
        public static Dictionary<string, X509Certificate2> LoadEdgeDataSigningCertificatesFromPackage(string obdenixId)
        {
            RuntimeApplication.Current.CheckAccess(new[] { RA.FolderManager });
            var folder = Path.Combine(RuntimeApplication.Current.FolderManager.GetProjectFolder(obdenixId), "System", "EdgeDataSigningCertificates");
            var certificates = new Dictionary<string, X509Certificate2>();
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.cer"))
                {
                    certificates[Path.GetFileNameWithoutExtension(file)] = X509CertificateLoader.LoadCertificateFromFile(file);
                }
            }
            return certificates;
        }

        /// <summary>The stored edge data signing certificate of an edge device; null when none is stored.</summary>
        public static X509Certificate2 LoadEdgeDataSigningCertificate(string edgeId)
        {
            var file = GetEdgeDataSigningCertificateFile(edgeId);
            return File.Exists(file) ? X509CertificateLoader.LoadCertificateFromFile(file) : null;
        }

        /// <summary>Stores the edge data signing certificate of an edge device, replacing the one stored before.</summary>
        public static async Task SaveEdgeDataSigningCertificateAsync(string edgeId, X509Certificate2 certificate)
        {
            var file = GetEdgeDataSigningCertificateFile(edgeId);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            await File.WriteAllBytesAsync(file, certificate.Export(X509ContentType.Cert)).ConfigureAwait(false);
        }

        /// <summary>Removes the stored edge data signing certificates that have expired.</summary>
        public static Task CleanEdgeDataSigningCertificatesAsync()
        {
            var folder = Path.GetDirectoryName(GetEdgeDataSigningCertificateFile("_"));
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.cer"))
                {
                    using var certificate = X509CertificateLoader.LoadCertificateFromFile(file);
                    if (certificate.NotAfter < DateTime.Now)
                    {
                        File.Delete(file);
                    }
                }
            }
            return Task.CompletedTask;
        }

        private static string GetEdgeDataSigningCertificateFile(string edgeId)
        {
            RuntimeApplication.Current.CheckAccess(new[] { RA.LocalCertificatesFolder });
            return Path.Combine(RuntimeApplication.Current.LocalCertificatesFolder, "EdgeDataSigning", edgeId + ".cer");
        }
    }
}
