/*
 * Handles package explorer edits for queries, scripts and screens, changing both the tree nodes
 * and the package data behind them (Package.Data.Elements, Timers, FunctionScripts, Events,
 * Screens, ComponentInstances) so the two stay in step. A script leaf's Object holds either a
 * (owner, script) tuple or a (screen, owner, script) tuple, and every method that reads it unpacks
 * one of these two shapes. Moving a script or folder re-derives each script's Path from the tree,
 * relative to the root for that script's type, and MoveScriptFolderChildren does this recursively.
 * Deletes cascade: deleting a query removes its refreshed script through DeleteScript, and
 * DeleteScriptFolder calls DeleteScript for each leaf. Screen operations keep component instance
 * screen indices and script folder paths aligned and rebuild the script explorer when scripts are
 * affected.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer.ViewModels
{
    internal partial class MainWindowViewModel : ViewModelBase
    {
        #region Queries

        public void DeleteQuery(TreeViewNodeItem node)
        {
            // Looks up the refreshed-script leaf whose name equals the query node's Data before
            // anything is removed, so its script can be deleted with the query. With no root node
            // or no matching leaf, refreshedScript stays null and only the query goes.
            var etlRoot = PackageExplorerItems.FirstOrDefault(t => t.Type == TreeViewNodeItemTypes.Root);
            var etls = etlRoot?.GetSpecialItems(TreeViewLeafItemTypes.RefreshedScript);
            var refreshedScript = etls?.FirstOrDefault(rs => rs.Name.Equals(node.Data));

            // Data is the element key, and the lookup result is only acted on when it is a
            // QueryListElementInfo, so other element kinds leave both tree and package unchanged.
            if (Package.Data.Elements[node.Data] is QueryListElementInfo queryEtlInfo)
            {
                Package.Data.Elements.Remove(queryEtlInfo);
                node.Parent?.Children.Remove(node);
                // DeleteScript detaches the leaf and, because its owner is a data element, removes
                // that element's Refreshed event.
                if (refreshedScript != null) DeleteScript(refreshedScript);
            }
        }

        public void DeleteQueryWithChildren(TreeViewNodeItem node)
        {
            if (node.Children.Count > 0)
            {
                // Descendants come children first and are copied to an array, so nested queries
                // are deleted bottom-up while DeleteQuery detaches nodes without breaking the
                // enumeration. Leaf items in the subtree are skipped.
                foreach (var nd in node.GetDescendantsWithChildrenFirst().ToArray())
                {
                    if (nd is TreeViewNodeItem childNode)
                    {
                        DeleteQuery(childNode);
                    }
                }
            }
            // The node itself is deleted last, after all its descendants.
            DeleteQuery(node);
        }

        public bool DuplicateQuery(TreeViewNodeItem node, out TreeViewNodeItem newNode, string name)
        {
            if (Package.Data.Elements[node.Data] is QueryListElementInfo sqlEtlInfo)
            {
                // Works on a clone so the source element and its events stay as they are; only the
                // copy is renamed to the caller's name.
                var sqlEtlInfoCopy = sqlEtlInfo.Clone() as QueryListElementInfo;
                sqlEtlInfoCopy.Name = name;

                // A copy set to reload Immediately is switched to Timer; any other reload state is
                // copied unchanged.
                if (sqlEtlInfoCopy.ReloadState == Common.DataReload.ReloadState.Immediately)
                {
                    sqlEtlInfoCopy.ReloadState = Common.DataReload.ReloadState.Timer;
                }

                // Each event of the copy is re-pointed at the copy's name, so duplicated refreshed
                // scripts belong to the new element and not the source.
                foreach (var refreshedscriptInfo in sqlEtlInfoCopy.Events)
                {
                    refreshedscriptInfo.DataElementInfoName = sqlEtlInfoCopy.Name;
                }

                // The new name is used as both the label and the Data key, the key DeleteQuery and
                // DuplicateQuery later use to find the element.
                newNode = new TreeViewNodeItem(sqlEtlInfoCopy.Name,
                    TreeViewNodeItemTypes.QueryNode, sqlEtlInfoCopy.Name)
                {
                    Parent = node.Parent,
                    Object = sqlEtlInfoCopy
                };

                // The copy is stored in the package before its node is inserted under the
                // original's parent, in sorted position.
                Package.Data.Elements.AddOrUpdate(sqlEtlInfoCopy);

                node.Parent?.AddNodeSorted(newNode);
                return true;
            }
            // When the key does not resolve to a query element, the caller gets a null node and
            // false.
            newNode = null;
            return false;
        }
        #endregion

        #region Scripts

        /// <summary>
        /// Adds a folder to the script package explorer at the node of the given <see cref="RefreshedScriptInfo"/>
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        /// <param name="folderName"></param>
        public void AddScriptFolder(TreeViewNodeItem treeViewNodeItem, string folderName)
        {
            ObjectExtensions.ThrowIfNull(treeViewNodeItem, nameof(treeViewNodeItem));

            // A node's Data carries its folder path; blank means a script root or a folder with no
            // stored path.
            var parentPath = !string.IsNullOrWhiteSpace(treeViewNodeItem.Data) ? treeViewNodeItem.Data : null;

            if (string.IsNullOrWhiteSpace(parentPath))
            {
                // Such a path is rebuilt from the tree, relative to the root for the node's folder
                // type; the root itself, or an unknown type, leaves the parent path null.
                var root = GetScriptFolderRoot(treeViewNodeItem.Type);

                if (root != null && treeViewNodeItem != root)
                {
                    // Slashes at both ends are trimmed so the join below never produces a doubled
                    // or leading separator.
                    var rootFolderPath = treeViewNodeItem.GetFullPathFromNode(root)?.Trim('/');
                    parentPath = rootFolderPath;
                }
            }

            // Example: parent path "Reports" and folder "Daily" give "Reports/Daily"; with no
            // parent path the folder name alone is the full path.
            var fullPath = string.IsNullOrWhiteSpace(parentPath) ? folderName : parentPath + "/" + folderName;

            var node = new TreeViewNodeItem(folderName, treeViewNodeItem.Type, fullPath)
            {
                Parent = treeViewNodeItem,
                IsSelected = true,
                IsExpanded = true
            };

            treeViewNodeItem.AddNodeSorted(node);

            // The new folder is recorded in the package explorer info; only when the helper
            // returns an entry is it attached to the node and a PackageExplorerFoldersInfo change
            // raised.
            var updatedItem = PackageHelper.UpdatePackageExplorerItemInfo(Package, node);
            if (updatedItem != null)
            {
                node.PackageExplorerItemInfo = updatedItem;
                Package.PackageExplorerInfo.RaisePropertyChanged("PackageExplorerFoldersInfo");
            }
        }

        /// <summary>
        /// Maps a folder node type to the matching script root of the current main window; any
        /// other type yields null, and AddScriptFolder then builds no parent path.
        /// </summary>
        private static TreeViewNodeItem GetScriptFolderRoot(TreeViewNodeItemTypes type) =>
            type switch
            {
                TreeViewNodeItemTypes.TimerScriptFolder => MainWindow.Current.GetTimerScriptRoot(),
                TreeViewNodeItemTypes.ActivationScriptFolder => MainWindow.Current.GetActivationScriptRoot(),
                TreeViewNodeItemTypes.GlobalFunctionsScriptFolder => MainWindow.Current.GetGlobalFunctionsScriptRoot(),
                TreeViewNodeItemTypes.GlobalEventsScriptFolder => MainWindow.Current.GetGlobalEventsScriptRoot(),
                TreeViewNodeItemTypes.RefreshedScriptFolder => MainWindow.Current.GetRefreshedScriptRoot(),
                TreeViewNodeItemTypes.ControlScriptFolder => MainWindow.Current.GetControlScriptRoot(),
                _ => null
            };

        /// <summary>
        /// Adds a (node item with a) script to a script folder node.
        /// Additionaly calls RaisePropertyChanged for script package explorer to update its view.
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        /// <param name="scriptTuple"></param>
        /// <param name="customName"></param>
        public void AddScript(TreeViewNodeItem treeViewNodeItem, (object,ScriptInfo) scriptTuple, string customName = "")
        {
            // Activation script is the default, so a ScriptInfo matching none of the checks below
            // is shown as an activation script leaf.
            TreeViewLeafItemTypes treeViewNodeScriptType = TreeViewLeafItemTypes.ActivationScript;

            //Check if script is a timer script
            if (scriptTuple.Item2 is TimerScriptInfo tsInfo)
            {
                // Only timer scripts are registered in the package here; data event and activation
                // scripts just get a tree leaf.
                Package.Timers.Add(tsInfo);
                treeViewNodeScriptType = TreeViewLeafItemTypes.TimerScript;
            }
            else if (scriptTuple.Item2 is DataEventScriptInfo)
            {
                treeViewNodeScriptType = TreeViewLeafItemTypes.RefreshedScript;
            }
            else if (scriptTuple.Item2 is ActivationScriptInfo)
            {
                treeViewNodeScriptType = TreeViewLeafItemTypes.ActivationScript;
            }

            // The leaf is appended unsorted and keeps the whole tuple as Object, the shape
            // DeleteScript, MoveScript and DuplicateTimer unpack; a non-empty customName replaces
            // only the displayed Name.
            treeViewNodeItem.Children.Add(new TreeViewLeafItem(scriptTuple.Item2.Name,
                treeViewNodeScriptType, scriptTuple.Item2.Name)
            {
                Parent = treeViewNodeItem,
                IsSelected = true,
                Object = scriptTuple,
                Name = customName.IsNullOrEmpty() ? scriptTuple.Item2.Name : customName
            });

            // Tells bindings on the script tree that its items changed.
            RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));
        }

        public void MoveScript(TreeViewBaseItem sourceBaseItem, TreeViewNodeItem targetNodeItem)
        {
            ObjectExtensions.ThrowIfNull(sourceBaseItem, nameof(sourceBaseItem));
            ObjectExtensions.ThrowIfNull(targetNodeItem, nameof(targetNodeItem));

            // A drop onto a node named like the current parent does nothing, with null names
            // compared as empty; the source's Parent is read directly here, so it must have one.
            if ((targetNodeItem.Name ?? string.Empty) == (sourceBaseItem.Parent.Name ?? string.Empty))
                return;

            // The tree is relinked first: removed from its old parent, appended unsorted to the
            // target, and its Parent reset.
            sourceBaseItem.Parent?.Children.Remove(sourceBaseItem);
            targetNodeItem.Children.Add(sourceBaseItem);
            sourceBaseItem.Parent = targetNodeItem;

            // Finds the package script behind the moved leaf; each GetScripts tuple has the owner
            // in Item2 and the script in Item3.
            var scriptLocation = Package
                .GetScripts<ScriptInfo>().FirstOrDefault(x =>
                {
                    ScriptInfo scriptLocationCheck = null;
                    // The script part is taken from either tuple shape a leaf can hold; any other
                    // Object leaves it null.
                    switch (sourceBaseItem.Object)
                    {
                        case ValueTuple<object,ScriptInfo> scriptTuple:
                            scriptLocationCheck = scriptTuple.Item2;
                            break;
                        case ValueTuple<ScreenInfo, object,ScriptInfo> scriptTuple:
                            scriptLocationCheck = scriptTuple.Item3;
                            break;
                    }
                    if (scriptLocationCheck != null)
                    {
                        // With an attached script the match is by reference, so a same-named
                        // script elsewhere is never picked.
                        return x.Item3 == scriptLocationCheck;
                    }
                    else
                    {
                        // Without one, a refreshed script is matched through its owning data
                        // element's name, since such leaves are named after the element; other
                        // scripts by their own name, ignoring case.
                        if (x.Item3 is DataEventScriptInfo)
                        {
                            return x.Item2 is DataElementInfo datainfo
                                && string.Equals(datainfo.Name, sourceBaseItem.Name, StringComparison.OrdinalIgnoreCase);
                        }

                        //Screen >Event/>Controlevent / or package global event 
                        return string.Equals(x.Item3.Name, sourceBaseItem.Name, StringComparison.OrdinalIgnoreCase);
                    }
                });

            //Update script paths of TreeViewLeafItems
            if (scriptLocation != null)
            {
                var scriptdata = scriptLocation.Item3;
                // Path becomes the target node's path relative to the root for the script's type;
                // when no package script matches, only the tree changes.
                scriptdata.Path = targetNodeItem.GetFullPathFromNode(scriptdata.GetScriptRootForType());
            }
        }

        /// <summary>
        /// Move all children of a TreeViewNodeItem to the target node.
        /// </summary>
        /// <param name="sourceNodeItem"></param>
        /// <param name="targetNodeItem"></param>
        public void MoveScriptFolder(TreeViewNodeItem sourceNodeItem, TreeViewNodeItem targetNodeItem)
        {
            ObjectExtensions.ThrowIfNull(sourceNodeItem, nameof(sourceNodeItem));
            ObjectExtensions.ThrowIfNull(targetNodeItem, nameof(targetNodeItem));

            // Example: target "Scripts" and source "Daily" give "Scripts/Daily"; a target with no
            // name gives "/Daily", trimmed to "Daily", which equals the source name, so the move
            // is skipped.
            var concatenatedPath = (targetNodeItem.Name + "/" + sourceNodeItem.Name)
                .TrimStart('/');

            if (concatenatedPath == sourceNodeItem.Name)
                return;

            // Also skips any target whose name begins with the source's name, including a target
            // with the same name.
            if (targetNodeItem.Name?.StartsWith(sourceNodeItem.Name) == true)
                return;

            // Walks up from the target; if the source is the target or one of its ancestors, the
            // folder would be placed inside itself and cut off from the tree, so the move is
            // refused.
            for (var ancestor = targetNodeItem; ancestor != null; ancestor = ancestor.Parent)
            {
                if (ancestor == sourceNodeItem)
                    return;
            }

            sourceNodeItem.Parent?.Children.Remove(sourceNodeItem);
            targetNodeItem.Children.Add(sourceNodeItem);
            sourceNodeItem.Parent = targetNodeItem;

            // After relinking, every script under the moved folder, at any depth, gets its Path
            // recomputed.
            MoveScriptFolderChildren(sourceNodeItem);
        }

        /// <summary>
        /// Updates the script paths of all children of a TreeViewNodeItem.
        /// </summary>
        /// <param name="sourceNodeItem"></param>
        public void MoveScriptFolderChildren(TreeViewNodeItem sourceNodeItem)
        {
            ObjectExtensions.ThrowIfNull(sourceNodeItem, nameof(sourceNodeItem));

            // Iterates over a copy of the child list.
            var children = sourceNodeItem.Children.ToArray();

            foreach (var child in children)
            {
                if (child is TreeViewLeafItem leaf)
                {
                    // As in MoveScript, a leaf's attached script is matched by reference; its name
                    // is only used when none is attached.
                    ScriptInfo leafScript = leaf.Object switch
                    {
                        ValueTuple<object, ScriptInfo> scriptTuple => scriptTuple.Item2,
                        ValueTuple<ScreenInfo, object, ScriptInfo> scriptTuple => scriptTuple.Item3,
                        _ => null
                    };
                    // Same lookup as in MoveScript: by reference when a script is attached,
                    // otherwise by element or script name.
                    var scriptLocation = Package
                .GetScripts<ScriptInfo>().FirstOrDefault(x =>
                {
                    if (leafScript != null)
                        return x.Item3 == leafScript;

                    if (x.Item3 is DataEventScriptInfo)
                    {
                        return x.Item2 is DataElementInfo datainfo
                            && string.Equals(datainfo.Name, leaf.Name, StringComparison.OrdinalIgnoreCase);
                    }

                    //Screen >Event/>Controlevent / or package global event 
                    return string.Equals(x.Item3.Name, leaf.Name, StringComparison.OrdinalIgnoreCase);
                });
                        
                    //Update script paths of TreeViewLeafItems
                    if (scriptLocation != null)
                    {
                        var scriptInfo = scriptLocation.Item3;
                        // The path is taken from the folder node holding the leaf, relative to the
                        // root for the script's type, so each script follows its folder's new
                        // location.
                        scriptInfo.Path = sourceNodeItem.GetFullPathFromNode(scriptInfo.GetScriptRootForType());
                    }
                }
                else
                {
                    //Folder in Folder
                    var leafItem = child as TreeViewNodeItem;
                    // Non-leaf children are treated as folders and handled recursively, so leaves
                    // at every depth are updated.
                    MoveScriptFolderChildren(leafItem);
                }
            }
        }

        /// <summary>
        /// deletes a TreeViewLeafItem Script
        /// </summary>
        public bool DeleteScript(TreeViewLeafItem treeViewLeafItem)
        {
            // A leaf without a parent is not deleted and reports false.
            if (treeViewLeafItem.Parent == null)
            {
                return false;
            }

            treeViewLeafItem.Parent.Children.IndexOf(treeViewLeafItem);
            (object,ScriptInfo) scriptTuple;

            // Three-part screen tuples are reduced to (owner, script) so the cleanup below handles
            // both shapes; any other Object fails the cast and throws InvalidCastException.
            if (treeViewLeafItem.Object is ValueTuple<ScreenInfo, object,ScriptInfo> scriptEventTuple)
            {
                scriptTuple = new ValueTuple<object, ScriptInfo>(scriptEventTuple.Item2, scriptEventTuple.Item3);
            }
            else
            {
                scriptTuple = ((object,ScriptInfo))treeViewLeafItem.Object;
            }

            //Check if the script is inside a screen element
            {
                var scriptInfo = scriptTuple.Item2;

                //if screen delete Activation Script
                if (scriptTuple.Item1 is ScreenInfo scr)
                {
                    // Only the first matching branch runs; a screen owner just loses its
                    // activation script.
                    scr.ActivationScript = null;
                }
                else if (scriptTuple.Item2 is FunctionScriptInfo fscr)
                {
                    Package.FunctionScripts.Remove(fscr);
                }
                else if (scriptTuple.Item1 is DataElementInfo etl)
                {
                    // For a data element owner, its event named "Refreshed" is removed.
                    etl.Events.Remove(etl.Events.FirstOrDefault(e => e.Name == "Refreshed"));
                }
                // Check if script is in global scriptfolder and delete it in the package
                else if (scriptInfo is GlobalEventScriptInfo ges)
                {
                    // Global events are removed from Package.Events by name.
                    Package.Events.Remove(Package.Events.FirstOrDefault(e => e.Name == ges.Name));
                }
                else if (scriptTuple.Item1 is ControlInfo control && scriptInfo is ControlEventScriptInfo ces)
                {
                    // A control event is not removed but replaced by a same-named event with an
                    // empty script; the clone of the old events lets undo restore them.
                    var previousEvents = control.Events?.Clone() as EventScriptInfoCollection<ControlEventScriptInfo>;
                    control.Events.AddOrUpdate(new ControlEventScriptInfo { Script = string.Empty, Name = ces.Name});

                    if (previousEvents != null)
                    {
                        App.UndoManager.AddPropertyUndoAction(control, "Events", previousEvents, control.Events.Clone());
                        // The change is announced in a scope that creates no undo action, since
                        // the undo entry was already added explicitly just above.
                        using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                        {
                            control.RaisePropertyChanged(nameof(ControlInfo.Events));
                        }
                        UpdateScriptsInPackageExplorer(false);
                    }
                }
                //has to be checked after all script types
                else if (scriptInfo is TimerScriptInfo tsInfo)
                {
                    // Timer scripts are taken out of Package.Timers.
                    Package.Timers.Remove(tsInfo);
                }
            }
            // The leaf is detached in every case that reaches here, including when no branch above
            // matched.
            treeViewLeafItem.Parent?.Children.Remove(treeViewLeafItem);
            RaisePropertyChanged(nameof(ScriptsPackageExplorerItems));

            return true;
        }

        /// <summary> 
        /// Deletes folder recursively from scripts package tree.
        /// Does not remove actual scripts that are implemented with the nodes.
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        public bool DeleteScriptFolder(TreeViewNodeItem treeViewNodeItem)
        {
            try
            {
                // Iterates a copy because DeleteScript removes leaves from Children; each leaf
                // goes through DeleteScript, subfolders recurse, and the folder node itself stays
                // in the tree.
                foreach (var nd in treeViewNodeItem.Children.ToArray())
                {
                    if (nd is TreeViewLeafItem treeViewLeafItem)
                    {
                        DeleteScript(treeViewLeafItem);
                    }
                    else
                    {
                        DeleteScriptFolder(nd as TreeViewNodeItem);
                    }
                }

                return true;
            }
            catch (IOException)
            {
            }
            return false;
        }

        /// <summary>
        /// Moves all the scrpts in a given node one level up (in the package explorer tree)
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        public void MoveScriptsToTheParentFolder(TreeViewNodeItem treeViewNodeItem)
        {
            // The parent is read once, and every child is moved onto it.
            var parentNodeItem = treeViewNodeItem.Parent;
            var children = treeViewNodeItem.Children.ToArray();


            foreach (TreeViewBaseItem child in children)
            {
                if (child is TreeViewLeafItem)
                {
                    // Leaves go through MoveScript, which recomputes their Path; subfolders go
                    // through MoveScriptFolder, whose guards apply and which updates nested paths.
                    MoveScript(child, parentNodeItem);
                }
                else
                {
                    var leafItem = child as TreeViewNodeItem;
                    MoveScriptFolder(leafItem, parentNodeItem);
                }
            }
        }

        /// <summary>
        /// Creates a copy of the script which belongs to the <see cref="TreeViewLeafItem"/>
        /// and assigns the copy to a new <see cref="TreeViewLeafItem"/>.
        /// Copies are always added to the package as well.
        /// </summary>
        public bool DuplicateTimer(TreeViewLeafItem treeViewLeafItem, out TreeViewLeafItem copyTreeViewLeafItem, string name)
        {
            // Object must be a two-part tuple; a three-part one throws on this cast.
            var script = ((object, ScriptInfo))treeViewLeafItem.Object;

            if (script.Item2 is ScriptInfo ti)
            {
                // The copy is cast to TimerScriptInfo and given the caller's name.
                var scriptCopy = ti.Clone() as TimerScriptInfo;
                scriptCopy.Name = name;

                copyTreeViewLeafItem = new TreeViewLeafItem(scriptCopy.Name,
                    TreeViewLeafItemTypes.TimerScript, scriptCopy.Name)
                {
                    Parent = treeViewLeafItem.Parent,
                    Object = new ValueTuple<object, ScriptInfo>(null, scriptCopy)
                };

                // The copy is registered in Package.Timers and appended unsorted beside the
                // original.
                Package.Timers.Add(scriptCopy);
                treeViewLeafItem.Parent?.Children.Add(copyTreeViewLeafItem);

                return true;
            }

            copyTreeViewLeafItem = null;
            return false;
        }

        #endregion

        #region Screens

        /// <summary>
        /// Adds screen to the package
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        /// <param name="title"></param>
        public void AddScreen(TreeViewNodeItem treeViewNodeItem, string title)
        {
            // Builds a screen holding only its title and hands it to the overload below.
            var screenInfo = new ScreenInfo { Title = title };
            AddScreen(treeViewNodeItem, screenInfo);
        }

        /// <summary>
        /// Adds screen to the package
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        /// <param name="screen"></param>
        public void AddScreen(TreeViewNodeItem treeViewNodeItem, ScreenInfo screen)
        {
            ObjectExtensions.ThrowIfNull(treeViewNodeItem, nameof(treeViewNodeItem));
            ObjectExtensions.ThrowIfNull(screen, nameof(screen));

            // The screen is appended to Package.Screens and its node to the end of the children,
            // keeping node position and screen index aligned, which DeleteScreen relies on.
            Package.Screens.Add(screen);
            var node = screen.ToTreeViewNode();
            node.Parent = treeViewNodeItem;
            treeViewNodeItem.Children.Add(node);
        }

        /// <summary>
        /// Deletes the screen using its parent TreeView node.
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        public bool DeleteScreen(TreeViewNodeItem treeViewNodeItem)
        {
            if (treeViewNodeItem.Parent == null)
            {
                return false;
            }

            // The node's position among its siblings is used as the index into Package.Screens, so
            // the two orders must match.
            var index = treeViewNodeItem.Parent.Children.IndexOf(treeViewNodeItem);
            var screenInfo = Package.Screens[index];

            if (screenInfo != null)
            {
                if (Package.ComponentInstances != null)
                {
                    // Component instances on the deleted screen are removed; ToList takes a copy
                    // so removal does not disturb the enumeration.
                    foreach (var componentInstance in Package.ComponentInstances.Where(c => c.ScreenIndex == index).ToList())
                    {
                        Package.ComponentInstances.Remove(componentInstance);
                    }

                    // ReSharper disable once PossibleMultipleEnumeration
                    foreach (var componentInstance in Package.ComponentInstances)
                    {
                        // Instances on later screens shift down by one: deleting screen 2 moves an
                        // instance at 4 to 3 and leaves one at 1 unchanged.
                        if (componentInstance.ScreenIndex > index)
                        {
                            --componentInstance.ScreenIndex;
                        }
                    }
                }

                Package.Screens.Remove(screenInfo);
                treeViewNodeItem.Parent?.Children.Remove(treeViewNodeItem);

            // Folder paths naming the screen's title are removed; the result says whether any
            // script was affected.
            bool anyScriptsRemoved = Package.RemoveScreenFromScriptFolderPaths(screenInfo.Title);

                // The script explorer is rebuilt only when the deleted screen had an activation
                // script, a control event with a script, or touched folder paths.
                if (screenInfo.ActivationScript?.Script != null ||
                    screenInfo.Controls.SelectMany(c => c.Events).Any(e => e.Script != null) || anyScriptsRemoved)
                {
                    UpdateScriptsInPackageExplorer(false);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Duplicates screen
        /// </summary>
        /// <param name="treeViewNodeItem"></param>
        /// <param name="screen"></param>
        /// <param name="title"></param>
        public void DuplicateScreen(TreeViewNodeItem treeViewNodeItem, ScreenInfo screen, string title)
        {
            if (treeViewNodeItem != null && screen != null)
            {
                // Works on a clone; an empty title becomes null.
                var duplicateScreenInfo = screen.Clone() as ScreenInfo;

                duplicateScreenInfo.Title = title.IsNullOrEmpty() ? null : title;
                Package.Screens.Add(duplicateScreenInfo);

                // Runs after the copy is in Package.Screens; component instances, script
                // references and folder paths are updated before the tree node is added.
                ComponentHelper.ReassignSlaveInstancesForDuplicatedScreen(duplicateScreenInfo);

                UpdateDuplicatedScreenInScripts(duplicateScreenInfo, screen.Title);

                bool anyScriptsDuplicated = Package.DuplicateScreenInScriptFolderPaths(screen, duplicateScreenInfo, screen.Title, duplicateScreenInfo.Title);

                var duplicateScreenNodeItem = duplicateScreenInfo.ToTreeViewNode();
                duplicateScreenNodeItem.Parent = treeViewNodeItem.Parent;
                // The node is appended at the end of the original's parent, matching the append to
                // Package.Screens.
                treeViewNodeItem.Parent?.Children.Add(duplicateScreenNodeItem);

                // Events are checked with e?.Script, so null entries in a control's events are
                // skipped.
                if (screen.ActivationScript?.Script != null ||
                    screen.Controls.SelectMany(c => c.Events)
                    .Any(e => e?.Script != null) || anyScriptsDuplicated)
                {
                    UpdateScriptsInPackageExplorer(false);
                }
            }
        }

        public void UpdateDuplicatedScreenInScripts(ScreenInfo screenCopy, string oldTitle)
        {
            //Updates all listview and tileview references in scripts for the copied screen.
            foreach (var control in screenCopy.Controls)
            {
                // Only TileView2Info and ListView2Info controls have script references rewritten
                // from the old title to the copy's title, through
                // MainWindow.Current.ViewModel.Package.
                if (control is TileView2Info || control is ListView2Info)
                {
                    MainWindow.Current.ViewModel.Package.UpdateScreenInScripts(oldTitle, screenCopy.Title, control);
                }
            }
        }

        #endregion
    }
}
