using System.IO;
using System.IO.Compression;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Versioning;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Creates and extracts the ZIP archives that are used to share single extensions and installs
/// extensions. An extension package is a ZIP archive that contains an Extensions/Extensions.xml
/// catalog and one folder per extension next to it.
/// </summary>
internal static class ExtensionPackageHelper
{
    /// <summary>
    /// Creates a new folder below the system temp folder that can be used to extract and
    /// compose extension packages.
    /// </summary>
    /// <returns>The full path of the created folder.</returns>
    public static string CreateRandomTempFolder()
    {
        // GetRandomFileName gives a new random name on each call, so every caller gets its own
        // folder.
        string folderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        Directory.CreateDirectory(folderPath);

        return folderPath;
    }

    /// <summary>
    /// Extracts an extension package (ZIP archive) into a new folder below the temp folder.
    /// </summary>
    /// <param name="extensionZipFilePath">Path of the extension package (ZIP archive).</param>
    /// <returns>The path of the temp folder that contains the extracted extension files.</returns>
    public static string ExtractZipArchiveToTempFolder(string extensionZipFilePath)
    {
        string extractionFolderPath = CreateRandomTempFolder();

        // ExtractToDirectory throws if a file would overwrite an existing one; the folder is new
        // and empty, so only clashes inside the archive can do that.
        ZipFile.ExtractToDirectory(extensionZipFilePath, extractionFolderPath);

        return extractionFolderPath;
    }

    /// <summary>
    /// Creates a ZIP archive from the specified folder.
    /// </summary>
    /// <param name="extensionFolderPath">Path of the folder that should become the root of the archive.</param>
    /// <param name="destinationArchiveFilePath">Path of the ZIP archive that should be created.</param>
    /// <returns>The path of the created ZIP archive.</returns>
    public static string CreateZipArchive(string extensionFolderPath, string destinationArchiveFilePath)
    {
        ZipFile.CreateFromDirectory(extensionFolderPath, destinationArchiveFilePath);

        return destinationArchiveFilePath;
    }

