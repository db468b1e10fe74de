using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.UndoManager.Actions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    abstract partial class Designer
	{
        /// <summary>
        /// Removes the selected items from this designer.
        /// </summary>
        public void RemoveSelectedItems()
        {
            UnhighlightCurrentControlOrGroup();
            using (ObjectContext.BeginScope())
            {
                int currentScreenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;

                var screenNode = GetCurrentScreenNode();

                var selectedControls = SelectedItems.Cast<DesignerControl>().ToArray();

                if (IsMainDesigner)
                {
                    if (selectedControls.Length > 0)
                    {
                        var removedInstanceIDs = new HashSet<string>();

                        // Collect propagation data for master instance removals
                        var pendingInstancePropagations = new List<(ComponentDefinitionInfo def, ComponentInstanceInfo inst, List<ControlInfo> partialControls)>();
                        bool structuralModificationOccurred = false;

                        foreach (var designerControl in selectedControls)
                        {
                            var instance = ComponentHelper.GetInstanceForControl(designerControl.Model as ControlInfo);
                            // HashSet.Add returns false for an instance already handled, so each
                            // instance is processed once even when several of its controls are
                            // selected.
                            if (instance != null && removedInstanceIDs.Add(instance.InstanceId))
                            {
                                var allInstanceControlIds = instance.ControlIdMap.Values.ToHashSet();
                                var removedModels = selectedControls
                                    .Select(x => x.Model as ControlInfo)
                                    .Where(x => x != null && allInstanceControlIds.Contains(x.ID)).ToList();

                                // Whole-instance removal: all controls of this instance are being removed.
                                if (removedModels.Count >= allInstanceControlIds.Count)
                                {
                                    structuralModificationOccurred = true;
                                    // HandleInstanceDeletion returning false ends the whole
                                    // removal at once, so nothing is removed and no undo action is
                                    // created.
                                    if (ComponentHelper.HandleInstanceDeletion(instance))
                                        continue;
                                    return;
                                }

                                // Removing controls from the master instance changes the shared
                                // definition, so it is deferred until the undo scope is open;
                                // removing them from any other instance only detaches them from
                                // that instance locally.
                                if (ComponentHelper.IsMasterInstance(instance))
                                {
                                    var def = ComponentHelper.GetDefinition(instance);
                                    if (def != null)
                                        pendingInstancePropagations.Add((def, instance, removedModels));
                                }
                                else
                                {
                                    structuralModificationOccurred = true;
                                    foreach (var removedModel in removedModels)
                                    {
                                        var controlIdInInstance = instance.ControlIdMap.FirstOrDefault(kvp => kvp.Value == removedModel.ID).Key;
                                        if (controlIdInInstance != null)
                                        {
                                            instance.ControlIdMap.Remove(controlIdInInstance);
                                            // The master control key is remembered as removed so
                                            // that the instance no longer maps it; the check keeps
                                            // the list free of duplicates.
                                            if (!instance.RemovedMasterControlIds.Contains(controlIdInInstance))
                                                instance.RemovedMasterControlIds.Add(controlIdInInstance);
                                        }
                                    }
                                }
                            }
                        }

                        var undoActions = new List<UndoAction>();

                        var actionName = ResourcesHelper.GetValue(selectedControls.Length == 1 ? "UndoManager_RemovedControl_0" : "UndoManager_RemovedMultipleControl_0", "#[ONSCREEN]#");
                        using (App.UndoManager.BeginScopeWithCompositeActionOfType<RemovedMultipleControlsAction>(currentScreenIndex, actionName))
                        {
                            // Undo actions are created before any control is removed, because the
                            // group and control indexes they record are computed from the current
                            // screen tree and would shift once removal starts.
                            var selectedModels = SelectedControlModels.ToArray();
                            CreateUndoActionsForRemovedControlsOrGroups(screenNode, selectedControls, selectedModels, undoActions);

                            var allPropagations = new List<(ComponentDefinitionInfo Def, ComponentInstanceInfo Inst, string ReferenceId, string ControlId)>();

                            foreach (var (def, inst, removedModels) in pendingInstancePropagations)
                            {
                                foreach (var removedModel in removedModels)
                                {
                                    // Unregistering happens inside the undo scope and before the
                                    // controls are removed, so the master control ID is still
                                    // resolvable; a null result means the control had no master
                                    // counterpart and nothing is propagated.
                                    var masterControlId = ComponentHelper.UnregisterControlFromComponent(def, inst, removedModel);
                                    if (masterControlId != null)
                                        allPropagations.Add((def, inst, masterControlId, removedModel.ID));
                                }
                            }

                            using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                            {
                                selectedControls.ForEach(c =>
                                {
                                    RemoveControl(c);
                                    // The group number is read from the model after RemoveControl,
                                    // which leaves the model's GroupNumber untouched, so the now
                                    // possibly empty group can still be found and removed.
                                    RemoveGroupIfEmpty((c.Model as ControlInfo).GroupNumber);
                                });
                            }

                            // Structural propagation runs once per component definition, even when
                            // several controls of the same definition were removed; the cached
                            // list is then filtered per removed reference ID to build each revert
                            // action.
                            var createdZOrderPropagations = new Dictionary<string, List<(string refId, int oldZ, ControlInfo template, string ctrlId, bool sync)>>();
                            foreach (var (def, inst, referenceId, controlId) in allPropagations)
                            {
                                if (!createdZOrderPropagations.TryGetValue(def.ComponentId, out var syncList))
                                {
                                    syncList = ComponentHelper.PropagateStructuralChange(def);
                                    createdZOrderPropagations[def.ComponentId] = syncList;
                                }

                                // Only the sync entries for this reference ID go into the undo
                                // action, so undoing one removal restores just the copies of that
                                // master control in the other instances.
                                var revertUpdates = syncList.Where(s => s.ctrlId == referenceId).ToList();

                                App.UndoManager.Add(new ComponentStructuralPropagationAction(def.ComponentId, def.Name, false, referenceId, inst.InstanceId, controlId, revertUpdates), false);
                                structuralModificationOccurred = true;
                            }

                            // Z-order propagation runs only after all structural propagations, so
                            // each definition's instances are reordered once against their final
                            // set of controls.
                            foreach (var componentId in createdZOrderPropagations.Keys)
                            {
                                var def = ObdenixProject.Package?.ComponentDefinitions.GetByComponentId(componentId);
                                if (def != null)
                                {
                                    var zOrderChanges = ComponentHelper.PropagateZOrderChange(def);
                                    if (zOrderChanges.Count > 0)
                                        App.UndoManager.Add(new ComponentZOrderPropagationAction(componentId, zOrderChanges), false);
                                }
                            }

                            // The removal actions are added last so that, when the composite is
                            // undone in reverse, the controls are restored before the propagation
                            // actions are reverted.
                            App.UndoManager.Add<RemovedMultipleControlsAction>(undoActions);
                        }

                        // The screen and package explorer are reloaded only when instances or
                        // definitions changed; plain removals are already reflected by
                        // RemoveControl.
                        if (structuralModificationOccurred)
                        {
                            if (Model is ScreenInfo si) LoadFromModel(si);
                            MainWindow.Current.ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                        }
                    }
                }
                else
                {
                    // when an element of a groupbox or slider is removed, there is only one UndoAction
                    var undoAction = new RemovedMultipleControlsAction(currentScreenIndex);
                    // The composite action is placed in the object context so that RemoveControl
                    // and RemoveGroup add their undo actions into it instead of creating separate
                    // ones.
                    ObjectContext.Set(undoAction);

                    // Removal runs in descending surface index order so that each recorded
                    // IndexBeforeDelete refers to the surface as it was when that control left,
                    // and undo reinserts them back in reverse correctly.
                    var tempList = new SortedList<int, DesignerControl>(Comparer<int>.Create((a, b) => b.CompareTo(a)));
                    selectedControls.ForEach(c =>
                    {
                        tempList.Add(Surface.IndexOf(c), c);
                    });
                    tempList.ForEach(i =>
                    {
                        // This overrides the index RemoveControl would compute itself, so the undo
                        // action stores this pre-removal index.
                        ObjectContext.Set("IndexBeforeDelete", i.Key);

                        var groupId = (i.Value.Model as ControlInfo)?.GroupNumber ?? 0;
                        RemoveControl(i.Value);

                        // Nested designers without group support skip group cleanup; a group
                        // number of 0 means the control belongs to no group.
                        if (SupportsControlGroups && groupId > 0)
                        {
                            RemoveGroupIfEmpty(groupId);
                        }
                    });

                    // UndoAction is only added after all items have been removed - otherwise Undo-Redo do not work properly.
                    App.UndoManager.Add(undoAction);
                }

                MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer();
            }
        }

        /// <summary>
        /// Creates <see cref="RemovedControlAction"/> and <see cref="RemovedGroupAction"/> undo actions recursively for removed (sub-)groups and single controls
        /// and adds these undo actions to the given list.
        /// </summary>
        private void CreateUndoActionsForRemovedControlsOrGroups(TreeViewNodeItem screenNode, DesignerControl[] selectedControls, ControlInfo[] selectedModels, IList<UndoAction> actions)
        {
            // Get selected groups and single controls.
            // We need these to determine later whether a group has been removed as a whole or partially.
            var selectedGroups = GetSelectedGroupsAndSingleControls(selectedModels, false, out var selectedSingleControls);

            // It is important that we create the undo-actions in the original order, i. e. a group may have subgroups and the group
            // must be added before its subgroups or controls. This order must be maintained when the actions are Undone. The actions are created in
            // reverse order by the UndoAction.Undo() method and executed UndoActionComposite.Undo().
            // Therefore we have to create them recursively starting from the root.
            foreach (var treeNodeItem in screenNode.Items())
            {
                if (treeNodeItem.IsGroup(out var subGroupNode, out var subGroup))
                {
                    CreateUndoActionsForRemovedGroup(subGroupNode, subGroup, selectedGroups, selectedSingleControls, actions, selectedControls);
                }
                else if (treeNodeItem.IsControl(out ControlInfo subControl) && selectedSingleControls.Contains(subControl))
                {
                    CreateUndoActionsForRemovedControl(subControl, actions, selectedControls);
                }
            }
        }

        /// <summary>
        /// Creates an undo action for the given removed control and adds this undo action to the given list.
        /// </summary>
        private void CreateUndoActionsForRemovedControl(ControlInfo removedControl, IList<UndoAction> actions, DesignerControl[] selectedControls)
        {
            var designerControl = selectedControls.FirstOrDefault(c => c.Model == removedControl);
            // The index is the position on the surface before any removal; a control that is not
            // found yields -1.
            int index = Surface.IndexOf(designerControl);
            var groupIndex = Model.CalculateGroupIndexForControl(removedControl);
            var action = new RemovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, index, removedControl.GroupNumber, groupIndex, removedControl);
            actions.Add(action);
        }

        /// <summary>
        /// Creates an undo action for the group of the given tree node if the group and its subgroups are completely removed (i. e. have been selected when the user removed items)
        /// or for the partially removed subgroups. The actions are added to the given list. 
        /// </summary>
        /// <param name="groupNode">Tree item for the group to be handled (if it is a group) or it subgroups (if it contains subgroups)</param>
        /// <param name="removedGroup">Group that has been removed</param>
        /// <param name="selectedGroups">Groups that are selected</param>
        /// <param name="selectedSingleControls">Controls that are selected</param>
        /// <param name="actions">Collection to add the undo actions to</param>
        /// <param name="selectedControls">All controls that are selected</param>
        private void CreateUndoActionsForRemovedGroup(TreeViewNodeItem groupNode, ControlGroupInfo removedGroup, ControlGroupInfo[] selectedGroups, ControlInfo[] selectedSingleControls, IList<UndoAction> actions, DesignerControl[] selectedControls)
        {
            var isCompleteGroup = selectedGroups.Contains(removedGroup);
            // A completely selected group gets its own action and also every control inside it,
            // because selecting a whole group selects all its controls.
            if (isCompleteGroup)
            {
                // group has been removed completely, create undo action for whole group.
                var index = groupNode.CalculateGroupIndexForGroupNode(removedGroup.ID);
                actions.Add(new RemovedGroupAction(MainWindow.Current.ViewModel.CurrentScreenIndex, removedGroup.ID, removedGroup.Name, removedGroup.ConditionalFormatting, removedGroup.ParentID, index, removedGroup.PackageExplorerItemInfo));
            }

            // check sub items and create corresponding undo actions
            foreach (var treeNodeItem in groupNode.Items())
            {
                if (treeNodeItem.IsGroup(out ControlGroupInfo subGroup))
                {
                    CreateUndoActionsForRemovedGroup(treeNodeItem as TreeViewNodeItem, subGroup, selectedGroups, selectedSingleControls, actions, selectedControls);
                }
                else if (treeNodeItem.IsControl(out ControlInfo control))
                {
                    if (isCompleteGroup || selectedSingleControls.Contains(control))
                    {
                        // add undo actions for removed single controls (in partially removed groups regardless whether the group is removed completely or partially)
                        CreateUndoActionsForRemovedControl(control, actions, selectedControls);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given control from the designer. All corresponding event handlers are removed as well.
        /// The Model property of the given control is removed from the ControlCollection of the from this designer.
        /// </summary>
        /// <param name="control"></param>
        public void RemoveControl(DesignerControl control)
        {
            if (control is not null)
            {
                Deselect(control as ISelectable);
                var model = control.Model as ControlInfo;
                var currentScreenNode = GetCurrentScreenNode();
                // The main designer records tree-based indexes and group positions; nested
                // designers have no groups, so only the surface index is meaningful there and the
                // group values stay -1.
                int index = -1;
                int groupNumber = -1;
                int groupIndex = -1;
                if (IsMainDesigner)
                {
                    index = currentScreenNode.CalculateControlIndexForSurface(model);
                    groupNumber = model.GroupNumber;
                    groupIndex = currentScreenNode.CalculateGroupIndexForControl(model);
                }
                else
                {
                    index = Surface.IndexOf(control);
                }

                // The model is removed before the surface control so that its data collection is
                // never left holding a control the surface no longer shows.
                Model.Controls.Remove(model);
                Surface.Remove(control);

                // Clearing bindings detaches the removed control from its model, so later model
                // changes no longer update it.
                BindingOperations.ClearAllBindings(control);

                if (!ObjectContext.Get(ObjectContextID.UndoNoActionCreation, false))
                {
                    // Values stored in the object context by a caller take precedence over the
                    // freshly computed ones, because by this point earlier removals may have
                    // shifted the indexes.
                    var indexBeforeDelete = ObjectContext.Get("IndexBeforeDelete", index);
                    var groupIDBeforeDelete = IsMainDesigner ? ObjectContext.Get("GroupIDBeforeDelete", groupNumber) : -1;
                    var groupIndexBeforeDelete = IsMainDesigner ? ObjectContext.Get("GroupIndexBeforeDelete", groupIndex) : -1;
                    var action = new RemovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, indexBeforeDelete, groupIDBeforeDelete, groupIndexBeforeDelete, model);
                    App.UndoManager.Add<RemovedMultipleControlsAction>(action);
                }

                RaiseEvent(new ControlRemovedEventArgs(ControlRemovedEvent, this, control, index, groupNumber, groupIndex));
            }
        }

        /// <summary>
        /// Removes the given control and its model from the designer and the surface. All corresponding event handlers
        /// are removed as well. The Model property of the control is removed from the ControlCollection of this designer.
        /// </summary>
        /// <param name="model"></param>
        public void RemoveControl(ControlInfo model)
        {
            // Models are compared with Equals here, whereas IndexOfControlModel matches by
            // reference.
            var control = Surface.Controls.FirstOrDefault(c => c.Model.Equals(model));
            if (control is not null)
            {
                RemoveControl(control);
            }
        }

        /// <summary>
        /// Removes the control at the given index and removes its corresponding model from the list of controls
        /// of this designer. The added event handlers are deleted.
        /// </summary>
        /// <param name="index"></param>
        public ControlInfo RemoveControl(int index)
        {
            // An out-of-range index is not checked here; the null check only covers an empty slot.
            var control = Surface[index];
            if (control is not null)
            {
                RemoveControl(control);
                return control.Model as ControlInfo;
            }

            return null;
        }

        /// <summary>
        /// Adds a control group as a sub group of the given parent group ID. The given parent group index is used for Undo (Redo).
        /// </summary>
        /// <param name="parentGroupId">The group ID of the parent group.</param>
        /// <param name="parentGroupIndex">The index of the group within the parent group.</param>
        /// <param name="group">Group to add.</param>
        /// <returns></returns>
        public ControlGroupInfo AddGroup(int parentGroupId, int parentGroupIndex, ControlGroupInfo group)
        {
            if (group != null)
            {
                var g = AddGroup(parentGroupId, parentGroupIndex, group.Name, group.ConditionalFormatting, packageExplorerItemInfo: group.PackageExplorerItemInfo,
                    componentInstanceId: group.ComponentInstanceId);
                // A group restored for a component instance is given a new ID, so the instance is
                // pointed at that new ID to stay linked to its screen group.
                if (group.ComponentInstanceId != null)
                {
                    var instance = ComponentHelper.GetInstanceForGroup(group);
                    if (instance != null)
                    {
                        instance.ScreenGroupId = g.ID;
                    }
                }
                return g;
            }
            else
            {
                // A null group still creates a new unnamed group with an auto-assigned ID.
                return AddGroup(parentGroupId, parentGroupIndex, null, null, -1, null);
            }
        }

        /// <summary>
        /// Adds a new control group to this designer.
        /// </summary>
        /// <param name="parentGroupId">The group ID of the parent of the new group, 0 for a new top-level ControlGroup.</param>
        /// <param name="parentGroupIndex">The index of the group within the parent group.</param>
        /// <param name="name">The name of the group or null to generate a new group.</param>
        /// <param name="id">ID to set. If -1 no ID is set.</param>
        /// <param name="conditionalFormatting">Conditional formatting. If null or empty this group is not conditionally formatted.</param>
        /// <param name="packageExplorerItemInfo">Item info to set or null to not set an item info.</param>
        /// <returns></returns>
        public ControlGroupInfo AddGroup(int parentGroupId, int parentGroupIndex, string name = null, string conditionalFormatting = null, int id = -1, PackageExplorerItemInfo packageExplorerItemInfo = null, string componentInstanceId = null)
        {
            // A blank name, including whitespace only, lets the group collection generate a name.
            var group = string.IsNullOrWhiteSpace(name) ? Model.Groups.AddNew(parentGroupId, id) : Model.Groups.AddNew(name, parentGroupId, id);
            if (conditionalFormatting.IsNotNullOrWhiteSpace()) group.ConditionalFormatting = conditionalFormatting;
            if (packageExplorerItemInfo != null) group.PackageExplorerItemInfo = packageExplorerItemInfo;
            if (componentInstanceId != null) group.ComponentInstanceId = componentInstanceId;

            if (!ObjectContext.Get(ObjectContextID.UndoNoActionCreation, false))
            {
                var action = new AddedControlGroupAction(MainWindow.Current.ViewModel.CurrentScreenIndex, group.ID, group.Name, conditionalFormatting, parentGroupId, parentGroupIndex, packageExplorerItemInfo);
                App.UndoManager.Add(action);
            }

            RaiseEvent(new ControlGroupAddedEventArgs(ControlGroupAddedEvent, this, group.ID, group.Name, group.ConditionalFormatting, parentGroupId, parentGroupIndex));

            return group;
        }

        /// <summary>
        /// Removes the control group with the given ID.
        /// The subgroups of that group aren't removed, they will become top-level groups.
        /// </summary>
        /// <param name="groupID"></param>
        public void RemoveGroup(int groupID)
        {
            var currentScreenNode = GetCurrentScreenNode();
            var groupNode = currentScreenNode.GetGroupNode(groupID);
            var group = groupNode.Object as ControlGroupInfo;

            var name = group.Name;
            var conditionalFormatting = group.ConditionalFormatting;
            var packageExplorerItemInfo = group.PackageExplorerItemInfo;

            var parentId = group.ParentID;
            // The group index is taken before removal, because the group no longer has a position
            // in the tree once it is removed.
            var groupIndex = currentScreenNode.CalculateGroupIndexForGroup(groupID);
            Model.Groups.Remove(groupID);

            if (!ObjectContext.Get(ObjectContextID.UndoNoActionCreation, false))
            {
                var action = new RemovedGroupAction(MainWindow.Current.ViewModel.CurrentScreenIndex, groupID, name, conditionalFormatting, parentId, groupIndex, packageExplorerItemInfo);
                App.UndoManager.Add<RemovedMultipleControlsAction>(action);
            }

            RaiseEvent(new ControlGroupRemovedEventArgs(ControlGroupRemovedEvent, this, groupID, parentId, groupIndex));
        }

        /// <summary>
        /// Removes the control group with the given ID if it has no controls and no subgroups.
        /// </summary>
        public void RemoveGroupIfEmpty(int groupID, int excludeGroupID = -1)
        {
            // Search in current visible tree to take existing control groups into account
            // that haven't been saved to the screen model yet (e.g. copy and paste).
            var node = GetCurrentScreenNode().GetGroupNode(groupID);
            // Only the visible tree's children count, so a group emptied by this removal qualifies
            // even before the model is saved; the screen node itself is never removed.
            if (node is not null && !node.IsScreen() && node.Children.Count == 0)
            {
                // Do not remove group if it is the exclude group or an instance group—both must always stay regardless of child count.
                if (excludeGroupID == -1 || excludeGroupID != groupID)
                {
                    // Groups belonging to a component instance stay even when empty, and the check
                    // on the parent below is skipped for them as well.
                    if (node.IsGroup(out ControlGroupInfo group) && group.ComponentInstanceId is not null)
                        return;
                    // The group is removed before its parent is checked, because the parent counts
                    // as empty only once this child node is gone.
                    RemoveGroup(groupID);

                    // Recursively check the parent: it might now also be empty.
                    // Skip when ParentID is 0 (top-level group whose parent is the current screen).
                    if (group != null && group.ParentID > 0)
                        RemoveGroupIfEmpty(group.ParentID, excludeGroupID);
                }
            }
        }

        private int IndexOfControlModel(ControlInfo model)
        {
            var designerControl = Surface.Controls.FirstOrDefault(c => c.Model == model);
            return designerControl is null ? -1 : Surface.IndexOf(designerControl);
        }

        private List<ControlInfo> GetSelectedControlModelsOrderedByIndex()
        {
            // Models not on the surface are dropped and the rest are sorted by current index, so
            // the reordering loops process them in a fixed order.
            return SelectedControlModels
                .Where(m => IndexOfControlModel(m) >= 0)
                .OrderBy(IndexOfControlModel)
                .ToList();
        }

        /// <summary>
        /// Reselects the given collection of control models while preserving their relative order,
        /// so that a subsequent BringToFront/SendToBack operation applies to all of them rather than
        /// only to the last control selected via Deselect.
        /// </summary>
        private void ReselectControlModels(IEnumerable<ControlInfo> models)
        {
            DeselectAll();
            foreach (var model in models)
                Select(model);
        }

        /// <summary>
        /// Brings the current set of (selected) control in front of all(visible) controls.
        /// The Z-Order is increased for the given controls.
        /// </summary>
        public void BringControlToFront()
        {
            // Stacking order is changed only in nested designers; the main designer ignores these
            // commands.
            if (IsMainDesigner)
            {
                return;
            }

            var selectedModels = GetSelectedControlModelsOrderedByIndex();
            if (selectedModels.Count == 0 || Surface.ControlCount <= 1)
            {
                return;
            }

            using (ObjectContext.BeginScopeWithNoUndoActionCreation())
            {
                // Processing from lowest to highest index keeps the selection's relative order:
                // each one goes to the top in turn, so the highest ends up on top.
                foreach (var model in selectedModels)
                {
                    var index = IndexOfControlModel(model);
                    if (index >= 0 && index < Surface.ControlCount - 1)
                    {
                        // remove control
                        RemoveControl(index);

                        // re-create control
                        AddControlAtIndex(model, Surface.ControlCount, model.GroupNumber, 0, false);

                        // add the undo action
                        App.UndoManager.Add(new ZIndexChangedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, model, index, Model.Controls.Count - 1), false);
                    }
                }
            }
            ReselectControlModels(selectedModels);
        }

        /// <summary>
        /// Sends the current set of (selected) controls behind of all(visible) controls.
        /// The Z-Order is decreased for the given controls.
        /// </summary>
        public void SendControlToBack()
        {
            if (IsMainDesigner)
            {
                return;
            }

            var selectedModels = GetSelectedControlModelsOrderedByIndex();
            if (selectedModels.Count == 0 || Surface.ControlCount <= 1)
            {
                return;
            }

            using (ObjectContext.BeginScopeWithNoUndoActionCreation())
            {
                // Going from highest to lowest index, each control goes to index 0, so the lowest
                // selected control ends at the very back and the relative order is kept.
                for (var i = selectedModels.Count - 1; i >= 0; i--)
                {
                    var model = selectedModels[i];
                    var index = IndexOfControlModel(model);
                    if (index > 0)
                    {
                        // remove control
                        RemoveControl(index);

                        // re-create control
                        AddControlAtIndex(model, 0, model.GroupNumber, int.MaxValue, false);

                        // add the undo action
                        App.UndoManager.Add(new ZIndexChangedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, model, index, 0), false);
                    }
                }

                // The z-indexes are reset after moving controls to the back, so a raised z-index
                // does not keep one of them in front.
                ResetZIndexes();
            }
            ReselectControlModels(selectedModels);
        }

        /// <summary>
        /// Brings the current set of (selected) control once in front of all(visible) controls.
        /// The Z-Order is NOT increased for the given controls.
        /// </summary>
        public void BringControlToForward()
        {
            if (IsMainDesigner)
            {
                return;
            }

            var selectedModels = GetSelectedControlModelsOrderedByIndex();
            if (selectedModels.Count == 0 || Surface.ControlCount <= 1)
            {
                return;
            }

            using (ObjectContext.BeginScopeWithNoUndoActionCreation())
            {
                // Moving forward starts with the topmost selected control, so a lower selected
                // neighbour moving up never swaps past a selected control that has not moved yet.
                for (var i = selectedModels.Count - 1; i >= 0; i--)
                {
                    var model = selectedModels[i];
                    var index = IndexOfControlModel(model);
                    // The topmost control cannot move further forward, so it is left in place.
                    if (index >= 0 && index < Surface.ControlCount - 1)
                    {
                        // remove control
                        RemoveControl(index);

                        // re-create control
                        AddControlAtIndex(model, index + 1, model.GroupNumber, int.MaxValue, false);

                        // add the undo action
                        App.UndoManager.Add(new ZIndexChangedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, model, index, index + 1), false);
                    }
                }
            }
            ReselectControlModels(selectedModels);
        }

        /// <summary>
        /// Sends the current set of (selected) controls once behind of all(visible) controls.
        /// The Z-Order is not decreased for the given controls.
        /// </summary>
        public void SendControlToBackward()
        {
            if (IsMainDesigner)
            {
                return;
            }

            var selectedModels = GetSelectedControlModelsOrderedByIndex();
            if (selectedModels.Count == 0 || Surface.ControlCount <= 1)
            {
                return;
            }

            using (ObjectContext.BeginScopeWithNoUndoActionCreation())
            {
                // Moving backward starts with the lowest selected control, the mirror of the
                // forward loop.
                foreach (var model in selectedModels)
                {
                    var index = IndexOfControlModel(model);
                    // Index 0 is already the backmost, so such a control is left in place.
                    if (index > 0)
                    {
                        // remove control
                        RemoveControl(index);

                        // re-create control
                        AddControlAtIndex(model, index - 1, model.GroupNumber, int.MaxValue, false);

                        // add the undo action
                        App.UndoManager.Add(new ZIndexChangedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, model, index, index - 1), false);
                    }
                }

                ResetZIndexes();
            }
            ReselectControlModels(selectedModels);
        }

        /// <summary>
        /// Brings the given control to front (sets its Z-Index to 20).
        /// All other Z-Indexes are reset to 10.
        /// </summary>
        /// <param name="controlToBringToFront"></param>
        public void BringToFront(DesignerControl controlToBringToFront)
        {
            if (IsMainDesigner)
            {
                return;
            }

            // throw exception if the given argument is null!!
            controlToBringToFront.ThrowIfNull(nameof(controlToBringToFront));

            // reset all other ZIndexes first (otherwise the given control may not be part of this designer)
            ResetZIndexes(controlToBringToFront);
            Panel.SetZIndex(controlToBringToFront, 20);
        }

        /// <summary>
        /// Resets the Z-Index to 10 for all children of a screen or group.
        /// </summary>
        public void ResetZIndexes(DesignerControl controlToExclude = null)
        {
            foreach (var c in GetControls(controlToExclude))
            {
                Panel.SetZIndex(c, 10);
            }
        }

        /// <summary>
        /// Gets all ui elements of the given type from this designer.
        /// Returns an empty collection if the template of this designer has not been applied yet.
        /// </summary>
        public IEnumerable<T> GetElements<T>() where T : UIElement
        {
            // Surface is only valid once the template has been applied, so an empty sequence is
            // returned before that.
            if (!TemplateApplied)
            {
                return Enumerable.Empty<T>();
            }

            return Surface.OfType<T>();
        }
    }
}
