using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

/// <summary>
/// Asks which of the extensions a package needs, and the Designer lacks, to install: those the
/// extension store offers (downloaded on OK) and one the package itself carries.
/// </summary>
internal partial class ExtensionRequiredWindow : ObdenixWindow
{
    private readonly List<ExtensionItemViewModel> _extensions;

    public ExtensionRequiredWindow(List<ExtensionItemViewModel> extensions, List<string> missingExtensionIDs, string packageZipFilePath)
    {
        InitializeComponent();

        _extensions = extensions;
        Title = ResourcesHelper.GetValue("MainWindowViewModel_DialogTitle_MissingExtension_0_");
        OkButton.Content = ResourcesHelper.GetValue("_General_OK");
        CancelButton.Content = ResourcesHelper.GetValue("_General_Cancel");

        // SelectedExtensionFolder holds one extension, so the package is asked for one at most.
        var packageExtensionOffered = false;
        foreach (var id in missingExtensionIDs)
        {
            var extension = extensions.FirstOrDefault(e => string.Equals(e.ID, id, StringComparison.OrdinalIgnoreCase));
            if (extension != null)
            {
                ExtensionsPanel.Children.Add(new CheckBox { Content = extension.Name ?? id, Tag = extension, IsChecked = true, Margin = new Thickness(0, 4, 0, 4) });
                continue;
            }

            // Not in the store: the package may carry the extension itself.
            if (!packageExtensionOffered)
            {
                var (entry, extractedFolderPath) = ExtensionPackageHelper.TryExtractExtensionFromPackage(packageZipFilePath, id);
                if (entry != null)
                {
                    packageExtensionOffered = true;
                    ExtensionsPanel.Children.Add(new CheckBox { Content = id, Tag = CreatePackageExtensionFolder(id, extractedFolderPath), IsChecked = true, Margin = new Thickness(0, 4, 0, 4) });
                }
            }
        }
    }

    /// <summary>The IDs of the store extensions to install, separated by ';' (null when none).</summary>
    public string SelectedExtensionID { get; private set; }

    /// <summary>The extension the package carries, zipped, when it is to be installed.</summary>
    public ExtensionFolderObject SelectedExtensionFolder { get; private set; }

    /// <summary>The text of a resource key (the key itself when there is none).</summary>
    public string GetString(string key)
    {
        return TryFindResource(key) as string ?? ResourcesHelper.GetValue(key) ?? key;
    }

    private static ExtensionFolderObject CreatePackageExtensionFolder(string id, string extractedFolderPath)
    {
        var zipFilePath = Path.Combine(Path.GetTempPath(), $"{id}_{Guid.NewGuid():N}.zip");
        ExtensionPackageHelper.CreateZipArchive(extractedFolderPath, zipFilePath);
        ExtensionPackageHelper.DeleteFolder(extractedFolderPath);

        using var stream = File.OpenRead(zipFilePath);
        return new ExtensionFolderObject(id, null, false)
        {
            TemporaryFileName = zipFilePath,
            Sha256Hash = Convert.ToHexString(SHA256.HashData(stream))
        };
    }

    private async void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        await this.TryRunAsync(async () =>
        {
            var checkedTags = ExtensionsPanel.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => c.Tag).ToList();

            var storeExtensions = checkedTags.OfType<ExtensionItemViewModel>().ToList();
            foreach (var extension in storeExtensions)
            {
                extension.TemporaryFileName = await DownloadAsync(extension);
            }

            SelectedExtensionID = storeExtensions.Count > 0 ? string.Join(";", storeExtensions.Select(x => x.ID)) : null;
            SelectedExtensionFolder = checkedTags.OfType<ExtensionFolderObject>().FirstOrDefault();
            DialogResult = true;
        });
    }

    private static async Task<string> DownloadAsync(ExtensionItemViewModel extension)
    {
        var filePath = Path.Combine(Path.GetTempPath(), $"{extension.ID}_{Guid.NewGuid():N}.zip");
        using var client = new HttpClient();
        var bytes = await client.GetByteArrayAsync(extension.DownloadUrl);
        await File.WriteAllBytesAsync(filePath, bytes);
        return filePath;
    }
}
