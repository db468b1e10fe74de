/*
 * Stores and loads per-edge certificates as individual "<edgeId>.cer" files in one fixed folder
 * under the user's local application data. The single-entry methods read or replace one file. The
 * bulk save replaces the folder's whole contents, and the bulk load rebuilds a dictionary from
 * whatever .cer files are present. Files are written with X509ContentType.Cert, which holds the
 * public certificate without a private key.
 */
using Obdenix.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Obdenix.Designer.Helpers
{
    internal static class AppdataHelper
    {
        #region Fields

        /// <summary>
        /// "%LocalAppData%\Obdenix\Designer"
        /// </summary>
        private static readonly string _designerAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Obdenix\Designer";

        #endregion Fields

        #region Properties

        /// <summary>
        /// "%LocalAppData%\Obdenix\Designer\Certificates\ObdenixEdgeDataCertificates"
        /// </summary>
        private static readonly string _edgeDataCertificatesFolder = _designerAppDataFolder + @"\Certificates" + @"\ObdenixEdgeDataCertificates";

        #endregion Properties

        #region Methods

        public static X509Certificate2 LoadObdenixEdgeDataCertificate(string edgeId)
        {
            if (!Directory.Exists(_edgeDataCertificatesFolder))
            {
                return null;
            }

            var fileName = _edgeDataCertificatesFolder + "\\" + edgeId + ".cer";
            if (File.Exists(fileName))
            {
                return new X509Certificate2(fileName);
            }

            return null;
        }

        /// <summary>
        /// Keys are file names without ".cer", lower-cased, so a certificate saved under "EdgeA"
        /// comes back under "edgea". Files that fail to parse are skipped silently rather than
        /// failing the whole load.
        /// </summary>
        public static Dictionary<string, X509Certificate2> LoadObdenixEdgeDataCertificates()
        {
            var result = new Dictionary<string, X509Certificate2>();
            if (!Directory.Exists(_edgeDataCertificatesFolder))
            {
                return result;
            }

            var files = Directory.EnumerateFiles(_edgeDataCertificatesFolder, "*.cer");
            foreach (var file in files)
            {
                try
                {
                    var cert = new X509Certificate2(file);
                    result.Add(Path.GetFileName(file).Replace(".cer", "").ToLowerInvariant(), cert);
                }
                catch
                { }
            }

            return result;
        }

        /// <summary>
        /// A null certificate makes this a no-op: the DirectoryInfo is only constructed, so no
        /// folder is created.
        /// </summary>
        public static void SaveObdenixEdgeDataCertificate(X509Certificate2 certificate, string edgeId)
        {
            var directoryInfo = new DirectoryInfo(_edgeDataCertificatesFolder);

            if (certificate == null)
            {
                return;
            }

            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            var fileName = _edgeDataCertificatesFolder + "\\" + edgeId + ".cer";
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            File.WriteAllBytes(fileName, certificate.Export(X509ContentType.Cert));
        }

        public static void SaveObdenixEdgeDataCertificates(Dictionary<string, X509Certificate2> certificates)
        {
            var directoryInfo = new DirectoryInfo(_edgeDataCertificatesFolder);

            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            // Every file in the folder is deleted, not only .cer files, and this happens before
            // the null check, so passing null simply empties the folder.
            directoryInfo.GetFiles().ForEach((f) => f.Delete());

            if (certificates == null)
            {
                return;
            }

            foreach (var certificateEntry in certificates)
            {
                var bytes = certificateEntry.Value.Export(X509ContentType.Cert);
                // Dictionary keys become file names verbatim, so each key must be a valid file
                // name.
                File.WriteAllBytes(_edgeDataCertificatesFolder + "\\" + certificateEntry.Key + ".cer", bytes);
            }
        }

        #endregion Methods
    }
}
