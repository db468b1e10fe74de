/*
 * Implements the designer's clipboard copy and paste, and the lock (Fixed) and visibility toggles
 * for controls and control groups. Copying hands selected control models to ClipboardHelper,
 * either alone or as clones together with a rebuilt group hierarchy and component details. Pasting
 * clones those models back into the current screen or template with new positions, cleared names
 * and newly created groups. The single-control and single-group toggles first check the ancestors
 * returned by Model.Groups.GetParents and refuse to act when one is hidden or locked, unless told
 * to override it. Group-wide changes run in an ObjectContext scope that collects property undo
 * actions for the current screen, while the selection changes made alongside them run in a scope
 * that creates no undo action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        #region Functions

        /// <summary>
        /// Copies the selected controls' models in surface order, with no group data, and returns
        /// false only when nothing is selected.
        /// </summary>
        public bool CopySelectedControlsToClipboard()
        {
            if (this.SelectedItems.Count == 0)
            {
                return false;
            }

            // Keyed by surface index, so list.Values comes out in ascending surface order whatever
            // the selection order was; SortedList.Add throws if two entries share a key.
            SortedList<int, ControlInfo> list = new SortedList<int, ControlInfo>(this.SelectedItems.Count);

            // Selected items whose Model is null are skipped, so fewer models than selected items
            // can be copied.
            foreach (DesignerControl control in this.SelectedItems.Cast<DesignerControl>().Where(c => c.Model != null))
            {
                int idx = this.Surface.IndexOf(control);

                list.Add(idx, control.Model as ControlInfo);
            }

            ClipboardHelper.SetControlModels(list.Values.ToArray());

            return true;
        }

        /// <summary>
        /// Copies the selected single controls plus every control of each selected group, as clones
        /// in tree order, with the group tree they need and component details for component-bound
        /// groups; returns false on an empty selection.
        /// </summary>
        public bool CopySelectedControlsOrGroupsToClipboard()
        {
            if (this.SelectedItems.Count == 0)
            {
                return false;
            }

            List<ControlInfo> controls = new List<ControlInfo>(this.SelectedItems.Count);
            TreeViewNodeItem screenNode = this.GetCurrentScreenNode();

            // Works on a snapshot array so later steps do not enumerate the live selection
            // collection.
            ControlInfo[] selectedCtrlsSnapshot = this.SelectedControlModels.ToArray();
            // Splits the selection into whole groups and single controls; each selected group's
            // controls are then merged into the list without duplicates.
            ControlGroupInfo[] tmpGrps = this.GetSelectedGroupsAndSingleControls(selectedCtrlsSnapshot, true, out ControlInfo[] singleCtrls);
            List<ControlInfo> selectedControls = new List<ControlInfo>(singleCtrls);
            foreach (ControlGroupInfo grp in tmpGrps)
            {
                DesignerControl[] tmpControls = this.GetControlsForGroup(grp).ToArray();

                tmpControls.ForEach(c =>
                {
                    ControlInfo m = c.Model as ControlInfo;

                    if (!selectedControls.Contains(m))
                    {
                        selectedControls.Add(m);
                    }
                });
            }

            // Walking the screen node's flattened items makes the copied controls follow tree
            // order rather than selection order.
            var items = screenNode.FlattenControlsForClipboardRepresentation();

            HierarchyGroupItem top = new HierarchyGroupItem();

            foreach (TreeViewBaseItem item in items)
            {
                if (item.IsControl(out ControlInfo controlInfo))
                {
                    if (selectedControls.Contains(controlInfo))
                    {
                        // Clones are copied, so resetting GroupNumber below never touches the
                        // controls on the design surface.
                        controls.Add(controlInfo.Clone() as ControlInfo);
                    }
                }
            }

            // Builds the group tree under the unnamed root 'top'; existing nodes are reused, so
            // controls with shared ancestors end up under one branch.
            foreach (ControlInfo ctrlInfo in controls)
            {
                if (ctrlInfo.GroupNumber != 0)
                {
                    // A control whose own group is in the selection layer has its group number
                    // cleared to 0 in the copy.
                    if (this.SelectionLayer.Contains(ctrlInfo.GroupNumber))
                    {
                        ctrlInfo.GroupNumber = 0;
                    }
                    else
                    {
                        ControlGroupInfo currentGroup = this.Model.Groups.Get(ctrlInfo.GroupNumber);

                        // A nested group is traced upward until a group whose parent is in the
                        // selection layer, or until a root with ParentID 0.
                        if (currentGroup.ParentID > 0)
                        {
                            Stack<ControlGroupInfo> stack = new Stack<ControlGroupInfo>();
                            bool ignoreTopLayer = false;

                            // Example: control in group 3, parent 2, root 1 (ParentID 0), none in
                            // the selection layer: pushes 3, then 2, exits at 1, and 1 is pushed
                            // afterwards, giving top > 1 > 2 > 3. If group 1 is in the selection
                            // layer, the break happens after pushing 2, giving top > 2 > 3.
                            do
                            {
                                stack.Push(currentGroup);

                                if (this.SelectionLayer.Contains(currentGroup.ParentID))
                                {
                                    ignoreTopLayer = true;
                                    break;
                                }

                                currentGroup = this.Model.Groups.Get(currentGroup.ParentID);

                            }
                            while (currentGroup.ParentID > 0);

                            // After a break the current group is already on the stack; only a
                            // normal loop exit leaves the root unpushed.
                            if (!ignoreTopLayer)
                            {
                                stack.Push(currentGroup);
                            }

                            if (stack.Count > 0)
                            {
                                // The first pop is the outermost group kept, attached directly
                                // under 'top'; each later pop nests one level deeper.
                                ControlGroupInfo topGroup = stack.Pop();

                                if (!top.Children.TryGetGroup(topGroup.ID, out HierarchyGroupItem activeItem))
                                {
                                    activeItem = new HierarchyGroupItem { ID = topGroup.ID, Parent = top, Object = topGroup };

                                    top.Children.Add(activeItem);
                                }

                                while (stack.Count > 0)
                                {
                                    ControlGroupInfo nextGroup = stack.Pop();

                                    // TryGetGroup lets a second control in the same chain reuse
                                    // the nodes created for the first.
                                    if (!activeItem.Children.TryGetGroup(nextGroup.ID, out HierarchyGroupItem child))
                                    {
                                        child = new HierarchyGroupItem { ID = nextGroup.ID, Parent = activeItem, Object = nextGroup };

                                        activeItem.Children.Add(child);
                                    }

                                    activeItem = child;
                                }
                            }
                        }
                        else
                        {
                            // A top-level group that is not in the selection layer is added once
                            // directly under 'top'.
                            if (!top.Children.TryGetGroup(currentGroup.ID, out _))
                            {
                                top.Children.Add(new HierarchyGroupItem { ID = currentGroup.ID, Parent = top, Object = currentGroup });
                            }
                        }
                    }
                }
            }

            // Stays null unless at least one group in the tree is bound to a component with a
            // definition in the package.
            Dictionary<int, (string ComponentId, string Name, string Color)> componentInfo = null;

            // Maps each tree group's ID to the component id, name and colour of its definition;
            // groups whose instance or definition cannot be found get no entry.
            foreach (HierarchyGroupItem item in top.Flatten(true, false).OfType<HierarchyGroupItem>())
            {
                if (item.Object?.ComponentInstanceId != null)
                {
                    ComponentInstanceInfo instance = ObdenixProject.Package?.ComponentInstances?.GetByInstanceId(item.Object.ComponentInstanceId);

                    if (instance != null)
                    {
                        ComponentDefinitionInfo definition = ObdenixProject.Package?.ComponentDefinitions?.GetByComponentId(instance.ComponentId);

                        if (definition != null)
                        {
                            componentInfo ??= new Dictionary<int, (string ComponentId, string Name, string Color)>();

                            componentInfo[item.ID] = (definition.ComponentId, definition.Name, definition.Color);
                        }
                    }
                }
            }

            // The screen node's name is passed alongside the clones, the group tree and the
            // component map.
            ClipboardHelper.SetControlModelsAndGroups(controls, top, screenNode.Name, componentInfo);

            return true;
        }

        /// <summary>
        /// Toggles the lock state of the whole selection: if any selected ControlInfo is unlocked,
        /// all become locked; only when all are locked are all unlocked. Example: one locked and
        /// one unlocked selected gives two locked. Returns false on an empty selection.
        /// </summary>
        public bool FixSelectedControls()
        {
            if (this.SelectedItems.Count == 0)
            {
                return false;
            }

            bool targetState = false;

            // Items whose model is not a ControlInfo are ignored by this check.
            if (this.SelectedItems.Cast<DesignerControl>().Select(c => c.Model).OfType<ControlInfo>().ToList().Any(m => !m.Fixed))
            {
                targetState = true;
            }
            else
            {
                targetState = false;
            }


            foreach (DesignerControl control in this.SelectedItems.Cast<DesignerControl>().Where(c => c.Model != null))
            {
                (control.Model as ControlInfo).Fixed = targetState;
            }

            return true;
        }

        /// <summary>
        /// Makes the selection's visibility uniform: if any selected ControlInfo has Visibility
        /// false, all are set visible; only when all are visible are all hidden. Returns false on
        /// an empty selection.
        /// </summary>
        public bool HideSelectedControls()
        {
            if (this.SelectedItems.Count == 0)
            {
                return false;
            }

            bool targetState = false;

            if (this.SelectedItems.Cast<DesignerControl>().Select(c => c.Model).OfType<ControlInfo>().ToList().Any(m => !m.Visibility))
            {
                targetState = true;
            }
            else
            {
                targetState = false;
            }

            foreach (DesignerControl control in this.SelectedItems.Cast<DesignerControl>().Where(c => c.Model != null))
            {
                (control.Model as ControlInfo).Visibility = targetState;
            }

            return true;
        }

        /// <summary>
        /// Sets or toggles one control's visibility after checking its group chain. With
        /// newVisibility null the control is toggled and made the only selection; otherwise the
        /// given value is applied without changing the selection. Returns false when blocked by a
        /// hidden group or when the group number is unknown.
        /// </summary>
        public bool ShowOrHideControlIfPossible(ControlInfo model, bool? newVisibility = default, bool showGroup = default)
        {
            if (model.GroupNumber > 0)
            {
                // Check the group visibility and abort if the group is kept hidden.
                ControlGroupInfo group = this.Model.Groups.Get(model.GroupNumber);

                if (group != null)
                {
                    // The second argument asks GetParents to include the group chain used for this
                    // check; each hidden group found either blocks the change or is changed.
                    foreach (ControlGroupInfo parent in this.Model.Groups.GetParents(group, true))
                    {
                        if (!parent.Visibility)
                        {
                            if (showGroup)
                            {
                                // With showGroup true and a hidden group found, newVisibility must
                                // have a value, otherwise .Value throws InvalidOperationException.
                                parent.Visibility = newVisibility.Value;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            // The selection change runs in a scope that creates no undo action and sets
            // ExplorerControlSelection, so only the visibility change itself remains undoable.
            if (!newVisibility.HasValue)
            {
                using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                {
                    ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);

                    this.SelectOnly(model);
                }

                model.Visibility = !model.Visibility;
            }
            else
            {
                model.Visibility = newVisibility.Value;
            }

            return true;
        }

        /// <summary>
        /// Toggles a group's visibility, with its subgroups and controls, then makes it the only
        /// selection; returns false for null or when any group returned by GetParents is hidden.
        /// </summary>
        public bool ShowOrHideControlGroupIfPossible(ControlGroupInfo group)
        {
            if (group != null)
            {
                // Check parent group visibility and abort, if control is kept invisible.
                foreach (ControlGroupInfo parent in this.Model.Groups.GetParents(group, false))
                {
                    if (!parent.Visibility)
                    {
                        return false;
                    }
                }

                // The toggle runs before the selection change, so it is recorded in its own undo
                // scope inside SetControlGroupVisiblity.
                this.SetControlGroupVisiblity(group, !group.Visibility);

                using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                {
                    ObjectContext.Set(ObjectContextID.ExplorerGroupSelection, true);

                    this.SelectGroupOnly(group);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Lock counterpart of ShowOrHideControlIfPossible: locked groups in the chain block the
        /// change unless unlockGroup is true, in which case they get newFixedState.Value, which
        /// must then have a value. A null newFixedState toggles and selects the control.
        /// </summary>
        public bool LockOrUnlockControlIfPossible(ControlInfo model, bool? newFixedState = null, bool unlockGroup = false)
        {
            if (model.GroupNumber > 0)
            {
                // Check the group state and abort if the group is locked.
                ControlGroupInfo group = this.Model.Groups.Get(model.GroupNumber);

                if (group != null)
                {
                    foreach (ControlGroupInfo parent in this.Model.Groups.GetParents(group, true))
                    {
                        if (parent.Fixed)
                        {
                            if (unlockGroup)
                            {
                                parent.Fixed = newFixedState.Value;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            // Toggling selects the control in a no-undo scope first; an explicit state is set
            // without touching the selection.
            if (!newFixedState.HasValue)
            {
                using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                {
                    ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);

                    this.SelectOnly(model);
                }

                model.Fixed = !model.Fixed;
            }
            else
            {
                model.Fixed = newFixedState.Value;
            }

            return true;
        }

        /// <summary>
        /// Toggles a group's lock state, with its subgroups and controls, and makes it the only
        /// selection; returns false for null or when any group returned by GetParents is locked.
        /// </summary>
        public bool LockOrUnlockControlGroupIfPossible(ControlGroupInfo group)
        {
            if (group != null)
            {
                // Check parent group state and abort, if control is locked.
                foreach (ControlGroupInfo parent in this.Model.Groups.GetParents(group, false))
                {
                    if (parent.Fixed)
                    {
                        return false;
                    }
                }

                this.SetControlGroupFixed(group, !group.Fixed);

                using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                {
                    ObjectContext.Set(ObjectContextID.ExplorerGroupSelection, true);

                    this.SelectGroupOnly(group);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets visibility on the group, each entry of group.Groups and each control the designer
        /// lists for the group, recording an undo action for every change; a null group does
        /// nothing.
        /// </summary>
        public void SetControlGroupVisiblity(ControlGroupInfo group, bool isVisibility)
        {
            if (group != null)
            {
                int screenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;

                // The scope collects property undo actions for the current screen into the object
                // fetched next, so the whole group change can be added as one undo entry.
                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(screenIndex, true))
                {
                    var cpActions = ObjectContext.Get<UpdatedMultipleControlPropertyAction>(ObjectContextID.UndoCollectCPActions, null);
                    // The index is zero-based, so screen index 0 is titled "screen 1".
                    cpActions.SetSpecificTitle($"Changed visibility of selected group on screen {screenIndex + 1}");

                    group.Visibility = isVisibility;

                    App.UndoManager.AddSetGroupVisibilityUndoAction(group);

                    group.Groups.RunOnEach(delegate (int _, ControlGroupInfo g)
                    {
                        g.Visibility = isVisibility;

                        App.UndoManager.AddSetGroupVisibilityUndoAction(g);
                    });

                    foreach (ControlInfo ctrlInfo in this.GetControlsForGroup(group).Where(c => c.Model is ControlInfo).Select(c => c.Model as ControlInfo))
                    {
                        ctrlInfo.Visibility = isVisibility;

                        // The undo entry records the old value as the opposite of the new one.
                        App.UndoManager.AddPropertyUndoAction(ctrlInfo, nameof(ctrlInfo.Visibility), !isVisibility, isVisibility);
                    }

                    // The collected action is added to the undo manager only when it holds at
                    // least one change.
                    if (cpActions.ActionCount > 0)
                    {
                        App.UndoManager.Add(cpActions, false);
                    }
                }
            }
        }

        /// <summary>
        /// Lock counterpart of SetControlGroupVisiblity: sets Fixed on the group, each entry of
        /// group.Groups and the group's controls, with the same undo collection and titling.
        /// </summary>
        public void SetControlGroupFixed(ControlGroupInfo group, bool isFixed)
        {
            if (group != null)
            {
                int screenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;

                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(screenIndex, true))
                {
                    var cpActions = ObjectContext.Get<UpdatedMultipleControlPropertyAction>(ObjectContextID.UndoCollectCPActions, null);
                    cpActions.SetSpecificTitle($"Changed locked status of selected group on screen {screenIndex + 1}");

                    group.Fixed = isFixed;

                    App.UndoManager.AddSetGroupFixedUndoAction(group);

                    group.Groups.RunOnEach(delegate (int _, ControlGroupInfo g)
                    {
                        g.Fixed = isFixed;

                        App.UndoManager.AddSetGroupFixedUndoAction(g);
                    });

                    foreach (ControlInfo ctrlInfo in this.GetControlsForGroup(group).Where(c => c.Model is ControlInfo).Select(c => c.Model as ControlInfo))
                    {
                        ctrlInfo.Fixed = isFixed;

                        App.UndoManager.AddPropertyUndoAction(ctrlInfo, nameof(ctrlInfo.Fixed), !isFixed, isFixed);
                    }

                    if (cpActions.ActionCount > 0)
                    {
                        App.UndoManager.Add(cpActions, false);
                    }
                }
            }
        }

        /// <summary>
        /// Only reports whether ClipboardHelper finds control models; it does not check them
        /// against any type filter.
        /// </summary>
        public bool CanPasteSelectedControlsFromClipboard()
        {
            return ClipboardHelper.AreControlModelsAvailable();
        }

        /// <summary>
        /// Pastes clipboard controls into the current screen or template as new clones, optionally
        /// limited to the given runtime types, then selects exactly the pasted controls.
        /// </summary>
        public void PasteSelectedControlsFromClipboard(params Type[] validControlTypes)
        {
            if (ClipboardHelper.TryGetControlModels(out IList<ControlInfo> controls))
            {
                // Process only controls of the specified type.
                if ((validControlTypes != null) && (validControlTypes.Length > 0))
                {
                    // Iterates over a copy because removing from the list being enumerated would
                    // throw; GetType matches exact types only, so subclasses of a listed type are
                    // dropped.
                    foreach (ControlInfo proc in controls.ToArray())
                    {
                        if (!validControlTypes.Contains(proc.GetType()))
                        {
                            controls.Remove(proc);
                        }
                    }
                }

                // Returns without changing the selection when nothing is left after filtering.
                if (controls.Count == 0)
                {
                    return;
                }

                List<DesignerControl> addedControl = new List<DesignerControl>();
                ControlInfo[] existingControls = this.Model.Controls.ToArray();
                // Collects names already in use, skipping blank ones, including sub-control names
                // of containers other than TileInfo.
                List<string> usedNames = existingControls.Where(c => !c.Name.IsNullOrWhiteSpace()).Select(c => c.Name).ToList();

                // Maps a group number from the clipboard to the group created for it, so controls
                // that shared a group still share one new group after pasting.
                Dictionary<int, int> existingGroupIds = new Dictionary<int, int>();

                foreach (ControlInfo proc in existingControls)
                {
                    if (proc.HasSubControls() && !(proc is TileInfo))
                    {
                        foreach (ControlInfo subCtrl in proc.GetSubControls(true))
                        {
                            usedNames.AddOrIgnore(subCtrl.Name);
                        }
                    }
                }

                foreach (ControlInfo ctrlInfo in controls)
                {
                    // Prepare
                    ControlInfo newInfo = ctrlInfo.Clone() as ControlInfo;
                    TreeViewNodeItem screenNode = this.GetCurrentScreenNode();

                    ControlInfoCollection ctrlCollection = new ControlInfoCollection();

                    // For a node that is neither a ScreenInfo nor a TemplateInfo, an empty
                    // collection is used for positioning.
                    if (screenNode.Object is ScreenInfo screenInfo)
                    {
                        ctrlCollection = screenInfo.Controls;
                    }
                    else if (screenNode.Object is TemplateInfo templateInfo)
                    {
                        ctrlCollection = templateInfo.Controls;
                    }

                    // The position is computed against the controls already in the target
                    // collection.
                    newInfo.Margin = this.CalculatePosition(ctrlCollection.ToArray(), newInfo);


                    // Reset the name and ensure that the control is not assigned with any group.
                    newInfo.Name = null;

                    int designedGroupId = newInfo.GroupNumber;

                    newInfo.GroupNumber = 0;

                    // Group numbers are dropped when the designer does not support groups or the
                    // number is not positive.
                    if (this.SupportsControlGroups && (designedGroupId > 0))
                    {
                        if (!existingGroupIds.TryGetValue(designedGroupId, out int existingGroupId))
                        {
                            // Create new collection.
                            ControlGroupInfo designedGroup = this.Model.Groups.Get(designedGroupId);

                            // The group is created on first use only; its name comes from the
                            // group with the same number in this model, and is null when no such
                            // group exists.
                            existingGroupId = this.AddGroup(0, int.MaxValue, this.Model.Groups.CreateUniqueNameIfAssigned(designedGroup?.Name), designedGroup?.ConditionalFormatting, -1, null, null).ID;

                            existingGroupIds.Add(designedGroupId, existingGroupId);
                        }

                        newInfo.GroupNumber = existingGroupId;
                    }

                    // Append new name.
                    if (!usedNames.Contains(newInfo.Name))
                    {
                        usedNames.Add(newInfo.Name);
                    }

                    // Sub-control names of non-tile containers are cleared too, as for the pasted
                    // control itself.
                    if (newInfo.HasSubControls() && !(newInfo is TileInfo))
                    {
                        foreach (ControlInfo subCtrl in newInfo.GetSubControls(true))
                        {
                            subCtrl.Name = null;

                            if (!usedNames.Contains(subCtrl.Name))
                            {
                                usedNames.Add(subCtrl.Name);
                            }
                        }
                    }


                    // Add
                    addedControl.Add(this.AddControl(newInfo, false));
                }

                // The selection is replaced only when something was added; each pasted control is
                // brought to front in list order before all of them are selected.
                if (addedControl.Count > 0)
                {
                    this.DeselectAll();

                    addedControl.ForEach(c => this.BringToFront(c));

                    addedControl.ForEach(c => this.Select(c));
                }
            }
        }

        #endregion Functions
    }
}