    /// <summary>
    /// Extracts a single extension (its entry of the catalog and all files that belong to that
    /// extension) out of an extension package (ZIP archive).
    /// </summary>
    /// <param name="packageZipFilePath">Path of the extension package (ZIP archive).</param>
    /// <param name="extensionID">ID of the extension to extract.</param>
    /// <returns>
    /// The catalog entry of the extracted extension (with a potentially normalized path) and the
    /// path of the temp folder that contains the extracted extension files - or null if the
    /// package does not contain the extension or something went wrong while extracting.
    /// </returns>
    public static (ExtensionCatalogEntry Entry, string ExtractionFolderPath) TryExtractExtensionFromPackage(string packageZipFilePath, string extensionID)
    {
        // An empty argument or a missing file gives (null, null) without creating a temp folder.
        if (packageZipFilePath.IsNullOrWhiteSpace() || extensionID.IsNullOrWhiteSpace() || !File.Exists(packageZipFilePath))
        {
            return (null, null);
        }

        // Declared outside the try so the catch can delete a folder that was created before a
        // failure.
        string extractionFolderPath = null;

        try
        {
            using ZipArchive archive = ZipFile.OpenRead(packageZipFilePath);

            string catalogPathInZip = "Extensions/Extensions.xml";
            // Separators are normalized and case is ignored, so "Extensions\extensions.xml" also
            // matches.
            ZipArchiveEntry catalogZipEntry = archive.Entries.FirstOrDefault(e => NormalizeZipPath(e.FullName).Equals(catalogPathInZip, StringComparison.OrdinalIgnoreCase));

            if (catalogZipEntry == null)
            {
                return (null, null);
            }

            extractionFolderPath = CreateRandomTempFolder();

            // Use the ExtensionCatalog class to read the catalog file, so that the definition of an extension entry does not have to be parsed twice.
            string catalogFilePath = Path.Combine(extractionFolderPath, "Extensions.xml");

            // The catalog is written into the extraction folder only so ExtensionCatalog can read
            // it from disk; it is deleted again before the extension files are extracted.
            catalogZipEntry.ExtractToFile(catalogFilePath, overwrite: true);

            ExtensionCatalog catalogOfPackage = new (catalogFilePath);

            // A null result from ReadExtensionsFromFile counts as an empty catalog, and entries
            // with an empty ID are skipped.
            ExtensionCatalogEntry packageExtensionEntry = (catalogOfPackage.ReadExtensionsFromFile() ?? Array.Empty<ExtensionCatalogEntry>())
                .FirstOrDefault(e => (e.ID.IsNotNullOrWhiteSpace() && e.ID.Equals(extensionID, StringComparison.OrdinalIgnoreCase)));

            File.Delete(catalogFilePath);

            // The ID must be a valid folder name because it becomes the folder prefix inside the
            // archive and the install folder name later.
            if (packageExtensionEntry == null || !packageExtensionEntry.ID.IsValidFolderName() || packageExtensionEntry.Path.IsNullOrWhiteSpace() || packageExtensionEntry.Class.IsNullOrWhiteSpace())
            {
                DeleteFolder(extractionFolderPath); // Package does not contain the requested extension or its entry is broken -> Nothing to extract.

                return (null, null);
            }

            // Only entries below "Extensions/<ID>/" belong to the extension; e.g. for ID "Clock",
            // "Extensions/Clock/bin/a.dll" is extracted as "bin\a.dll".
            string extensionFolderPrefixInZip = "Extensions/" + packageExtensionEntry.ID + "/";
            bool extractedAnyFile = false;
            // The trailing separator makes the prefix check below reject a sibling folder like
            // "...\abc2" when the root is "...\abc".
            string extractionRootPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(extractionFolderPath)) + Path.DirectorySeparatorChar;

            // Extract all files that belong to the extension - the complete folder of the extension.
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                string entryPath = NormalizeZipPath(entry.FullName);

                // Entries ending in "/" are folder entries with no content; their folders are
                // created as files need them.
                if (entryPath.StartsWith(extensionFolderPrefixInZip, StringComparison.OrdinalIgnoreCase) && !entryPath.EndsWith('/'))
                {
                    string relativeFilePath = entryPath[extensionFolderPrefixInZip.Length..].Replace('/', '\\');
                    string destinationFilePath = Path.GetFullPath(Path.Combine(extractionFolderPath, relativeFilePath));

                    // A relative path such as "..\..\x.dll" resolves outside the extraction
                    // folder; such entries are skipped instead of written.
                    if (!destinationFilePath.StartsWith(extractionRootPath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue; // Entry would end up outside of the extraction folder.
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
                    entry.ExtractToFile(destinationFilePath, overwrite: true);

                    extractedAnyFile = true;
                }
            }

            // A catalog entry whose folder has no files in the archive counts as not found.
            if (!extractedAnyFile)
            {
                DeleteFolder(extractionFolderPath); // Catalog references an extension folder that is not part of the package.

                return (null, null);
            }

            // Normalize the path of the extension so that it always starts with the ID of the extension.
            string relativeExtensionPath = StripExtensionIDPrefix(packageExtensionEntry.Path, packageExtensionEntry.ID);

            ExtensionCatalogEntry extractedEntry = new ()
            {
                ID = packageExtensionEntry.ID,
                Path = Path.Combine(packageExtensionEntry.ID, relativeExtensionPath),
                Version = packageExtensionEntry.Version,
                Class = packageExtensionEntry.Class,
                Parameters = packageExtensionEntry.Parameters
            };

            return (extractedEntry, extractionFolderPath);
        }
        catch (Exception error)
        {
            // Any failure returns (null, null) and removes the partly filled temp folder.
            LogHelper.Error(error);
            DeleteFolder(extractionFolderPath);
        }

        return (null, null);
    }

    /// <summary>
    /// Returns the path of an extension assembly resolved against a specific extensions folder -
    /// the path that is stored in the catalog entry is only valid below the Extensions folder of
    /// the local installation.
    /// </summary>
    /// <param name="extensionFolderPath">Path of the Extensions folder.</param>
    /// <param name="entry">The catalog entry of the extension.</param>
    /// <returns>The path of the extension assembly - or null if something is missing.</returns>
    public static string GetExtensionAssemblyPath(string extensionFolderPath, ExtensionCatalogEntry entry)
    {
        if (extensionFolderPath.IsNullOrWhiteSpace() || entry == null || entry.Path.IsNullOrWhiteSpace())
        {
            return null;
        }

        // The stored path starts with the ID, so it is stripped first; e.g. "Clock\a.dll" under
        // "C:\Ext" gives "C:\Ext\a.dll".
        return Path.Combine(extensionFolderPath, StripExtensionIDPrefix(entry.Path, entry.ID));
    }

