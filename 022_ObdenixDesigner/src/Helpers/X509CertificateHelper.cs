/*
 * Keeps certificates as files in folder-based stores under the temporary package folder, laid out
 * as <package>\System\CertificateStores\<StoreName>\<CertificateType>. Trusting deletes any file
 * with the same thumbprint from Disallowed and writes the certificate into TrustedPeople, and
 * revoking does the reverse, so these two calls always clear the opposite store first. Lookups
 * build a DirectoryX509Certificate2Collection from one folder, or from all type folders of a
 * store. Other methods re-encrypt every .pfx file with a new password, create OPC UA client
 * certificates, and write edge data-signing certificates to System\PbEdge\DataSigning.
 */
using Obdenix.Designer.Core.X509Certificates;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Helpers;

internal static class X509CertificateHelper
{
    #region Public Methods

    /// <summary>
    /// The certificate type is taken from the folder segment two levels below "CertificateStores"
    /// in the certificate's file name, so the certificate must have been loaded from a store
    /// folder.
    /// </summary>
    public static void TrustCertificate(string tempPackageFolderPath, DirectoryX509Certificate2 certificate)
    {
        if (string.IsNullOrEmpty(certificate.FileName))
        {
            throw new ArgumentException(ResourcesHelper.GetValue("X509CertificateHelper_TheFilenameOfTheCertificateIsEmpty"));
        }

        var type = GetCertificateTypeFromFileName(certificate.FileName);

        TrustCertificate(type, tempPackageFolderPath, certificate);
    }

    public static void TrustCertificate(CertificateType type, string tempPackageFolderPath, DirectoryX509Certificate2 certificate)
    {
        if (string.IsNullOrEmpty(tempPackageFolderPath))
        {
            throw new ArgumentNullException("tempPackageFolderPath");
        }

        if (certificate == null)
        {
            throw new ArgumentNullException("certificate");
        }

        // The Disallowed copy is found by thumbprint and its file deleted before the certificate
        // is exported into TrustedPeople.
        var revokedCertificate = GetCertificate(type, StoreName.Disallowed, tempPackageFolderPath, certificate.Thumbprint);
        if (revokedCertificate != null)
        {
            DeleteCertificateFile(revokedCertificate.FileName);
        }

        AddCertificate(type, StoreName.TrustedPeople, tempPackageFolderPath, certificate);
    }

    public static void RevokeCertificate(string tempPackageFolderPath, DirectoryX509Certificate2 certificate)
    {
        if (string.IsNullOrEmpty(tempPackageFolderPath))
        {
            throw new ArgumentNullException("tempPackageFolderPath");
        }

        if (certificate == null)
        {
            throw new ArgumentNullException("certificate");
        }

        if (string.IsNullOrEmpty(certificate.FileName))
        {
            throw new ArgumentException(ResourcesHelper.GetValue("X509CertificateHelper_TheFilenameOfTheCertificateIsEmpty"));
        }

        var type = GetCertificateTypeFromFileName(certificate.FileName);

        // This mirrors trusting: the TrustedPeople file with the same thumbprint is removed, then
        // the certificate is written into Disallowed.
        var TrustedCertificate = GetCertificate(type, StoreName.TrustedPeople, tempPackageFolderPath, certificate.Thumbprint);
        if (TrustedCertificate != null)
        {
            DeleteCertificateFile(TrustedCertificate.FileName);
        }

        AddCertificate(type, StoreName.Disallowed, tempPackageFolderPath, certificate);
    }

    /// <summary>
    /// For example, "C:\tmp" with TrustedPeople and type T gives
    /// "C:\tmp\System\CertificateStores\TrustedPeople\T". CertificateType.Unknown has no folder and
    /// throws.
    /// </summary>
    public static string GetCertificateStoreFolderName(CertificateType type, StoreName storeName, string tempPackageFolderPath)
    {
        if (string.IsNullOrEmpty(tempPackageFolderPath))
        {
            throw new ArgumentNullException("tempPackageFolderPath");
        }

        if (type == CertificateType.Unknown)
        {
            throw new ArgumentOutOfRangeException("type");
        }

        return $@"{tempPackageFolderPath}\System\CertificateStores\{storeName}\{type}";
    }

    public static string GetCertificateFilePath(CertificateType type, StoreName store, string tempPackageFolderPath, string thumbprint)
    {
        return GetCertificateFilePath(GetCertificates(type, store, tempPackageFolderPath), thumbprint);
    }

    /// <summary>
    /// Returns an empty string when no certificate matches. The found certificate is disposed once
    /// its file name has been read.
    /// </summary>
    private static string GetCertificateFilePath(DirectoryX509Certificate2Collection collection, string thumbprint)
    {
        using (var cert = collection.Find(thumbprint))
        {
            return cert != null ? cert.FileName : string.Empty;
        }
    }

