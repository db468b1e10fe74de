/*
 * Keeps the on-disk working folder behind an open design package and builds the package's script
 * tree. Working folders are GUID-named directories under a local temp root: they are created empty
 * or with a resource folder tree, recreated if deleted, purged after a day without writes, and
 * filled from or packed into zip archives. Saving runs through CreateZipArchiveFromTempFolder,
 * which first rebuilds the packaged extensions and their catalog, then writes the manifest,
 * package XML and JSON, edge certificates, script functions and connections into the folder before
 * zipping it. The two script-tree builders share one per-script dispatch, restore saved folder
 * expansion state from the package's explorer info, and then seed the nested folders that state
 * remembers.
 */
using License = Obdenix.Runtime.License;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Obdenix.Designer.ExitPoints;
using System.Security.Cryptography.X509Certificates;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.Localization;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Holds no state of its own. Apart from its constants, it reads the main window for the
    /// current working folder, the extension manager and the certificate password, so those members
    /// need a main window to exist.
    /// </summary>
    internal static class PackageHelper
    {
        /// <summary>
        /// XML namespace for every element of the extension catalog. CreateExtensionsIfNeeded
        /// builds the root and list elements with it, and TryKeepPackagedExtension uses it for the
        /// rows it adds, so the rows must share it to land in the same namespace.
        /// </summary>
        private const string ExtensionsXmlNamespace = "http://schemas.obdenix.com/pbmx/2020/extensions";

        /// <summary>
        /// Disambiguated display name for a control: the control's own name if set, otherwise the
        /// display name. When the control is grouped the root group's name is appended
        /// after a colon (e.g. "Image:Animation1").
        /// </summary>
        internal static string GetControlDisplayNameWithContext(ScreenInfo screen, ControlInfo control)
        {
            // A null control gives an empty base name. A control with a non-empty Name uses that
            // name, and only an unnamed control falls back to GetDisplayName.
            string baseName = !string.IsNullOrEmpty(control?.Name)
                ? control.Name
                : control?.GetDisplayName(true, false, true) ?? string.Empty;

            // The group suffix needs a group number above zero and a screen to look the group up
            // in. If the root found has no name, the base name is returned alone, for example
            // "Image" rather than "Image:".
            if (control != null && control.GroupNumber > 0 && screen != null)
            {
                var root = screen.Groups.GetRoot(control.GroupNumber);
                if (root != null && !string.IsNullOrEmpty(root.Name))
                {
                    return baseName + ":" + root.Name;
                }
            }

            return baseName;
        }

        /// <summary>The file extension of a design package (a visualization project).</summary>
        public const string PackageExtension = "pbmx";

        /// <summary>The folder below <see cref="TempFolderPath"/> for packages of earlier sessions; it is cleared at start.</summary>
        public const string OldPackagesFolderName = "OldPackages";

        /// <summary>
        /// Root for all working folders and for the archives that saving produces. Working folders
        /// are subdirectories of it, while archives are written as files directly inside it.
        /// </summary>
        internal static string TempFolderPath => Path.Combine(Constants.AppDataLocalObdenixPath, "Temp");

        /// <summary>
        /// The application-scoped folder where the designer stores autosave copies of the package.
        /// </summary>
        public static string AutoSaveFolderPath
        {
            get { return Path.Combine(Constants.AppDataLocalObdenixPath, "ObdenixAutoSaves"); }
        }

        /// <summary>
        /// The previous (legacy) autosave location under the system temp folder.
        /// </summary>
        public static string LegacyAutoSaveFolderPath
        {
            get { return Path.Combine(Path.GetTempPath(), "ObdenixAutoSaves"); }
        }

        /// <summary>
        /// How long a working folder must sit untouched before it is considered abandoned and safe to delete.
        /// </summary>
        private static readonly TimeSpan OrphanedTempFolderGracePeriod = TimeSpan.FromHours(24);

        /// <summary>
        /// Returns a new, unique working folder path under the application's temp folder.
        /// </summary>
        public static string CreateTempFolderPath()
        {
            // Only builds the path and creates nothing on disk. The new GUID name keeps two
            // working folders apart even when created in the same session.
            return Path.Combine(TempFolderPath, Guid.NewGuid().ToString());
        }

        public static string CreateTempFolder()
        {
            // Directory.CreateDirectory also creates the Temp root when it is missing, and the
            // full path it reports is returned.
            return Directory.CreateDirectory(CreateTempFolderPath()).FullName;
        }

        public static string CreateTempFolder(PackageInfo package)
        {
            // Same as the three-argument overload with no path provider and no handler. It makes a
            // fresh GUID folder with the Resources tree and leaves every resource path unchanged.
            return CreateTempFolder(package, null, null);
        }

        /// <summary>
        /// Deletes working folders under the temp root that have not been written to within
        /// <see cref="OrphanedTempFolderGracePeriod"/>. Best-effort: folders that cannot be deleted are kept.
        /// </summary>
        public static void PurgeOrphanedTempFolders()
        {
            // The outer handler catches failures while enumerating the root and logs them.
            // Housekeeping therefore never throws to its caller.
            try
            {
                if (!Directory.Exists(TempFolderPath))
                {
                    return;
                }

                // Example: with the 24-hour grace period, a folder last written 30 hours ago falls
                // before the cutoff and is deleted, while one written 2 hours ago is kept.
                var cutoffUtc = DateTime.UtcNow - OrphanedTempFolderGracePeriod;
                int deleted = 0, kept = 0;

                foreach (var folder in Directory.GetDirectories(TempFolderPath))
                {
                    try
                    {
                        // The comparison is strictly later than the cutoff, so a folder written
                        // exactly at the cutoff is deleted. Only the directory's own timestamp is
                        // read here.
                        if (Directory.GetLastWriteTimeUtc(folder) > cutoffUtc)
                        {
                            kept++;
                            continue;
                        }

                        // The delete is recursive. A folder that throws, for example because a
                        // file in it is held open, lands in the catch below and counts as kept.
                        Directory.Delete(folder, true);
                        deleted++;
                    }
                    catch (Exception) // ENTIRELY best-effort: never let housekeeping turn into a crash.
                    {
                        kept++;
                    }
                }

                // The log is written only when something was actually removed. Runs that keep
                // everything stay silent.
                if (deleted > 0)
                {
                    LogHelper.Warning($"Purged {deleted} orphaned working folder(s) from '{TempFolderPath}' ({kept} kept as in use or too recent).");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        public static void ClearTempFolder()
        {
            try
            {
                // The folder path comes from the main window's view model, not from a parameter.
                // Only the working folder of the current session is cleared.
                if (Directory.Exists(MainWindow.Current.ViewModel.TempPackageFolderPath))
                {
                    new DirectoryInfo(MainWindow.Current.ViewModel.TempPackageFolderPath).Delete(true);
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user in a message box rather than thrown, so a locked
                // file leaves the folder in place without stopping the caller.
                MessageBoxHelper.ShowError(MainWindow.Current, ex);
            }
        }

        /// <summary>
        /// Creates the working folder with a Resources subfolder and mirrors each resource's
        /// directory part beneath it. Example: resource path "/img/icons/a.png" trims to
        /// "img/icons/a.png" and splits into three items, and only the first two become folders,
        /// giving Resources/img/icons. A null or slash-only path splits into one empty item, so the
        /// loop makes no folders.
        /// </summary>
        public static string CreateTempFolder(PackageInfo package, Func<string> retrieveTempFolderPathAction, Func<string, string, string> perResourceHandler)
        {
            // A provider that returns null falls back to a new GUID path, the same as passing no
            // provider.
            var tempPackageFolderPath = retrieveTempFolderPathAction?.Invoke() ?? CreateTempFolderPath();
            // Both calls succeed when the folders already exist, so a supplied path that is
            // already populated is reused, not rejected.
            DirectoryInfo resourcesFolder = Directory.CreateDirectory(tempPackageFolderPath).CreateSubdirectory("Resources");

            foreach (var resource in package.Resources)
            {
                var pathItems = (resource.Path?.Trim('/') ?? String.Empty).Split('/');
                DirectoryInfo resourceFolder = resourcesFolder;
                // skip last item because it's a file
                for (var i = 0; i < pathItems.Length - 1; i++)
                {
                    resourceFolder = resourceFolder.CreateSubdirectory(pathItems[i]);
                }

                if (perResourceHandler != null)
                {
                    // The handler runs after the nested folders exist, so it can write into them.
                    // It receives the Resources root, not the nested folder, together with the old
                    // path, and its return value overwrites the resource's Path in the package.
                    resource.Path = perResourceHandler(resourcesFolder.FullName, resource.Path);
                }
            }

            // The method returns the working folder root, not the Resources folder.
            return tempPackageFolderPath;
        }

        /// <summary>
        /// Recreates a working folder that has been deleted externally while still in use. If a source package file
        /// exists, it is re-extracted into the folder; otherwise an empty folder structure is recreated.
        /// A no-op when the folder is already present or unset.
        /// </summary>
        public static void EnsureTempPackageFolderExists(string tempPackageFolderPath, string sourcePackageFilePathToRecoverFrom)
        {
            // Nothing happens when no path is known or the folder is still on disk. The method can
            // therefore be called before any folder access.
            if (string.IsNullOrEmpty(tempPackageFolderPath) || Directory.Exists(tempPackageFolderPath))
            {
                return;
            }

            if (!string.IsNullOrEmpty(sourcePackageFilePathToRecoverFrom) && File.Exists(sourcePackageFilePathToRecoverFrom))
            {
                // ExtractToDirectory creates the missing folder itself. The restored content is
                // the state of that package file, so edits made in the working folder since it was
                // written are not restored.
                ZipFile.ExtractToDirectory(sourcePackageFilePathToRecoverFrom, tempPackageFolderPath);
                LogHelper.Warning($"Working temp folder '{tempPackageFolderPath}' was missing (deleted externally) and has been re-extracted from '{sourcePackageFilePathToRecoverFrom}'.");
            }
            else
            {
                // Rebuilds the minimal layout that CreateTempFolder produces: the root plus
                // Resources. Later writes into Resources, such as the script function file, then
                // find their folder.
                Directory.CreateDirectory(tempPackageFolderPath);
                Directory.CreateDirectory(Path.Combine(tempPackageFolderPath, "Resources"));
                LogHelper.Warning($"Working temp folder '{tempPackageFolderPath}' was missing (deleted externally) and has been recreated empty; no on-disk source was available to recover resources from.");
            }
        }

        /// <summary>
        /// Four outcomes are possible. A package that validates gives an empty collection. An
        /// invalid one with ignoreWarnings false returns the full result. With ignoreWarnings true,
        /// a result with zero errors is replaced by an empty collection, so warnings are dropped,
        /// while any error returns the whole result, warnings included. An empty return therefore
        /// means the package passes.
        /// </summary>
        public static ValidationResultCollection ValidatePackage(PackageInfo package, bool ignoreWarnings = false)
        {
            if (!package.Validate(out ValidationResultCollection result))
            {
                if (!ignoreWarnings || result.Errors.Count != 0)
                {
                    return result;
                }
            }

            return new ValidationResultCollection();
        }

        /// <summary>
        /// Rebuilds the extensions folder and its Extensions.xml catalog from the extension IDs
        /// that custom lists reference. Installed extensions are copied in fresh and checked
        /// against each list's version. Missing ones fall back to the copy the opened package
        /// ships. Unreferenced folders are then pruned and the catalog saved. The first failing ID
        /// logs and rethrows, so the catalog file is not rewritten, although folders already copied
        /// stay copied.
        /// </summary>
        public static void CreateExtensionsIfNeeded(PackageInfo package, string tempPackageFolderPath)
        {
            // The elements are materialised once because the array is enumerated again for every
            // ID in the version check below.
            var allCustomListElements = package.Data.Elements.OfType<CustomListElementInfo>().ToArray();
            var allUsedExtensionIDs = new List<string>();
            foreach (var element in allCustomListElements)
            {
                // Blank IDs are skipped, and duplicates are removed with ordinal, case-sensitive
                // list matching. Example: "Chart", "Chart" and "chart" give two IDs. Folder
                // pruning later compares names ignoring case.
                if (element.ExtensionID.IsNotNullOrWhiteSpace() && !allUsedExtensionIDs.Contains(element.ExtensionID))
                {
                    allUsedExtensionIDs.Add(element.ExtensionID);
                }
            }

            // No extension-backed custom lists: remove the packaged extensions.
            if (allUsedExtensionIDs.Count == 0)
            {
                // With no references left, any previously packaged extensions are removed and no
                // catalog is written.
                FolderHelper.CleanExtensionsPackageFolderPath(tempPackageFolderPath);
                return;
            }

            // The catalog file sits inside the extensions folder of the working folder, so it is
            // packed into the full archive with the rest of the folder.
            var extensionsPackageFolderPath = FolderHelper.GetExtensionsPackageFolderPath(tempPackageFolderPath);
            var extensionsConfigXmlFilePath = Path.Combine(extensionsPackageFolderPath, "Extensions.xml");

            // Extensions the opened package ships with are the fallback when a referenced extension is not
            // installed on this machine.
            var packagedExtensionEntries = ReadPackagedExtensionEntries(extensionsConfigXmlFilePath);

            // The folder is created only after the old catalog has been read. A catalog that was
            // missing has already given an empty entry list, not an error.
            if (!Directory.Exists(extensionsPackageFolderPath))
            {
                Directory.CreateDirectory(extensionsPackageFolderPath);
            }
            // The catalog is built from scratch on every save. Old rows survive only when
            // TryKeepPackagedExtension copies them across for an extension that is not installed.
            var extensionConfigXml = new XElement(XName.Get("ExtensionCatalog", ExtensionsXmlNamespace));
            var extendionsXml = new XElement(XName.Get("Extensions", ExtensionsXmlNamespace));
            extensionConfigXml.Add(extendionsXml);

            var extensionsfolderPath = FolderHelper.GetExtensionsFolderPath();
            // The installed extensions are looked up through the main window's extension manager.
            var extensionManager = MainWindow.Current.ExtensionManager;
            // Collects the folder names to keep. Installed copies add the catalog entry ID, and
            // packaged fallbacks add the ID as the custom list spells it. Pruning ignores case, so
            // a difference in case between the two still keeps the folder.
            var referencedExtensionFolderNames = new List<string>();
            foreach (var customListExtensionID in allUsedExtensionIDs)
            {
                try
                {
                    // A null result is treated as "not installed here" and sends the ID to the
                    // packaged fallback.
                    var extension = extensionManager.GetExtension(customListExtensionID);
                    ExtensionDefinition extensionDefinition;

                    if (extension is null)
                    {
                        // Installed lookup came up empty: fall back to the extension the opened package ships.
                        if (!TryKeepPackagedExtension(customListExtensionID, packagedExtensionEntries, extensionsPackageFolderPath, extendionsXml))
                        {
                            // Neither an installed extension nor a usable shipped copy exists. The
                            // exception is logged and rethrown by the catch below, which aborts
                            // the save.
                            throw new MessageException(ResourcesHelper.GetValue("PackageHelper_UnableToRetrieveExtensionWithId_0_", new[] { customListExtensionID }));
                        }
                        else
                        {
                            // The shipped folder is kept as it is. There is no installed
                            // definition, so the version check and the copy are both skipped for
                            // this ID.
                            referencedExtensionFolderNames.Add(customListExtensionID);
                            continue;
                        }
                    }

                    // An installed extension without a definition cannot be version-checked, so
                    // saving stops with its own message.
                    extensionDefinition = extension.Definition ?? throw new MessageException(ResourcesHelper.GetValue("PackageHelper_UnableToRetrieveDefinitionForExtensionWithId_0_", new[] { customListExtensionID }));

                    // Check whether lists being exported match the extension version
                    foreach (var listsWithExtensionID in allCustomListElements.Where(c => c.ExtensionID == customListExtensionID))
                    {
                        // Every list that uses this ID is checked against the installed
                        // definition, and the out values fill the message. When the extension
                        // version differs from the catalog version, the message names all three
                        // versions. Otherwise a shorter message without the extension version is
                        // used.
                        if (!ExtensionPackageHelper.CanUseCustomListWithExtension(listsWithExtensionID, extensionDefinition, out Version listVersion, out Version extensionVersion, out Version catalogVersion))
                        {
                            if (extensionVersion != catalogVersion)
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_TheCustomListCannotBeSaved_TheListWasCreatedByVersion_1_The",
                                    listsWithExtensionID.Name,
                                    customListExtensionID,
                                    listVersion,
                                    extensionVersion,
                                    catalogVersion));
                            }
                            else
                            {
                                throw new MessageException(ResourcesHelper.GetValue("_General_TheCustomListCannotBeSaved_TheListWasCreatedByVersion_1_The2",
                                    listsWithExtensionID.Name,
                                    customListExtensionID,
                                    listVersion,
                                    catalogVersion));
                            }
                        }
                    }

                    // Example: an entry Path of "...\Chart\Chart.dll" gives the source folder
                    // "...\Chart". That folder is copied to "<extensions>\<ID>", and the catalog
                    // Path becomes ID + "\Chart.dll" once the source folder prefix is replaced
                    // away.
                    var extensionEntry = extension.CatalogEntry;
                    var extensionPackageFolderName = Path.GetDirectoryName(extensionEntry.Path);
                    var extensionFolderPath = Path.Combine(extensionsPackageFolderPath, extensionEntry.ID);

                    // An earlier copy is deleted first, so files no longer present in the
                    // installed extension do not linger in the package.
                    if (Directory.Exists(extensionFolderPath))
                    {
                        Directory.Delete(extensionFolderPath, true);
                    }
                    FolderHelper.CopyFolder(extensionPackageFolderName, extensionFolderPath);
                    referencedExtensionFolderNames.Add(extensionEntry.ID);

                    var extensionXml = new XElement(XName.Get("Extension", ExtensionsXmlNamespace),
                        new XAttribute("ID", extensionEntry.ID),
                        new XAttribute("Path", extensionEntry.ID + extensionEntry.Path.Replace(extensionPackageFolderName, String.Empty)),
                        new XAttribute("Class", extensionEntry.Class));
                    extendionsXml.Add(extensionXml);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                    // The bare throw keeps the original stack trace. The remaining IDs are not
                    // processed, and the catalog below is never saved.
                    throw;
                }
            }

            // Pruning runs after the loop so that both installed copies and packaged fallbacks are
            // already in the keep list.
            RemoveUnusedPackagedExtensionFolders(extensionsPackageFolderPath, referencedExtensionFolderNames);

            // Save overwrites the catalog that was read at the start. The packaged entries had to
            // be read before this point.
            extensionConfigXml.Save(extensionsConfigXmlFilePath);
        }

        /// <summary>
        /// Returns the entries of the catalog the opened package shipped with. A missing file or
        /// one that cannot be read gives an empty list, and the error is logged rather than thrown,
        /// so such a catalog only turns off the fallback.
        /// </summary>
        private static IList<ExtensionCatalogEntry> ReadPackagedExtensionEntries(string configXmlFilePath)
        {
            try
            {
                if (!File.Exists(configXmlFilePath))
                {
                    return new List<ExtensionCatalogEntry>();
                }

                var catalog = new ExtensionCatalog(configXmlFilePath);
                // A null read result is treated like an empty catalog.
                return (catalog.ReadExtensionsFromFile() ?? Array.Empty<ExtensionCatalogEntry>()).ToList();
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Unable to read the extension catalog of the opened package ('{configXmlFilePath}').", ex);
                return new List<ExtensionCatalogEntry>();
            }
        }

        /// <summary>
        /// Keeps an extension referenced by a custom list when it is NOT installed on this machine but the opened
        /// package ships it: re-registers the extension's catalog row in the working catalog instead of
        /// failing the save.
        /// </summary>
        /// <returns>True when packaged files were found and registered; false when nothing shipped the extension either.</returns>
        private static bool TryKeepPackagedExtension(string extensionID, IList<ExtensionCatalogEntry> packagedEntries, string extensionsPackageFolderPath, XElement listXml)
        {
            // The first entry whose ID matches ignoring case wins. Entries with a blank ID are
            // skipped.
            var packagedEntry = packagedEntries.FirstOrDefault(e => e.ID.IsNotNullOrWhiteSpace() && e.ID.Equals(extensionID, StringComparison.OrdinalIgnoreCase));
            // Path and Class are both written as attributes below, so an entry lacking either
            // cannot be used.
            if (packagedEntry is null || packagedEntry.Path.IsNullOrWhiteSpace() || packagedEntry.Class.IsNullOrWhiteSpace())
            {
                return false;
            }

            var packagedExtensionFolderPath = Path.Combine(extensionsPackageFolderPath, packagedEntry.ID);
            // The catalog row alone is not enough. The extension's folder, named after the entry
            // ID, must still exist in the working folder.
            if (!Directory.Exists(packagedExtensionFolderPath))
            {
                return false;
            }

            // The packaged folder is left untouched; only the catalog row is rebuilt from the shipped values.
            var extensionXml = new XElement(XName.Get("Extension", ExtensionsXmlNamespace),
                new XAttribute("ID", packagedEntry.ID),
                new XAttribute("Path", packagedEntry.Path),
                new XAttribute("Class", packagedEntry.Class));
            // Version is copied only when it is set. Rows written for installed extensions carry
            // no Version attribute.
            if (packagedEntry.Version.IsNotNullOrWhiteSpace())
            {
                extensionXml.SetAttributeValue("Version", packagedEntry.Version);
            }
            // listXml is the catalog's Extensions element, so the row joins those written for
            // installed extensions.
            listXml.Add(extensionXml);

            LogHelper.Warning($"Extension '{extensionID}' is not installed - keeping the files the opened package ships with.");
            return true;
        }

        /// <summary>
        /// Prunes an extension-packages folder down to the folders the current package still references.
        /// </summary>
        private static void RemoveUnusedPackagedExtensionFolders(string extensionsPackageFolderPath, IList<string> usedExtensionFolderNames)
        {
            try
            {
                // Only direct subfolders are checked, and loose files in the extensions folder are
                // left alone. An error while enumerating or deleting is logged and stops the rest
                // of the pruning.
                foreach (var folderPath in Directory.GetDirectories(extensionsPackageFolderPath))
                {
                    // Each folder's last path segment is compared with the keep list ignoring
                    // case.
                    if (!usedExtensionFolderNames.Contains(Path.GetFileName(folderPath), StringComparer.OrdinalIgnoreCase))
                    {
                        Directory.Delete(folderPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Unable to clean up unused extension folders in '{extensionsPackageFolderPath}'.", ex);
            }
        }

        /// <summary>
        /// Writes the package temp folder out as a .pbmx/.pbfx archive in the designer's temp folder and returns its path.
        /// </summary>
        /// <param name="chatSlim">When true, produce a slim archive containing only Obdenix.json, Connections.pbcx
        /// and Resources\ScriptFunctionCollection.json. When false, the full folder is archived.</param>
        public static string CreateZipArchiveFromTempFolder(PackageInfo package, string tempPackageFolderPath, bool uploading = false, bool autoSaving = false, bool chatSlim = false)
        {
            // The package is registered in a context scope that is disposed when the method
            // returns, so it is set for all the work below.
            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set(package);
                // Extensions are rebuilt first. A failure there throws before any package file in
                // the folder is written.
                CreateExtensionsIfNeeded(package, tempPackageFolderPath);

                // All returns true for a package with no data elements. The license key is then
                // the manifest ID followed by ":1", or by ":2" when any element lacks the
                // professional license, and the result is encrypted. Example: ID "P7" with one
                // element lacking it gives "P7:2" before encryption.
                var allAdvertisementDataElementsAreProfessionalLicence = package.Data.Elements.All(d => d.Licenses.Contains(License.Professional));
                package.Manifest.LicenseKey = CryptoBase.EncryptText(package.Manifest.ID + ":" + (allAdvertisementDataElementsAreProfessionalLicence ? 1 : 2));

                // The key is set before serialization so it is part of the manifest. The manifest
                // passes through the before exit point, then ToXml, then the after exit point, and
                // that final text is written.
                var filePackageManifestContent = PackageSavingExitPoints.AfterSerializingManifest(PackageSavingExitPoints.BeforeSerializingManifest(package.Manifest).ToXml());
                using (var fileExport = File.CreateText(Path.Combine(tempPackageFolderPath, "Manifest.xml")))
                {
                    fileExport.Write(filePackageManifestContent);
                }

                // Autosaves skip this exit point. Its returned package replaces the local
                // reference for everything below, including the type, scripts and connections.
                if (!autoSaving)
                {
                    package = PackageSavingExitPoints.BeforeSerializingPackage(package, tempPackageFolderPath);
                }

                // The XML and JSON forms are both produced from the same package, each passed
                // through its own after exit point.
                var filePackageContent = PackageSavingExitPoints.AfterSerializingPackage(package.ToXml());
                var fileJsonPackageContent = PackageSavingExitPoints.AfterSerializingPackageJson(package.ToJson());

                // we always clean the Obdenix.pbcert because if there is no obdenix edge anymore, the file would stay there forever
                X509CertificateHelper.ClearEdgeDataCertificateToTempPackageFolder(tempPackageFolderPath);
                // Gives one lazy sequence per edge list element, holding the edge IDs of mappings
                // whose device has cloud connection enabled.
                var allEdgesWithCloudConnectionEnabled =
                    package.Data.Elements.Where(d => d is EdgeListElementInfo).Cast<EdgeListElementInfo>()
                        .Select(d => d.DevicesMapping.Where(m => m.Device?.CloudConnectionEnabled == true).Select(m => m.EdgeId));

                IEnumerable<string> allEdgeIDs = null;
                // Any checks the outer sequence only, so it is true as soon as an edge list
                // exists, even one with no enabled devices.
                if (allEdgesWithCloudConnectionEnabled.Any())
                {
                    // Merges the sequences, adding only the IDs not already collected. Example:
                    // [E1, E2] and [E2, E3] give E1, E2, E3. Duplicates inside a single list are
                    // not removed.
                    allEdgeIDs = allEdgesWithCloudConnectionEnabled.Aggregate((a, b) => a.Concat(b.Where(id => !a.Contains(id))));
                }
                // The merged sequence can still be empty when no device has cloud connection
                // enabled.
                if (allEdgeIDs != null && allEdgeIDs.Any())
                {
                    var allEdgeCertificates = AppdataHelper.LoadObdenixEdgeDataCertificates();
                    foreach (var edgeId in allEdgeIDs)
                    {
                        // Only edges with a stored certificate get one written. Edges without one
                        // are skipped without a message.
                        if (allEdgeCertificates.TryGetValue(edgeId, out X509Certificate2 edgeCertificate))
                        {
                            X509CertificateHelper.SaveEdgeDataCertificateToTempPackageFolder(edgeCertificate, edgeId, tempPackageFolderPath);
                        }
                    }
                }

                // With a manifest key and no upload, the package content is encrypted and signed
                // with that key. Uploads and keyless packages are written as plain text.
                if (!string.IsNullOrEmpty(package.Manifest?.Key) && !uploading)
                {
                    CryptoHelper.EncryptAndSignTextToFile(filePackageContent, Path.Combine(tempPackageFolderPath, "Obdenix.xml"), package.Manifest.Key);
                    CryptoHelper.EncryptAndSignTextToFile(fileJsonPackageContent, Path.Combine(tempPackageFolderPath, "Obdenix.json"), package.Manifest.Key);
                }
                else
                {
                    using (var fileExport = File.CreateText(Path.Combine(tempPackageFolderPath, "Obdenix.xml")))
                    {
                        fileExport.Write(filePackageContent);
                    }
                    using (var fileExport = File.CreateText(Path.Combine(tempPackageFolderPath, "Obdenix.json")))
                    {
                        fileExport.Write(fileJsonPackageContent);
                    }
                }

                // The script functions go into Resources, so that subfolder must already exist, as
                // CreateTempFolder and EnsureTempPackageFolderExists make it. File.CreateText does
                // not create missing folders.
                var functionCollection = package.FunctionScripts.ToJson();
                using (var fileExport = File.CreateText(Path.Combine(tempPackageFolderPath, "Resources", "ScriptFunctionCollection.json")))
                {
                    fileExport.Write(functionCollection);
                }

                string currentCertPw = null;
                // The view model is read through the main window's dispatcher. When no old
                // certificate password is set, the manifest key is used instead.
                MainWindow.Current.TryRunWithDispatcher(() =>
                {
                    currentCertPw = MainWindow.Current?.ViewModel?.OldCertificatePassword ?? package.Manifest?.Key;
                });

                if (!string.IsNullOrEmpty(currentCertPw) && uploading)
                {
                    X509CertificateHelper.UpdatePasswords(CryptoHelper.GetObfuscationKey(), currentCertPw, tempPackageFolderPath);
                }

                // The connections are cloned and serialized with an empty key when uploading, and
                // with the manifest key otherwise.
                var filePackageConnections = (package.Connections.Clone() as ConnectionManager.ConnectionInfoCollection).ToJson(uploading ? string.Empty : package.Manifest?.Key);
                using (var fileExport = File.CreateText(Path.Combine(tempPackageFolderPath, "Connections.pbcx")))
                {
                    fileExport.Write(filePackageConnections);
                }

                // The archive is written directly into the temp root, which may not exist yet.
                Directory.CreateDirectory(TempFolderPath);

                // The archive takes a new GUID name, with "pbmx" for UI packages and "pbfx" for
                // all others. It sits outside the working folder, so the full archive never picks
                // up its own file.
                var zipFilePath = Path.Combine(TempFolderPath, "{0}.{1}".ReplaceWith(Guid.NewGuid().ToString(), package.Type == PackageInfoTypes.UI ? "pbmx" : "pbfx"));

                if (chatSlim)
                {
                    // Slim archive: Obdenix.json + Connections.pbcx + Resources\ScriptFunctionCollection.json only.
                    var chatSlimRelativeFilePaths = new[]
                    {
                        "Obdenix.json",
                        "Connections.pbcx",
                        Path.Combine("Resources", "ScriptFunctionCollection.json")
                    };

                    // FileMode.Create overwrites any existing file, and disposing the archive
                    // before the stream finishes writing the zip.
                    using (var fileStream = new FileStream(zipFilePath, FileMode.Create))
                    using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, false))
                    {
                        foreach (var relativeFilePath in chatSlimRelativeFilePaths)
                        {
                            var absoluteFilePath = Path.Combine(tempPackageFolderPath, relativeFilePath);
                            // A listed file that is absent is left out without an error, so the
                            // slim archive can hold fewer than three entries.
                            if (File.Exists(absoluteFilePath))
                            {
                                // The entry name is built with Path.Combine, so it uses the
                                // platform separator, as the entries of the full archive do.
                                archive.CreateEntryFromFile(absoluteFilePath, relativeFilePath, CompressionLevel.Optimal);
                            }
                        }
                    }
                }
                else
                {
                    using (var fileStream = new FileStream(zipFilePath, FileMode.Create))
                    using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, false))
                    {
                        // Every file below the working folder is included: the manifest, package
                        // files, certificates, extensions and resources.
                        var allFilePaths = Directory.GetFiles(tempPackageFolderPath, "*", SearchOption.AllDirectories);
                        foreach (var absoluteFilePath in allFilePaths)
                        {
                            // Strips the folder path plus one separator, which expects the folder
                            // path to have no trailing separator. Example: folder "C:\T\abc" and
                            // file "C:\T\abc\Resources\x.png" give the entry "Resources\x.png".
                            var relativeFilePath = absoluteFilePath.Substring(tempPackageFolderPath.Length + 1);
                            archive.CreateEntryFromFile(absoluteFilePath, relativeFilePath, CompressionLevel.Optimal);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(currentCertPw) && uploading)
                {
                    X509CertificateHelper.UpdatePasswords(currentCertPw, CryptoHelper.GetObfuscationKey(), tempPackageFolderPath);
                }

                // The archive stays in the temp root, and the caller decides what to do with it.
                return zipFilePath;
            }
        }

        /// <summary>
        /// Returns true on success. Any failure sets the out path to null and is rethrown rather
        /// than reported as false, and a folder already created stays on disk.
        /// </summary>
        public static bool TryExtractZipArchiveToTempFolder(string packageZipFilePath, out string tempPackageFolderPath)
        {
            try
            {
                tempPackageFolderPath = CreateTempFolder();
                ZipFile.ExtractToDirectory(packageZipFilePath, tempPackageFolderPath);
                return true;
            }
            catch
            {
                tempPackageFolderPath = null;
                throw;
            }
        }

        public static void ExtractZipArchiveTo(string packageZipFilePath, string targetFolderPath)
        {
            // ExtractToDirectory throws when a file to be extracted already exists in the target.
            ZipFile.ExtractToDirectory(packageZipFilePath, targetFolderPath);
        }

        /// <summary>
        /// Builds a "Scripts" root with six category folders, restores each folder's saved state,
        /// and files every script under its category. It then recreates saved subfolders and
        /// attaches to the root only the folders the package type uses: non-UI packages get the
        /// functions folder alone.
        /// </summary>
        public static TreeViewNodeItem GetTreeViewNodeForScripts(PackageInfo package, TreeViewNodeItem root)
        {
            package?.RepairControlEventScriptPaths();

            // The root starts collapsed. Its visible Name is tied to a resource key through the
            // localization manager, while the tooltip is resolved once here.
            var scriptsRoot = new TreeViewRootNodeItem(
                "Scripts",
                TreeViewNodeItemTypes.ScriptRoot)
            {
                Parent = root,
                IsExpanded = false,
                ToolTip = ResourcesHelper.GetValue("PackageHelper_WriteScriptsToImplementFunctionalities")
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(scriptsRoot, scriptsRoot.GetType().GetProperty("Name")), "PackageHelper_Scripts");

            var refreshScriptFolder = new TreeViewNodeItem(
                "Refreshed",
                TreeViewNodeItemTypes.RefreshedScriptFolder)
            {
                Parent = scriptsRoot,
                ToolTip = ResourcesHelper.GetValue("PackageHelper_DefineScriptsThatRunOnDataRefresh")
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(refreshScriptFolder, scriptsRoot.GetType().GetProperty("Name")), "_General_OnDataRefresh");

            var globalFunctionScriptFolder = new TreeViewNodeItem(
                "GlobalFunctions",
                TreeViewNodeItemTypes.GlobalFunctionsScriptFolder)
            {
                Parent = scriptsRoot,
                ToolTip = ResourcesHelper.GetValue("PackageHelper_DefineFunctionsThatCanBeCalledGlobally")
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(globalFunctionScriptFolder, scriptsRoot.GetType().GetProperty("Name")), "_General_Functions_1_2");

            var globalEventScriptFolder = new TreeViewNodeItem(
                "GlobalEvents",
                TreeViewNodeItemTypes.GlobalEventsScriptFolder)
            {
                Parent = scriptsRoot,
                ToolTip = ResourcesHelper.GetValue("PackageHelper_DefineScriptsForInteraction")
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(globalEventScriptFolder, scriptsRoot.GetType().GetProperty("Name")), "_General_GlobalEvents");

            var timerScriptFolder = new TreeViewNodeItem(
                "Timer",
                TreeViewNodeItemTypes.TimerScriptFolder)
            {
                Parent = scriptsRoot,
                ToolTip = ResourcesHelper.GetValue("PackageHelper_DefineScriptsThatRunAtAGivenIntervall")
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(timerScriptFolder, scriptsRoot.GetType().GetProperty("Name")), "_General_Timer");

            var activationScriptFolder = new TreeViewNodeItem(
                "Activation",
                TreeViewNodeItemTypes.ActivationScriptFolder)
            {
                Parent = scriptsRoot,
                ToolTip = ResourcesHelper.GetValue("PackageHelper_DefineScriptsThatRunOnScreenActivation")
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(activationScriptFolder, scriptsRoot.GetType().GetProperty("Name")), "_General_OnScreenActivation");

            var controlScriptFolder = new TreeViewNodeItem(
                    "Controls",
                    TreeViewNodeItemTypes.ControlScriptFolder)
            {
                Parent = scriptsRoot,
                ToolTip = ResourcesHelper.GetValue("PackageHelper_ListOfEventsDefinedForControls")
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(controlScriptFolder, scriptsRoot.GetType().GetProperty("Name")), "_General_ForControls");

            // Saved expansion state for the top-level folders is applied before any script nodes
            // are added.
            LoadScriptFolderPackageExplorerItemInfo(package, refreshScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, globalFunctionScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, globalEventScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, timerScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, activationScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, controlScriptFolder);

            // Each tuple carries the screen (Item1), the owning data element or control (Item2)
            // and the script (Item3). Item4 is only tested by the control-event case.
            foreach (var script in package.GetScripts<ScriptInfo>())
            {
                // Pattern cases are tested from top to bottom and the first match wins. Scripts of
                // a type not listed here are left out of the tree.
                switch (script.Item3)
                {
#pragma warning disable CS0618
                    case DataEventScriptInfo dataEventScript:
                    {
                        var dataElement = script.Item2 as DataElementInfo;
                        // The leaf is named after the data element, and its tag pairs that element
                        // with the script.
                        refreshScriptFolder.AddScriptToNode(dataEventScript.Path, dataElement.Name, TreeViewLeafItemTypes.RefreshedScript, TreeViewNodeItemTypes.RefreshedScriptFolder, ((object)dataElement, (ScriptInfo)dataEventScript));
                        break;
                    }

                    case GlobalEventScriptInfo globalEventScript:
                    {
                        globalEventScriptFolder.AddScriptToNode(globalEventScript.Path, globalEventScript.Name, TreeViewLeafItemTypes.GlobalEventScript, TreeViewNodeItemTypes.GlobalEventsScriptFolder, ((object)null, (ScriptInfo)globalEventScript));
                        break;
                    }

                    case TimerScriptInfo timerScript:
                    {
                        timerScriptFolder.AddScriptToNode(timerScript.Path, timerScript.Name, TreeViewLeafItemTypes.TimerScript, TreeViewNodeItemTypes.TimerScriptFolder, ((object)null, (ScriptInfo)timerScript));
                        break;
                    }

                    case ActivationScriptInfo activationScript:
                    {
                        var screen = script.Item1;
                        // Activation leaves are named after the screen's title, and the screen
                        // itself is stored in the tag.
                        activationScriptFolder.AddScriptToNode(activationScript.Path, screen.Title, TreeViewLeafItemTypes.ActivationScript, TreeViewNodeItemTypes.ActivationScriptFolder, ((object)screen, (ScriptInfo)activationScript));
                        break;
                    }

                    case FileScriptInfo fileScript:
                    {
                        // Strips a ".js" ending, ignoring case. Example: "Calc.JS" is shown as
                        // "Calc", while "Calc" stays unchanged.
                        var functionName = fileScript.Name.EndsWith(".js", StringComparison.OrdinalIgnoreCase)
                            ? fileScript.Name.Substring(0, fileScript.Name.Length - 3)
                            : fileScript.Name;
                        globalFunctionScriptFolder.AddScriptToNode(fileScript.Path, functionName, TreeViewLeafItemTypes.FunctionScript, TreeViewNodeItemTypes.GlobalFunctionsScriptFolder, ((object)null, (ScriptInfo)fileScript));
                        break;
                    }

                    case FunctionScriptInfo functionScript:
                    {
                        globalFunctionScriptFolder.AddScriptToNode(functionScript.Path, functionScript.Name, TreeViewLeafItemTypes.FunctionScript, TreeViewNodeItemTypes.GlobalFunctionsScriptFolder, ((object)null, (ScriptInfo)functionScript));
                        break;
                    }

                    case ControlEventScriptInfo controlEventScript:
                    {
                        // Only control-event scripts with a null Item4 are shown. Every other
                        // control-event script is skipped.
                        if (script.Item4 == null)
                        {
                            var screen = script.Item1;
                            var control = script.Item2 as ControlInfo;
                            // A script with no screen is filed under a folder titled "Unknown".
                            var screenTitle = screen?.Title ?? "Unknown";
                            var controlDisplayName = GetControlDisplayNameWithContext(screen, control);
                            // Example leaf: "Click (Image:Animation1)", the event name followed by
                            // the control name with its group context.
                            var leafName = controlEventScript.Name + " (" + controlDisplayName + ")";

                            // Re-root the script's sub path under the screen title.
                            var subPath = (controlEventScript.Path ?? string.Empty).Trim('/');
                            // The first path segment is always replaced by the current screen
                            // title. With screen "Main": "/Main/Buttons/" gives "Main/Buttons",
                            // "Main" gives "Main", "Old/Buttons" gives "Main/Buttons" and "Old"
                            // gives "Main". Scripts therefore follow a renamed screen.
                            if (subPath.StartsWith(screenTitle + "/", StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = subPath.Substring(screenTitle.Length + 1);
                            }
                            else if (string.Equals(subPath, screenTitle, StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = string.Empty;
                            }
                            else if (!string.IsNullOrEmpty(subPath))
                            {
                                var separatorIndex = subPath.IndexOf('/');
                                subPath = separatorIndex < 0 ? string.Empty : subPath.Substring(separatorIndex + 1);
                            }
                            var folderPath = string.IsNullOrEmpty(subPath) ? screenTitle : screenTitle + "/" + subPath;

                            controlScriptFolder.AddScriptToNode(folderPath, leafName, TreeViewLeafItemTypes.ControlScript, TreeViewNodeItemTypes.ControlScriptFolder, ((object)script.Item2, (ScriptInfo)controlEventScript));

                            // The screen folder is found by an exact, case-sensitive name match.
                            // Its icon is set only while none is assigned.
                            var screenNode = controlScriptFolder.Children.OfType<TreeViewNodeItem>().FirstOrDefault(n => n.Name == screenTitle);
                            if (screenNode != null && string.IsNullOrEmpty(screenNode.IconName))
                            {
                                screenNode.IconName = "pb_icon_screen";
                            }
                        }
                        break;
                    }
#pragma warning restore CS0618
                }
            }

            // Seeding runs after the scripts are placed, so saved folders reuse the nodes the
            // scripts created and only missing ones are added.
            SeedFoldersFromPackageExplorerInfo(refreshScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(globalFunctionScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(globalEventScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(timerScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(activationScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(controlScriptFolder, package);

            // UI packages get, in order: timer, functions, events, activation, refresh and
            // controls. The other folders are still built and filled for non-UI packages but are
            // never attached.
            if (package.Type == PackageInfoTypes.UI)
            {
                scriptsRoot.Children.Add(timerScriptFolder);
            }

            scriptsRoot.Children.Add(globalFunctionScriptFolder);

            if (package.Type == PackageInfoTypes.UI)
            {
                scriptsRoot.Children.Add(globalEventScriptFolder);
                scriptsRoot.Children.Add(activationScriptFolder);
                scriptsRoot.Children.Add(refreshScriptFolder);
                scriptsRoot.Children.Add(controlScriptFolder);
            }

            return scriptsRoot;
        }

#pragma warning disable CS0612
        /// <summary>
        /// Builds the top-level script folders as <see cref="TreeViewRootNodeItem"/> containers, without the
        /// "Scripts" wrapper node.
        /// </summary>
        public static ObservableCollection<TreeViewNodeItem> GetTreeViewNodeForScriptsWithoutRoot(PackageInfo package)
        {
            // A flat variant: each category is its own highlighted root with no parent. Leaf tags
            // here are three-part and also carry the screen. The timer folder is marked as the
            // first item, and there is no FileScriptInfo case, so such scripts appear only if they
            // match a later case.
            var refreshScriptFolder = new TreeViewRootNodeItem(
                "Refreshed",
                TreeViewNodeItemTypes.RefreshedScriptFolder)
            {
                IsHighlighted = true
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(refreshScriptFolder, refreshScriptFolder.GetType().GetProperty("Name")), "_General_OnDataRefresh");

            // The internal name here is "Functions" instead of "GlobalFunctions". Saved state is
            // keyed by type and Data, not Name, so both trees share it.
            var globalFunctionScriptFolder = new TreeViewRootNodeItem(
                "Functions",
                TreeViewNodeItemTypes.GlobalFunctionsScriptFolder)
            {
                IsHighlighted = true
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(globalFunctionScriptFolder, globalFunctionScriptFolder.GetType().GetProperty("Name")), "_General_Functions_1_2");

            var globalEventScriptFolder = new TreeViewRootNodeItem(
                "GlobalEvents",
                TreeViewNodeItemTypes.GlobalEventsScriptFolder)
            {
                IsHighlighted = true
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(globalEventScriptFolder, globalEventScriptFolder.GetType().GetProperty("Name")), "_General_GlobalEvents");

            var timerScriptFolder = new TreeViewRootNodeItem(
                "Timer",
                TreeViewNodeItemTypes.TimerScriptFolder)
            {
                IsHighlighted = true,
                IsFirstItem = true
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(timerScriptFolder, timerScriptFolder.GetType().GetProperty("Name")), "_General_Timer");

            var activationScriptFolder = new TreeViewRootNodeItem(
                "Activation",
                TreeViewNodeItemTypes.ActivationScriptFolder)
            {
                IsHighlighted = true
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(activationScriptFolder, activationScriptFolder.GetType().GetProperty("Name")), "_General_OnScreenActivation");

            var controlScriptFolder = new TreeViewRootNodeItem(
                    "Controls",
                    TreeViewNodeItemTypes.ControlScriptFolder)
            {
                IsHighlighted = true
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(controlScriptFolder, controlScriptFolder.GetType().GetProperty("Name")), "_General_ForControls");

            LoadScriptFolderPackageExplorerItemInfo(package, refreshScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, globalFunctionScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, globalEventScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, timerScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, activationScriptFolder);
            LoadScriptFolderPackageExplorerItemInfo(package, controlScriptFolder);

            foreach (var script in package.GetScripts<ScriptInfo>())
            {
                switch (script.Item3)
                {
#pragma warning disable CS0618
                    case DataEventScriptInfo dataEventScript:
                    {
                        var dataElement = script.Item2 as DataElementInfo;
                        // The leaf is named after the data element, and the tag adds the screen in
                        // front of the element and script.
                        refreshScriptFolder.AddScriptToNode(dataEventScript.Path, dataElement.Name, TreeViewLeafItemTypes.RefreshedScript, TreeViewNodeItemTypes.RefreshedScriptFolder, (script.Item1, (object)dataElement, (ScriptInfo)dataEventScript));
                        break;
                    }

                    case GlobalEventScriptInfo globalEventScript:
                    {
                        globalEventScriptFolder.AddScriptToNode(globalEventScript.Path, globalEventScript.Name, TreeViewLeafItemTypes.GlobalEventScript, TreeViewNodeItemTypes.GlobalEventsScriptFolder, (script.Item1, (object)null, (ScriptInfo)globalEventScript));
                        break;
                    }

                    case TimerScriptInfo timerScript:
                    {
                        timerScriptFolder.AddScriptToNode(timerScript.Path, timerScript.Name, TreeViewLeafItemTypes.TimerScript, TreeViewNodeItemTypes.TimerScriptFolder, (script.Item1, (object)null, (ScriptInfo)timerScript));
                        break;
                    }

                    case ActivationScriptInfo activationScript:
                    {
                        var screen = script.Item1;
                        // Activation leaves are named after the screen's title, and the screen is
                        // stored twice in the tag, as Item1 and as the owner.
                        activationScriptFolder.AddScriptToNode(activationScript.Path, screen.Title, TreeViewLeafItemTypes.ActivationScript, TreeViewNodeItemTypes.ActivationScriptFolder, (script.Item1, (object)screen, (ScriptInfo)activationScript));
                        break;
                    }

                    case FunctionScriptInfo functionScript:
                    {
                        globalFunctionScriptFolder.AddScriptToNode(functionScript.Path, functionScript.Name, TreeViewLeafItemTypes.FunctionScript, TreeViewNodeItemTypes.GlobalFunctionsScriptFolder, (script.Item1, (object)null, (ScriptInfo)functionScript));
                        break;
                    }

                    case ControlEventScriptInfo controlEventScript:
                    {
                        if (script.Item4 == null)
                        {
                            var screen = script.Item1;
                            var control = script.Item2 as ControlInfo;
                            // As in the rooted tree, scripts without a screen fall under
                            // "Unknown". The sub path below is re-rooted under the current title
                            // in the same way.
                            var screenTitle = screen?.Title ?? "Unknown";
                            var controlDisplayName = GetControlDisplayNameWithContext(screen, control);
                            var leafName = controlEventScript.Name + " (" + controlDisplayName + ")";

                            // Re-root the script's sub path under the screen title.
                            var subPath = (controlEventScript.Path ?? string.Empty).Trim('/');
                            if (subPath.StartsWith(screenTitle + "/", StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = subPath.Substring(screenTitle.Length + 1);
                            }
                            else if (string.Equals(subPath, screenTitle, StringComparison.OrdinalIgnoreCase))
                            {
                                subPath = string.Empty;
                            }
                            else if (!string.IsNullOrEmpty(subPath))
                            {
                                var separatorIndex = subPath.IndexOf('/');
                                subPath = separatorIndex < 0 ? string.Empty : subPath.Substring(separatorIndex + 1);
                            }
                            var folderPath = string.IsNullOrEmpty(subPath) ? screenTitle : screenTitle + "/" + subPath;

                            controlScriptFolder.AddScriptToNode(folderPath, leafName, TreeViewLeafItemTypes.ControlScript, TreeViewNodeItemTypes.ControlScriptFolder, (script.Item1, (object)script.Item2, (ScriptInfo)controlEventScript));

                            // The screen folder is found by an exact, case-sensitive name match
                            // and gets an icon only while it has none.
                            var screenNode = controlScriptFolder.Children.OfType<TreeViewNodeItem>().FirstOrDefault(n => n.Name == screenTitle);
                            if (screenNode != null && string.IsNullOrEmpty(screenNode.IconName))
                            {
                                screenNode.IconName = "pb_icon_screen";
                            }
                        }
                        break;
                    }
#pragma warning restore CS0618
                }
            }

            SeedFoldersFromPackageExplorerInfo(refreshScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(globalFunctionScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(globalEventScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(timerScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(activationScriptFolder, package);
            SeedFoldersFromPackageExplorerInfo(controlScriptFolder, package);

            // All six folders are returned whatever the package type, with the timer folder first.
            return new ObservableCollection<TreeViewNodeItem>
            {
                timerScriptFolder,
                globalFunctionScriptFolder,
                globalEventScriptFolder,
                activationScriptFolder,
                refreshScriptFolder,
                controlScriptFolder
            };
        }
#pragma warning restore CS0612

        /// <summary>
        /// Iterator: the package checks run when enumeration starts, not when this is called. For
        /// each image, video, rich text, PDF or Excel control on every screen, it yields the
        /// control's resource and its refresh interval as TimeSpan text. Video yields null, and a
        /// RefreshTime of 90 gives "00:01:30". Nothing is yielded when the package has no
        /// resources.
        /// </summary>
        public static IEnumerable<Tuple<ResourceInfo, string>> GetSpecialOldStyleResources(PackageInfo package)
        {
            if (package != null && package.Resources != null && package.Resources.Count > 0)
            {
                foreach (var screen in package.Screens)
                {
                    foreach (var control in screen.Controls)
                    {
                        if (control is ImageInfo imageInfo)
                        {
                            yield return new Tuple<ResourceInfo, string>(imageInfo.Resource, TimeSpan.FromSeconds(imageInfo.RefreshTime).ToString());
                        }
                        else if (control is VideoInfo videoInfo)
                        {
                            yield return new Tuple<ResourceInfo, string>(videoInfo.Resource, null);
                        }
                        else if (control is RichTextInfo richTextInfo)
                        {
                            yield return new Tuple<ResourceInfo, string>(richTextInfo.Resource, TimeSpan.FromSeconds(richTextInfo.RefreshInterval).ToString());
                        }
                        else if (control is PDFViewerInfo pdfInfo)
                        {
                            yield return new Tuple<ResourceInfo, string>(pdfInfo.Resource, TimeSpan.FromSeconds(pdfInfo.RefreshTime).ToString());
                        }
                        else if (control is ExcelViewerInfo excelInfo)
                        {
                            yield return new Tuple<ResourceInfo, string>(excelInfo.Resource, TimeSpan.FromSeconds(excelInfo.RefreshTime).ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the saved state record for a folder node, creating it on first use. This writes
        /// new entries into the package. Records sit in a dictionary per node type, keyed by the
        /// node's Data or, when Data is null, by the type name. Example: a top-level timer folder
        /// uses "TimerScriptFolder", and a nested folder with Data "Main/Buttons" uses that path.
        /// </summary>
        public static PackageExplorerItemInfo UpdatePackageExplorerItemInfo(PackageInfo package, TreeViewNodeItem node)
        {
            // Only folder nodes track their expansion state.
            if (!new[] { TreeViewNodeItemTypes.DataFolder, TreeViewNodeItemTypes.ResourceFolder, TreeViewNodeItemTypes.VariableFolder, TreeViewNodeItemTypes.RefreshedScriptFolder, TreeViewNodeItemTypes.GlobalFunctionsScriptFolder, TreeViewNodeItemTypes.GlobalEventsScriptFolder, TreeViewNodeItemTypes.TimerScriptFolder, TreeViewNodeItemTypes.ControlScriptFolder, TreeViewNodeItemTypes.ActivationScriptFolder }.Contains(node.Type))
            {
                return null;
            }

            // The first request for a type adds an empty dictionary for it, so lookups below never
            // miss the type.
            if (!package.PackageExplorerInfo.PackageExplorerFoldersInfo.ContainsKey(node.Type))
            {
                package.PackageExplorerInfo.PackageExplorerFoldersInfo[node.Type] = new Dictionary<string, PackageExplorerItemInfo>();
            }

            var explorerFolderInfos = package.PackageExplorerInfo.PackageExplorerFoldersInfo[node.Type];
            // The type-name key is the one LoadScriptFolderPackageExplorerItemInfo reads and
            // SeedFoldersFromPackageExplorerInfo skips.
            var searchedExplorerItemID = node.Data ?? node.Type.ToString();
            if (!explorerFolderInfos.ContainsKey(searchedExplorerItemID))
            {
                explorerFolderInfos[searchedExplorerItemID] = new PackageExplorerItemInfo();
            }

            return explorerFolderInfos[searchedExplorerItemID];
        }

        /// <summary>
        /// Rebuilds child folder nodes under <paramref name="baseNode"/> from any saved expansion-state
        /// entries in <see cref="PackageInfo.PackageExplorerInfo"/> whose keys represent nested folders,
        /// and attaches the saved <c>PackageExplorerItemInfo</c> to them.
        /// </summary>
        private static void SeedFoldersFromPackageExplorerInfo(TreeViewNodeItem baseNode, PackageInfo package)
        {
            // Either missing argument makes the method do nothing.
            if (baseNode == null || package?.PackageExplorerInfo?.PackageExplorerFoldersInfo == null)
            {
                return;
            }

            // Types with no saved entries leave the tree unchanged.
            if (!package.PackageExplorerInfo.PackageExplorerFoldersInfo.TryGetValue(baseNode.Type, out var infos))
            {
                return;
            }

            foreach (var kv in infos)
            {
                var key = kv.Key;
                // Empty keys and the top-level key are skipped. The top-level key belongs to the
                // base node itself and is applied by LoadScriptFolderPackageExplorerItemInfo.
                if (string.IsNullOrEmpty(key) || key == baseNode.Type.ToString())
                {
                    continue;
                }

                // Leading and trailing slashes are trimmed and empty segments dropped, so
                // "/Main//Buttons/" gives Main and Buttons.
                var pathItems = key.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);

                var node = baseNode;
                // Built paths continue from the base node's Data. Example: a base without Data and
                // the key "Main/Buttons" give a "Main" node with Data "Main" and a "Buttons" node
                // with Data "Main/Buttons".
                var runningPath = baseNode.Data ?? string.Empty;
                foreach (var part in pathItems)
                {
                    runningPath = string.IsNullOrEmpty(runningPath) ? part : runningPath + "/" + part;
                    // Existing children are matched by name ignoring case. A screen folder already
                    // created from a script is therefore reused, not duplicated.
                    var child = node.Children.OfType<TreeViewNodeItem>().FirstOrDefault(n => string.Equals(n.Name, part, StringComparison.OrdinalIgnoreCase));
                    if (child == null)
                    {
                        // A new folder inherits the base node's type, so
                        // UpdatePackageExplorerItemInfo stores its state in the same per-type
                        // dictionary.
                        child = new TreeViewNodeItem(part, baseNode.Type, runningPath)
                        {
                            Parent = node,
                            ToolTip = part
                        };
                        node.Children.Add(child);
                    }
                    else if (string.IsNullOrEmpty(child.Data))
                    {
                        // A reused node without Data receives the path, so its state is stored
                        // under the path key rather than the type name.
                        child.Data = runningPath;
                    }
                    node = child;
                }

                // The saved state goes to the deepest node of the key and replaces whatever state
                // that node had.
                node.PackageExplorerItemInfo = kv.Value;
            }
        }

        /// <summary>
        /// Restores the saved expansion state of a top-level scripts folder node.
        /// </summary>
        private static void LoadScriptFolderPackageExplorerItemInfo(PackageInfo package, TreeViewNodeItem node)
        {
            // Only the top-level entry, keyed by the type name, is read. If any part of the lookup
            // is missing, the node keeps its current state.
            if (package.PackageExplorerInfo?.PackageExplorerFoldersInfo != null
                && package.PackageExplorerInfo.PackageExplorerFoldersInfo.TryGetValue(node.Type, out var foldersInfo)
                && foldersInfo.TryGetValue(node.Type.ToString(), out var foldersInfoItem))
            {
                node.PackageExplorerItemInfo = foldersInfoItem;
            }
        }
    }
}
