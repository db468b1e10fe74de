/*
 * Loads a designer package from a zip archive, and can also prepare an already saved package
 * without reading it back from disk. The async path runs in stages: extract, read the manifest,
 * check the version, load connections, load extensions, then decrypt and preview the content. Each
 * stage can stop the load by returning false. Both the version gate and the decryption depend on
 * the manifest loaded first. The silent path copies script files into the package resources
 * folder, drops uncached resources that have no file, and then creates the package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ExitPoints;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Localization;
using Task = System.Threading.Tasks.Task;
using Obdenix.Designer.UI;
using Obdenix.Designer.UI.Dialogs;

namespace Obdenix.Designer.ViewModels;

internal partial class MainWindowViewModel : ViewModelBase
{
    public async System.Threading.Tasks.Task<bool> LoadPackageMainAsync(string packageZipFilePath, string id, bool isLoadedWithSplashScreen, bool testPackage, string obdenixHubPath)
    {
        if (!File.Exists(packageZipFilePath))
        {
            return false;
        }

        if (!ExtractPackage(packageZipFilePath, out var manifestFilePath, out var packageFilePath))
        {
            return false;
        }

        ManifestInfo manifest = null;

        // File reading runs on the thread pool. ConfigureAwait(true) resumes on the caller's
        // context, so the later notification window is shown from there. An exit point may rewrite
        // the raw text before it is parsed.
        await Task.Run(async () =>
        {
            using var fs = File.Open(manifestFilePath, FileMode.Open, FileAccess.Read);
            using var sr = new StreamReader(fs);
            var manifestJson = await sr.ReadToEndAsync().ConfigureAwait(false);
            sr.Close();
            manifestJson = PackageLoadingExitPoints.BeforeDeserializingManifest(manifestJson);
            manifest = ManifestInfo.FromXml(manifestJson);

            PackageThemeService.SetManifest(manifest, false);
        }).ConfigureAwait(true);

        // If the package needs a newer designer than the one installed, loading stops. For
        // example, a local 2.1 against a package version 2.3 gives 2.1 < 2.3, so a notification is
        // shown and the method returns false.
        ProductVersion currentProductVersion = UpdateChecker.GetLatestLocalProductVersion();
        ProductVersion packageProductVersion = new(manifest.DesignerVersion);

        if (currentProductVersion < packageProductVersion)
        {
            UpdateNotificationViewModel vm = new(
                Locate.Lang("update.requiredTitle"),
                Locate.Lang("update.requiredMessage"),
                $"{Locate.Lang("update.details")}: http://updates.vendor.example/designer/details/bbs/{packageProductVersion}",
                $"Version: {currentProductVersion} ({packageProductVersion} {Locate.Lang("update.required")})");

            MainWindow.Current.OutputUpdateNotification(vm);

            return false;
        }

        // Connection settings are looked for next to the extracted manifest. If the file is
        // missing, connectionsJson stays null and is passed on as null.
        var connectionsFilePath = Path.Combine(Path.GetDirectoryName(manifestFilePath), "ConnectionSettings.json");
        string connectionsJson = null;

        await Task.Run(async () =>
        {
            if (File.Exists(connectionsFilePath))
            {
                using FileStream fs =
                    File.Open(connectionsFilePath, FileMode.Open, FileAccess.Read);
                using StreamReader sr = new(fs);
                var readJson = await sr.ReadToEndAsync().ConfigureAwait(false);
                connectionsJson = readJson;
            }
        }).ConfigureAwait(true);

        // A failure here is only logged, so the package still loads without its connections.
        try
        {
            LoadConnections(connectionsJson);
        }
        catch (Exception exc)
        {
            Log.Error("Loading connections failed", exc);
        }

        // Extensions are loaded before the package content is parsed.
        await LoadExtensionsAsync(manifest, null).ConfigureAwait(true);

        string json = null;

        await Task.Run(async () =>
        {
            string decryptedJson = null;
            // If decryption or validation with the manifest key fails, the file is read as plain
            // text. This lets both encrypted and unencrypted packages load.
            if (!CryptoHelper.DecryptAndValidateFromFile(packageFilePath, manifest.Key, out decryptedJson))
            {
                using FileStream fs =
                    File.Open(packageFilePath, FileMode.Open, FileAccess.Read);
                using StreamReader sr = new(fs);
                var readJson = await sr.ReadToEndAsync().ConfigureAwait(false);
                json = readJson;
            }
            else
            {
                json = decryptedJson;
            }
        }).ConfigureAwait(true);

        // Content that is empty or only whitespace ends the load with false.
        if (string.IsNullOrWhiteSpace(json))
            return false;

        var isLoaded = PackagePreviewService.PreviewPackage(json, id, isLoadedWithSplashScreen, testPackage, obdenixHubPath);

        // Media is checked only after a successful preview.
        if (isLoaded)
        {
            await CheckMediaLoaded();
        }

        return isLoaded;
    }

    /// <summary>
    /// Works on the package's saved folder instead of an archive, and returns true on every path
    /// that completes.
    /// </summary>
    public bool LoadPackageSilent(PackageInfo package, string id)
    {
        var packagePath = Path.Combine(package.SavedAtFolder, ResourceMacroService.ObdenixPackageFolderName);
        var tempPackageResourcesFolderPath = Path.Combine(packagePath, ResourceMacroService.PackageResourcesFolderName);
        // The resources folder is created on demand so the script copies below have a target.
        if (!Directory.Exists(tempPackageResourcesFolderPath))
        {
            Directory.CreateDirectory(tempPackageResourcesFolderPath);
        }

        var file = AppDomain.CurrentDomain.BaseDirectory + "\\Scripting\\Functions\\_5468696c6fpbfunctions.lua";

        // The base script is copied whenever it exists, overwriting any earlier copy.
        if (File.Exists(file))
        {
            File.Copy(file, tempPackageResourcesFolderPath + "\\_5468696c6fpbfunctions.lua", true);
        }

        // Only server packages get the second script. For any other type, a stale copy is deleted,
        // and a failed delete is ignored.
        if (package.Type == PackageType.Server)
        {
            file = AppDomain.CurrentDomain.BaseDirectory + "\\Scripting\\Functions\\_5468696c6rpbfunctions.lua";
            if (File.Exists(file))
            {
                File.Copy(file, tempPackageResourcesFolderPath + "\\_5468696c6rpbfunctions.lua", true);
            }
        }
        else
        {
            // lua file can not be in package since the one for the dotnet application will be overwritten and can't be accessed by the apps
            var luaFile = tempPackageResourcesFolderPath + "\\_5468696c6rpbfunctions.lua";
            if (File.Exists(luaFile)) { try { File.Delete(luaFile); } catch { } }
        }

        List<ResourceInfo> resourcesToRemove = new();

        // Only resources not marked as cached are checked against the folder. Cached ones are kept
        // even when their file is missing.
        foreach (ResourceInfo resource in package.Resources.Where(r => r.Cached == false))
        {
            var filePath = Path.Combine(tempPackageResourcesFolderPath, resource.Path);
            if (!File.Exists(filePath))
            {
                // Matches are collected first and removed after the loop, so the list is not
                // changed while it is being enumerated.
                resourcesToRemove.Add(resource);
            }
        }

        package.Resources.RemoveAll(r => resourcesToRemove.Contains(r));

        // Package creation happens only after the resource list holds entries whose files exist.
        PackageService.CreateNewPackageInternal(package, id, false);
        return true;
    }
}
