/*
 * Handles the package explorer tree view's mouse, selection and command events and turns them into
 * designer actions. Clicks and the tree's selection-change events go through small select and
 * deselect helpers. These switch to the owning screen when needed, add a control's group number to
 * the selection layer, and call the designer inside an ObjectContext scope with the
 * ExplorerGroupSelection or ExplorerControlSelection flag set. Right-clicks and the item menu
 * button build a context menu from the shared converter resource, then trim or toggle its entries
 * for the item's model type. Global swipe and other global events are edited through one script
 * dialog keyed by event name, and most handlers run their work through TryRunWithDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Obdenix.Designer;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Key = System.Windows.Input.Key;

namespace Obdenix.Designer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Records a user collapse and keeps the bound node's IsExpanded in step with the tree
        /// item.
        /// </summary>
        private void OnPackageExplorerTreeViewItemCollapsed(object sender, RoutedEventArgs e)
        {
            // Only a collapse raised on a TreeViewItem while the left mouse button is held counts
            // as a user action. Its key is stored with a "|c" suffix so the collapsed state can be
            // recorded for that item.
            if (e.OriginalSource is TreeViewItem && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                //TreeViewItem collapsed by the user
                string combinedKey = CheckIfTreeViewItemIsStaticFolder((TreeViewItem)e.OriginalSource);
                SetPackageExplorerItemsExpandCollapse(combinedKey + "|c");
            }

            this.TryRunWithDispatcher(() =>
            {
                if (sender is TreeViewItem treeViewItem 
                    && treeViewItem.Header is TreeViewNodeItem treeViewNodeItem)
                {
                    // The node named "PackageExplorer" always keeps IsExpanded true in its model,
                    // even when its tree item reports collapsed. Every other node copies the tree
                    // item's current state.
                    treeViewNodeItem.IsExpanded = treeViewItem.IsExpanded
                        || (treeViewItem.DataContext as TreeViewBaseItem)?.Name == "PackageExplorer";

                    // Collapsing a data or variable node can hide items that were highlighted as
                    // referenced sources, so the highlights are recomputed.
                    if (treeViewNodeItem.Type == TreeViewNodeItemTypes.Data
                        || treeViewNodeItem.Type == TreeViewNodeItemTypes.VariableNode)
                    {
                        HighlightReferencedSourcesForSelectedControls();
                    }
                }
            });
        }

        /// <summary>
        /// Walks up from the clicked visual element to its TreeViewItem; clicks outside any item
        /// are ignored.
        /// </summary>
        private void OnPackageExplorerTreeViewItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();
            if (treeViewItem == null)
            {
                return;
            }

            treeViewItem.Run(treeViewItem =>
            {
                if (treeViewItem != null)
                {
                    // TreeViewItem expanded/collapsed by user
                    _userClickedExpandOrCollapse = true;
                }
            });
        }

        /// <summary>
        /// Selects the right-clicked item and prepares its context menu.
        /// </summary>
        private void OnPackageExplorerTreeViewItemPreviewMouseRightButtonDown(object sender, MouseEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();
                if (treeViewItem == null)
                {
                    return;
                }

                // Controls and groups go through the "only" selection helpers, which replace the
                // current selection with just this item. Any other kind of node is simply selected
                // in the tree.
                treeViewItem.Run(treeViewItem =>
                {
                    var treeViewBaseItem = treeViewItem.Header as TreeViewBaseItem;
                    if (treeViewBaseItem.IsControl())
                    {
                        if (treeViewBaseItem is TreeViewLeafItem treeViewLeafItem)
                        {
                            SelectControlOnly(treeViewLeafItem);
                        }
                    }
                    else if (treeViewBaseItem.IsGroup())
                    {
                        if (treeViewBaseItem is TreeViewNodeItem treeViewNodeItem)
                        {
                            SelectGroupOnly(treeViewNodeItem);
                        }
                    }
                    else
                    {
                        treeViewItem.IsSelected = true;
                    }

                    // The menu is found on the item's DockPanel template part by searching its
                    // descendants for the button named "PackageExplorerMenuButton". The search
                    // stops at the first match.
                    var dockPanel = treeViewItem.GetChild<DockPanel>();
                    if (dockPanel != null)
                    {
                        ContextMenu menu = null;
                        foreach (var current in dockPanel.GetDescendants())
                        {
                            if (current is ValriMexButton button && button.Name == "PackageExplorerMenuButton")
                            {
                                if (this.Resources["treeViewItemToContextMenuConverter"]
                                    is TreeViewItemToContextMenuConverter conv)
                                {
                                    // The converter builds a fresh menu for this item every time,
                                    // so the menu reflects the current state of the model.
                                    button.ContextMenu = conv.Convert(treeViewBaseItem, typeof(ContextMenu), null, System.Globalization.CultureInfo.CurrentUICulture) as ContextMenu;
                                }
                                menu = button.ContextMenu;
                                break;
                            }
                        }

                        // A control model supplies its own context menu, which is tagged and
                        // opened at once. Other models reuse the converter's menu after it has
                        // been trimmed and tagged.
                        if (treeViewBaseItem.Object is ControlInfo model)
                        {
                            var controlMenu = model.GetContextMenu(this.Designer);
                            this.AddPackageExplorerTagContextMenu(controlMenu, treeViewBaseItem);
                            controlMenu.IsOpen = true;
                        }
                        else if (menu != null)
                        {
                            UpdateContextMenu(ref menu, treeViewBaseItem.Object, treeViewBaseItem.Object?.GetType());
                            this.AddPackageExplorerTagContextMenu(menu, treeViewBaseItem);
                        }

                        // Attaching the menu to the DockPanel lets the right-click open it. When
                        // no menu button was found, null is assigned here.
                        dockPanel.ContextMenu = menu;
                    }

                    // Marking the event handled keeps the tree view from running its own
                    // right-button handling for this click.
                    e.Handled = true;
                });
            });
        }

        /// <summary>
        /// Opens the context menu below the item's menu button and selects the item.
        /// </summary>
        private void OnPackageExplorerTreeViewItemMenuButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var item = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();
                if (item == null)
                {
                    return;
                }

                item.Run(treeViewItem =>
                {
                    var button = sender as Button;
                    var treeViewBaseItem = treeViewItem.Header as TreeViewBaseItem;
                    if (button != null
                        && this.Resources["treeViewItemToContextMenuConverter"]
                        is TreeViewItemToContextMenuConverter conv
                        && treeViewBaseItem != null)
                    {
                        // Like the right-click path, the menu is rebuilt from the converter before
                        // each opening.
                        button.ContextMenu = conv.Convert(treeViewBaseItem, typeof(ContextMenu), null, System.Globalization.CultureInfo.CurrentUICulture) as ContextMenu;
                    }

                    if (button.ContextMenu is ContextMenu contextMenu)
                    {
                        // For a ControlInfo model, UpdateContextMenu replaces the local menu with
                        // the control's own menu through the ref parameter. The tagging, placement
                        // and opening below then apply to that replacement.
                        UpdateContextMenu(ref contextMenu, treeViewBaseItem.Object, treeViewBaseItem.Object?.GetType());
                        this.AddPackageExplorerTagContextMenu(contextMenu, treeViewBaseItem);

                        contextMenu.PlacementTarget = button;
                        contextMenu.Placement = PlacementMode.Bottom;
                        contextMenu.IsOpen = true;
                    }

                    treeViewItem.IsSelected = true;
                    e.Handled = true;
                });
            });
        }

        /// <summary>
        /// Adjusts a converter-built menu for the model type. The ref parameter lets the
        /// ControlInfo branch hand back a different menu instance.
        /// </summary>
        private void UpdateContextMenu(ref ContextMenu contextMenu, object model, Type modelType)
        {
            if (modelType == typeof(EdgeListElementInfo))
            {
                // Edge list elements cannot be renamed, copied or duplicated, so those entries are
                // removed by their Tag IDs.
                RemoveContextMenuItems(contextMenu, "RENAME", "COPY", "DUPLICATE");
            }
            else if (model is ControlGroupInfo)
            {
                // For a group, the designer's multiple-selection state decides which entry of each
                // toggle pair is shown. For example, if all controls are hidden, SHOW is visible
                // and HIDE is collapsed, and SHOW is enabled only when there are no bindings.
                var (areAllControlsFixed, areAllControlsHidden, canBeCopied, hasBindings) = Designer.GetFixedAndVisibilityInfoForMultipleSelection();
                UpdateContextMenuItemsVisibility(contextMenu, areAllControlsHidden ? "HIDE" : "SHOW", areAllControlsHidden ? "SHOW" : "HIDE", !hasBindings);
                // If all controls are fixed, UNLOCK is shown and LOCK is collapsed. The shown
                // entry is enabled only when canBeCopied is false.
                UpdateContextMenuItemsVisibility(contextMenu, areAllControlsFixed ? "UNLOCK" : "LOCK", areAllControlsFixed ? "LOCK" : "UNLOCK", !canBeCopied);
            }
            else if (model is ControlInfo)
            {
                contextMenu = (model as ControlInfo).GetContextMenu(Designer);
            }
        }

        /// <summary>
        /// Removes the menu entries whose Tag matches any of the given IDs. Entries that are not
        /// Controls are kept.
        /// </summary>
        private void RemoveContextMenuItems(ContextMenu contextMenu, params string[] itemIDs)
        {
            var itemsToRemove = new List<object>();
            foreach (var item in contextMenu.Items)
            {
                // Contains<object> compares using object.Equals, so string tags match by value.
                if (item is Control control && itemIDs.Contains<object>(control.Tag))
                {
                    itemsToRemove.Add(item);
                }
            }

            // Removal happens in a second pass because changing Items while enumerating it would
            // throw.
            foreach (var item in itemsToRemove)
            {
                contextMenu.Items.Remove(item);
            }
        }

        /// <summary>
        /// Shows the entry tagged showItemID and sets its enabled state, and collapses the entry
        /// tagged hideItemID. All other entries are left unchanged.
        /// </summary>
        private void UpdateContextMenuItemsVisibility(ContextMenu contextMenu, string showItemID, string hideItemID, bool isEnabled)
        {
            foreach (var item in contextMenu.Items)
            {
                if (item is Control control)
                {
                    if (control.Tag == showItemID)
                    {
                        control.IsEnabled = isEnabled;
                        control.Visibility = Visibility.Visible;
                    }
                    else if (control.Tag == hideItemID)
                    {
                        control.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Vetoes adding an item during a Ctrl or Shift multi-select when its parent group is
        /// already selected. This keeps a group and one of its own members from being selected
        /// together.
        /// </summary>
        private void OnPackageExplorerTreeViewSelectingItem(object sender, SelectingItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var item = e.TreeViewItem;
                if (item != null)
                {
                    if (KeyboardHelper.IsCtrlPressed() || KeyboardHelper.IsShiftPressed())
                    {
                        if ((item.Header as TreeViewLeafItem)?.IsControl(out ControlInfo controlModel) == true && this.Designer.IsParentGroupSelected(controlModel))
                        {
                            // Setting Continue to false tells the tree view not to add this item
                            // to the selection.
                            e.Continue = false;
                            return;
                        }
                        if ((item.Header as TreeViewNodeItem)?.IsGroup(out ControlGroupInfo groupModel) == true && this.Designer.IsParentGroupSelected(groupModel))
                        {
                            e.Continue = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Mirrors the tree view's selection changes into the designer. Removed items are always
        /// deselected first, and then added items are applied according to the selection mode.
        /// </summary>
        private void OnPackageExplorerTreeViewSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // An invalid selection mode leaves the designer selection untouched.
                if (e.SelectionMode == SelectionModes.Invalid)
                {
                    return;
                }

                foreach (var item in e.RemovedItems)
                {
                    if (item is TreeViewLeafItem leafItem && leafItem.Type == TreeViewLeafItemTypes.Control)
                    {
                        DeselectControl(leafItem);
                    }
                    else if (item is TreeViewNodeItem nodeItem)
                    {
                        // Only control groups and component instances map to designer groups;
                        // other node types are ignored here.
                        if (nodeItem.Type == TreeViewNodeItemTypes.ControlGroup
                            || nodeItem.Type == TreeViewNodeItemTypes.ComponentInstance)
                        {
                            DeselectGroup(nodeItem);
                        }
                    }
                }

                // In single mode each added control or group is toggled, which also switches to
                // its screen when needed.
                if (e.SelectionMode == SelectionModes.Single)
                {
                    foreach (var item in e.AddedItems)
                    {
                        if (item is TreeViewLeafItem leafItem && leafItem.Type == TreeViewLeafItemTypes.Control)
                        {
                            SelectOrDeselectControl(leafItem);
                        }
                        else if (item is TreeViewNodeItem nodeItem)
                        {
                            if (nodeItem.Type == TreeViewNodeItemTypes.ControlGroup
                                || nodeItem.Type == TreeViewNodeItemTypes.ComponentInstance)
                            {
                                SelectOrDeselectGroup(nodeItem);
                            }
                        }
                    }
                }
                else if (e.SelectionMode == SelectionModes.Range)
                {
                    // In range mode only leaf controls are collected; nodes in the range are
                    // skipped. The designer then collapses the controls into whole groups plus the
                    // remaining single controls.
                    var addedControls = new List<ControlInfo>();
                    foreach (var item in e.AddedItems)
                    {
                        if (item is TreeViewLeafItem leafItem && leafItem.Type == TreeViewLeafItemTypes.Control)
                        {
                            if (leafItem.Object is ControlInfo controlInfo)
                            {
                                addedControls.Add(controlInfo);
                            }
                        }
                    }

                    // Each group in the result is selected as a group, and only the controls left
                    // over are selected individually.
                    var groups = this.Designer.GetSelectedGroupsAndSingleControls(addedControls.ToArray(), true, out var controls);
                    foreach (var group in groups)
                    {
                        SelectGroup(group);
                    }
                    foreach (var model in controls)
                    {
                        SelectControl(model);
                    }
                }

                // With nothing left selected in the designer, the tree's last selected item is
                // reset, so the next range selection has no stale anchor.
                if (this.Designer.SelectedItems.Count == 0)
                {
                    this.PackageExplorerTreeView.ResetLastItemSelected();
                }
            });
        }

        /// <summary>
        /// Makes the given screen node current in the designer and highlights it. A node without a
        /// parent is ignored.
        /// </summary>
        private void SelectScreen(TreeViewNodeItem item)
        {
            if (item.Parent != null)
            {
                // Returns early when this node is already the highlighted screen, so the current
                // selection is not cleared.
                foreach (object screenItem in GetScreenRoot().Children)
                {
                    if (item == screenItem && ((TreeViewNodeItem)screenItem).IsHighlighted)
                    {
                        return;
                    }
                }

                // The selection is cleared before the screen changes, so no selection is carried
                // over to the new screen.
                this.Designer.DeselectAll();
                var screenIndex = GetScreenIndex(item.Object as ScreenInfo);
                SetDesignerScreen(screenIndex);

                // Only one screen node is highlighted at a time: all are unhighlighted before this
                // one is marked and expanded.
                if (!item.IsHighlighted)
                {
                    GetScreenRoot().Unhighlight();
                    item.IsExpanded = true;
                    item.IsHighlighted = true;
                }
            }
        }

        /// <summary>
        /// Wraps the designer call in a scope that sets ExplorerGroupSelection. Code running inside
        /// the call can read this flag to tell that the selection came from the explorer.
        /// </summary>
        private void SelectGroup(ControlGroupInfo group)
        {
            using (ObjectContext.BeginScope(true))
            {
                ObjectContext.Set(ObjectContextID.ExplorerGroupSelection, true);
                this.Designer.SelectGroup(group);
            }
        }

        private void SelectGroupOnly(ControlGroupInfo group)
        {
            using (ObjectContext.BeginScope(true))
            {
                ObjectContext.Set(ObjectContextID.ExplorerGroupSelection, true);
                this.Designer.SelectGroupOnly(group);
            }
        }

        /// <summary>
        /// Makes the node's group the only selection, unless it already is. For example, one
        /// selected group equal to this model with zero single controls means nothing happens, and
        /// the screen is not switched.
        /// </summary>
        private void SelectGroupOnly(TreeViewNodeItem node)
        {
            var selectedControlModels = this.Designer.SelectedControlModels.ToArray();
            var selectedGroups = this.Designer.GetSelectedGroupsAndSingleControls(selectedControlModels, true, out var selectedControls);

            if (node.IsGroup(out ControlGroupInfo model))
            {
                if (!(selectedGroups.Length == 1 && selectedGroups[0] == model && selectedControls.Length == 0))
                {
                    SwitchScreenIfNeeded(node);
                    SelectGroupOnly(model);
                }
            }
        }

        /// <summary>
        /// Switches to the node's screen before toggling the group's selection.
        /// </summary>
        private void SelectOrDeselectGroup(TreeViewNodeItem node)
        {
            SwitchScreenIfNeeded(node);
            if (node.IsGroup(out var item, out var model))
            {
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(ObjectContextID.ExplorerGroupSelection, true);
                    this.Designer.SelectOrDeselectGroup(model);
                }
            }
        }

        private void DeselectGroup(TreeViewNodeItem node)
        {
            if (node.IsGroup(out var item, out var model))
            {
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(ObjectContextID.ExplorerGroupSelection, true);
                    this.Designer.DeselectGroup(model);
                }
            }
        }

        /// <summary>
        /// Adds a control to the selection without clearing other items. Nothing happens when the
        /// model is null or when it is already the single selected control.
        /// </summary>
        private void SelectControl(ControlInfo model)
        {
            if (model != null)
            {
                if (this.Designer.SelectedItems.Count == 0
                    || this.Designer.IsMultipleSelection()
                    || (this.Designer.IsSingleSelection() && !this.Designer.SelectedControlModels.Contains(model)))
                {

                    // A positive GroupNumber is added to the selection layer before the designer
                    // selects the control.
                    if (model.GroupNumber > 0)
                    {
                        this.Designer.SelectionLayer.Add(model.GroupNumber);
                    }

                    using (ObjectContext.BeginScope(true))
                    {
                        ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);
                        this.Designer.Select(model);
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as SelectControl, but the designer replaces the whole selection with this
        /// control. Unlike the tree-item overload, it does not switch screens.
        /// </summary>
        internal void SelectControlOnly(ControlInfo model)
        {
            if (model != null)
            {
                if (this.Designer.SelectedItems.Count == 0
                    || this.Designer.IsMultipleSelection()
                    || (this.Designer.IsSingleSelection() && !this.Designer.SelectedControlModels.Contains(model)))
                {
                    if (model.GroupNumber > 0)
                    {
                        this.Designer.SelectionLayer.Add(model.GroupNumber);
                    }

                    using (ObjectContext.BeginScope(true))
                    {
                        ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);
                        this.Designer.SelectOnly(model);
                    }
                }
            }
        }

        /// <summary>
        /// Tree-item variant of SelectControlOnly. It also switches to the control's screen, but
        /// only when a selection change will actually happen.
        /// </summary>
        private void SelectControlOnly(TreeViewLeafItem item)
        {
            if (item.IsControl(out ControlInfo model))
            {
                if (this.Designer.SelectedItems.Count == 0
                    || this.Designer.IsMultipleSelection()
                    || (this.Designer.IsSingleSelection() && !this.Designer.SelectedControlModels.Contains(model)))
                {
                    SwitchScreenIfNeeded(item);

                    if (model.GroupNumber > 0)
                    {
                        this.Designer.SelectionLayer.Add(model.GroupNumber);
                    }

                    using (ObjectContext.BeginScope(true))
                    {
                        ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);
                        this.Designer.SelectOnly(model);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles a control's selection. The screen check runs first, even for items that turn out
        /// not to be controls.
        /// </summary>
        private void SelectOrDeselectControl(TreeViewLeafItem item)
        {
            SwitchScreenIfNeeded(item);
            if (item.IsControl(out ControlInfo model))
            {
                if (model.GroupNumber > 0)
                {
                    this.Designer.SelectionLayer.Add(model.GroupNumber);
                }

                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);
                    this.Designer.SelectOrDeselect(model);
                }
            }
        }

        /// <summary>
        /// Deselects the control without switching screens or touching the selection layer.
        /// </summary>
        private void DeselectControl(TreeViewLeafItem item)
        {
            if (item.IsControl(out ControlInfo model))
            {
                using (ObjectContext.BeginScope(true))
                {
                    ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);
                    this.Designer.Deselect(model);
                }
            }
        }

        /// <summary>
        /// Moves the designer to the screen that contains the item, when that screen differs from
        /// the current one.
        /// </summary>
        private void SwitchScreenIfNeeded(TreeViewBaseItem item)
        {
            var screenNode = item.GetParentScreenNode();
            if (screenNode != null && screenNode.Object is ScreenInfo screenInfo)
            {
                var index = this.GetScreenIndex(screenInfo);
                if (this.ViewModel.CurrentScreenIndex != index)
                {
                    this.SetDesignerScreen(index);
                    // Re-highlights the screen node only when it is not highlighted already, so
                    // only one screen stays highlighted.
                    if (!screenNode.IsHighlighted)
                    {
                        this.GetScreenRoot().Unhighlight();
                        screenNode.IsHighlighted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Jumps to the master group of a component definition. The jump stops silently if the
        /// definition, its master instance or group, or the master's screen cannot be found.
        /// </summary>
        private void NavigateToComponentMaster(ComponentDefinitionInfo definition)
        {
            if (definition == null)
            {
                return;
            }

            var masterInstance = ComponentHelper.GetMasterInstance(definition);
            var masterGroup = ComponentHelper.GetMasterGroup(definition);
            if (masterInstance == null || masterGroup == null)
            {
                return;
            }
            var screen = this.ViewModel?.Package?.Screens.TryGetOrDefault(masterInstance.ScreenIndex);
            if (screen == null)
            {
                return;
            }
            // The screen is switched and its node highlighted only when the master lives on a
            // different screen. The match is found by comparing each screen node's Object with the
            // looked-up screen.
            if (this.ViewModel.CurrentScreenIndex != masterInstance.ScreenIndex)
            {
                this.SetDesignerScreen(masterInstance.ScreenIndex);
                var screenNode = this.GetScreenRoot();
                screenNode.Unhighlight();
                foreach (var node in screenNode.Children)
                {
                    if (node is TreeViewNodeItem nodeItem && nodeItem.Object == screen)
                    {
                        nodeItem.IsHighlighted = true;
                        break;
                    }
                }
            }

            // Selection is queued on the dispatcher instead of run inline, so it happens after the
            // current handler returns.
            this.Dispatcher.InvokeAsync(() => this.SelectGroupOnly(masterGroup), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Lets the user pick one of the four swipe events for the node, then runs that event's
        /// edit command.
        /// </summary>
        private void OnAddGlobalEventSwipeCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // Keys are the localized display texts shown in the dialog, and values are the
                // internal event names. The four resource values must be distinct, because the
                // collection initializer adds each key and would throw on a duplicate.
                var eventHompping = new Dictionary<string, string>
                {
                    {GlobalEventScriptInfo.GetGlobalEventResourceValue("SwipedUp"),"SwipedUp"},
                    {GlobalEventScriptInfo.GetGlobalEventResourceValue("SwipedDown"),"SwipedDown"},
                    {GlobalEventScriptInfo.GetGlobalEventResourceValue("SwipedLeft"),"SwipedLeft"},
                    {GlobalEventScriptInfo.GetGlobalEventResourceValue("SwipedRight"),"SwipedRight"}
                };
                var dialog = new GeneralComboBoxDialog(ResourcesHelper.GetValue("MainWindow_PleaseSelectAnEvent"), eventHompping.Keys.ToList())
                {
                    Owner = this
                };
                if (dialog.ShowDialog() == true)
                {
                    var selectedValue = dialog.SelectedValue;

                    // Cancelling the dialog, having no selection, or clicking a non-node item does
                    // nothing.
                    if (selectedValue != null
                        && e.Item is TreeViewNodeItem treeViewNodeItem
                        && eventHompping.TryGetValue(selectedValue, out var resValue))
                    {
                        switch (resValue)
                        {
                            case "SwipedUp":
                                this.ViewModel.EditGlobalEventSwipedUpCommand.Execute(treeViewNodeItem);
                                break;
                            case "SwipedDown":
                                this.ViewModel.EditGlobalEventSwipedDownCommand.Execute(treeViewNodeItem);
                                break;
                            case "SwipedLeft":
                                this.ViewModel.EditGlobalEventSwipedLeftCommand.Execute(treeViewNodeItem);
                                break;
                            case "SwipedRight":
                                this.ViewModel.EditGlobalEventSwipedRightCommand.Execute(treeViewNodeItem);
                                break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Opens the script editor for the SwipedUp global event of the clicked node. The node
        /// argument is null if the item is not a TreeViewNodeItem; the handlers below do the same
        /// for their own event names.
        /// </summary>
        private void OnEditGlobalEventSwipedUpCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.EditGlobalEventScriptDialog("SwipedUp", e.Item as TreeViewNodeItem);
            });
        }

        private void OnEditGlobalEventSwipedDownCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.EditGlobalEventScriptDialog("SwipedDown", e.Item as TreeViewNodeItem);
            });
        }

        private void OnEditGlobalEventSwipedLeftCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.EditGlobalEventScriptDialog("SwipedLeft", e.Item as TreeViewNodeItem);
            });
        }

        private void OnEditGlobalEventSwipedRightCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.EditGlobalEventScriptDialog("SwipedRight", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Uses the same script dialog with the event name "KeyPressed".
        /// </summary>
        private void OnEditGlobalEventKeyPressedCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.EditGlobalEventScriptDialog("KeyPressed", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Uses the same script dialog with the event name "KeyInput".
        /// </summary>
        private void OnEditGlobalEventKeyInputCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.EditGlobalEventScriptDialog("KeyInput", e.Item as TreeViewNodeItem);
            });
        }

        /// <summary>
        /// Uses the same script dialog with the event name "ScreenClicked".
        /// </summary>
        private void OnEditGlobalEventScreenClickedCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.EditGlobalEventScriptDialog("ScreenClicked", e.Item as TreeViewNodeItem);
            });
        }
    }
}
