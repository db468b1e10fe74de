/*
 * Fetches a list of installable extensions over HTTP and installs one from a zip package. The list
 * download reads a plain text file, and ParseExtensionsFromString turns each six-line block into a
 * view model. UpgradeExtensionAsync downloads the zip to a temp file and extracts it. It then
 * reads the first entry from Extension.xml, prefixes that entry's path with its ID, and passes the
 * folder to ExtensionPackageHelper. Download and list errors are logged and swallowed, while
 * problems with the package configuration surface as MessageException.
 */
using Obdenix.Common.Exceptions;
using Obdenix.ExtensionKit.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Obdenix.Designer.Helpers;

internal static class GitHubExtensionHelper
{
    public static async Task<List<ExtensionItemViewModel>> DownloadExtensionListAsync(CancellationToken cancellationToken)
    {
        // Uses the built-in catalog address.
        return await DownloadExtensionListAsync("https://downloads.vendor.example/download/Extension.txt", cancellationToken);
    }

    public static async Task<List<ExtensionItemViewModel>> DownloadExtensionListAsync(string url, CancellationToken cancellationToken)
    {
        try {
            using var client = new HttpClient();

            // A non-OK status, or any exception including cancellation, ends in the empty list
            // below; exceptions are logged first.
            var response = await client.GetAsync(url, cancellationToken);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var extensionsString = await response.Content.ReadAsStringAsync();
                return ParseExtensionsFromString(extensionsString);
            }
        }
        catch (Exception ex) { LogHelper.Error(ex); }

        return new List<ExtensionItemViewModel>();
    }

    public static List<ExtensionItemViewModel> ParseExtensionsFromString(string extensionsString)
    {
        var list = new List<ExtensionItemViewModel>();
        var extensions = extensionsString.Split('\n');
        // Each record spans six lines: id, name, image URL, download URL, details URL, and a sixth
        // line that is never read. The condition i + 4 lets the last record omit that sixth line.
        // For example, with 11 lines, records start at 0 and 6 because 6 + 4 = 10 < 11.
        for (var i = 0; i + 4 < extensions.Length; i += 6)
        {
            var data = new ExtensionItemViewModel
            {
                Id = extensions[i].Trim(),
                Name = extensions[i + 1].Trim(),
                ImageUrl = extensions[i + 2].Trim(),
                DownloadUrl = extensions[i + 3].Trim(),
                DetailsUrl = extensions[i + 4].Trim()
            };
            list.Add(data);
        }

        return list;
    }

    public static async Task DownloadExtensionAsync(string url, string targetFilePath, CancellationToken cancellationToken)
    {
        try
        {
            using var client = new HttpClient();
            // Failures are only logged, so the caller continues with whatever file is at
            // targetFilePath.
            await client.DownloadFileToDestinationAsync(url, targetFilePath, cancellationToken);
        }
        catch (Exception ex) { LogHelper.Error(ex); }
    }

    /// <summary>
    /// Download the specified extension, extract the archive and install/upgrade/overwrite the extension.
    /// </summary>
    /// <param name="id">Will be used to show meaningful exceptions, not to download the extension.</param>
    /// <param name="downloadUrl">The download URL of the extension.</param>
    /// <param name="cancellationToken"></param>
    /// <param name="extensionManagerToLoadInto">Do not specify a value to install/update extensions globally. Specify an
    /// ExtensionManager instance to install/update extensions in the specified ExtensionManager. Default is "null".</param>
    /// <returns>True: Successfully installed; False: Cannot install.</returns> 
    public static async Task<bool> UpgradeExtensionAsync(string id, string downloadUrl, CancellationToken cancellationToken, ExtensionManager extensionManagerToLoadInto = null)
    {
        downloadUrl.ThrowIfNullOrWhiteSpace(nameof(downloadUrl));

        // GetTempFileName already returns a full path to a new empty file, and Path.Combine
        // returns a rooted second argument unchanged, so this is simply that temp file.
        var extensionZipFilePath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());

        await DownloadExtensionAsync(downloadUrl, extensionZipFilePath, cancellationToken);
        var tempExtensionFolderPath = ExtensionPackageHelper.ExtractZipArchiveToTempFolder(extensionZipFilePath);

        var extensionXmlPath = Path.Combine(tempExtensionFolderPath, "Extension.xml");
        if (!File.Exists(extensionXmlPath))
        {
            // Missing ids are shown as "?" in the message.
            throw new MessageException(ResourcesHelper.GetValue("GitHubExtensionHelper_TheConfigurationFileExtensionXmlIsNotAvialableFor_0_", id ?? "?"));
        }

        var entry = default(ExtensionCatalogEntry);
        try
        {
            var extensionCatalog = new ExtensionCatalog(extensionXmlPath);
            var entryList = new List<ExtensionCatalogEntry>();
            var parsedExtensions = extensionCatalog.ReadExtensionsFromFile();
            entryList.AddRange(parsedExtensions ?? Enumerable.Empty<ExtensionCatalogEntry>());
            // Only the first catalog entry is installed. Any exception while reading is replaced
            // by the generic message below, so its details are lost.
            entry = entryList.FirstOrDefault();
        }
        catch
        {
            throw new MessageException(
                ResourcesHelper.GetValue("GitHubExtensionHelper_CannotProcessConfigurationFileExtensionXmlFor_0_", id ?? "?"));
        }

        // The ID must be a valid folder name because it becomes a directory segment of the entry
        // path.
        if (entry == null || entry.ID.IsNullOrWhiteSpace() || !StringExtensions.IsValidFolderName(entry.ID) || entry.Path.IsNullOrWhiteSpace() || entry.Class.IsNullOrWhiteSpace())
        {
            throw new MessageException(
                ResourcesHelper.GetValue("GitHubExtensionHelper_CannotProcessConfigurationFileExtensionXmlFor_0_", id ?? "?"));
        }

        var convertedEntry = new ExtensionCatalogEntry
        {
            ID = entry.ID,
            Path = Path.Combine(entry.ID, entry.Path),
            Version = entry.Version,
            Class = entry.Class,
            Parameters = entry.Parameters
        };

        try
        {
            var result = await ExtensionPackageHelper.InstallExtensionFromFolderAsync(tempExtensionFolderPath, convertedEntry, extensionManagerToLoadInto);
            return result;
        }
        finally
        {
            // always delete the temp folder, or a invalid temp folder
            try
            {
                // This runs whether the install returns or throws. Failures while deleting the
                // folder are swallowed so that they cannot hide the install result.
                if (Directory.Exists(tempExtensionFolderPath))
                {
                    Directory.Delete(tempExtensionFolderPath, true);
                }
            }
            catch
            {
                //ignore exception on removing temp folder
            }
        }
    }
}
