/*
 * Handles mouse and menu input for the package explorer tree and a few nearby window features.
 * Hovering a tree entry highlights matching items on the design surface: a control or group, or
 * the controls on the current screen that use a hovered data element, variable, query, folder or
 * resource. Leaving the entry clears that highlight. Each handler resolves the WPF TreeViewItem
 * from the event sender and reads its DataContext or Header. The Can… helpers pick out the model
 * and decide whether highlighting applies. Icon clicks toggle lock or visibility, open script or
 * description editors, and recent-file menu items open, remove or reveal files.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using Obdenix.ExtensionKit;
using Obdenix.Localization;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using Media = System.Windows.Media;
using Opc.Ua;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ObdenixWindow
    {
        #region Package Explorer TreeView

        /// <summary>
        /// Drag feedback handler: a custom cursor replaces the system drag cursors only while
        /// _dragDropCursor is set. Otherwise UseDefaultCursors is left unchanged, so the default
        /// cursors stay.
        /// </summary>
        private void OnGiveDragDropFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (_dragDropCursor != null)
            {
                e.UseDefaultCursors = false;
                Mouse.SetCursor(_dragDropCursor);
            }

            // Marked handled in both cases, which stops the routed GiveFeedback event from
            // bubbling to parent elements.
            e.Handled = true;
        }

        #region Mouse Over Controls

        /// <summary>
        /// Checks run in a fixed order: control first, then data element or variable, then
        /// resource. The resource check sits in an else branch, so it only runs when the
        /// data/variable check returned false. If a data element is in use but no control on the
        /// current screen uses it, nothing is highlighted and the resource check is skipped.
        /// </summary>
        private void OnPackageExplorerTreeViewLeafItemMouseEnter(object sender, MouseEventArgs e)
        {
            this.TryRun(() =>
            {
                //Control selected
                if (CanHighlightControlOrGroup(sender, out ControlInfo ci))
                {
                    Designer.HighlightControl(ci);
                    return;
                }

                //Data Element selected
                if (CanHighlightControlsUsingCurrentSource(sender, out DataElementInfo de))
                {
                    // Starts false so that an exception-free but skipped check still reads as
                    // unused.
                    bool isDataElementInUse = false;
                    // This dictionary is registered in the scope below, and the lookup after the
                    // scope reads from this same instance. It is keyed by screen and maps to the
                    // controls found for that screen.
                    var controlDict = new Dictionary<ScreenInfo, List<ControlInfo>>();
                    // The map is set only inside this scope, so it is visible only to the usage
                    // check made before the scope is disposed.
                    using (ObjectContext.BeginScope())
                    {
                        ObjectContext.Set(ObjectContextID.ScreenToControlsMap, controlDict);
                        isDataElementInUse = ViewModel.Package.IsDataElementUsedByControl(de.Name);
                    }

                    if (isDataElementInUse)
                    {
                        // Only the screen shown now matters. For example, data used only by a
                        // control on screen 2 while CurrentScreenIndex is 0 finds no entry, and
                        // nothing is highlighted.
                        var screen = ViewModel.Package.Screens[ViewModel.CurrentScreenIndex];

                        //Highlight controls which use the selected data
                        if (controlDict.TryGetValue(screen, out var list) && list.Count > 0)
                        {
                            Designer.HighlightControlsUsingSource(list.ToArray());
                            return;
                        }
                    }
                }
                //Resource selected
                else if (CanHighlightControlsUsingCurrentResource(sender, out ResourceInfo ri))
                {
                    // Same scope-and-map pattern as the data branch, but the usage check takes the
                    // ResourceInfo object rather than a name.
                    bool isResourceInUse = false;
                    var controlDict = new Dictionary<ScreenInfo, List<ControlInfo>>();
                    using (ObjectContext.BeginScope())
                    {
                        ObjectContext.Set(ObjectContextID.ScreenToControlsMap, controlDict);
                        isResourceInUse = ViewModel.Package.IsResourceElementUsedByControl(ri);
                    }

                    if (isResourceInUse)
                    {
                        var screen = ViewModel.Package.Screens[ViewModel.CurrentScreenIndex];

                        //Highlight controls which use the selected resource
                        if (controlDict.TryGetValue(screen, out var list) && list.Count > 0)
                        {
                            Designer.HighlightControlsUsingSource(list.ToArray());
                            return;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Clears whatever the matching mouse-enter highlighted, chosen by the leaf's type. Leaf
        /// types other than Control, Data, Variable and Resource fall through the switch and do
        /// nothing.
        /// </summary>
        private void OnPackageExplorerTreeViewLeafItemMouseLeave(object sender, MouseEventArgs e)
        {
            this.TryRun(() =>
            {
                // The sender may be an element nested inside the item template, so the containing
                // TreeViewItem is searched upward from it.
                if (sender is DependencyObject source)
                {
                    var tvItem = source.GetParentOfType<TreeViewItem>();
                    if (tvItem != null)
                    {
                        if ((tvItem.DataContext is TreeViewLeafItem item))
                        {
                            switch (item.Type)
                            {
                                // Control selected
                                case TreeViewLeafItemTypes.Control:
                                    Designer.UnhighlightCurrentControlOrGroup();
                                    break;

                                //Data Element selected
                                case TreeViewLeafItemTypes.Data:
                                case TreeViewLeafItemTypes.Variable:
                                case TreeViewLeafItemTypes.Resource:
                                    Designer.UnhighlightCurrentControlsUsingSource();
                                    break;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Node version of the hover handler. A group or component instance on the current screen
        /// is highlighted first. Next come data, variable and query nodes. Folder nodes are handled
        /// only when the source check fails. The folder branch aggregates controls from every data
        /// or variable item in the folder.
        /// </summary>
        private void OnPackageExplorerTreeViewNodeItemMouseEnter(object sender, MouseEventArgs e)
        {
            this.TryRun(() =>
            {
                //Control or Group Instance selected
                if (CanHighlightControlOrGroup(sender, out ControlGroupInfo gi))
                {
                    Designer.HighlightGroup(gi);
                    return;
                }

                // The three-argument overload also returns the node itself, which is needed below
                // to reach its query child nodes.
                if (CanHighlightControlsUsingCurrentSource(sender, out DataElementInfo de, out TreeViewNodeItem parentNode))
                {
                    bool isDataElementInUse = false;
                    var controlDict = new Dictionary<ScreenInfo, List<ControlInfo>>();
                    using (ObjectContext.BeginScope())
                    {
                        ObjectContext.Set(ObjectContextID.ScreenToControlsMap, controlDict);
                        isDataElementInUse = ViewModel.Package.IsDataElementUsedByControl(de.Name);
                    }

                    if (isDataElementInUse)
                    {
                        // Screen lookup is by index into the package's screen list, which must
                        // match the key used in controlDict.
                        var screen = ViewModel.Package.Screens[ViewModel.CurrentScreenIndex];

                        //Highlight controls which use the selected data
                        if (controlDict.TryGetValue(screen, out var list) && list.Count > 0)
                        {
                            Designer.HighlightControlsUsingSource(list.ToArray());
                            return;
                        }
                    }
                    else if (parentNode is not null && !parentNode.IsExpanded)
                    {
                        // Each returned node's Object is treated as a DataElementInfo and checked
                        // the same way as the parent.
                        var queryNodes = parentNode.GetQueryNodes();

                        var containedControls = new List<ControlInfo>();
                        foreach (TreeViewNodeItem node in queryNodes)
                        {
                            de = node.Object as DataElementInfo;

                            isDataElementInUse = false;
                            // A fresh dictionary per node keeps each scope's results separate
                            // before they are merged into containedControls.
                            controlDict = new Dictionary<ScreenInfo, List<ControlInfo>>();
                            using (ObjectContext.BeginScope())
                            {
                                ObjectContext.Set(ObjectContextID.ScreenToControlsMap, controlDict);
                                isDataElementInUse = ViewModel.Package.IsDataElementUsedByControl(de.Name);
                            }

                            if (isDataElementInUse)
                            {
                                var screen = ViewModel.Package.Screens[ViewModel.CurrentScreenIndex];

                                //Highlight controls which use the selected data
                                if (controlDict.TryGetValue(screen, out var list) && list.Count > 0)
                                {
                                    // Merges without duplicates. A control bound to two queries of
                                    // this node is added once, via a linear Contains check.
                                    foreach (var item in list)
                                    {
                                        if (!containedControls.Contains(item))
                                            containedControls.Add(item);
                                    }
                                }
                            }
                        }

                        // An empty union means no query child is used on the current screen, so no
                        // highlight call is made.
                        if (containedControls.Count > 0)
                        {
                            Designer.HighlightControlsUsingSource(containedControls.ToArray());
                            return;
                        }
                    }
                }
                else
                {
                    // Only DataFolder and VariableFolder nodes pass this check.
                    if (CanHighlightControlsUsingCurrentSourceInFolder(sender, out TreeViewNodeItem folder))
                    {
                        // Because only two folder types reach here, any folder that is not
                        // DataFolder is a VariableFolder and supplies variable items.
                        var dataItems = (folder.Type == TreeViewNodeItemTypes.DataFolder) ? folder.GetDataItems() : folder.GetVariableItems();
                        var containedControls = new List<ControlInfo>();
                        foreach (TreeViewBaseItem item in dataItems)
                        {
                            bool isDataElementInUse = false;
                            de = item.Object as DataElementInfo;
                            var controlDict = new Dictionary<ScreenInfo, List<ControlInfo>>();
                            using (ObjectContext.BeginScope())
                            {
                                ObjectContext.Set(ObjectContextID.ScreenToControlsMap, controlDict);
                                isDataElementInUse = ViewModel.Package.IsDataElementUsedByControl(de.Name);
                            }

                            if (isDataElementInUse)
                            {
                                var screen = ViewModel.Package.Screens[ViewModel.CurrentScreenIndex];

                                //Highlight controls which use the selected data
                                if (controlDict.TryGetValue(screen, out var list) && list.Count > 0)
                                {
                                    foreach (var control in list)
                                    {
                                        if (!containedControls.Contains(control))
                                            containedControls.Add(control);
                                    }
                                }
                            }
                        }

                        if (containedControls.Count > 0)
                        {
                            // No return is needed here because this is the last statement of the
                            // lambda.
                            Designer.HighlightControlsUsingSource(containedControls.ToArray());
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Mirror of the node mouse-enter: group and component nodes clear the control/group
        /// highlight. Data, variable, query and folder nodes clear the source highlight. Other node
        /// types are ignored.
        /// </summary>
        private void OnPackageExplorerTreeViewNodeItemMouseLeave(object sender, MouseEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is DependencyObject source)
                {
                    var tvItem = source.GetParentOfType<TreeViewItem>();
                    if (tvItem != null)
                    {
                        if ((tvItem.DataContext is TreeViewNodeItem item))
                        {
                            switch (item.Type)
                            {
                                case TreeViewNodeItemTypes.ControlGroup:
                                case TreeViewNodeItemTypes.ComponentInstance:
                                    Designer.UnhighlightCurrentControlOrGroup();
                                    break;

                                case TreeViewNodeItemTypes.Data:
                                case TreeViewNodeItemTypes.VariableNode:
                                case TreeViewNodeItemTypes.QueryNode:
                                case TreeViewNodeItemTypes.DataFolder:
                                case TreeViewNodeItemTypes.VariableFolder:
                                    Designer.UnhighlightCurrentControlsUsingSource();
                                    break;
                            }
                        }
                    }
                }
            });
        }
        #endregion

        #region Mouse Down Controls

        /// <summary>
        /// Pin icon click toggles the lock of the control or group shown by the containing tree
        /// item. Unlike the hover helpers, it reads the item's Header rather than DataContext. A
        /// leaf must resolve to a control and a node to a group, otherwise nothing happens.
        /// </summary>
        private void OnPackageExplorerTreeViewControlPinImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                //check if mouse click is single and left button clicked and not handled yet
                if (e.Handled == false && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    if (sender is ValriMexIcon designerIcon)
                    {
                        //Toggle Pin image
                        //mark control as fixed
                        var containingItem = designerIcon.GetParentOfType<TreeViewItem>();
                        if (containingItem?.Header is TreeViewLeafItem treeViewItem && treeViewItem.IsControl(out ControlInfo controlInfoModel))
                            Designer.LockOrUnlockControlIfPossible(controlInfoModel);
                        else if (containingItem?.Header is TreeViewNodeItem treeViewIten && treeViewIten.IsGroup(out ControlGroupInfo instanceInfoModel))
                            Designer.LockOrUnlockControlGroupIfPossible(instanceInfoModel);
                    }
                }
            });
        }

        /// <summary>
        /// Eye icon click follows the same resolution as the pin icon but toggles visibility
        /// instead of the lock.
        /// </summary>
        private void OnPackageExplorerTreeViewControlEyeImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                //check if mouse click is single and left button clicked and not handled yet
                if (e.Handled == false && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    if (sender is ValriMexIcon designerIcon)
                    {
                        var containingItem = designerIcon.GetParentOfType<TreeViewItem>();
                        if (containingItem?.Header is TreeViewLeafItem treeViewItem && treeViewItem.IsControl(out ControlInfo controlInfoModel))
                            Designer.ShowOrHideControlIfPossible(controlInfoModel);
                        else if (containingItem?.Header is TreeViewNodeItem treeViewIten && treeViewIten.IsGroup(out ControlGroupInfo instanceInfoModel))
                            Designer.ShowOrHideControlGroupIfPossible(instanceInfoModel);
                    }
                }
            });
        }
        #endregion

        #region Highlighting

        /// <summary>
        /// Resolves a resource leaf to a T. If the leaf's Object is already a T, it is used
        /// directly. Otherwise, when Data passes IsResourceId, the package's resources are searched
        /// by that id. A resource found by id but not of type T becomes null through the as cast,
        /// and the method returns false.
        /// </summary>
        private bool CanHighlightControlsUsingCurrentResource<T>(object sender, out T model) where T : ResourceInfo
        {
            // Out parameters must be assigned on every path, so the model starts null and a false
            // result leaves it null.
            model = null;

            //check mouse enter is sent by a tree view item
            if (sender is DependencyObject source)
            {
                var tvItem = source.GetParentOfType<TreeViewItem>();
                if (tvItem != null)
                {
                    if (tvItem.DataContext is TreeViewLeafItem item)
                    {
                        if (item.Type == TreeViewLeafItemTypes.Resource)
                        {
                            if (item.Object is T resource)
                            {
                                model = resource;
                            }
                            else if (ResourceInfo.IsResourceId(item.Data))
                            {
                                var resourceFromId = ViewModel.Package.Resources.GetById(item.Data) as T;
                                if (resourceFromId != null)
                                {
                                    model = resourceFromId;
                                }
                            }
                        }
                    }

                    if (model is not null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the node; the node result is
        /// discarded.
        /// </summary>
        private bool CanHighlightControlsUsingCurrentSource<T>(object sender, out T model) where T : InfoObject
            => CanHighlightControlsUsingCurrentSource(sender, out model, out TreeViewNodeItem _);

        /// <summary>
        /// Leaf items of type Data or Variable yield the model with parentNode left null. Node
        /// items of type Data, VariableNode or QueryNode yield both the model and the node. The
        /// explicit cast requires the item's Object to be a T, otherwise it throws. Unlike
        /// CanHighlightControlOrGroup, no current-screen check is made here; callers filter by
        /// screen afterwards.
        /// </summary>
        private bool CanHighlightControlsUsingCurrentSource<T>(object sender, out T model, out TreeViewNodeItem parentNode) where T : InfoObject
        {
            model = null;
            parentNode = null;

            //check mouse enter is sent by a tree view item
            if (sender is DependencyObject source)
            {
                var tvItem = source.GetParentOfType<TreeViewItem>();
                if (tvItem != null)
                {
                    if ((tvItem.DataContext is TreeViewLeafItem item))
                    {
                        //Data or Query or Variable
                        if (item.Type == TreeViewLeafItemTypes.Data || item.Type == TreeViewLeafItemTypes.Variable)
                        {
                            model = (T)item.Object;
                        }
                    }
                    else if ((tvItem.DataContext is TreeViewNodeItem parent))
                    {
                        //Data or Query or Variable
                        if (parent.Type == TreeViewNodeItemTypes.Data || parent.Type == TreeViewNodeItemTypes.VariableNode || parent.Type == TreeViewNodeItemTypes.QueryNode)
                        {
                            model = (T)parent.Object;
                            parentNode = parent;
                        }
                    }

                    if (model is not null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the tree node only for DataFolder and VariableFolder nodes. Callers use its type
        /// to choose between data items and variable items.
        /// </summary>
        private bool CanHighlightControlsUsingCurrentSourceInFolder(object sender, out TreeViewNodeItem parentNode)
        {
            parentNode = null;

            //check mouse enter is sent by a tree view item
            if (sender is DependencyObject source)
            {
                var tvItem = source.GetParentOfType<TreeViewItem>();
                if (tvItem != null)
                {
                    if ((tvItem.DataContext is TreeViewNodeItem parent))
                    {
                        //Data or Query or Variable Folder
                        if (parent.Type == TreeViewNodeItemTypes.DataFolder || parent.Type == TreeViewNodeItemTypes.VariableFolder)
                        {
                            parentNode = parent;
                        }
                    }

                    if (parentNode is not null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts leaf Control items and node ControlGroup or ComponentInstance items, then also
        /// requires the item to belong to the screen shown now. For example, a control under the
        /// screen at index 1 while CurrentScreenIndex is 0 returns false. Hover handlers then fall
        /// through to their other checks.
        /// </summary>
        private bool CanHighlightControlOrGroup<T>(object sender, out T model) where T : InfoObject
        {
            model = null;

            //check mouse enter is sent by a tree view item
            if (sender is DependencyObject source)
            {
                var tvItem = source.GetParentOfType<TreeViewItem>();
                if (tvItem != null)
                {
                    if ((tvItem.DataContext is TreeViewLeafItem item))
                    {
                        // Control selected
                        if (item.Type == TreeViewLeafItemTypes.Control)
                        {
                            model = (T)item.Object;
                        }
                    }
                    else if ((tvItem.DataContext is TreeViewNodeItem node))
                    {
                        //Control or Group selected
                        if (node.Type == TreeViewNodeItemTypes.ControlGroup || node.Type == TreeViewNodeItemTypes.ComponentInstance)
                        {
                            model = (T)node.Object;
                        }
                    }

                    if (model is not null)
                    {
                        //Check if item is from selected screen
                        var parentScreen = (tvItem.DataContext as TreeViewBaseItem).GetParentScreenNode().Object as ScreenInfo;
                        if (parentScreen != null && ViewModel.Package.Screens.IndexOf(parentScreen) == ViewModel.CurrentScreenIndex)
                            return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Scripts

        /// <summary>
        /// Script icon click opens a script editor. For a data element, it opens the event named
        /// "Refreshed", or null if there is none. For a control with exactly one event, that event
        /// opens directly. With zero or several events, a selection dialog listing the event names
        /// is shown first. That list is empty when there are no events.
        /// </summary>
        private void OnPackageExplorerTreeViewControlScriptImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                //check if mouse click is single and left button clicked and not handled yet
                if (e.Handled == false && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    if (sender is ValriMexIcon designerIcon)
                    {
                        var item = (designerIcon.GetParentOfType<TreeViewItem>()?.Header as TreeViewBaseItem);

                        // Data Source Script
                        if (item?.Object is DataElementInfo de)
                        {
                            var script = de.Events.FirstOrDefault(d => d.Name == "Refreshed");
                            // Owner ties the modal dialog to the main window so it stays above it
                            // while ShowDialog blocks.
                            var dlg = new EditScriptDataDialog(script, null, null, true, false, de)
                            {
                                Owner = this
                            };
                            dlg.ShowDialog();
                        }
                        // Control Script
                        else if (item?.Object is ControlInfo co)
                        {
                            if (co.Events.Count == 1)
                            {
                                var dlg = new EditScriptDataDialog(co.Events[0], null, null, true)
                                {
                                    Owner = this
                                };
                                dlg.ShowDialog();
                            }
                            else
                            {
                                var selectList = co.Events.Select(s => s.Name).ToList();
                                var combobox = new GeneralComboBoxDialog(ResourcesHelper.GetValue("MainWindow_PleaseSelectAScript"), selectList);
                                combobox.Owner = this;

                                // ShowDialog returns a nullable bool; only an explicit true
                                // (confirmed) opens the editor.
                                if (combobox.ShowDialog() == true)
                                {
                                    // Matches by name. If several events share a name, the first
                                    // one wins.
                                    var script = co.Events.FirstOrDefault(s => s.Name == combobox.SelectedValue);
                                    var dlg = new EditScriptDataDialog(script, null, null, true)
                                    {
                                        Owner = this
                                    };
                                    dlg.ShowDialog();
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Description icon click reuses the edit-description command handler, passing no sender
        /// and wrapping the clicked tree item. The item is null when no TreeViewItem is found or
        /// its Header is not a TreeViewBaseItem.
        /// </summary>
        private void OnPackageExplorerTreeViewItemDescriptionImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                //check if mouse click is single and left button clicked and not handled yet
                if (e.Handled == false && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    if (sender is ValriMexIcon designerIcon)
                    {
                        var item = (designerIcon.GetParentOfType<TreeViewItem>()?.Header as TreeViewBaseItem);

                        OnEditPackageExplorerItemDescriptionCommandExecuted(null, new TreeViewItemEventArgs(item));
                    }
                }
            });
        }

        #endregion

        #region Ribbon Checkbox

        /// <summary>
        /// Reacts to the ribbon toggle that ignores control fixation. When switched on, a fixed
        /// control already selected in the tree is selected again under the new setting. When
        /// switched off, everything on the design surface is deselected.
        /// </summary>
        private void IgnoreControlFixationsBox_IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if ((d as RibbonButton).IsSelected)
                {
                    // Maps the tree's selected data item back to its container. The result may be
                    // null, for example when nothing is selected.
                    var containerItem = TreeViewContainerFromItem(PackageExplorerTreeView.ItemContainerGenerator, PackageExplorerTreeView.SelectedItem);

                    //Unselect a fixed control 
                    var model = (containerItem?.Header as TreeViewLeafItem)?.Object as ControlInfo;
                    if (model is not null && model.Fixed)
                    {
                        // Setting IsSelected false and then true re-raises selection for the same
                        // item. Anything observing selection sees it again with the changed
                        // setting; a single assignment of true would not change the value.
                        containerItem.IsSelected = false;
                        containerItem.IsSelected = true;
                    }
                }
                else
                {
                    Designer.DeselectAll();
                }
            });
        }
        #endregion

        #endregion

        #region RecentFiles

        /// <summary>
        /// Recent-files menu entries carry their template as DataContext. SelectedTemplate is set
        /// before branching so both paths see it. A recent file goes through SelectRecentFile, and
        /// any other template opens through OpenTemplate.
        /// </summary>
        private void RecentFilesOpen(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(async () =>
            {
                var template = (sender as MenuItem).DataContext as ObdenixTemplate;
                SelectedTemplate = template;

                if (template is ObdenixTemplateRecentFile recent)
                {
                    SelectRecentFile(recent);
                }
                else
                {
                    OpenTemplate();
                }
            });
        }

        /// <summary>
        /// The menu item's template holds a full path, while list entries keep folder and name
        /// apart. Entries are matched by joining Path, a backslash and Name, lower-cased on both
        /// sides. For example, Path "C:\Projects" with Name "Demo.pkg" matches a template path
        /// "c:\projects\DEMO.PKG". Without a match, FirstOrDefault passes null to RemoveRecentFile.
        /// </summary>
        private void RecentFilesRemove(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var item = (sender as MenuItem).DataContext;

                if (item is ObdenixTemplateRecentFile template)
                {
                    ViewModel.RemoveRecentFile(Core.RecentFileListManager.Instance.List.FirstOrDefault(f => (f.Path + "\\" + f.Name).ToLower() == template.Path.ToLower()));
                }
            });
        }

        /// <summary>
        /// Opens Windows Explorer on the file's folder with the file selected. The path is quoted
        /// so paths containing spaces stay one argument.
        /// </summary>
        private void RecentFilesOpenFolder(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var template = (sender as MenuItem).DataContext as ObdenixTemplateRecentFile;

                Process.Start("explorer.exe", "/select,\"" + template.Path + "\"");
            });
        }

        #endregion


        #region Misc

        /// <summary>
        /// Adds a resource only after validation, with error display enabled and a check for an
        /// existing entry. On failure nothing is added and the task completes without calling the
        /// view model. On success, the view model receives the resource root from GetResourceRoot.
        /// </summary>
        internal async Task AddResourceAsync(ResourceInfo resource, string fileName, byte[] bytes)
        {
            if (IsResourceFileValid(string.Empty, fileName, showErrors: true, checkIfExisting: true))
            {
                await ViewModel.AddResourceAsync(resource, fileName, bytes, GetResourceRoot());
            }
        }



        #endregion
    }
}
