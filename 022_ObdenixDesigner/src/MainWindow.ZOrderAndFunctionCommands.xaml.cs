/*
 * Partial main-window handlers for the explorer trees' commands, in four groups. Z-order commands
 * move the selected single controls and groups inside one undo scope for the current screen, then
 * propagate the change, clear the selection and reselect the moved item if there was exactly one.
 * Function-script commands add, paste, copy, duplicate and delete scripts of the package and keep
 * the package explorer and hub-flow editor in step. Resource commands put a resource on the
 * clipboard, save a file resource to the Downloads folder under a free numbered name, open the
 * overview dialog, and paste a resource from the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.ViewModels;
using System.IO;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Controls;
using System.Collections.Generic;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Helpers;
using System.Windows.Threading;
using System.Runtime.Versioning;
using Obdenix.ExtensionKit;
using System.Windows.Input.StylusPlugIns;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer
{
    public partial class MainWindow : ObdenixWindow
    {
        #region Explorer Events
        /// <summary>
        /// Toggles the Fixed flag of a multiple selection and shows the new value in the property
        /// grid. A single control selection, or a multiple selection whose IsFixedLocked is true,
        /// leaves everything unchanged.
        /// </summary>
        private void OnLockControlGroupCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                if (this.ControlProperties.SelectedElement is MultipleSelectionInfo msi && msi.IsFixedLocked is false)
                {
                    msi.Fixed = !msi.Fixed;
                    // The grid holds the selection object, so it is refreshed to show the toggled
                    // value.
                    this.RefreshPropertyGridObjectIfMultipleSelection();
                }
            });
        }

        /// <summary>
        /// Moves each selected control and group to group index 0 in its own parent, the end
        /// opposite to send-to-back, which passes int.MaxValue. Single controls are handled before
        /// groups, and both passes run inside one undo scope.
        /// </summary>
        private async void OnBringControlToFrontCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async delegate
            {
                // The screen, its node and the selection are read once at the start, so every
                // later step in this call works on the same snapshot.
                var screenIndex = ViewModel.CurrentScreenIndex;
                var screenNode = this.Designer.GetCurrentScreenNode();
                var selectedViewModels = this.Designer.SelectedControlModels.ToArray();
                // The selection is split into two arrays. The returned one holds entries that are
                // looked up as group nodes by ID. The out array holds the single controls. Each of
                // the two loops below works on only one of them.
                var selectedControls = this.Designer.GetSelectedGroupsAndSingleControls(selectedViewModels, true, out ControlInfo[] categorizedControls);
                // Every remove, add and copy below runs inside this using block, so the undo scope
                // opened for the current screen index covers all of them. The scope closes before
                // propagation and reselection run.
                using (App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex,
                           ResourcesHelper.GetValue("UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0", "#[ONSCREEN]#")))
                {
                    // The loop runs over a copy of the array, while each step removes and re-adds
                    // controls in the designer.
                    foreach (var selectedControlInfo in categorizedControls.ToArray())
                    {
                        // The control is removed before its surface index is computed, so the
                        // computed index is based on the group without this control in it.
                        this.Designer.RemoveControl(selectedControlInfo);
                        var desiredIndex = screenNode.CalculateControlIndexInGroupForSurface(selectedControlInfo.GroupNumber, false);
                        // The group number is unchanged and the index inside the group is 0, so
                        // the control stays in its group and only its position changes.
                        this.Designer.AddControlAtIndex(selectedControlInfo, desiredIndex, selectedControlInfo.GroupNumber, 0, true);
                    }

                    for (var i = 0; i < selectedControls.Length; i++)
                    {
                        var currentGroupNode = screenNode.GetGroupNode(selectedControls[i].ID);
                        // Screen nodes are skipped, so only real groups are moved. Entries with no
                        // group node are left as they are.
                        if (currentGroupNode != null && !currentGroupNode.IsScreen())
                        {
                            // CopyGroupNodeAtIndex returns the moved entry, and it replaces the
                            // old one in the array. Propagation and reselection after the loop
                            // therefore see the new entry.
                            selectedControls[i] = this.CopyGroupNodeAtIndex(screenNode, currentGroupNode, selectedControls[i].ParentID,
                                0);
                        }
                    }
                }
                // Both arrays are passed to propagation after the undo scope has closed. The group
                // array now holds the copied entries.
                this.HandleZOrderComponentPropagation(categorizedControls, selectedControls);
                this.Designer.DeselectAll();
                // Reselection happens only when exactly one item was moved, either one control and
                // no groups, or one group and no controls. Any larger selection stays cleared.
                if (selectedControls.Length == 0 && categorizedControls.Length == 1)
                {
                    // The selection is queued on the dispatcher at Normal priority and awaited, so
                    // it runs after work already queued by the deselection and the moves.
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectControlOnly(categorizedControls[0]); }), DispatcherPriority.Normal);
                }
                else if (selectedControls.Length == 1 && categorizedControls.Length == 0)
                {
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectGroupOnly(selectedControls[0]); }), DispatcherPriority.Normal);
                }
            });
        }

        /// <summary>
        /// Moves each selected control and group one step toward group index 0 inside its parent.
        /// An item already at index 0 is not moved.
        /// </summary>
        private async void OnBringControlForwardCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async delegate
            {
                var screenIndex = ViewModel.CurrentScreenIndex;
                var screenNode = this.Designer.GetCurrentScreenNode();
                var selectedViewModels = this.Designer.SelectedControlModels.ToArray();
                var selectedControls = this.Designer.GetSelectedGroupsAndSingleControls(selectedViewModels, true, out ControlInfo[] categorizedControls);
                using (App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex,
                           ResourcesHelper.GetValue("UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0", "#[ONSCREEN]#")))
                {
                    foreach (var controlInfo in categorizedControls)
                    {
                        var currentGroupNumber = controlInfo.GroupNumber;
                        var currentIndexInGroup = screenNode.CalculateGroupIndexForControl(controlInfo);
                        // Index 0 is already the front of the group, so only items at index 1 or
                        // higher move.
                        if (currentIndexInGroup >= 1)
                        {
                            // The control is removed before the neighbour lookup. After removal
                            // the decremented index holds the item that was just ahead of it. For
                            // example, with the control at index 3, slot 2 still holds the item
                            // that was at 2, and the control is re-added at group index 2.
                            this.Designer.RemoveControl(controlInfo);
                            currentIndexInGroup--;
                            // The neighbour can be either a control or a group, and each kind
                            // gives its surface index in a different way.
                            if (screenNode.TryGetControlOrGroup(currentGroupNumber, currentIndexInGroup, out var otherControl,
                                    out var otherGroup))
                            {
                                if (otherControl != null)
                                {
                                    // When the neighbour is a control, the surface index is one
                                    // past that control's own surface index.
                                    var desiredIndex = screenNode.CalculateControlIndexForSurface(otherControl) + 1;
                                    this.Designer.AddControlAtIndex(controlInfo, desiredIndex, currentGroupNumber, currentIndexInGroup, true);
                                }
                                else if (otherGroup != null)
                                {
                                    // When the neighbour is a group, the surface index comes from
                                    // that group's ID with the true flag.
                                    var desiredIndex = screenNode.CalculateControlIndexInGroupForSurface(otherGroup.ID, true);
                                    this.Designer.AddControlAtIndex(controlInfo, desiredIndex, currentGroupNumber, currentIndexInGroup, true);
                                }
                            }
                        }
                    }

                    for (var i = 0; i < selectedControls.Length; i++)
                    {
                        var currentGroupNode = screenNode.GetGroupNode(selectedControls[i].ID);
                        if (currentGroupNode != null && !currentGroupNode.IsScreen())
                        {
                            if (currentGroupNode.Object is ControlGroupInfo group)
                            {
                                // A group moves among the children of its parent, so the parent ID
                                // is its group number here.
                                var currentGroupNumber = group.ParentID;
                                var currentIndexInGroup = screenNode.CalculateGroupIndexForGroup(group.ID);
                                // As with controls, a group already at index 0 in its parent stays
                                // where it is.
                                if (currentIndexInGroup >= 1)
                                {
                                    currentIndexInGroup--;
                                    // The group is copied to the decremented index in the same
                                    // parent, and the returned entry replaces the selected one.
                                    selectedControls[i] = this.CopyGroupNodeAtIndex(screenNode, currentGroupNode, currentGroupNumber, currentIndexInGroup);
                                }
                            }
                        }
                    }
                }
                this.HandleZOrderComponentPropagation(categorizedControls, selectedControls);
                this.Designer.DeselectAll();
                if (selectedControls.Length == 0 && categorizedControls.Length == 1)
                {
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectControlOnly(categorizedControls[0]); }), DispatcherPriority.Normal);
                }
                else if (selectedControls.Length == 1 && categorizedControls.Length == 0)
                {
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectGroupOnly(selectedControls[0]); }), DispatcherPriority.Normal);
                }
            });
        }

        /// <summary>
        /// Moves each selected control and group one step away from group index 0. Unlike
        /// bring-forward, the neighbour is looked up while the item is still in place, and nothing
        /// is removed unless the lookup succeeds.
        /// </summary>
        private async void OnSendControlBackwardCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async delegate
            {
                var screenIndex = ViewModel.CurrentScreenIndex;
                var screenNode = this.Designer.GetCurrentScreenNode();
                var selectedViewModels = this.Designer.SelectedControlModels.ToArray();
                var selectedControls = this.Designer.GetSelectedGroupsAndSingleControls(selectedViewModels, true, out ControlInfo[] categorizedControls);
                using (App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex,
                           ResourcesHelper.GetValue("UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0", "#[ONSCREEN]#")))
                {
                    foreach (var controlInfo in categorizedControls)
                    {
                        var currentGroupNumber = controlInfo.GroupNumber;
                        var currentGroupNode = screenNode.GetGroupNode(currentGroupNumber);
                        var currentIndexInGroup = screenNode.CalculateGroupIndexForControl(controlInfo);
                        // Allowed indexes run from 0 to Children.Count - 2, so the last child is
                        // not moved. For example, with 4 children, index 2 may move to 3, but
                        // index 3 stays.
                        if (currentIndexInGroup >= 0 && currentIndexInGroup <= currentGroupNode.Children.Count - 2)
                        {
                            currentIndexInGroup++;
                            // The control has not been removed yet, so the incremented index holds
                            // the item directly behind it.
                            if (screenNode.TryGetControlOrGroup(currentGroupNumber, currentIndexInGroup, out var otherControl, out var otherGroup))
                            {
                                // Removal happens only after a neighbour is found, so a failed
                                // lookup leaves the control in place.
                                this.Designer.RemoveControl(controlInfo);
                                if (otherControl != null)
                                {
                                    // When the neighbour is a control, its own surface index is
                                    // used without adding 1. Bring-forward adds 1 in the matching
                                    // case.
                                    var desiredIndex = screenNode.CalculateControlIndexForSurface(otherControl);
                                    this.Designer.AddControlAtIndex(controlInfo, desiredIndex, currentGroupNumber, currentIndexInGroup, true);
                                }
                                else if (otherGroup != null)
                                {
                                    // When the neighbour is a group, 1 is added here, while
                                    // bring-forward adds nothing in the matching case.
                                    var desiredIndex = screenNode.CalculateControlIndexInGroupForSurface(otherGroup.ID, true) + 1;
                                    this.Designer.AddControlAtIndex(controlInfo, desiredIndex, currentGroupNumber, currentIndexInGroup, true);
                                }
                            }
                        }
                    }

                    for (var i = 0; i < selectedControls.Length; i++)
                    {
                        var currGroupNode = screenNode.GetGroupNode(selectedControls[i].ID);
                        if (currGroupNode != null && !currGroupNode.IsScreen())
                        {
                            if (currGroupNode.Object is ControlGroupInfo group)
                            {
                                var currentGroupNumber = group.ParentID;
                                // The bound check uses the child count of the parent node, because
                                // the group moves among its parent's children.
                                var parentGroupNode = screenNode.GetGroupNode(currentGroupNumber);
                                var currentIndexInGroup = screenNode.CalculateGroupIndexForGroup(group.ID);
                                if (currentIndexInGroup >= 0 && currentIndexInGroup <= parentGroupNode.Children.Count - 2)
                                {
                                    currentIndexInGroup++;
                                    if (screenNode.TryGetControlOrGroup(currentGroupNumber, currentIndexInGroup, out var otherControl,
                                            out var otherGroup))
                                    {
                                        if (otherControl != null)
                                        {
                                            // The target index is one past the neighbouring
                                            // control's index in its group, and it goes into that
                                            // control's group number.
                                            var desiredIndex = screenNode.CalculateGroupIndexForControl(otherControl) + 1;
                                            selectedControls[i] = this.CopyGroupNodeAtIndex(screenNode, currGroupNode, otherControl.GroupNumber, desiredIndex);
                                        }
                                        else if (otherGroup != null)
                                        {
                                            // The target index is one past the neighbouring
                                            // group's index, and it goes into that group's parent.
                                            var desiredIndex = screenNode.CalculateGroupIndexForGroup(otherGroup.ID) + 1;
                                            selectedControls[i] = this.CopyGroupNodeAtIndex(screenNode, currGroupNode, otherGroup.ParentID, desiredIndex);
                                        }

                                        // After the copy, the group with the original ID is
                                        // removed if it is empty. This runs whichever kind of
                                        // neighbour was found.
                                        this.Designer.RemoveGroupIfEmpty(group.ID);
                                    }
                                }
                            }
                        }
                    }
                }
                this.HandleZOrderComponentPropagation(categorizedControls, selectedControls);
                this.Designer.DeselectAll();
                if (selectedControls.Length == 0 && categorizedControls.Length == 1)
                {
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectControlOnly(categorizedControls[0]); }), DispatcherPriority.Normal);
                }
                else if (selectedControls.Length == 1 && categorizedControls.Length == 0)
                {
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectGroupOnly(selectedControls[0]); }), DispatcherPriority.Normal);
                }
            });
        }

        /// <summary>
        /// Moves each selected control and group to the far end of its group by passing
        /// int.MaxValue as the group index. Bring-to-front passes 0 in the same place.
        /// </summary>
        private async void OnSendControlToBackCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async delegate
            {
                var screenIndex = ViewModel.CurrentScreenIndex;
                var screenNode = this.Designer.GetCurrentScreenNode();
                var selectedViewModels = this.Designer.SelectedControlModels.ToArray();
                var selectedControls = this.Designer.GetSelectedGroupsAndSingleControls(selectedViewModels, true, out ControlInfo[] categorizedControls);
                using (App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex,
                           ResourcesHelper.GetValue("UndoManager_RearrangedMultipleControlsOrGroupsInHierarchy_0", "#[ONSCREEN]#")))
                {
                    foreach (var controlInfo in categorizedControls.ToArray())
                    {
                        this.Designer.RemoveControl(controlInfo);
                        // The true flag here matches the end chosen by int.MaxValue, where
                        // bring-to-front passes false with index 0.
                        var desiredIndex = screenNode.CalculateControlIndexInGroupForSurface(controlInfo.GroupNumber, true);
                        this.Designer.AddControlAtIndex(controlInfo, desiredIndex, controlInfo.GroupNumber, int.MaxValue, true);
                    }

                    for (var i = 0; i < selectedControls.Length; i++)
                    {
                        var currentGroupNode = screenNode.GetGroupNode(selectedControls[i].ID);
                        if (currentGroupNode != null && !currentGroupNode.IsScreen())
                        {
                            // Groups keep their ParentID and are copied to the int.MaxValue index.
                            // Each returned entry replaces the old one in the array.
                            selectedControls[i] = this.CopyGroupNodeAtIndex(screenNode, currentGroupNode, selectedControls[i].ParentID,
                                int.MaxValue);
                        }
                    }
                }
                this.HandleZOrderComponentPropagation(categorizedControls, selectedControls);
                this.Designer.DeselectAll();
                if (selectedControls.Length == 0 && categorizedControls.Length == 1)
                {
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectControlOnly(categorizedControls[0]); }), DispatcherPriority.Normal);
                }
                else if (selectedControls.Length == 1 && categorizedControls.Length == 0)
                {
                    await this.Dispatcher.InvokeAsync(new Action(() => { this.SelectGroupOnly(selectedControls[0]); }), DispatcherPriority.Normal);
                }
            });
        }

        #endregion

        #region Resource end-points

        /// <summary>
        /// Creates a function script in the folder node that was clicked. The settings dialog runs
        /// first, then the code editor. The tree leaf is renamed afterwards if the editor changed
        /// the script's name. Leaf items do nothing.
        /// </summary>
        private void OnAddFunctionScriptCommandExecuted(object sender, TreeViewItemEventArgs args)
        {
            this.TryRun(() =>
            {
                if (args.Item is TreeViewNodeItem node)
                {
                    var editScriptSettingsDialog = new EditFunctionScriptSettingsDialog
                    {
                        Owner = this,
                    };

                    // A null dialog result counts as cancel, so nothing is created unless the
                    // dialog returns true.
                    if (editScriptSettingsDialog.ShowDialog() ?? false)
                    {
                        var scriptInfo = editScriptSettingsDialog.Script;
                        // The script path is built from the clicked node's position relative to
                        // the global functions script root.
                        scriptInfo.Path = node.GetFullPathFromNode(GetGlobalFunctionsScriptRoot());

                        // The script is added to the package before its code is edited, so the
                        // leaf item exists while the editor is open.
                        var scriptItem = ViewModel.AddFunctionScriptAsync(scriptInfo, node);

                        var codeEditDialog = new EditScriptDataDialog(scriptInfo)
                        {
                            Owner = this,
                        };
                        codeEditDialog.ShowDialog();

                        // The leaf's Data still holds the name given at creation. If the editor
                        // renamed the script, the leaf's Name and Data are both updated, and the
                        // explorer collection is raised as changed so the tree redraws.
                        if (scriptItem.Data.Equals(scriptInfo.Name) is false)
                        {
                            scriptItem.Name = scriptInfo.Name;
                            scriptItem.Data = scriptInfo.Name;
                            this.ViewModel.RaisePropertyChanged(nameof(ViewModel.ScriptsPackageExplorerItems));
                        }

                        this.UpdateHubflowEditorIfRequired();
                    }
                }
            });
        }

        /// <summary>
        /// Pastes a function script from the clipboard into the clicked node. When a script with
        /// the same name already exists, the settings dialog opens first so the name can be
        /// changed.
        /// </summary>
        private void OnPasteFunctionScriptCommandExecuted(object sender, TreeViewItemEventArgs args)
        {
            this.TryRun(() =>
            {
                if (ClipboardHelper.TryGetFunctionScript(out var script))
                {
                    // Names are compared with Equals, so the check is case-sensitive.
                    if (ViewModel.Package.FunctionScripts.Any(f => f.Name.Equals(script.Name)))
                    {
                        var editFunctionScriptSettingsDialog = new EditFunctionScriptSettingsDialog(script)
                        {
                            Owner = this,
                        };
                        // Here a null dialog result counts as accept; only an explicit false
                        // cancels the paste.
                        if (editFunctionScriptSettingsDialog.ShowDialog() ?? true)
                        {
                            script = editFunctionScriptSettingsDialog.Script;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // Add function script to the global or local scripts item collection of the package explorer
                    var scriptItem = ViewModel.AddFunctionScriptAsync(script, args.Item as TreeViewNodeItem);
                    // If the name the view model gave the new item differs from the script's name,
                    // the item is renamed to the script's name and the explorer collection is
                    // raised as changed.
                    if (scriptItem.Data.Equals(script.Name) is false)
                    {
                        scriptItem.Name = script.Name;
                        scriptItem.Data = script.Name;
                        ViewModel.RaisePropertyChanged(nameof(ViewModel.ScriptsPackageExplorerItems));
                    }
                    this.UpdateHubflowEditorIfRequired();
                }
                else
                {
                    Helpers.MessageBoxHelper.ShowError(this, "No function to paste.");
                }
            });
        }


        /// <summary>
        /// Puts the function script whose name equals the clicked leaf's Data on the clipboard.
        /// Clicks on anything other than a leaf do nothing.
        /// </summary>
        private void OnCopyFunctionScriptCommandExecuted(object sender, TreeViewItemEventArgs args)
        {
            this.TryRun(delegate
            {
                var selectedNode = args.Item;
                if (selectedNode is TreeViewLeafItem scriptItem)
                {
                    // The first script with an exactly matching name is taken. No match is shown
                    // as an internal error, and nothing is copied.
                    var script = ViewModel.Package.FunctionScripts.FirstOrDefault(f => f.Name.Equals(scriptItem.Data));
                    if (script == null)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_CouldNotFindSpecifiedNameInTheFunctionScriptsC"));
                        return;
                    }

                    ClipboardHelper.SetFunctionScript(script);
                    return;
                }
            });
        }

        /// <summary>
        /// Duplicates a function under a name chosen in a dialog, then opens the settings of the
        /// copy.
        /// </summary>
        private void OnDuplicateFunctionScriptCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                string[] FunctionNames = ViewModel.Package.FunctionScripts.Select(i => i.Name).ToArray();
                // The proposed name is made unique among the existing function names. When the
                // item carries no data, "Function1" is the starting point.
                string newFunctionName = NameHelper.CreateUniqueName(e.Data ?? "Function1", FunctionNames);


                var renameDialog = new GeneralTextInputDialog(ResourcesHelper.GetValue("MainWindow_DuplicateFunctionScript"), newFunctionName, ResourcesHelper.GetValue("_General_Name"), ValidateFunctionName, true)
                { Owner = this };
                // The original name is stored under "OriginalFunctionName" before the dialog
                // opens, so it is in place while the dialog runs its ValidateFunctionName check.
                ObjectContext.Set("OriginalFunctionName", e.Data);
                if (renameDialog.ShowDialog() ?? false)
                {
                    TreeViewBaseItem copiedNode = e.Item as TreeViewBaseItem;
                    // The settings dialog opens only when DuplicateFunction reports success. The
                    // refreshes below run whenever the rename dialog was accepted.
                    if (ViewModel.DuplicateFunction(copiedNode, out var duplicatedFunction, renameDialog.NewValue))
                    {
                        this.OnEditScriptSettingsCommandExecuted(sender, new TreeViewItemEventArgs(duplicatedFunction));
                    }

                    UpdateHubflowEditorIfRequired();
                    ViewModel.UpdateScriptsInPackageExplorer(false);
                    // Besides the scripts update in the view model, the tree's item views are
                    // refreshed so the new entry appears.
                    this.PackageExplorerTreeView.Items.Refresh();
                }
            });
        }

        /// <summary>
        /// Deletes a function script only after three checks pass: the name exists in the package,
        /// no flow uses it, and the user confirms.
        /// </summary>
        private void OnDeleteFunctionScriptCommandExecuted(object sender, TreeViewItemEventArgs args)
        {
            this.TryRun(() =>
            {
                var selectedNode = args.Item;
                if (selectedNode is TreeViewLeafItem scriptItem)
                {
                    // For a leaf, Data holds the script name, and that name is used for every
                    // lookup below.
                    var script = scriptItem.Data;
                    if (!ViewModel.Package.FunctionScripts.Any(f => f.Name.Equals(scriptItem.Data)))
                    {
                        Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_InternalError_CouldNotFindSpecifiedNameInTheFunctionScriptsC"));
                        return;
                    }

                    var flows = ObdenixProject.Package.GetFlowsUsingFunctionScript(script);
                    // A null or empty flow list means no flow uses the script. Any flow using it
                    // blocks the delete.
                    if (flows != null && flows.Count > 0)
                    {
                        Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_FunctionCannotBeDeletedSinceItIsStillUsed"));
                        return;
                    }

                    var deletionMessage = this.GetFunctionInScriptsUsageMessage(script);
                    // The confirmation text is the usage message followed by the formatted
                    // question with the script name. Deletion happens only on a yes.
                    if (!Helpers.MessageBoxHelper.Confirm(this, deletionMessage + String.Format(ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheFunctionWithName_0_"), script)))
                    {
                        return;
                    }

                    ViewModel.DeleteFunctionScript(scriptItem);
                    UpdateHubflowEditorIfRequired();
                }
            });
        }

        // Code-Explorer end-points ------------------------------------
        private bool ValidateGlobalScriptName(string value)
        {
            if (!ConvertHelper.IsElementNameValid(value))
            {
                Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_You_reTryingToUseAnInvalidName_OnlyA_z_A_Z_0_9AreAllowedForT"));
                return false;
            }

            if (ViewModel.Package.Resources[value + ".lua"] != null)
            {
                Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherScript_"));
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Puts a resource on the clipboard together with what it needs to be recreated: the
        /// connection object for a connection resource, or the file bytes for a file resource.
        /// </summary>
        private void OnDuplicateResourceToClipboardCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // The command's Data may be an ID, a path or a source value. All three are looked
                // up the same way.
                var resource = ViewModel.Package.Resources.GetByIdOrPathOrSourceValue(e.Data);
                byte[] resourceBinaryData = null;
                ConnectionInfo connectionObject = null;

                // The two type checks are independent. A resource of neither type goes to the
                // clipboard with a null connection and null data.
                if (resource is ConnectionResourceInfo connectionLink)
                {
                    connectionObject = connectionLink.Connection;
                }

                if (resource is FileResourceInfo file)
                {
                    // The bytes are read from the package's temporary resources folder, joined
                    // with the resource's relative path.
                    resourceBinaryData = File.ReadAllBytes(Path.Combine(Current.ViewModel.TempPackageResourcesFolderPath, resource.Path));
                }

                ClipboardHelper.SetResourceElement(resource, connectionObject, resourceBinaryData);
            });
        }

        /// <summary>
        /// Copies a file resource into the Downloads folder under a name that does not clash with
        /// existing files, then opens Explorer with the copied file selected. Other resource types
        /// do nothing.
        /// </summary>
        private void OnDownloadResourceCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var resource = ViewModel.Package.Resources.GetByIdOrPathOrSourceValue(e.Data);
                if (resource is FileResourceInfo file)
                {
                    String absolutePath = Path.Combine(Current.ViewModel.TempPackageResourcesFolderPath, resource.Path);
                    String tempPathInDownloads = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Path.GetFileName(absolutePath);
                    // The candidate path is passed through GetFileNameFromFolder, which may turn
                    // "name.ext" into "name (n).ext".
                    String downloadPath = GetFileNameFromFolder(tempPathInDownloads);

                    File.Copy(absolutePath, KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Path.GetFileName(downloadPath));

                    String fileToSelect = "/select, \"" + downloadPath + "\"";
                    // The /select switch with the quoted path makes Explorer open the folder with
                    // that file highlighted.
                    System.Diagnostics.Process.Start("explorer.exe", fileToSelect);
                }
            });
        }

        /// <summary>
        /// Returns the given path when it is free, or else "name (n).ext" with n the lowest free
        /// number. Files matching "name*ext" are read as indexes: the plain name counts as 0, "name
        /// (n)" counts as n, and anything else is ignored. For example, with report.pdf, report
        /// (1).pdf and report (3).pdf present, the indexes are [0, 1, 3], the gap after 1 gives 2,
        /// and the result is "report (2).pdf".
        /// </summary>
        private String GetFileNameFromFolder(String fullFilePath)
        {
            var fileExtension = Path.GetExtension(fullFilePath);
            var fileName = Path.GetFileNameWithoutExtension(fullFilePath);
            var folderPath = Path.GetDirectoryName(fullFilePath);

            // The wildcard also matches other names that start with the same text. Those usually
            // fail the parenthesis parse and are skipped.
            var matchingFilesInFolder = Directory.GetFiles(folderPath, fileName + "*" + fileExtension);
            List<int> indexes = new List<int>();

            foreach (var filePath in matchingFilesInFolder)
            {
                var fileNameInFolder = Path.GetFileName(filePath);
                // The base name is cut from the front, leaving only the suffix between the name
                // and the extension.
                fileNameInFolder = fileNameInFolder.Remove(0, fileName.Length);
                // TrimEnd takes a set of characters, so every trailing character found in the
                // extension is removed, not the exact extension. For example, " (1).txt" becomes "
                // (1)".
                fileNameInFolder = fileNameInFolder.TrimEnd(fileExtension.ToArray());

                int parenthesisIndex;
                if (string.IsNullOrEmpty(fileNameInFolder))
                {
                    parenthesisIndex = 0;
                }
                else
                {
                    parenthesisIndex = GetFileIndexFromParentheses(fileNameInFolder);
                }

                if (parenthesisIndex != -1)
                {
                    indexes.Add(parenthesisIndex);
                }
            }

            // No matching files means the original name is free.
            if (indexes.Count == 0)
            {
                return fullFilePath;
            }

            indexes = indexes.OrderBy(a => a).ToList();

            int leastIndexInW = -1;
            int desiredIndex = -1;

            // After sorting, a lowest index above 0 means no file has the plain name, so the
            // original path is returned.
            if (indexes[0] > 0)
            {
                leastIndexInW = 0;
            }
            else
            {
                // The default is one past the highest index. For example, [0, 1, 2] gives 3.
                desiredIndex = indexes.Last() + 1;
                int prevIndex = -1;
                foreach (var index in indexes)
                {
                    if (prevIndex == -1)
                    {
                        prevIndex = index;
                    }
                    else
                    {
                        // The first gap between neighbouring sorted indexes wins. For example, [0,
                        // 2] gives 1.
                        if (index - prevIndex > 1)
                        {
                            desiredIndex = prevIndex + 1; //The index actually follows the prev index instead of index
                            break;
                        }
                        prevIndex = index;
                    }
                }
            }

            if (leastIndexInW == 0 || desiredIndex == -1)
            {
                return fullFilePath;
            }

            return folderPath + "\\" + fileName + " (" + desiredIndex + ")" + fileExtension;
        }

        /// <summary>
        /// Reads n from a suffix shaped like " (n)". It returns -1 when the shape or the number
        /// does not fit, so the caller skips that file.
        /// </summary>
        private int GetFileIndexFromParentheses(string stringFragment)
        {
            if (!(stringFragment.StartsWith(" (", StringComparison.InvariantCultureIgnoreCase) && stringFragment.EndsWith(")", StringComparison.InvariantCultureIgnoreCase)))
            {
                return -1;
            }

            // TrimStart and TrimEnd also work on character sets, so all leading spaces and '('
            // characters and all trailing ')' characters are removed. For example, " (12)" becomes
            // "12" and returns 12.
            stringFragment = stringFragment.TrimStart(" (".ToArray());
            stringFragment = stringFragment.TrimEnd(")".ToArray());

            if (Int32.TryParse(stringFragment, out int number))
            {
                return number;
            }

            return -1;
        }


        #region resource explorer commands

        /// <summary>
        /// Opens the resources overview as a modal dialog owned by the current main window.
        /// </summary>
        private void OnOpenResourcesOverviewDialogCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var overviewDialog = new ResourcesOverviewDialog();
                overviewDialog.Owner = MainWindow.Current;
                overviewDialog.ShowDialog();
            });
        }

        /// <summary>
        /// Pastes a resource from the clipboard into the package. Its stored path is cut down to
        /// the file name, and any connection it carries is added before the resource itself.
        /// </summary>
        private async void OnAddResourceElementFromClipboardCommandExecutedAsync(object sender, TreeViewItemEventArgs e)
        {
            Dispatcher.TryRun(async () =>
            {
                // Availability is checked first so that an empty clipboard gets its own warning,
                // separate from a failed read.
                if (!ClipboardHelper.IsResourceElementAvailable())
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_NoResourceElementAvailableInClipboard_"));
                    return;
                }

                // A read that succeeds but yields a null resource is treated the same as a failed
                // read.
                if (!ClipboardHelper.TryGetResourceElement(out var resourceElement, out var connectionElement, out var resourceBinaryData) || resourceElement == null)
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToReadResourceFromClipboard_"));
                    return;
                }

                var fileName = System.IO.Path.GetFileName(resourceElement.Path);
                // Only the file name is kept, so a path copied from another package is not reused
                // as is.
                resourceElement.Path = fileName;

                // A file resource cannot be recreated without its bytes, so the paste stops when
                // the data is null.
                if (resourceElement is FileResourceInfo && resourceBinaryData == null)
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToPasteFromClipboard_BecauseNoResourceElementIsAvailab"));
                    return;
                }

                if (connectionElement != null)
                {
                    // The connection is added through AddOrIgnore before the resource, so it is in
                    // the package by the time the resource is added.
                    ViewModel.Package.Connections.AddOrIgnore(connectionElement);
                }

                // The file name and the binary data are passed along with the resource, and the
                // add is awaited inside the lambda.
                await AddResourceAsync(resourceElement, fileName, resourceBinaryData);
            });
        }
        #endregion
    }
}