    /// <summary>
    /// Strips the ID of the extension object off the beginning of a path.
    /// </summary>
    /// <param name="path">The path of the extension assembly as it is stored in the catalog entry of an extension.</param>
    /// <param name="extensionID">The ID of the extension object.</param>
    /// <returns>The path without the leading ID of the extension object and its trailing path separator.</returns>
    private static string StripExtensionIDPrefix(string path, string extensionID)
    {
        // Leading separators are removed before the prefix check, so "/Clock/a.dll" also loses its
        // "Clock\" prefix.
        string pathWithoutLeadingSeparators = path.Replace('/', '\\').TrimStart('\\');
        string idPrefix = extensionID + "\\";

        // A path that does not start with the ID is returned only with separators normalized.
        return pathWithoutLeadingSeparators.StartsWith(idPrefix, StringComparison.OrdinalIgnoreCase)
            ? pathWithoutLeadingSeparators[idPrefix.Length..]
            : pathWithoutLeadingSeparators;
    }

    /// <summary>
    /// Checks whether an extension assembly specifies a .NET version (target framework) lower than
    /// .NET 8 and returns that target framework.
    /// </summary>
    /// <remarks>
    /// The metadata of the extension assembly is read without loading the assembly. When the assembly
    /// cannot be inspected (e.g. an unmanaged binary) false is returned.
    /// </remarks>
    /// <param name="assemblyFilePath">Path of the extension assembly.</param>
    /// <param name="targetFrameworkName">Returns the target framework name found in the extension
    /// assembly - null otherwise.</param>
    /// <returns>True when the extension assembly requires a lower .NET version than the Designer.</returns>
    public static bool IsExtensionAssemblyIncompatible(string assemblyFilePath, out string targetFrameworkName)
    {
        targetFrameworkName = null;

        if (assemblyFilePath.IsNullOrWhiteSpace() || !File.Exists(assemblyFilePath))
        {
            return false;
        }

        try
        {
            using FileStream fileStream = File.OpenRead(assemblyFilePath);
            using PEReader peReader = new (fileStream);

            if (!peReader.HasMetadata)
            {
                return false; // No .NET assembly (e.g. an unmanaged binary).
            }

            MetadataReader metadataReader = peReader.GetMetadataReader();
            AssemblyDefinition assemblyDefinition = metadataReader.GetAssemblyDefinition();

            foreach (CustomAttributeHandle attributeHandle in assemblyDefinition.GetCustomAttributes())
            {
                CustomAttribute attribute = metadataReader.GetCustomAttribute(attributeHandle);

                if (!IsTargetFrameworkAttribute(metadataReader, attribute))
                {
                    continue;
                }

                // The attribute value contains a uint16 representing the prolog (always 1) followed by the single string argument.
                BlobReader blobReader = metadataReader.GetBlobReader(attribute.Value);

                // A custom attribute blob starts with the prolog value 1; anything else is not
                // read further.
                if (blobReader.ReadUInt16() != 1)
                {
                    return false; // Unexpected attribute layout - play it safe and try loading the extension.
                }

                string attributeValue = blobReader.ReadSerializedString();

                if (attributeValue.IsNullOrWhiteSpace())
                {
                    return false;
                }

                targetFrameworkName = attributeValue;

                // FrameworkName throws on a value that is not in "Name,Version=v..." form; the
                // catch below then returns false, leaving targetFrameworkName set.
                FrameworkName targetFramework = new (attributeValue);

                // E.g. ".NETCoreApp,Version=v6.0" gives major 6 and counts as incompatible;
                // ".NETFramework,Version=v4.8" counts too.
                return !string.Equals(targetFramework.Identifier, ".NETStandard", StringComparison.OrdinalIgnoreCase)
                    && targetFramework.Version != null && targetFramework.Version.Major < 8;
            }
        }
        catch (Exception error)
        {
            LogHelper.Error(error);
        }

        return false; // Missing attribute or anything went wrong while inspecting the assembly - play it safe and try loading the extension.
    }

    /// <summary>
    /// Checks whether a custom attribute is an instance of the <see cref="TargetFrameworkAttribute"/>.
    /// </summary>
    private static bool IsTargetFrameworkAttribute(MetadataReader reader, CustomAttribute attribute)
    {
        // The attribute is matched by name and namespace of its type reference; a constructor
        // defined in the same assembly is never a TargetFrameworkAttribute here.
        if (attribute.Constructor.Kind != HandleKind.MemberReference)
        {
            return false;
        }

        MemberReference attributeConstructor = reader.GetMemberReference((MemberReferenceHandle)attribute.Constructor);

        if (attributeConstructor.Parent.Kind != HandleKind.TypeReference)
        {
            return false;
        }

        TypeReference attributeType = reader.GetTypeReference((TypeReferenceHandle)attributeConstructor.Parent);

        return reader.GetString(attributeType.Name) == nameof(TargetFrameworkAttribute)
            && reader.GetString(attributeType.Namespace) == typeof(TargetFrameworkAttribute).Namespace;
    }

