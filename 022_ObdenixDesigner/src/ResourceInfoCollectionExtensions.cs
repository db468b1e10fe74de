/*
 * Turns a resource collection into a folder tree for the designer's explorer and offers lookups
 * over the collection: font extraction, prefix search, and conversion of pipe-separated lists
 * between resource paths and resource IDs. The tree builder first groups matching resources by
 * folder path. It then walks each folder's segments to find or create nested folder nodes under a
 * root, and hangs file leaves on the deepest one. Folder nodes pick up stored explorer state
 * through a dispatcher call on the main window. Font lookup reads font files from a temporary
 * package folder on disk, taken from the main window when not passed in.
 */
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace Obdenix.Designer
{
    internal static class ResourceInfoCollectionExtensions
    {
        /// <summary>
        /// The three shorter overloads forward to the four-argument version, with no parent and a
        /// selector that accepts every resource.
        /// </summary>
        public static TreeViewNodeItem ToTreeViewNode(this ResourceInfoCollection value)
        {
            return value.ToTreeViewNode((TreeViewNodeItem)null);
        }

        public static TreeViewNodeItem ToTreeViewNode(this ResourceInfoCollection value, TreeViewNodeItem parent)
        {
            return value.ToTreeViewNode(parent, (r) => true);
        }

        public static TreeViewNodeItem ToTreeViewNode(this ResourceInfoCollection value, Func<ResourceInfo, bool> selector)
        {
            return value.ToTreeViewNode(null, selector);
        }

        /// <summary>
        /// Always returns a new root node, even when the collection is null or empty or nothing
        /// passes the selector; in that case the root has no children.
        /// </summary>
        public static TreeViewNodeItem ToTreeViewNode(this ResourceInfoCollection value, TreeViewNodeItem parent, Func<ResourceInfo, bool> selector)
        {
            TreeViewRootNodeItem root = new TreeViewRootNodeItem("Resources", TreeViewNodeItemTypes.ResourceRoot) { Parent = parent, ToolTip = ResourcesHelper.GetValue("ResourceInfoCollectionExtensions_Add_ManageDifferentFiles") };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(root, root.GetType().GetProperty(nameof(TreeViewRootNodeItem.Name))), "ResourceInfoCollectionExtensions_Resources");

            // Joins a resource ID and a running counter into a dictionary key. The counter keeps
            // keys unique even for repeated IDs, and the ID is recovered later by splitting on
            // this character.
            char separator = (char)7;
            int sorted = 0;
            if (value != null && value.Count > 0)
            {
                Dictionary<string, Tuple<string, Dictionary<string, string>>> folderStructure = new Dictionary<string, Tuple<string, Dictionary<string, string>>>();
                Dictionary<string, ResourceInfo> resources = new Dictionary<string, ResourceInfo>();

                // Lua files are left out of the tree, and ordering by FileName fixes the order in
                // which resources are grouped and counted.
                foreach (ResourceInfo resource in value.ToList().Where(r => !r.Path.EndsWith(".lua", StringComparison.InvariantCultureIgnoreCase)).OrderBy(r => r.FileName))
                {
                    if (selector(resource))
                    {
                        string id = resource.ID;
                        string path = resource.Path;
                        string vis = resource.VisibleName;
                        // The folder is everything before the last slash: 'images/icons/a.png'
                        // gives 'images/icons'. A path without a slash goes under '/', which maps
                        // to the root.
                        string folderPath = path.LastIndexOf('/') == -1 ? "/" : path.Substring(0, path.LastIndexOf('/'));
                        // Grouping uses the lower-cased path, so 'Images' and 'images' share one
                        // folder, while Item1 keeps the casing of the first resource seen.
                        string folderPathLower = folderPath.ToLowerInvariant();
                        string key = $"{id}{separator}{sorted++}";

                        if (folderStructure.ContainsKey(folderPathLower))
                        {
                            if (!folderStructure[folderPathLower].Item2.ContainsKey(key))
                            {
                                folderStructure[folderPathLower].Item2.Add(key, vis);
                            }
                        }
                        else
                        {
                            folderStructure.Add(folderPathLower, new Tuple<string, Dictionary<string, string>>(folderPath, new Dictionary<string, string>() { { key, vis } }));
                        }

                        // Maps the key back to its resource so the leaf built later can carry it
                        // as its Object.
                        resources[key] = resource;
                    }
                }

                if (folderStructure.Count > 0)
                {
                    foreach (KeyValuePair<string, Tuple<string, Dictionary<string, string>>> item in folderStructure)
                    {
                        TreeViewNodeItem tempNode = root;
                        var folderPath = item.Value.Item1;
                        if (folderPath != "/")
                        {
                            var pathSegments = folderPath.Split('/');
                            for (int p = 0; p < pathSegments.Length; p++)
                            {
                                var pathSegment = pathSegments[p];
                                // An existing child with the segment's name (ignoring case) is
                                // reused. If there is none, or the current node itself has that
                                // name, a new folder node is created below it.
                                if (!tempNode.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase))
                                {
                                    var nextChild = tempNode.Children.OfType<TreeViewNodeItem>().FirstOrDefault(n => n.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase));
                                    if (nextChild != null)
                                    {
                                        tempNode = nextChild;
                                        continue;
                                    }
                                }

                                // The node's Data is the segments up to this one joined by
                                // backslashes, e.g. 'images\icons' for the second segment of
                                // 'images/icons'. This is also the key used to find its explorer
                                // state.
                                StringBuilder nodeDataPath = new StringBuilder();
                                for (int i = 0; i <= p; i++)
                                {
                                    nodeDataPath.Append(pathSegments[i]).Append("\\");
                                }
                                TreeViewNodeItem viewItem = new TreeViewNodeItem(pathSegment, TreeViewNodeItemTypes.ResourceFolder, nodeDataPath.ToString().TrimEnd('\\')) { Parent = tempNode };
                                SetPackageExplorerItemInfo(viewItem);
                                tempNode.AddNodeSorted(viewItem);
                                // The new node becomes the parent for the next segment, so later
                                // folders with the same prefix find it as an existing child.
                                tempNode = viewItem;
                            }
                        }

                        foreach (KeyValuePair<string, string> file in item.Value.Item2.Where(f => !f.Equals("_5468696c6fpbfunctions.lua") && !f.Equals("_5468696c6rpbfunctions.lua")))
                        {
                            // A key made of 'abc', the separator and '3' splits back to the
                            // resource ID 'abc'. The leaf shows the resource's VisibleName and
                            // carries that ID as its data.
                            string id = file.Key.Split(separator)[0];
                            string filename = file.Value;

                            ResourceInfo resource = null;
                            if (resources.TryGetValue(file.Key, out ResourceInfo r)) resource = r;

                            tempNode.AddLeafSorted(new TreeViewLeafItem(filename, TreeViewLeafItemTypes.Resource, id) { Parent = tempNode, Object = resource });
                        }
                    }
                }
            }

            return root;
        }

        /// <summary>
        /// Collects the fonts inside the collection's font resource files, keyed by display name.
        /// The resource at exceptFontResourcePath is skipped, and only FileResourceInfo entries
        /// whose file exists under the temporary folder are read.
        /// </summary>
        public static IList<FontData> GetFonts(this ResourceInfoCollection value, string tempPackageResourcesFolderPath = null, string exceptFontResourcePath = null)
        {
            SortedList<string, FontData> fonts = new SortedList<string, FontData>();
            if (value != null)
            {
                // Without an explicit folder, the main window's temporary package folder is used;
                // if that is also null, the call fails with InvalidOperationException.
                if (tempPackageResourcesFolderPath is null) tempPackageResourcesFolderPath = MainWindow.Current.ViewModel.TempPackageResourcesFolderPath;
                if (tempPackageResourcesFolderPath is null) throw new InvalidOperationException("TempPackageResourcesFolderPath variable not defined.");

                List<string> installedFontNames = new List<string>();

                foreach (ResourceInfo resource in value)
                {
                    if (!resource.Path.Equals(exceptFontResourcePath) && Obdenix.Designer.Helpers.FileHelper.GetResourceType(resource.Path) == ResourceInfoTypes.Font)
                    {
                        string resourceFilePath = Path.Combine(tempPackageResourcesFolderPath, resource.Path);

                        if (File.Exists(resourceFilePath) && (resource is FileResourceInfo))
                        {
                            foreach (FontFamily systemFont in Fonts.GetFontFamilies(resourceFilePath))
                            {
                                string fontPath = systemFont.Source;
                                // A family Source ends in '#' followed by the family name. The
                                // text after the last '#' becomes the font name, and sources with
                                // no '#' or nothing after it are skipped.
                                int index = fontPath.LastIndexOf('#');
                                if (index > -1 && index < fontPath.Length - 1)
                                {
                                    FontData font = new FontData(fontPath.Substring(index + 1), resource.Path);
                                    // installedFontNames records each display name added, so a
                                    // later font with the same display name is skipped.
                                    if (!installedFontNames.Contains(font.DisplayName)) { fonts.Add(font.DisplayName, font); installedFontNames.Add(font.DisplayName); }
                                }
                            }
                        }
                    }                   
                }
            }

            return fonts.Values;
        }

        /// <summary>
        /// Backslashes in folderPath become forward slashes to match resource paths, and each
        /// resource whose path starts with that text is yielded. A null collection or a null or
        /// empty folder yields nothing. Being an iterator, it does this only when enumerated.
        /// </summary>
        public static IEnumerable<ResourceInfo> GetResourcesBelowPath(this ResourceInfoCollection value, string folderPath)
        {
            if (value != null && !StringExtensions.IsNullOrEmpty(folderPath))
            {
                folderPath = folderPath.Replace("\\", "/");
                foreach (ResourceInfo resource in value)
                {
                    if (resource.Path.StartsWith(folderPath)) yield return resource;
                }
            }
        }

        public static string ToStringRepresentation(this ResourceInfoCollection value)
        {
            // IDs joined by '|', e.g. 'a|b'; a null or empty collection gives an empty string.
            if (value != null && value.Count > 0) return string.Join("|", value.Select(r => r.ID));
            return string.Empty;
        }

        public static bool TryConvertPathsToResourceIDsIfNeeded(this ResourceInfoCollection value, string text, out string replacementText)
        {
            return TryConvertPathsToResourceIDsIfNeeded(value, text, out replacementText, out _);
        }

        /// <summary>
        /// Only the first entry decides: if it is not a resource ID, the text is taken as paths and
        /// every entry is resolved by ID, path or source value, with unresolved entries dropped.
        /// E.g. 'a.png||b.png' splits into two paths, and if only a.png resolves, the replacement
        /// is its ID alone. Returns false, with both outputs null, when the collection is null or
        /// empty, the text already starts with an ID, or nothing resolves.
        /// </summary>
        public static bool TryConvertPathsToResourceIDsIfNeeded(this ResourceInfoCollection value, string text, out string replacementText, out ResourceInfoCollection resources)
        {
            if (value != null && value.Count > 0)
            {
                string[] resourcePaths = (text ?? string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> newResourceIDs = new List<string>();

                if (resourcePaths.Length > 0 && !ResourceInfo.IsResourceId(resourcePaths[0]))
                {
                    resources = new ResourceInfoCollection();
                    foreach (string resourcePath in resourcePaths)
                    {
                        ResourceInfo resource = value.GetByIdOrPathOrSourceValue(resourcePath);
                        if (resource != null && resource.ID.IsNotNullOrWhiteSpace())
                        {
                            newResourceIDs.Add(resource.ID);
                            resources.Add(resource);
                        }
                    }

                    if (newResourceIDs.Count > 0)
                    {
                        replacementText = string.Join("|", newResourceIDs);
                        return true;
                    }
                }
            }
            replacementText = null;
            resources = null;
            return false;
        }

        public static bool TryConvertResourceIDsToPathsIfNeeded(this ResourceInfoCollection value, string text, out string replacementText)
        {
            return TryConvertResourceIDsToPathsIfNeeded(value, text, out replacementText, out _);
        }

        /// <summary>
        /// Reverse of the path conversion: runs only when the first entry is a resource ID,
        /// resolves each entry by ID alone, drops those with no resource or a blank path, and
        /// returns false with null outputs when nothing converts.
        /// </summary>
        public static bool TryConvertResourceIDsToPathsIfNeeded(this ResourceInfoCollection value, string text, out string replacementText, out ResourceInfoCollection resources)
        {
            if (value != null && value.Count > 0)
            {
                string[] resourceIDs = (text ?? string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> newResourcePaths = new List<string>();

                if (resourceIDs.Length > 0 && ResourceInfo.IsResourceId(resourceIDs[0]))
                {
                    resources = new ResourceInfoCollection();
                    foreach (string resourceID in resourceIDs)
                    {
                        ResourceInfo resource = value.GetById(resourceID);
                        if (resource != null && resource.Path.IsNotNullOrWhiteSpace())
                        {
                            newResourcePaths.Add(resource.Path);
                            resources.Add(resource);
                        }
                    }

                    if (newResourcePaths.Count > 0)
                    {
                        replacementText = string.Join("|", newResourcePaths);
                        return true;
                    }
                }
            }
            replacementText = null;
            resources = null;
            return false;
        }

        /// <summary>
        /// Runs on the main window's dispatcher. Looks up stored explorer info for resource folders
        /// by the node's Data path and assigns it, leaving the node unchanged if any link in the
        /// chain is missing.
        /// </summary>
        private static void SetPackageExplorerItemInfo(TreeViewNodeItem tempNode)
        {
            WindowExtensions.TryRunWithDispatcher(MainWindow.Current, () =>
            {
                if (MainWindow.Current?.ViewModel?.Package?.PackageExplorerInfo?.PackageExplorerFoldersInfo is { } packageExplorerFoldersInfo &&
                    packageExplorerFoldersInfo.TryGetValue(TreeViewNodeItemTypes.ResourceFolder, out Dictionary<string, PackageExplorerItemInfo> dictionary) &&
                    dictionary.TryGetValue(tempNode.Data, out PackageExplorerItemInfo info)) tempNode.PackageExplorerItemInfo = info;
            });
        }
    }
}