    /// <summary>
    /// Adds the certificate of the given file to the certificate store folder.
    /// </summary>
    /// <param name="type">The certificate type.</param>
    /// <param name="store">The certificate store.</param>
    /// <param name="tempPackageFolderPath">The temporary package folder path.</param>
    /// <param name="fileName">The certificate file.</param>
    /// <param name="password">The certificate password.</param>
    /// <returns>The thumprint of the certificate.</returns>
    public static string AddCertificate(CertificateType type, StoreName store, string tempPackageFolderPath, string fileName, string password)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException("fileName");
        }

        // The certificate is loaded from the file with the password and then exported into the
        // store folder by the overload below.
        using var certificate = new DirectoryX509Certificate2(fileName, password);
        var thumbprint = AddCertificate(type, store, tempPackageFolderPath, certificate);
        certificate?.Dispose();

        return thumbprint;
    }

    public static string AddCertificate(CertificateType type, StoreName store, string tempPackageFolderPath, DirectoryX509Certificate2 certificate)
    {
        if (type == CertificateType.Unknown)
        {
            throw new ArgumentOutOfRangeException("type");
        }

        if (string.IsNullOrEmpty(tempPackageFolderPath))
        {
            throw new ArgumentNullException("tempPackageFolderPath");
        }

        // The file name is the friendly name followed by the hash in brackets, so friendly name
        // "Srv" with hash "AB12" gives "...\Srv[AB12]". Adding the same certificate again
        // therefore targets the same file name.
        var targetName = $@"{GetCertificateStoreFolderName(type, store, tempPackageFolderPath)}\{certificate.FriendlyName}[{certificate.GetCertHashString()}]";
        certificate.ExportToFile(targetName);

        return certificate.Thumbprint;
    }

    public static DirectoryX509Certificate2 GetCertificate(CertificateType type, StoreName store, string tempPackageFolderPath, string thumbprint)
    {
        return GetCertificates(type, store, tempPackageFolderPath)?.Find(thumbprint);
    }

    /// <summary>
    /// Unknown merges the folders of every other type into one collection, so a thumbprint lookup
    /// searches all types within one store. Any other type reads just its own folder.
    /// </summary>
    public static DirectoryX509Certificate2Collection GetCertificates(CertificateType type, StoreName store, string tempPackageFolderPath)
    {
        DirectoryX509Certificate2Collection collection = null;
        if (type == CertificateType.Unknown)
        {
            collection = new DirectoryX509Certificate2Collection();

            foreach (CertificateType t in Enum.GetValues(typeof(CertificateType)))
            {
                if (t != CertificateType.Unknown)
                {
                    collection.AddFromDirectory(GetCertificateStoreFolderName(t, store, tempPackageFolderPath));
                }
            }
        }
        else
        {
            collection = new DirectoryX509Certificate2Collection(GetCertificateStoreFolderName(type, store, tempPackageFolderPath));
        }

        return collection;
    }

    public static void DeleteCertificateFile(CertificateType type, StoreName store, string tempPackgeFolderPath, string thumbprint)
    {
        DeleteCertificateFile(GetCertificateFilePath(type, store, tempPackgeFolderPath, thumbprint));
    }

    public static void DeleteCertificateFile(string fileName)
    {
        File.Delete(fileName);
    }

    /// <summary>
    /// Recreates all *.pfx certificate files with new password within the given folder path.
    /// </summary>
    /// <param name="newPassword">The new password for the certificate files.</param>
    /// <param name="oldPassword">The old password for the certificate files.</param>
    public static void UpdatePasswords(string newPassword, string oldPassword, string tempPackageFolderPath)
    {
        // Every store name and every type except Unknown is visited, and folders that do not exist
        // are skipped.
        foreach (CertificateType t in Enum.GetValues(typeof(CertificateType)))
        {
            if (t != CertificateType.Unknown)
            {
                foreach (StoreName store in Enum.GetValues(typeof(StoreName)))
                {
                    var folderPath = GetCertificateStoreFolderName(t, store, tempPackageFolderPath);

                    if (Directory.Exists(folderPath))
                    {
                        // search root folder for pfx certificates
                        DirectoryInfo folder = new DirectoryInfo(folderPath);
                        // Only .pfx files directly inside each folder are rewritten. Each one is
                        // opened with the old password and the Exportable flag, which is needed to
                        // export the private key again. An exception, such as a wrong old
                        // password, stops the loop, and files already rewritten keep the new
                        // password.
                        foreach (FileInfo fi in folder.GetFiles("*.pfx"))
                        {
                            // Create x509 instance
                            using (var rawData = new X509Certificate2(fi.FullName, oldPassword, X509KeyStorageFlags.Exportable))
                            {
                                // Export and overwrite existing file with new password
                                var exportedCertificate = rawData.Export(X509ContentType.Pfx, newPassword);
                                // FileMode.Create truncates the existing file, so the exported
                                // bytes fully replace the old content.
                                using (var fs = fi.Open(FileMode.Create))
                                {
                                    fs.Write(exportedCertificate, 0, exportedCertificate.Length);
                                    fs.Flush();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
        
    public static DirectoryX509Certificate2 CreateOpcUaClientCertificate(
        string applicationUri,
        string subjectName,
        System.Collections.Generic.IList<string> domainNames,
        ushort keySize,
        ushort lifetimeInMonths,
        ushort hashSizeInBits)
    {
        // Validity starts one day before the local time of the call and runs for lifetimeInMonths.
        // The factory is given no store path and no password.
        var x509 = Opc.Ua.CertificateFactory.CreateCertificate(
            "Directory",                 // storage type
            null,                        // store path
            null,                        // store password
            applicationUri,              // application uri
            "Obdenix Designer OPCUA Client", // application name
            subjectName,                 // CN=...
            domainNames,                 // DNS entries
            keySize,                     // key size in bits
            DateTime.Now.AddDays(-1),    // start time
            lifetimeInMonths,            // lifetime in months
            hashSizeInBits,              // sha size in bits
            false,
            null,                        // signing certificate
            null,
            0
        );
        // The factory's certificate is disposed whether or not wrapping succeeds, and only the
        // DirectoryX509Certificate2 is returned.
        try
        {
            return new DirectoryX509Certificate2(x509);
        }
        finally
        {
            x509?.Dispose();
        }
    }

    #endregion

    #region private methods

    private static CertificateType GetCertificateTypeFromFileName(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException("fileName");
        }

        // The path is split at backslashes only, so a path written with forward slashes finds no
        // "CertificateStores" segment and throws the FormatException below.
        var splittetPath = Path.Combine(fileName).ToString().Split('\\');

        int depth = -1;

        foreach (string item in splittetPath)
        {
            // Setting depth to 2 and decrementing it on the same item skips the store segment. In
            // "...\CertificateStores\Disallowed\X\f.pfx", depth becomes 1 at "CertificateStores"
            // and 0 at "Disallowed", and "X" is then parsed as the type.
            if (item.Equals("CertificateStores", StringComparison.InvariantCulture))
            {
                depth = 2;
            }

            if (depth > 0)
            {
                depth--;
            }
            else if (depth == 0)
            {
                // Enum.Parse throws when the segment is not a CertificateType name.
                return (CertificateType)Enum.Parse(typeof(CertificateType), item);
            }
        }

        throw new FormatException(ResourcesHelper.GetValue("X509CertificateHelper_TheFilename_0_DoesNotContainAnyOfTheExpectedCertificateTypes", fileName));
    }

    public static StoreName? GetCertificateStoreFromPath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;

        // The pattern matches the segment right after "\System\CertificateStores\" that is
        // followed by another backslash. "C:\p\System\CertificateStores\TrustedPeople\X\f.pfx"
        // yields "TrustedPeople", and a path with no such segment gives an empty match, which
        // fails to parse and returns null.
        string pattern = @"(?<=\\System\\CertificateStores\\).[^\\]*(?=\\)";
        if (Enum.TryParse(Regex.Match(path, pattern).Value, out StoreName storeName))
            return storeName;

        return null;
    }

    public static void SaveEdgeDataCertificateToTempPackageFolder(X509Certificate2 certificate, string edgeId, string tempPackageFolderPath)
    {
        // The folder is created on demand. Only the public certificate is exported, as DER with no
        // private key, into <edgeId>.crt, and FileMode.Create replaces an earlier file for the
        // same id.
        var folder = Path.Combine(tempPackageFolderPath, "System", "PbEdge", "DataSigning");
        Directory.CreateDirectory(folder);

        var certData = certificate.Export(X509ContentType.Cert);
        var certFile = Path.Combine(folder, $"{edgeId}.crt");
        using (var fileStream = File.Open(certFile, FileMode.Create, FileAccess.ReadWrite))
        {
            fileStream.Write(certData, 0, certData.Length);
            fileStream.Flush();
        }
    }

    public static void ClearEdgeDataCertificateToTempPackageFolder(string tempPackageFolderPath)
    {
        var folder = Path.Combine(tempPackageFolderPath, "System", "PbEdge", "DataSigning");
        // Only files directly in the folder are deleted; the folder itself and any subfolders
        // remain.
        if (Directory.Exists(folder))
        {
            Directory.EnumerateFiles(folder).ForEach(File.Delete);
        }
    }

    #endregion
}