    /// <summary>
    /// Normalizes the separator of a ZIP entry name. ZIP archives may use either "/" or "\" as a separator.
    /// </summary>
    private static string NormalizeZipPath(string entryName)
    {
        // A null name becomes empty so the callers' comparisons never throw.
        return entryName?.Replace('\\', '/') ?? string.Empty;
    }

    /// <summary>
    /// Deletes a folder and everything it contains. Does not throw - folders may have been
    /// removed already or may be protected.
    /// </summary>
    public static void DeleteFolder(string folderPath)
    {
        try
        {
            if (folderPath.IsNotNullOrWhiteSpace() && Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, recursive: true);
            }
        }
        catch
        {
            // Directories may have been removed already or may be protected. We do not want to handle these exceptions.
        }
    }

    /// <summary>
    /// Installs a single extension from an extracted folder - e.g. the temp folder an extension
    /// package was extracted to - into the Extensions folder of the local installation and registers
    /// it in its Extensions.xml.
    /// </summary>
    /// <remarks>
    /// The source folder only has to be readable.
    /// </remarks>
    /// <param name="sourceExtensionFolderPath">Path of the folder that contains the extension files.</param>
    /// <param name="entryToInstall">The catalog entry defining the extension to install.</param>
    /// <param name="extensionManagerToLoadInto">The extension manager the extension should be loaded into after the installation.
    /// Can be null, in which case the extension is installed but not loaded.</param>
    /// <returns>True when the extension has been installed, false when the extension is already installed or could not be loaded.</returns>
    /// <exception cref="MessageException">something went wrong during the installation (e.g. missing permissions)</exception>
    public static async Task<bool> InstallExtensionFromFolderAsync(string sourceExtensionFolderPath, ExtensionCatalogEntry entryToInstall, ExtensionManager extensionManagerToLoadInto = null)
    {
        // Argument errors are thrown directly; only later failures are turned into
        // MessageException.
        sourceExtensionFolderPath.ThrowIfNullOrWhiteSpace(nameof(sourceExtensionFolderPath));
        entryToInstall.ThrowIfNull(nameof(entryToInstall));

        string extensionsFolderPath = FolderHelper.GetExtensionsFolderPath();

        ExtensionCatalog installedExtensions;
        IList<ExtensionCatalogEntry> declaredExtensions;

        try
        {
            string catalogFilePath = Path.Combine(extensionsFolderPath, "Extensions.xml");

            installedExtensions = new ExtensionCatalog(catalogFilePath);
            declaredExtensions = new List<ExtensionCatalogEntry>(installedExtensions.ReadExtensionsFromFile());
        }
        catch
        {
            throw new MessageException(ResourcesHelper.GetValue("GitHubExtensionHelper_UnableToReadExtensionList"));
        }

        bool replacedUnusableRegistration = false;
        // The ID match here is case-sensitive, unlike the package lookup.
        ExtensionCatalogEntry alreadyInstalledEntry = declaredExtensions.FirstOrDefault(c => c.ID == entryToInstall.ID);

        if (alreadyInstalledEntry != null)
        {
            // Without an extension manager a registered extension always counts as installed,
            // since loading cannot be checked.
            if (extensionManagerToLoadInto == null || extensionManagerToLoadInto.GetExtension(entryToInstall.ID) != null)
            {
                return false; // The extension is installed already.
            }

            // The extension is registered, but could not be loaded - it is unusable and can be replaced.
            LogHelper.Warning("Extension '" + entryToInstall.ID + "' is registered but not loaded - replacing the unusable installation.");

            // Removed only from the in-memory list; the catalog file is written later, either with
            // the new entry or by the uninstall on failure.
            declaredExtensions.Remove(alreadyInstalledEntry);
            replacedUnusableRegistration = true;

            try
            {
                // A failed unload is only logged so the broken installation can still be replaced.
                await extensionManagerToLoadInto.UnloadExtensionAsync(entryToInstall.ID, 1500);
            }
            catch (Exception error)
            {
                LogHelper.Error("Error unloading the unusable extension '" + entryToInstall.ID + "'.", error);
            }
        }

        string newExtensionFolderPath;

        try
        {
            newExtensionFolderPath = Path.Combine(extensionsFolderPath, entryToInstall.ID);

            if (Directory.Exists(newExtensionFolderPath))
            {
                // Any old folder with this ID is removed first so no stale files mix with the
                // copied ones.
                Directory.Delete(newExtensionFolderPath, recursive: true);
            }
        }
        catch
        {
            throw new MessageException(ResourcesHelper.GetValue("_General_UnableToDeleteExtensionFolder_0_", entryToInstall.ID));
        }

        try
        {
            // Files named "Extension.xml" are passed to CopyFolder separately from the rest of the
            // folder.
            FolderHelper.CopyFolder(sourceExtensionFolderPath, newExtensionFolderPath, new[] { "Extension.xml" });
        }
        catch
        {
            throw new MessageException(ResourcesHelper.GetValue("ManageExtensionDialog_UnableToExtractExtensionFiles_"));
        }

        if (extensionManagerToLoadInto != null)
        {
            // The manager receives its own copy of the entry; the caller's entry is the one saved
            // to the catalog.
            ExtensionCatalogEntry finalizedExtensionEntry = new ()
            {
                ID = entryToInstall.ID,
                Path = entryToInstall.Path,
                Version = entryToInstall.Version,
                Class = entryToInstall.Class,
                Parameters = entryToInstall.Parameters
            };

            await extensionManagerToLoadInto.LoadExtensionAsync(finalizedExtensionEntry, extensionsFolderPath, Array.Empty<string>());

            if (extensionManagerToLoadInto.GetExtension(entryToInstall.ID) == null)
            {
                // The extension has been copied, but could not be loaded - it is unusable and must not be registered or kept installed.
                UninstallExtensionFiles(installedExtensions, declaredExtensions, entryToInstall, newExtensionFolderPath, replacedUnusableRegistration);

                return false;
            }
        }

        try
        {
            // The entry is registered only after the files are copied and, when a manager is
            // given, loaded.
            declaredExtensions.Add(entryToInstall);
            installedExtensions.SaveExtensionsToFile(declaredExtensions.ToArray());
        }
        catch
        {
            throw new MessageException(ResourcesHelper.GetValue("_General_UnableToUpdateExtensionList_"));
        }

        return true;
    }

    /// <summary>
    /// Removes the registration and the files of an extension that could not be installed or loaded properly.
    /// </summary>
    private static void UninstallExtensionFiles(ExtensionCatalog catalog, IList<ExtensionCatalogEntry> declaredExtensions, ExtensionCatalogEntry installedEntry, string extensionFolderPath, bool updateCatalog)
    {
        try
        {
            ExtensionCatalogEntry registeredEntry = declaredExtensions.FirstOrDefault(c => c.ID == installedEntry.ID);

            if (registeredEntry != null)
            {
                declaredExtensions.Remove(registeredEntry);
                // A matching entry in the list forces a save so the catalog file matches the list.
                updateCatalog = true;
            }

            if (updateCatalog)
            {
                catalog.SaveExtensionsToFile(declaredExtensions.ToArray());
            }
        }
        catch (Exception error)
        {
            LogHelper.Error("Error removing the extension '" + installedEntry.ID + "' from the extension list after a failed installation.", error);
        }

        // The folder is deleted even if saving the catalog failed; each step logs its own errors
        // and never throws.
        try
        {
            if (Directory.Exists(extensionFolderPath))
            {
                Directory.Delete(extensionFolderPath, recursive: true);
            }
        }
        catch (Exception error)
        {
            LogHelper.Error("Error deleting the folder of the extension '" + installedEntry.ID + "' after a failed installation.", error);
        }
    }

    /// <summary>
    /// Returns false only when the element's parsed version lies outside minimum..current of the
    /// definition; a missing or unparsable version, or a missing element or definition, allows use.
    /// </summary>
    public static bool CanUseCustomListWithExtension(CustomListElementInfo element,
        ExtensionDefinition definition,
        out Version extensionVersion,
        out Version minimumVersion,
        out Version currentVersion)
    {
        extensionVersion = null;
        minimumVersion = null;
        currentVersion = null;

        if (element is not null && element.ExtensionVersion.IsNotNullOrWhiteSpace() && definition is not null &&
            Version.TryParse(element.ExtensionVersion, out extensionVersion))
        {
            var (current, minimum) = definition.GetCurrentAndMinimumVersionsOrDefault();
            currentVersion = current;
            minimumVersion = minimum;

            if (extensionVersion < minimumVersion || extensionVersion > currentVersion)
            {
                return false;
            }
        }

        return true;
    }

}
