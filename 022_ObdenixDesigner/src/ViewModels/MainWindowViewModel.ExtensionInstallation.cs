/*
 * Works out which missing extensions can be installed for a package being loaded, asks the user
 * once, and then installs the ones the user accepts. Each missing ID is first matched against the
 * downloaded store catalog. If there is no match, the ID is looked for in the package zip, where
 * copies built for a framework that cannot be loaded are dropped and reported. Store entries are
 * installed through the download helper and package entries from their extracted folder. An ID
 * counts as installed only once the extension manager lists it as loaded, and extracted folders
 * are deleted after the prompt whether or not installation runs.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Obdenix.ExtensionKit.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data.Common;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Obdenix.Designer.Core;


namespace Obdenix.Designer.ViewModels
{
    partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Tries to install the extensions from the extension store.
        /// </summary>
        /// <param name="missingExtensionIDs">The extensions to install.</param>
        /// <param name="packageZipFilePath">Zip file of the package, including extensions without a store ID.</param>
        /// <returns>A collection of the extension IDs that are installed.</returns>
        private async Task<HashSet<string>> VerifyPackageExtensions(List<string> missingExtensionIDs, string packageZipFilePath)
        {
            // Compared case-insensitively, the same way catalog IDs are matched below.
            HashSet<string> installedExtensionIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var catalogItems = await TryDownloadExtensionListAsync();
            List<InstallableExtension> extensionsToInstall = new List<InstallableExtension>();
            // Package extensions whose assembly targets a framework that cannot be loaded; they
            // are collected here and reported together as one warning after the loop.
            List<string> updatableExtensionIDs = new List<string>();
            foreach (var id in missingExtensionIDs)
            {
                // Only catalog entries with both an ID and a download URL qualify, and the first
                // case-insensitive ID match wins, so a store copy takes precedence over a copy of
                // the same extension inside the package.
                var catalogItem = catalogItems.FirstOrDefault(e => e.Id.IsNotNullOrWhiteSpace() && e.DownloadUrl.IsNotNullOrWhiteSpace() && e.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
                if (catalogItem != null)
                {
                    extensionsToInstall.Add(new InstallableExtension()
                    {
                        ID = catalogItem.Id,
                        DisplayName = catalogItem.Name.IsNotNullOrWhiteSpace() ? catalogItem.Name : catalogItem.Id,
                        DownloadUrl = catalogItem.DownloadUrl,
                    });
                    continue;
                }
                // Not available as store extension, check if part of the package zip
                (var catalogEntry, var extractedExtensionPath) = ExtensionPackageHelper.TryExtractExtensionFromPackage(packageZipFilePath, id);
                // A null entry means the zip does not hold this extension either, so the ID is
                // silently left out of both the prompt and the result.
                if (catalogEntry != null)
                {
                    // The extracted folder is removed here because this extension never reaches
                    // extensionsToInstall and so is not cleaned up by the finally block.
                    if (ExtensionPackageHelper.IsExtensionAssemblyIncompatible(ExtensionPackageHelper.GetExtensionAssemblyPath(extractedExtensionPath, catalogEntry), out var targetFramework))
                    {
                        LogHelper.Error($"The extension '{id}' in the package targets '{targetFramework}' and cannot be loaded.");
                        updatableExtensionIDs.Add(id);
                        ExtensionPackageHelper.DeleteFolder(extractedExtensionPath);
                        continue;
                    }
                    // Package extensions use their ID as the display name and carry the extracted
                    // folder and catalog entry; a non-null entry later selects the folder-based
                    // install path.
                    extensionsToInstall.Add(new InstallableExtension()
                    {
                        ID = id,
                        DisplayName = id,
                        PackageFolderPath = extractedExtensionPath,
                        PackageCatalogEntry = catalogEntry,
                    });
                }
            }
            if (updatableExtensionIDs.Count > 0)
            {
                // Example: IDs A and B become the lines " - A" and " - B" joined by a newline into
                // the warning text.
                LoadingSummary.Current?.AddWarning(ResourcesHelper.GetValue("ManageExtensionDialog_OldVersionExtensions_0_", string.Join("\n", updatableExtensionIDs.Select(id => $" - {id}"))));
            }

            if (extensionsToInstall.Count == 0)
            {
                return installedExtensionIDs;
            }

            var extensionsToInstallNames = extensionsToInstall.Select(e => e.DisplayName).ToArray();
            // The package-specific prompt is used as soon as at least one candidate comes from the
            // package zip.
            var askForExtensionInstall = extensionsToInstall.Any(e => e.PackageCatalogEntry != null) ? "MainWindowViewModel_VerifyPackageExtensions_InstallMissingExtensionsFromPackage_Prompt_0_" : "MainWindowViewModel_VerifyPackageExtensions_InstallMissingExtensions_Prompt_0_";
            var promptText = ResourcesHelper.GetValue(askForExtensionInstall, $"- {string.Join("\n- ", extensionsToInstallNames)}");
            var shouldInstall = false;
            // Invoke runs the message box on the main window's dispatcher thread and waits for the
            // user's answer before continuing.
            MainWindow.Current.Dispatcher.Invoke(() => { shouldInstall = System.Windows.MessageBox.Show(MainWindow.Current, promptText, ResourcesHelper.GetValue("MainWindowViewModel_DialogTitle_MissingExtension_0_"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes; });
            // Everything after the prompt sits in the try so that the finally block removes
            // extracted folders even when the user declines or an install throws.
            try
            {
                if (!shouldInstall)
                {
                    return installedExtensionIDs;
                }
                foreach (var extension in extensionsToInstall)
                {
                    // Each extension is tried separately, so one failure only adds a warning and
                    // the loop moves on to the next.
                    try
                    {
                        var success = extension.PackageCatalogEntry != null
                            ? await ExtensionPackageHelper.InstallExtensionFromFolderAsync(extension.PackageFolderPath, extension.PackageCatalogEntry, MainWindow.Current.ExtensionManager)
                            : await GitHubExtensionHelper.UpgradeExtensionAsync(
                                extension.ID,
                                extension.DownloadUrl,
                                CancellationToken.None,
                                MainWindow.Current.ExtensionManager);
                        // A reported success is not enough: the ID must also appear among the
                        // extension manager's loaded extensions, otherwise a failure warning is
                        // added.
                        if (success && (MainWindow.Current.ExtensionManager.LoadedExtensions?.Any(e => e.Definition.ID.EqualsWithIgnoreCase(extension.ID)) is true))
                        {
                            installedExtensionIDs.Add(extension.ID);
                        }
                        else
                        {
                            LoadingSummary.Current?.AddWarning(ResourcesHelper.GetValue("MainWindowViewModel_VerifyPackageExtensions_ExtensionFailedToInstall_0_", extension.DisplayName));
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(e);
                        LoadingSummary.Current?.AddWarning(ResourcesHelper.GetValue("MainWindowViewModel_VerifyPackageExtensions_ExtensionFailedToInstall_0_", extension.DisplayName));
                    }
                }
                return installedExtensionIDs;
            }
            finally
            {
                foreach (var extension in extensionsToInstall)
                {
                    ExtensionPackageHelper.DeleteFolder(extension.PackageFolderPath);
                }
            }
        }
    }
}
