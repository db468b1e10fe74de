using Obdenix.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    ///     Class to manage folders.
    /// </summary>
    internal class FolderHelper
    {
        public const string ObdenixFolderName = "Obdenix";
        public const string ExtensionsFolderName = "Extensions";
        /// <summary>
        /// Extensions for this runtime live in their own subfolder, so they stay apart from files
        /// in the old parent folder.
        /// </summary>
        public const string ExtensionsNET8FolderName = "__NT__";

        /// <summary>
        ///     Returns the path to the root extension folder of the designer.
        /// </summary>
        public static string GetExtensionsFolderPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                ObdenixFolderName,
                ExtensionsFolderName,
                ExtensionsNET8FolderName);
        }

        /// <summary>
        ///     Returns the path to the OLD root extension folder of the designer.
        ///     This method can be used to delete the old folder.
        /// </summary>
        public static string GetExtensionsOldFolderPath()
        {
            // This is the parent of the current folder, so deleting it recursively also removes
            // the current extensions.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                ObdenixFolderName,
                ExtensionsFolderName);
        }

        /// <summary>
        ///     Returns the local extensions folder of a package, which is always [TempPackageFolder]\[ExtensionsFolderName].
        /// </summary>
        /// <param name="tempPackageFolderPath">The temp package folder path that contains the unpacked .pbea file.</param>
        public static string GetExtensionsPackageFolderPath(string tempPackageFolderPath)
        {
            return Path.Combine(tempPackageFolderPath, ExtensionsFolderName);
        }

        /// <summary>
        ///     Cleans the extensions folder path.
        /// </summary>
        /// <param name="tempPackageFolderPath">The path to the temporary package folder.</param>
        public static void CleanExtensionsPackageFolderPath(string tempPackageFolderPath)
        {
            string directory = GetExtensionsPackageFolderPath(tempPackageFolderPath);
            // Deletes recursively, and does nothing if the folder is absent.
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        /// <summary>
        ///     Checks if the checked file exists in the given folder.
        /// </summary>
        /// <param name="folderPath">The path to the folder.</param>
        /// <param name="fileName">The name of the checked file.</param>
        /// <returns>True if the file exists, otherwise false.</returns>
        public static bool IsCheckedFileAvailable(string folderPath, string fileName = "checked")
        {
            // Blank arguments return false instead of throwing.
            if (folderPath.IsNullOrWhiteSpace() || fileName.IsNullOrWhiteSpace())
                return false;
            return File.Exists(Path.Combine(folderPath, fileName));
        }

        /// <summary>
        ///     Creates a checked file in the given folder.
        /// </summary>
        /// <param name="folderPath">The path to the folder.</param>
        /// <param name="fileName">The name of the checked file.</param>
        public static void CreateCheckedFile(string folderPath, string fileName = "checked")
        {
            // Creates an empty marker file, or truncates an existing one; the handle is closed at
            // once so the file is not left locked.
            File.Create(Path.Combine(folderPath, fileName)).Dispose();
        }

        /// <summary>
        ///     Copies the folder.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="ignoreFileNames">File names that are not copied.</param>
        public static void CopyFolder(string source, string target, params string[] ignoreFileNames)
        {
            if (Directory.Exists(source))
            {
                Directory.CreateDirectory(target);
                var files = Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    var filename = Path.GetFileName(file);
                    // Matching is by bare file name, so an ignored name is skipped in every
                    // subfolder.
                    if (ignoreFileNames.Contains(filename))
                        continue;
                    // Keeps the path relative to the source, so the subfolder layout is recreated
                    // under the target.
                    var targetFile = Path.Combine(target, file.Replace(source, string.Empty).TrimStart('\\'));
                    // ReSharper disable once AssignNullToNotNullAttribute
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    // Overwrites existing target files.
                    File.Copy(file, Path.Combine(target, targetFile), true);
                }
            }
        }

        /// <summary>
        /// Reads the folder structure recursively beginning at the given root directory
        /// and returns a dictionary mapping all folders to their files. This includes empty
        /// folders which will be associated with an empty list.
        /// </summary>
        /// <param name="tempResxFolder">The folder.</param>
        public static IDictionary<string, IList<string>> GetResourceFileMap(string tempResxFolder)
        {
            tempResxFolder.ThrowIfNullOrWhiteSpace(nameof(tempResxFolder));

            var folders = Directory.GetDirectories(tempResxFolder, "*", SearchOption.AllDirectories);
            var files = Directory.GetFiles(tempResxFolder, "*", SearchOption.AllDirectories);

            // The sorted keys put each parent before its children.
            var fileMap = new SortedDictionary<string, IList<string>>();
            // The root is added so files lying directly in it have a key, and it is removed again
            // before returning.
            fileMap.Add(tempResxFolder, new List<string>());
            folders.ForEach(d => fileMap.Add(d, new List<string>()));

            foreach (var f in files)
                fileMap[Path.GetDirectoryName(f)!].Add(Path.GetFileName(f));

            // Only subfolders are returned, and empty ones keep an empty list.
            fileMap.Remove(tempResxFolder);
            return fileMap;
        }

        /// <summary>
        /// Iterates through all folders and finds those with no associated files.
        /// </summary>
        /// <param name="tempResxFolder">The folder for where to look for empty folders.</param>
        /// <returns>Returns a list of empty folders.</returns>
        public static IEnumerable<string> GetEmptyResourceFolders(string tempResxFolder)
        {
            return GetResourceFileMap(tempResxFolder)
                .Where(i => i.Value.Count == 0)
                .Reverse()
                .Select(i => i.Key);
        }

        /// <summary>
        /// Iterates through all folders and finds those with no associated files.
        /// </summary>
        /// <param name="fileMap">The map of folders to their files.</param>
        /// <returns>Returns a list of empty folders.</returns>
        public static IEnumerable<string> GetEmptyResourceFolders(
            IDictionary<string, IList<string>> fileMap)
        {
            // A null map gives an empty sequence. Reverse only puts children first if the map is
            // sorted, as the one from GetResourceFileMap is.
            return fileMap?
                       .Where(i => i.Value.Count == 0)
                       .Reverse()
                       .Select(i => i.Key) ??
                   Enumerable.Empty<string>();
        }
    }
}
