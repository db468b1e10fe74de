using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ExitPoints;
using Obdenix.Designer.Views.Administration;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Reads the main package file of a package zip (and the start page's template files).
/// </summary>
internal class Serializer
{
    /// <summary>
    /// Reads package JSON into the Designer's package model. The result is dynamic because the
    /// start page's preview walks it by name.
    /// </summary>
    public dynamic ParseFromString(string json)
    {
        return JsonHelper.DeserializePackage(json);
    }

    /// <summary>
    /// Reads a JSON file into <typeparamref name="T"/>; null when the file does not exist.
    /// </summary>
    public static T Deserialize<T>(string path)
    {
        if (!File.Exists(path))
        {
            return default;
        }

        return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
    }
}

/// <summary>
/// A hub package file's content: the package JSON in <see cref="Encrypted"/> (Base64 of UTF-8 for
/// .pbcx files).
/// </summary>
public class EncryptedHubpackage
{
    public string Encrypted { get; set; }
}

/// <summary>
/// Turns the bytes of a hub package file into its content object.
/// </summary>
internal class Cryptography
{
    public static Cryptography Instance { get; } = new Cryptography();

    /// <summary>Reads the bytes as UTF-8 JSON of <typeparamref name="T"/>.</summary>
    public T DataFromByteArray<T>(byte[] data)
    {
        return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
    }
}

/// <summary>
/// Reads the parts of a package zip: the package files at its root, and the Resources folder.
/// </summary>
internal static class ZipArchiveExtensions
{
    internal const string ResourcesFolderName = "Resources/";

    /// <summary>
    /// Reads every file of the zip outside its Resources folder into memory, keyed by its path in
    /// the zip.
    /// </summary>
    public static Dictionary<string, byte[]> ExtractNonResourcesInZipFileAsMemory(ZipArchive archive)
    {
        var contents = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in archive.Entries)
        {
            var entryPath = entry.FullName.Replace('\\', '/');
            if (string.IsNullOrEmpty(entry.Name) || entryPath.StartsWith(ResourcesFolderName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            using var stream = entry.Open();
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            contents[entryPath] = memory.ToArray();
        }

        return contents;
    }
}

/// <summary>
/// Reads the package files of a package zip as open needs them. A package saved with a password
/// keeps the password's hash in its manifest, its package JSON encrypted and signed with the
/// password and its connections' secrets encrypted with it (PackageHelper.CreateZipArchiveFromTempFolder).
/// </summary>
internal static class PackageFilesReader
{
    private const string PackageFileName = "Obdenix.json";

    /// <summary>
    /// Reads the manifest and the connections. For a package saved with a password it asks for the
    /// password (DecryptPackageDialog, which decrypts the connections and keeps the password as the
    /// manifest's key) and puts the decrypted package JSON in place of the encrypted one. Then it
    /// runs the loading migrations that come before the package JSON is deserialized, as the
    /// command-line compile runs them. False when the password is not given.
    /// </summary>
    public static bool TryRead(Dictionary<string, byte[]> files, out ManifestInfo manifest, out ConnectionInfoCollection connections)
    {
        return TryRead(files, AskPassword, out manifest, out connections);
    }

    internal static bool TryRead(Dictionary<string, byte[]> files, Func<ManifestInfo, ConnectionInfoCollection, bool> askPassword,
        out ManifestInfo manifest, out ConnectionInfoCollection connections)
    {
        manifest = null;
        connections = null;
        if (files == null || !files.TryGetValue("Manifest.xml", out var manifestBytes))
        {
            return true;
        }

        manifest = ManifestInfo.FromXml(PackageLoadingExitPoints.BeforeDeserializingManifest(Encoding.UTF8.GetString(manifestBytes)));
        // A version that does not parse counts as older than every migration.
        if (!ProductVersion.TryParse(manifest.CreatedDesignerVersion, out var version))
        {
            version = null;
        }

        var connectionsJson = files.TryGetValue(Constants.ConnectionsFileName, out var connectionBytes)
            ? PackageLoadingExitPoints.BeforeDecryptingConnections(Encoding.UTF8.GetString(connectionBytes), version)
            : null;
        connections = string.IsNullOrWhiteSpace(connectionsJson) ? null : JsonHelper.DeserializeConnections(connectionsJson);

        // The decryption and the migrations of packages older than 2.11 read the files of the
        // unpacked package, which this open keeps in memory: they get them in a folder of their own.
        var packageFolderPath = Directory.CreateTempSubdirectory("Obdenix").FullName;
        try
        {
            foreach (var file in files)
            {
                var filePath = Path.GetFullPath(Path.Combine(packageFolderPath, file.Key));
                if (filePath.StartsWith(packageFolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
                    File.WriteAllBytes(filePath, file.Value);
                }
            }

            if (!string.IsNullOrEmpty(manifest.HashedKey))
            {
                if (!askPassword(manifest, connections))
                {
                    return false;
                }

                // As the command-line compile does, a file that is not signed with the key is read
                // as it is.
                if (files.ContainsKey(PackageFileName) &&
                    CryptoHelper.DecryptAndValidateFromFile(Path.Combine(packageFolderPath, PackageFileName), manifest.Key, out var decryptedJson))
                {
                    files[PackageFileName] = Encoding.UTF8.GetBytes(decryptedJson);
                }
            }

            PackageLoadingExitPoints.AfterDecryptingConnections(connections, manifest.Key, packageFolderPath, version);
            // An empty package file is read as an empty package, without migrations.
            if (!files.TryGetValue(PackageFileName, out var jsonBytes) || jsonBytes.Length == 0)
            {
                return true;
            }

            // The migrations may add connections to this object; they are read back from it.
            var connectionsObject = connections != null ? JObject.Parse(JsonHelper.SerializeConnections(connections)) : new JObject();
            var json = PackageLoadingExitPoints.BeforeDeserializingPackageJson(Encoding.UTF8.GetString(jsonBytes), version, connectionsObject);
            json = PackageLoadingExitPoints.ExtractConnectionsFromVisualizationData(json, connectionsObject, packageFolderPath, version);
            if (version == null || version < new ProductVersion(2, 16, 0, 0, 0))
            {
                json = PackageLoadingExitPoints.ExtractSiemensS7Connection(json, connectionsObject);
            }

            files[PackageFileName] = Encoding.UTF8.GetBytes(json);
            if (connectionsObject.HasValues)
            {
                connections = JsonHelper.DeserializeConnections(connectionsObject.ToString());
            }
            return true;
        }
        finally
        {
            Directory.Delete(packageFolderPath, true);
        }
    }

    private static bool AskPassword(ManifestInfo manifest, ConnectionInfoCollection connections)
    {
        return MainWindow.Current.Dispatcher.Invoke(() =>
            new DecryptPackageDialog(manifest) { Owner = MainWindow.Current, Connections = connections }.ShowDialog() == true);
    }
}

/// <summary>
/// The outcome of extracting a zip whose hash is checked first.
/// </summary>
internal class ZipExtractionResult
{
    public bool Success { get; init; }

    public string ErrorMessage { get; init; }
}

/// <summary>
/// Extracts package, template and extension zips.
/// </summary>
internal static class ZipHelper
{
    /// <summary>Extracts the whole zip into the folder, overwriting files that are there.</summary>
    public static void ExtractZipFile(string zipFilePath, string targetFolder)
    {
        ZipFile.ExtractToDirectory(zipFilePath, targetFolder, true);
    }

    /// <summary>
    /// Extracts the files of the zip's Resources folder into the target folder (without the
    /// Resources part of their path).
    /// </summary>
    public static void ExtractResourcesInZipFile(string zipFilePath, string targetFolder)
    {
        using var archive = ZipFile.OpenRead(zipFilePath);
        var targetRoot = Path.GetFullPath(targetFolder);
        foreach (var entry in archive.Entries)
        {
            var entryPath = entry.FullName.Replace('\\', '/');
            if (string.IsNullOrEmpty(entry.Name) || !entryPath.StartsWith(ZipArchiveExtensions.ResourcesFolderName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var targetPath = Path.GetFullPath(Path.Combine(targetRoot, entryPath.Substring(ZipArchiveExtensions.ResourcesFolderName.Length)));
            // Entries that would land outside the target folder are skipped.
            if (!targetPath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
            entry.ExtractToFile(targetPath, true);
        }
    }

    /// <summary>
    /// Extracts the zip only when its SHA-256 hash is the expected one (hex, any case); otherwise
    /// nothing is extracted and the result says why.
    /// </summary>
    public static ZipExtractionResult ExtractZipWithVerification(string zipFilePath, string targetFolder, string expectedSha256Hash)
    {
        try
        {
            string actualHash;
            using (var stream = File.OpenRead(zipFilePath))
            {
                actualHash = Convert.ToHexString(SHA256.HashData(stream));
            }

            if (!string.Equals(actualHash, expectedSha256Hash?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return new ZipExtractionResult { Success = false, ErrorMessage = $"The SHA-256 hash of '{zipFilePath}' is {actualHash}, expected {expectedSha256Hash}." };
            }

            ExtractZipFile(zipFilePath, targetFolder);
            return new ZipExtractionResult { Success = true };
        }
        catch (Exception ex)
        {
            return new ZipExtractionResult { Success = false, ErrorMessage = ex.Message };
        }
    }
}

/// <summary>
/// Reads the hub information of a hub file.
/// </summary>
internal static class ObdenixHubHelper
{
    /// <summary>The hub information a package opened from the hub file keeps.</summary>
    public static ObdenixHubInfo ParseFromObdenixHub(ObdenixHub obdenixHub)
    {
        return new ObdenixHubInfo { ObdenixHub = obdenixHub };
    }
}
