/*
 * Keeps the package model (Package.Screens, Package.Resources, Package.FunctionScripts), the
 * package explorer tree and the files under TempPackageResourcesFolderPath in step with one
 * another. The screen methods reorder or duplicate screens, then point the designer at the right
 * index, reload the quick access list and raise HasChanges on Package. The resource methods copy,
 * create, move or delete files on disk, store each resource's Path relative to the temporary
 * folder with forward slashes, and then add, move or remove the matching tree item. Folder moves
 * and deletes recurse through TreeViewNodeItem children, whose Data holds the folder's relative
 * path. Script leaves carry a (screen, script) tuple in Object, and script changes raise
 * ScriptsPackageExplorerItems so the scripts view rebuilds.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer.ViewModels
{
    internal partial class MainWindowViewModel : ViewModelBase
    {
        #region Methods

        /// <summary>
        /// Does nothing if either argument is null. Otherwise it clones the screen, strips every
        /// control whose Fixed flag is false, and appends the copy to the end of Package.Screens.
        /// Slave instances, script references and script folder paths are then carried over to the
        /// copy. A tree node for the copy is added under the same parent as the source node.
        /// </summary>
        public void DuplicateScreenOnlyFixedControls(TreeViewNodeItem treeViewNodeItem, ScreenInfo screen, string title)
        {
            if (treeViewNodeItem != null && screen != null)
            {
                ScreenInfo duplicatedScreen = screen.Clone() as ScreenInfo;
                // A null or empty title leaves the copy with a null Title rather than an empty
                // string.
                duplicatedScreen.Title = title.IsNullOrEmpty() ? null : title;

                // ToArray takes a snapshot of the non-fixed controls, so removing them from
                // duplicatedScreen.Controls does not change the sequence being enumerated.
                foreach (ControlInfo control in duplicatedScreen.Controls.Where((c) => !c.Fixed).ToArray())
                {
                    _ = duplicatedScreen.Controls.Remove(control);
                }

                Package.Screens.Add(duplicatedScreen);

                ComponentHelper.ReassignSlaveInstancesForDuplicatedScreen(duplicatedScreen);
                // The original title is read from screen, because duplicatedScreen.Title has
                // already been overwritten above.
                UpdateDuplicatedScreenInScripts(duplicatedScreen, screen.Title);

                bool scriptFolderPathsDuplicated = Package.DuplicateScreenInScriptFolderPaths(screen, duplicatedScreen, screen.Title, duplicatedScreen.Title);

                TreeViewNodeItem sourceTreeViewNodeItem = duplicatedScreen.ToTreeViewNode();
                sourceTreeViewNodeItem.Parent = treeViewNodeItem.Parent;
                // When the source node has no parent, the new node is built but is not attached
                // anywhere in the tree.
                treeViewNodeItem.Parent?.Children.Add(sourceTreeViewNodeItem);

                // The scripts explorer is rebuilt only if a remaining fixed control has an event
                // with a script, or if folder paths were duplicated. The e?.Script test lets null
                // entries in an Events list pass without throwing.
                if (duplicatedScreen.Controls.SelectMany((c) => c.Events).Any((e) => e?.Script != null) | scriptFolderPathsDuplicated)
                {
                    UpdateScriptsInPackageExplorer(false);
                }
            }
        }

        /// <summary>
        /// Moves a screen one step up or down and clamps at both ends. The same from and to indexes
        /// are applied to Package.Screens and to the tree parent's Children, so this relies on the
        /// tree listing screens in the same order as the package.
        /// </summary>
        public void MoveScreen(TreeViewNodeItem treeViewNodeItem, ScreenInfo screen, bool moveUp)
        {
            if (treeViewNodeItem != null && screen != null)
            {
                int index = Package.Screens.IndexOf(screen);
                int newIndex = 0;

                if (moveUp)
                {
                    // Example: index 3 moving up goes to 2. Index 0 stays at 0, which makes both
                    // Move calls no-ops.
                    newIndex = index == 0 ? 0 : index - 1;
                }
                else
                {
                    // Example: with 5 screens, index 2 moving down goes to 3, while index 4 stays
                    // at 4.
                    newIndex = index == Package.Screens.Count - 1 ? Package.Screens.Count - 1 : index + 1;
                }

                Package.Screens.Move(index, newIndex);
                treeViewNodeItem.Parent.Children.Move(index, newIndex);

                // The selection follows the moved screen, and the designer is then switched to
                // show it at its new position.
                CurrentScreenIndex = newIndex;

                MainWindow.Current.SetDesignerScreen(newIndex);
                MainWindow.Current.ScreensQuickAccessControl.Reload();

                // The change notification is raised on Package rather than on this view model.
                Package.RaisePropertyChanged(nameof(HasChanges));
            }
        }

        /// <summary>
        /// Drops the source screen onto the target screen's position. It returns without changes if
        /// either item is null, if either Object is not a ScreenInfo, if either screen is missing
        /// from Package.Screens, or if both screens are at the same position.
        /// </summary>
        public void MoveScreen(TreeViewBaseItem treeViewNodeSourceItem, TreeViewBaseItem treeViewNodeTargetItem)
        {
            if (treeViewNodeSourceItem == null || treeViewNodeTargetItem == null)
            {
                return;
            }

            if (treeViewNodeSourceItem.Object is not ScreenInfo screen || treeViewNodeTargetItem.Object is not ScreenInfo target)
            {
                return;
            }

            ScreenInfoCollection screens = Package.Screens;
            int sourceScreenPositon = screens.IndexOf(screen);
            int targetScreenPositon = screens.IndexOf(target);



            if (sourceScreenPositon == -1 || targetScreenPositon == -1 || sourceScreenPositon == targetScreenPositon)
            {
                return;
            }

            // ObservableCollection.Move removes the item and inserts it at the target index. The
            // screen therefore lands exactly where the target was, and every screen in between
            // shifts one place toward the source's old position.
            screens.Move(sourceScreenPositon, targetScreenPositon);

            TreeViewNodeItem treeViewNodeItemParent = treeViewNodeSourceItem.Parent;
            // Tree children are reordered, and the current index adjusted, only when both items
            // share a parent. The current index is compared with tree positions, so this relies on
            // the tree and package orders matching.
            if (treeViewNodeItemParent != null && treeViewNodeItemParent == treeViewNodeTargetItem.Parent)
            {
                ObservableCollection<object> items = treeViewNodeItemParent.Children;
                var sourceItemPositon = items.IndexOf(treeViewNodeSourceItem);
                var targetItemPositon = items.IndexOf(treeViewNodeTargetItem);

                if (sourceItemPositon != -1 && targetItemPositon != -1)
                {
                    items.Move(sourceItemPositon, targetItemPositon);
                }

                // If the drop lands on the displayed index, a different screen now sits there, so
                // the same index is reloaded. If the displayed screen itself moved, the index
                // follows it to the target.
                if (targetItemPositon == CurrentScreenIndex)
                {
                    MainWindow.Current.SetDesignerScreen(CurrentScreenIndex);
                }
                else if (sourceItemPositon == CurrentScreenIndex)
                {
                    CurrentScreenIndex = targetItemPositon;
                    MainWindow.Current.SetDesignerScreen(CurrentScreenIndex);
                }
                else if (sourceItemPositon < CurrentScreenIndex && targetItemPositon > CurrentScreenIndex)
                {
                    CurrentScreenIndex--;
                    MainWindow.Current.SetDesignerScreen(CurrentScreenIndex);
                }
                else if (sourceItemPositon > CurrentScreenIndex && targetItemPositon < CurrentScreenIndex && targetItemPositon != -1)
                {
                    CurrentScreenIndex++;
                    MainWindow.Current.SetDesignerScreen(CurrentScreenIndex);
                }
            }

            // This runs even when the parents differ and only the package list was reordered.
            MainWindow.Current.ScreensQuickAccessControl.Reload();
            Package.RaisePropertyChanged(nameof(HasChanges));
        }

        /// <summary>
        /// Adds a script
        /// </summary>
        /// <param name="functionScript">Function script to add</param>
        /// <param name="treeViewNodeItem">Function script tree view node item</param>
        /// <returns>The added script leaf item</returns>
        public TreeViewLeafItem AddFunctionScriptAsync(FunctionScriptInfo functionScript, TreeViewNodeItem treeViewNodeItem)
        {
            // Add function script to package
            Package.FunctionScripts.Add(functionScript);

            // Prepare tree view item
            (object screen, ScriptInfo script) screenScript = (null, functionScript);
            // The leaf's Data is the function name, which DeleteFunctionScript later uses as the
            // lookup key. Object is a (null, script) tuple, and
            // DeletePackageExplorerScriptLeafItemByScript matches leaves by this
            // ValueTuple<object, ScriptInfo> shape.
            TreeViewLeafItem leaf = new TreeViewLeafItem(functionScript.Name, TreeViewLeafItemTypes.FunctionScript, functionScript.Name)
            {
                Parent = treeViewNodeItem,
                Object = screenScript
            };

            // Add tree view item alphabetical sorted
            treeViewNodeItem.AddLeafSorted(leaf);

            RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));

            return leaf;
        }

        /// <summary>
        /// Adds a resource
        /// </summary>
        /// <param name="resource">Resource to add</param>
        /// <param name="treeViewNodeItem">Resource tree view node item</param>
        public void AddResource(ResourceInfo resource, TreeViewNodeItem treeViewNodeItem)
        {
            // No file is copied here. The resource is registered first and its Path is derived
            // from the target folder.
            Package.Resources.Add(resource);

            // Node Data is the folder's path. Any TempPackageResourcesFolderPath text in it is
            // removed so the result stays relative.
            string path = treeViewNodeItem.Data ?? string.Empty;
            path = path.Replace(TempPackageResourcesFolderPath, string.Empty);
            // The last path segment of UrlPath (for URL resources) or of FileName (for all others)
            // is appended to the folder. Example: Data "images" and FileName "C:\x\logo.png" give
            // "images/logo.png". A null Data gives "/logo.png", which TrimStart turns into
            // "logo.png".
            resource.Path = (path + "/" + (resource is UrlResourceInfo ? (resource as UrlResourceInfo).UrlPath : resource.FileName).Replace('\\', '/').Split('/').Last()).Replace('\\', '/').TrimStart('/');

            // Leaf Data is the resource ID, which GetByIdOrPathOrSourceValue later resolves back
            // to the resource.
            treeViewNodeItem.AddLeafSorted(new TreeViewLeafItem(resource.VisibleName, TreeViewLeafItemTypes.Resource, resource.ID)
            {
                Parent = treeViewNodeItem,
                Object = resource
            });
        }

        /// <summary>
        /// Adds a hub resource
        /// </summary>
        /// <param name="resource">Resource to add</param>
        /// <param name="treeViewNodeItem">Resource tree view node item</param>
        public void AddHubResource(HubResourceInfo resource, TreeViewNodeItem treeViewNodeItem)
        {
            // Unlike AddResource, no Path is set here and no file is involved.
            Package.Resources.Add(resource);

            treeViewNodeItem.AddLeafSorted(new TreeViewLeafItem(resource.VisibleName, TreeViewLeafItemTypes.Resource, resource.ID)
            {
                Parent = treeViewNodeItem,
                Object = resource
            });
        }

        /// <summary>
        /// Adds a resource
        /// </summary>
        /// <param name="resource">Resource to add</param>
        /// <param name="treeViewNodeItem">Resource tree view node item</param>
        public ResourceInfo AddNetworkShareFileDirectResource(NetworkShareFileDirectResourceInfo resource, TreeViewNodeItem treeViewNodeItem)
        {
            // FilePath may contain script code. It is evaluated with a null context only to find
            // the real file name, and resource.FilePath itself is left unchanged.
            string evaluatedPath = ScriptHelper.ContainsCode(resource.FilePath) ? ScriptHelper.EvalText(resource.FilePath, null) : resource.FilePath;

            Package.Resources.Add(resource);

            string fileName = Path.GetFileName(evaluatedPath);
            string path = treeViewNodeItem.Data ?? string.Empty;
            path = path.Replace(TempPackageResourcesFolderPath, string.Empty);
            // Example: Data "docs" and an evaluated path ending in "report.pdf" give
            // "docs/report.pdf".
            resource.Path = (path + "/" + fileName).Replace('\\', '/').TrimStart('/');

            // The leaf is appended with Children.Add, not inserted in sorted order.
            treeViewNodeItem.Children.Add(new TreeViewLeafItem(resource.VisibleName, TreeViewLeafItemTypes.Resource, resource.ID)
            {
                Parent = treeViewNodeItem,
                Object = resource
            });

            return resource;
        }

        /// <summary>
        /// Adds a resource
        /// </summary>
        /// <param name="sourceFilePath">Resource source path</param>
        /// <param name="resourceName">Resource name</param>
        public async Task<ResourceInfo> AddResourceAsync(string sourceFilePath, string resourceName)
        {
            // The file is copied into the root of the temporary resources folder under its
            // original file name. GetOrThrowIfNull makes a null source path an exception.
            string fileName = Path.GetFileName(sourceFilePath.GetOrThrowIfNull(nameof(sourceFilePath)));
            string targetFilePath = Path.Combine(TempPackageResourcesFolderPath, fileName);

            // CopyResourceAsync keeps an existing target file as it is. If a file with this name
            // is already present, its contents are what the new resource refers to.
            ResourceInfo resource = await CopyResourceAsync(sourceFilePath, targetFilePath);
            resource.Name = resourceName;

            // Only one Lua function resource allowed
            if (fileName != "_5468696c6fpbfunctions.lua" && fileName != "_5468696c6rpbfunctions.lua" || !Package.Resources.Any((r) => r.FileName == "_5468696c6fpbfunctions.lua" || r.FileName == "_5468696c6rpbfunctions.lua"))
            {
                // Reached unless the file is one of the two reserved Lua function names and a
                // resource with either name already exists. In that case the file is still copied
                // and the resource is still returned, but it is not added to Package.Resources.
                Package.Resources.Add(resource);
            }

            return resource;
        }

        /// <summary>
        /// Adds a resource
        /// </summary>
        /// <param name="sourceFilePath">Resource source path</param>
        /// <param name="resourceName">Resource name</param>
        /// <param name="treeViewNodeItem">Resource tree view node item</param>
        public async Task<ResourceInfo> AddResourceAsync(string sourceFilePath, string resourceName, TreeViewNodeItem treeViewNodeItem)
        {
            string fileName = Path.GetFileName(sourceFilePath.GetOrThrowIfNull(nameof(sourceFilePath)));
            // The target is the temporary folder, then the node's Data (or nothing if Data is
            // null), then the file name. Example: Data "img" and "a.png" give the temporary folder
            // path plus "img\a.png".
            string targetFilePath = Path.Combine(TempPackageResourcesFolderPath, treeViewNodeItem.GetOrThrowIfNull(nameof(treeViewNodeItem)).Data ?? string.Empty, fileName);

            ResourceInfo resource = await CopyResourceAsync(sourceFilePath, targetFilePath);
            resource.Name = resourceName;
            // This overload has no check for the reserved Lua function names and always adds the
            // resource to the package.
            Package.Resources.Add(resource);
            treeViewNodeItem.Children.Add(new TreeViewLeafItem(resource.VisibleName, TreeViewLeafItemTypes.Resource, resource.ID)
            {
                Parent = treeViewNodeItem,
                Object = resource
            });

            return resource;
        }

        /// <summary>
        /// Adds a resource and saves file
        /// </summary>
        /// <param name="resource">Resource to add</param>
        /// <param name="fileName">Resource file name</param>
        /// <param name="bytes">Resource file content</param>
        /// <param name="treeViewNodeItem">Resource tree view node item</param>
        public async Task AddResourceAsync(ResourceInfo resource, string fileName, byte[] bytes, TreeViewNodeItem treeViewNodeItem)
        {
            // With null bytes no file is written, but the resource and its leaf are still added.
            if (bytes != null)
            {
                // The file goes to the root of the temporary folder, whatever folder the tree node
                // stands for.
                string targetFilePath = Path.Combine(TempPackageResourcesFolderPath, fileName);
                File.WriteAllBytes(targetFilePath, bytes);
            }

            Package.Resources.Add(resource);
            treeViewNodeItem.Children.Add(new TreeViewLeafItem(resource.VisibleName, TreeViewLeafItemTypes.Resource, resource.ID)
            {
                Parent = treeViewNodeItem,
                Object = resource
            });
        }

        /// <summary>
        /// Copies a package resource file from source to target
        /// </summary>
        /// <param name="sourceFilePath">Resource source path</param>
        /// <param name="targetFilePath">Resource target path</param>
        public async Task<ResourceInfo> CopyResourceAsync(string sourceFilePath, string targetFilePath)
        {
            // Both paths must be non-null and non-empty. An existing target is left as it is and
            // no copy happens. The returned FileResourceInfo carries only Path, and callers set
            // Name.
            sourceFilePath.ThrowIfNullOrEmpty(nameof(sourceFilePath));
            targetFilePath.ThrowIfNullOrEmpty(nameof(targetFilePath));

            if (!File.Exists(targetFilePath))
            {
                using (FileStream sourceFile = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (FileStream targetFile = new FileStream(targetFilePath, FileMode.Create))
                    {
                        await sourceFile.CopyToAsync(targetFile);
                    }
                }
            }

            // Example: temporary folder "C:\tmp\res" and target "C:\tmp\res\img\a.png" give
            // "\img\a.png", then "/img/a.png", then "img/a.png".
            string path = targetFilePath.Replace(TempPackageResourcesFolderPath, string.Empty).Replace('\\', '/').TrimStart('/');

            return new FileResourceInfo
            {
                Path = path
            };
        }

        /// <summary>
        /// Replaces a package resource
        /// </summary>
        /// <param name="sourceFilePath">Resource source path</param>
        /// <param name="treeViewNodeItem">Resource target treeview node item</param>
        public async Task<ResourceInfo> ReplaceResourceAsync(string sourceFilePath, TreeViewNodeItem treeViewNodeItem)
        {
            // The old resource is found by the incoming file name alone, not by the folder. The
            // file on disk is then overwritten and the two entries are swapped in
            // Package.Resources. The tree is not updated here.
            string fileName = Path.GetFileName(sourceFilePath.GetOrThrowIfNull(nameof(sourceFilePath)));
            string targetFilePath = Path.Combine(TempPackageResourcesFolderPath, treeViewNodeItem.GetOrThrowIfNull(nameof(treeViewNodeItem)).Data ?? string.Empty, fileName);

            ResourceInfo oldItem = Package.Resources.GetByFileName(fileName);
            ResourceInfo newItem = await CopyAndReplaceResourceAsync(sourceFilePath, targetFilePath);
            Package.Resources.Replace(oldItem, newItem);

            return newItem;
        }

        /// <summary>
        /// Copies a package resource with replacing
        /// </summary>
        /// <param name="sourceFilePath">Resource source path</param>
        /// <param name="targetFilePath">Resource target path</param>
        public async Task<ResourceInfo> CopyAndReplaceResourceAsync(string sourceFilePath, string targetFilePath)
        {
            sourceFilePath.ThrowIfNullOrEmpty(nameof(sourceFilePath));
            targetFilePath.ThrowIfNullOrEmpty(nameof(targetFilePath));

            // Unlike CopyResourceAsync, an existing target is deleted first, so the copy always
            // takes place.
            if (File.Exists(targetFilePath))
            {
                File.Delete(targetFilePath);
            }
            
            using (FileStream sourceFile = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream targetFile = new FileStream(targetFilePath, FileMode.Create))
                {
                    await sourceFile.CopyToAsync(targetFile);
                }
            }

            string path = targetFilePath.Replace(TempPackageResourcesFolderPath, string.Empty).Replace('\\', '/').TrimStart('/');

            return new FileResourceInfo
            {
                Path = path
            };
        }

        /// <summary>
        /// Creates a package resource file
        /// </summary>
        /// <param name="targetFilePath">Resource target path</param>
        public async Task<ResourceInfo> CreateResourceAsync(string targetFilePath)
        {
            // Creates an empty file only if none exists. The using block closes the new stream at
            // once so the file is not left open. Path is derived the same way as in the copy
            // methods.
            targetFilePath.ThrowIfNullOrEmpty(nameof(targetFilePath));

            if (!File.Exists(targetFilePath))
            {
                using (File.Create(targetFilePath))
                {
                }
            }

            string path = targetFilePath.Replace(TempPackageResourcesFolderPath, string.Empty).Replace('\\', '/').TrimStart('/');

            return new FileResourceInfo
            {
                Path = path
            };
        }

        /// <summary>
        /// Moves a resource
        /// </summary>
        /// <param name="sourceLeafItem">Resource source tree view leaf item</param>
        /// <param name="targetNodeItem">Resource target tree view node item</param>
        public void MoveResource(TreeViewLeafItem sourceLeafItem, TreeViewNodeItem targetNodeItem)
        {
            // Acts only when the target folder's Data differs from the current parent's Data, with
            // null and empty treated as equal. The file is moved before the tree and Path change,
            // so a failed move leaves both as they were. Any error is logged and rethrown as a
            // MessageException with localized text.
            sourceLeafItem.ThrowIfNull(nameof(sourceLeafItem));
            targetNodeItem.ThrowIfNull(nameof(targetNodeItem));

            if (!(targetNodeItem.Data ?? string.Empty).Equals(sourceLeafItem.Parent.Data ?? string.Empty))
            {
                try
                {
                    ResourceInfo resource = Package.Resources.GetByIdOrPathOrSourceValue(sourceLeafItem.Data);
                    // Example: target Data "img/icons" and FileName "a.png" give
                    // "img/icons/a.png". For the root, Data is null and "\a.png" becomes "a.png".
                    string newPath = (targetNodeItem.Data + "\\" + resource.FileName).Replace("\\", "/").TrimStart('/');
                    string newFilePath = Path.Combine(TempPackageResourcesFolderPath, newPath);
                    string directory = Path.GetDirectoryName(newFilePath);
                    // Missing destination folders are created so that File.Move has a directory to
                    // write into.
                    if (!Directory.Exists(directory))
                    {
                        _ = Directory.CreateDirectory(directory);
                    }

                    // Only file resources have a file on disk. For other resource types only the
                    // tree item and Path change.
                    if (resource is FileResourceInfo)
                    {
                        File.Move(Path.Combine(TempPackageResourcesFolderPath, resource.Path), newFilePath);
                    }

                    _ = sourceLeafItem.Parent?.Children.Remove(sourceLeafItem);
                    targetNodeItem.Children.Add(sourceLeafItem);
                    sourceLeafItem.Parent = targetNodeItem;

                    resource.Path = newPath;
                }
                catch (Exception ex )
                {
                    LogHelper.Error(ex);
                    throw new MessageException(ResourcesHelper.GetValue("MainWindowViewModel_UnableToMoveResourceToNewPosition_"), ex);
                }
            }
        }

        /// <summary>
        /// Adds a resource folder
        /// </summary>
        /// <param name="treeViewNodeItem">Resource parent tree view node item</param>
        /// <param name="folderName">Resource folder name</param>
        public void AddResourceFolder(TreeViewNodeItem treeViewNodeItem, string folderName)
        {
            // The relative folder path uses forward slashes and becomes the new node's Data.
            // Example: parent Data "img" and name "icons" give "img/icons". An existing directory
            // is reused.
            string fileName = Path.Combine(treeViewNodeItem.GetOrThrowIfNull(nameof(treeViewNodeItem)).Data ?? string.Empty, folderName).Replace("\\", "/");
            string filePath = Path.Combine(TempPackageResourcesFolderPath, fileName);
            if (!Directory.Exists(filePath))
            {
                _ = Directory.CreateDirectory(filePath);
            }

            // The new folder node is selected and expanded straight away.
            treeViewNodeItem.Children.Add(new TreeViewNodeItem(
                folderName,
                TreeViewNodeItemTypes.ResourceFolder,
                fileName)
            {
                Parent = treeViewNodeItem,
                IsSelected = true,
                IsExpanded = true
            });
        }

        /// <summary>
        /// Moves a resource folder
        /// </summary>
        /// <param name="sourceNodeItem">Resource folder source tree view node item</param>
        /// <param name="targetNodeItem">Resource folder target tree view node item</param>
        public void MoveResourceFolder(TreeViewNodeItem sourceNodeItem, TreeViewNodeItem targetNodeItem)
        {
            sourceNodeItem.ThrowIfNull(nameof(sourceNodeItem));
            targetNodeItem.ThrowIfNull(nameof(targetNodeItem));

            // Example: target Data "img" and source name "icons" give "img/icons". If that equals
            // the source's Data, the folder is being dropped on its current parent and nothing
            // happens.
            string path = (targetNodeItem.Data + "/" + sourceNodeItem.Name).TrimStart('/');
            if (path != sourceNodeItem.Data)
            {
                // A target whose Data starts with the source's Data, such as the folder itself or
                // one nested in it, is rejected. A null target Data, which is the root, is always
                // allowed.
                bool invalid = targetNodeItem.Data?.StartsWith(sourceNodeItem.Data) ?? false;
                if (!invalid)
                {
                    // A new node is built at the new path instead of reparenting the old one. Its
                    // children are then moved into it file by file, and only after that is the old
                    // node removed from its parent.
                    TreeViewNodeItem theNewNodeItem = new TreeViewNodeItem(sourceNodeItem.Name, TreeViewNodeItemTypes.ResourceFolder, path)
                    {
                        Parent = targetNodeItem,
                        IsSelected = sourceNodeItem.IsSelected,
                        IsExpanded = sourceNodeItem.IsExpanded
                    };

                    targetNodeItem.Children.Add(theNewNodeItem);

                    MoveResourceFolderChildren(sourceNodeItem, theNewNodeItem);

                    _ = sourceNodeItem.Parent?.Children.Remove(sourceNodeItem);
                }
            }
        }

        /// <summary>
        /// Moves a resources folder childrens
        /// </summary>
        /// <param name="sourceNodeItem">Resource folder source tree view node item</param>
        /// <param name="theNewNodeItem">Resource folder target tree view node item</param>
        public void MoveResourceFolderChildren(TreeViewNodeItem sourceNodeItem, TreeViewNodeItem theNewNodeItem)
        {
            sourceNodeItem.ThrowIfNull(nameof(sourceNodeItem));
            theNewNodeItem.ThrowIfNull(nameof(theNewNodeItem));

            // ToArray takes a snapshot because nodes are added to and removed from tree
            // collections during the loop. Leaves have their files moved and Paths rewritten, and
            // subfolders get fresh nodes and are handled recursively.
            foreach (TreeViewBaseItem node in sourceNodeItem.Children.ToArray())
            {
                if (node is TreeViewLeafItem)
                {
                    try
                    {
                        ResourceInfo resource = Package.Resources.GetByIdOrPathOrSourceValue(node.Data);
                        // The resource's file name is kept in the new folder.
                        string newPath = (theNewNodeItem.Data + "\\" + resource.FileName).Replace("\\", "/").TrimStart('/');
                        // The old location comes from the resource's current Path, which is
                        // updated only after the file has moved.
                        string oldFilePath = Path.Combine(TempPackageResourcesFolderPath, resource.Path);
                        string newFilePath = Path.Combine(TempPackageResourcesFolderPath, newPath);
                        string directory = Path.GetDirectoryName(newFilePath);
                        if (!Directory.Exists(directory))
                        {
                            _ = Directory.CreateDirectory(directory);
                        }

                        File.Move(oldFilePath, newFilePath);

                        _ = sourceNodeItem.Parent?.Children.Remove(node);
                        theNewNodeItem.Children.Add(node);
                        node.Parent = theNewNodeItem;
                        resource.Path = newPath;
                    }
                    catch (Exception ex )
                    {
                        LogHelper.Error(ex);
                        MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_UnableToMoveAllResourcesToNewPosition_"), ex);
                        // The first failure shows an error and stops this folder's loop. Any
                        // children after it stay in the source node, while the callers' loops go
                        // on with their own remaining children.
                        break;
                    }
                }
                else
                {
                    if ((node as TreeViewNodeItem) is TreeViewNodeItem child)
                    {
                        // Example: new parent Data "docs/img" and child name "icons" give
                        // "docs/img/icons".
                        string path = (theNewNodeItem.Data + "\\" + child.Name).Replace("\\", "/").TrimStart('/');
                        TreeViewNodeItem newResourceFolderNode = new TreeViewNodeItem(child.Name, TreeViewNodeItemTypes.ResourceFolder, path)
                        {
                            Parent = theNewNodeItem,
                            IsSelected = child.IsSelected,
                            IsExpanded = child.IsExpanded
                        };
                        theNewNodeItem.Children.Add(newResourceFolderNode);

                        MoveResourceFolderChildren(child, newResourceFolderNode);
                    }
                }
            }
        }
 
        /// <summary>
        /// Deletes a resource
        /// </summary>
        /// <param name="treeViewLeafItem">Resource tree view leaf item</param>
        public bool DeleteResource(TreeViewLeafItem treeViewLeafItem)
        {
            // The resource is removed from the package before its file is deleted. If the delete
            // throws an IOException, the resource is already gone from Package.Resources but the
            // leaf stays in the tree, and false is returned. Other exception types propagate.
            try
            {
                ResourceInfo resource = Package.Resources.GetByIdOrPathOrSourceValue(treeViewLeafItem.Data);
                _ = Package.Resources.Remove(resource);

                // A null Path combines to the folder itself. File.Exists is false for a directory,
                // so nothing is deleted in that case.
                string filePath = Path.Combine(TempPackageResourcesFolderPath, resource.Path ?? string.Empty);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                _ = treeViewLeafItem.Parent?.Children.Remove(treeViewLeafItem);
                RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));
                return true;
            }
            catch (IOException ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes a resource
        /// </summary>
        /// <param name="resource">Resource to delete</param>
        public bool DeleteResource(ResourceInfo resource)
        {
            try
            {
                _ = Package.Resources.Remove(resource);

                string filePath = Path.Combine(TempPackageResourcesFolderPath, resource.Path ?? string.Empty);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // The leaf is located by resource ID through the main window instead of being
                // passed in by the caller.
                TreeViewLeafItem resourceLeafItem = MainWindow.Current.GetResourceItem(resource.ID);

                _ = resourceLeafItem.Parent?.Children.Remove(resourceLeafItem);
                RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));
                return true;
            }
            catch (IOException ex)
            {
                LogHelper.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes a function script
        /// </summary>
        /// <param name="treeViewLeafItem">Function script tree view leaf item</param>
        public bool DeleteFunctionScript(TreeViewLeafItem treeViewLeafItem)
        {
            // Function scripts are looked up by the leaf's Data, which AddFunctionScriptAsync sets
            // to the script name. The result is whatever Remove reports, or false when no script
            // is found.
            FunctionScriptInfo functionScript = Package.FunctionScripts[treeViewLeafItem.Data];
            bool deleted = false;

            if (functionScript != null)
            {
                deleted = Package.FunctionScripts.Remove(functionScript);
                _ = treeViewLeafItem.Parent?.Children.Remove(treeViewLeafItem);
                RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));
            }

            return deleted;
        }

        /// <summary>
        /// Checks if a resource folder has any children
        /// </summary>
        /// <param name="treeViewNodeItem">Resource folder tree view node item</param>
        /// <returns>True if the folder has no children</returns>
        public bool CanDeleteResourceFolder(TreeViewNodeItem treeViewNodeItem)
        {
            // Walks the folder depth-first and returns false as soon as any leaf resolves to a
            // resource that Package.IsResourceElementUsed reports as used. Folders that hold only
            // unused resources, and empty folders, return true.
            foreach (TreeViewBaseItem child in treeViewNodeItem.Children)
            {
                if (child is TreeViewLeafItem leaf)
                {
                    ResourceInfo resource = Package.Resources.GetByIdOrPathOrSourceValue(leaf.Data);
                    if (Package.IsResourceElementUsed(resource))
                    {
                        return false;
                    }
                }
                else if ((child as TreeViewNodeItem) is TreeViewNodeItem childNode && !CanDeleteResourceFolder(childNode))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes a resource folder and all childrens
        /// </summary>
        /// <param name="treeViewNodeItem">Resource folder tree view node item</param>
        public bool DeleteResourceFolder(TreeViewNodeItem treeViewNodeItem)
        {
            try
            {
                // Children are deleted first, depth-first, and their individual results are
                // ignored. Deletions made before an IOException are not undone.
                foreach (TreeViewBaseItem child in treeViewNodeItem.Children.ToArray())
                {
                    if (child is TreeViewLeafItem leaf)
                    {
                        _ = DeleteResource(leaf);
                    }
                    else
                    {
                        _ = DeleteResourceFolder((child as TreeViewNodeItem));
                    }
                }

                // The root node's own directory is never deleted, only its contents. The recursive
                // Directory.Delete also removes any files left that have no resource entry.
                if (treeViewNodeItem.Type != TreeViewNodeItemTypes.ResourceRoot)
                {
                    string path = Path.Combine(TempPackageResourcesFolderPath, treeViewNodeItem.Data ?? string.Empty);
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }

                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Adds a cloud resource
        /// </summary>
        /// <param name="resource">Resource to add</param>
        /// <param name="treeViewNodeItem">Resource tree view node item</param>
        public ResourceInfo AddCloudResource(CloudResourceInfo resource, TreeViewNodeItem treeViewNodeItem)
        {
            // The leaf's Path is the folder path plus the last segment of
            // CloudResourceIndentifier. Example: Data "cloud" and identifier "a/b/c.json" give
            // "cloud/c.json".
            string path = (treeViewNodeItem.GetOrThrowIfNull(nameof(treeViewNodeItem)).Data ?? string.Empty).Replace(TempPackageResourcesFolderPath, string.Empty);

            path = (path + "/" + resource.CloudResourceIndentifier.Replace('\\', '/').Split('/').Last()).Replace('\\', '/').TrimStart('/');

            if (resource != null)
            {
                resource.Path = path;

                Package.Resources.Add(resource);

                treeViewNodeItem.Children.Add(new TreeViewLeafItem(resource.VisibleName, TreeViewLeafItemTypes.Resource, resource.ID)
                {
                    Parent = treeViewNodeItem,
                    Object = resource
                });
            }

            return resource;
        }
        
        /// <summary>
        /// Add culture resources
        /// </summary>
        private void AddCultureResourcesList()
        {
            // Supported languages come from a comma-separated setting, and each entry is resolved
            // with CultureInfo.GetCultureInfo, which throws for names it does not know.
            string[] cultures = Properties.Settings.Default.Supported_Languages.Split(',');

            foreach (string cultureString in cultures)
            {
                CultureInfo cultureInfo = CultureInfo.GetCultureInfo(cultureString);
                SupportedCultures.Add(cultureInfo);
            }

            string selectedLanguage = SettingsHelper.ReadSelectedLanguage();
            if (string.IsNullOrEmpty(selectedLanguage))
            {
                // Use default language if empty
                selectedLanguage = "en-US";
            }

            // If the saved or default language is not in SupportedCultures, FirstOrDefault leaves
            // SelectedLanguage null.
            SelectedLanguage = SupportedCultures.FirstOrDefault((a) => a.Name == selectedLanguage);

            UpdateLanguageIcon();
        }

        /// <summary>
        /// Deletes the script leaf item by script.
        /// </summary>
        /// <param name="deletedScript">The deleted script.</param>
        /// <param name="packageExplorerScriptItems">The package explorer script items.</param>
        public bool DeletePackageExplorerScriptLeafItemByScript(ScriptInfo deletedScript, ObservableCollection<object> packageExplorerScriptItems = null)
        {
            // When no list is given, the search starts in the third child of the first explorer
            // root. The tree is searched recursively and only the first matching leaf is removed.
            if (packageExplorerScriptItems == null)
            {
                packageExplorerScriptItems = (PackageExplorerItems[0].Children[2] as TreeViewNodeItem).Children;             
                if (DeletePackageExplorerScriptLeafItemByScript(deletedScript, packageExplorerScriptItems))
                {
                    return true;
                }
            }

            foreach (object item in packageExplorerScriptItems)
            {
                // Folder nodes with children are searched recursively, and empty folder nodes are
                // skipped. Leaves whose Object is not a (screen, script) tuple are ignored.
                if (item is TreeViewNodeItem node && node.Children.Count > 0)
                {
                    if (DeletePackageExplorerScriptLeafItemByScript(deletedScript, node.Children))
                    {
                        return true;
                    }
                }
                else if (item is TreeViewLeafItem leaf && leaf.Object != null)
                {
                    if (leaf.Object is ValueTuple<object, ScriptInfo> screenScript)
                    {
                        ScriptInfo script = screenScript.Item2;
                        // A leaf matches if its script equals the deleted one, or if both are file
                        // scripts with the same Name.
                        if (script.Equals(deletedScript)
                            || (script is FileScriptInfo && deletedScript is FileScriptInfo && script.Name == deletedScript.Name)
                            )
                        {
                            _ = leaf.Parent?.Children.Remove(leaf);
                            RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));
                            return true;
                        }
                    }
                }
            }

            // Each recursion level that finds nothing still raises the notification before it
            // returns false.
            RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));

            return false;
        }
        #endregion
    }
}
