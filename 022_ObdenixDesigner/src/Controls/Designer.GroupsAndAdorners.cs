/*
 * Manages deselection for a design surface whose controls may belong to nested groups, along with
 * the overlay adorners over that surface and the commands that snap controls to halves or quarters
 * of it. Deselect and DeselectAll keep four things in step: the SelectedItems list, the primary
 * SelectedItem, each item's IsSelected flag, and the SelectionLayer, which records the group
 * depths currently entered. After each change they raise either a group-aware event or a plain
 * SelectionChanged event, depending on SupportsControlGroups. Between BeginBulkSelection and
 * EndBulkSelection, Deselect skips adorner updates and events, and EndBulkSelection then applies
 * them once for the final selection. Grouping and ungrouping write group numbers to the selected
 * models and record undo actions, while the alignment methods pass a bounds callback to Arrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Point = System.Windows.Point;

namespace Obdenix.Designer.Controls
{

    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        #region Public Methods - Selection

        /// <summary>
        /// Deselects a single item.
        /// </summary>
        /// <param name="selectedItem">Selected item that should be deselected.</param>
        public void Deselect(ISelectable selectedItem)
        {
            // A null item is ignored entirely, and no event is raised.
            if (selectedItem != null)
            {
                // Group mode may deselect the rest of the item's group and prune the selection
                // layer; the plain branch below removes only the one item.
                if (SupportsControlGroups)
                {
                    // An item outside the current selection leaves everything unchanged and raises
                    // no event.
                    if (SelectedItems.Count == 0 || SelectedItems.Contains(selectedItem) == false)
                        return;

                    var controlModel = (selectedItem as DesignerControl)?.Model as ControlInfo;
                    var groups = Model?.Groups;
                    var groupID = controlModel.GroupNumber;
                    var newGroup = (ControlGroupInfo)null;
                    var newGroupIDs = (int[])null;

                    // Only a grouped control (group number above 0) can take a whole group out of
                    // the selection; for an ungrouped control newGroup stays null.
                    if (groupID > 0)
                    {
                        // Identify the new group for the selection...
                        var topGroup = SelectionLayer.GetTopGroup(groupID, out var closestParent);

                        // If the item's group is already an entered layer, the group is dropped
                        // only when the item is not recorded as a single entry there. If the group
                        // was not entered, the group was selected as a whole, so the nearest
                        // entered ancestor, or else the top group, is deselected together.
                        if (SelectionLayer.Contains(groupID))
                        {
                            // Deselecting item from a selection...
                            if (SelectionLayer.ContainsSingle(selectedItem) == false)
                            {
                                // One or more items from the current group are in the selection...
                                newGroup = closestParent ?? topGroup;
                            }
                        }
                        else
                        {
                            // Surface area selected...
                            newGroup = closestParent ?? topGroup;
                        }
                    }

                    // Gathers every item actually taken out of SelectedItems, so the event reports
                    // the full set and not just the argument.
                    var itemsToDeselect = new List<ISelectable>();

                    if (SelectedItems.Contains(selectedItem))
                    {
                        SelectedItems.Remove(selectedItem);
                        itemsToDeselect.Add(selectedItem);
                    }

                    if (newGroup != null)
                    {
                        // Every control whose group number is among these IDs is deselected along
                        // with the item.
                        newGroupIDs = newGroup.GetDescendantGroupIDs(true);

                        // The query is materialised with ToArray before the loop changes selection
                        // state; the passed item is skipped because it was handled above.
                        foreach (var item in GetControlsForGroupIDs(newGroupIDs).ToArray().Cast<ISelectable>().Where(c => c != selectedItem))
                        {
                            if (SelectedItems.Contains(item))
                            {
                                SelectedItems.Remove(item);
                                itemsToDeselect.Add(item);
                            }

                            // IsSelected is cleared even on group members that were not in
                            // SelectedItems, so no control of the group keeps a selected look.
                            if (item.IsSelected)
                                item.IsSelected = false;
                        }
                    }

                    // Only an entered group holds the item as a single entry; removing that entry
                    // can leave layers with no selected control, which the prune calls then drop.
                    if (SelectionLayer.Contains(groupID))
                    {
                        // Entering deselect mode...
                        if (SelectionLayer.ContainsSingle(selectedItem))
                        {
                            // Single item was already selected.
                            SelectionLayer.RemoveSingle(selectedItem);

                            // Without a replacement group, pruning starts from the item's own
                            // group number; otherwise it starts from the group just deselected.
                            if (newGroup == null)
                            {
                                RemoveUnusedParentAndSubGroupsInSelectionLayer(controlModel, groupID);
                            }
                            else
                            {
                                RemoveUnusedParentAndSubGroupsInSelectionLayer(controlModel, newGroup);
                            }
                        }
                    }
                    else if (newGroup != null)
                    {
                        // The item's group was not entered, so only the deselected group's parent
                        // layers are checked and dropped when they become unused.
                        RemoveUnusedParentGroupsInSelectionLayer(controlModel, newGroup);
                    }

                    // If the primary item was removed, the first remaining item becomes primary,
                    // or null when nothing is left.
                    if (ReferenceEquals(SelectedItem, selectedItem))
                        SelectedItem = SelectedItems.Count == 0 ? null : SelectedItems[0];

                    selectedItem.IsSelected = false;

                    // During bulk selection, adorners and the event are deferred; EndBulkSelection
                    // redoes them once.
                    if (IsBulkSelecting == false)
                    {
                        var multipleSelection = IsMultipleSelection();

                        // The primary item switches to single- or multi-select adorners according
                        // to the remaining selection.
                        if (SelectedItem != null)
                            SelectedItem.UpdateSelectionAdorners(multipleSelection);

                        // false marks a deselection. The event also carries the item passed in,
                        // the group removed with it and that group's IDs (both null for an
                        // ungrouped item), and every item actually removed.
                        RaiseEvent(new ControlOrGroupSelectionChangedEventArgs(ControlOrGroupSelectionChangedEvent,
                            this, false, selectedItem, newGroup, newGroupIDs, itemsToDeselect.ToArray()));

                        // While IsMultipleSelection holds, the group resize and margin adorners
                        // are refreshed around the remaining items; otherwise they are removed.
                        if (multipleSelection)
                        {
                            AddOrUpdateGroupAdorner();
                        }
                        else
                        {
                            RemoveGroupAdorner();

                            // safety
                            if (SelectedItems.Count == 1 && SelectedItem?.IsSelected == false)
                            {
                                // Restores the flag on the sole remaining item if an earlier step
                                // left it cleared.
                                SelectedItem.IsSelected = true;
                            }
                        }
                    }
                }
                else if (SelectedItems.Count > 0)
                {
                    // Normal mode has no group or layer bookkeeping. While anything is selected,
                    // the item's flag is cleared and SelectionChanged fires even if the item was
                    // not in the list.
                    if (SelectedItems.Contains(selectedItem))
                    {
                        SelectedItems.Remove(selectedItem);
                    }

                    if (ReferenceEquals(SelectedItem, selectedItem))
                        SelectedItem = SelectedItems.Count == 0 ? null : SelectedItems[0];

                    selectedItem.IsSelected = false;

                    // Items keep the multi-select adorner look only while more than one item
                    // remains.
                    if (SelectedItem != null)
                        SelectedItem.UpdateSelectionAdorners(SelectedItems.Count > 1);

                    // Normal mode...
                    RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
                }
            }
        }

        /// <summary>
        /// Deselects a single control.
        /// </summary>
        /// <param name="selectedControl">Selected control that should be deselected.</param>
        public void Deselect(DesignerControl selectedControl)
        {
            // Forwards to the ISelectable overload; a null control stays null and is ignored
            // there.
            Deselect(selectedControl as ISelectable);
        }

        /// <summary>
        /// Deselects all items.
        /// </summary>
        public void DeselectAll()
        {
            // A null exclusion makes the other overload reset the selection layer and clear every
            // selected item.
            DeselectAll((ISelectable)null);
        }

        /// <summary>
        /// Deselects all items, but ignores one item.
        /// </summary>
        /// <param name="itemToExclude">Item that should be explicitly excluded from selection change.</param>
        public void DeselectAll(ISelectable itemToExclude)
        {
            // Any cursor drag in progress is ended first, so hidden controls get their opacity
            // back before their selection is cleared.
            EndControlDragCursorIfActive();

            if (SupportsControlGroups)
            {
                if (SelectedItems.Count > 0)
                {
                    // id holds the entered group to restore after the clear. It stays 0 unless the
                    // excluded control is grouped and an entered parent group exists for it.
                    var id = 0;

                    if (itemToExclude == null)
                    {
                        // Reset the selection layer...
                        SelectionLayer.Reset();
                    }
                    else
                    {
                        // With an excluded control, an ungrouped control or one with no entered
                        // parent resets the layer. An empty layer, or an excluded item that is not
                        // a DesignerControl, leaves the layer untouched.
                        if (SelectionLayer.IsEmpty() == false && itemToExclude is DesignerControl control)
                        {
                            if (control.Model is ControlInfo model)
                            {
                                if (model.GroupNumber == 0)
                                {
                                    // Reset the selection layer...
                                    SelectionLayer.Reset();
                                }
                                else
                                {
                                    var group = SelectionLayer.GetClosestParentGroup(model.GroupNumber);

                                    if (group == null)
                                    {
                                        // Reset the selection layer...
                                        SelectionLayer.Reset();
                                    }
                                    else
                                    {
                                        id = group.ID;
                                    }
                                }
                            }
                        }
                    }

                    SelectedItem = null;
                    
                    // Loops over a copy because the body removes from SelectedItems. In group mode
                    // the excluded item is cleared too; the exclusion only decides which layer
                    // entry survives.
                    foreach (var item in SelectedItems.ToArray())
                    {
                        item.IsSelected = false;
                        item.UpdateSelectionAdorners(false);
                        SelectedItems.Remove(item);
                    }

                    // The group adorners go away because nothing stays selected.
                    RemoveGroupAdorner();

                    // Puts the recorded group back into the layer after the clear.
                    if (itemToExclude != null && id > 0)
                    {
                        SelectionLayer.Set(id);
                    }

                    // Raised only when something was selected; clearing an empty selection raises
                    // nothing.
                    RaiseEvent(new ControlOrGroupSelectionClearedEventArgs(ControlOrGroupSelectionClearedEvent, this));
                }
            }
            else
            {
                // Without group support, each selectable control goes through Deselect, and each
                // call raises SelectionChanged while any item is still selected.
                if (itemToExclude == null)
                    Surface.SelectableControls.ForEach(i => Deselect(i));
                else
                    Surface.SelectableControls.Where(i => i.Equals(itemToExclude) == false).ForEach(i => Deselect(i));
            }
        }

        /// <summary>
        /// Deselects all controls, but ignores one control.
        /// </summary>
        /// <param name="controlToExclude">Control that should be explicitly excluded from selection change.</param>
        public void DeselectAll(DesignerControl controlToExclude)
        {
            // Forwards to the ISelectable overload.
            DeselectAll(controlToExclude as ISelectable);
        }

        #endregion

        #region Management & Query Methods

        /// <summary>
        /// Maps the group's controls to their models; an unknown group ID yields an empty sequence.
        /// </summary>
        public IEnumerable<ControlInfo> GetControlModelsForGroup(int groupID)
        {
            return GetControlsForGroup(groupID).Select(c => c.Model as ControlInfo);
        }

        public IEnumerable<DesignerControl> GetControlsForGroup(int groupID)
        {
            // A null lookup result gives an empty sequence rather than an exception.
            var group = Model.Groups.Get(groupID);

            if (group == null)
                return Enumerable.Empty<DesignerControl>();

            return GetControlsForGroup(group);
        }

        public IEnumerable<DesignerControl> GetControlsForGroup(ControlGroupInfo group)
        {
            // Controls in any group whose ID is returned here (called with true) are included.
            var groupIDs = group.GetDescendantGroupIDs(true);
            return GetControlsForGroupIDs(groupIDs);
        }

        public IEnumerable<DesignerControl> GetControlsForGroupIDs(int[] groupIDs)
        {
            // A null array is treated as empty, so no controls match.
            if (groupIDs == null)
                groupIDs = Array.Empty<int>();

            // Filters lazily: the result reflects the controls and group numbers at the moment it
            // is enumerated. Ungrouped controls (group number 0) match only when 0 is in the
            // array.
            return GetControls().Where(c => groupIDs.Contains((c.Model as ControlInfo).GroupNumber));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Removes group depth layers without any selected controls.
        /// </summary>
        private void RemoveUnusedParentAndSubGroupsInSelectionLayer(ControlInfo model, int groupID)
        {
            // Resolves the ID to its group and delegates to the overload below.
            var group = Model.Groups.Get(groupID);
            RemoveUnusedParentAndSubGroupsInSelectionLayer(model, group);
        }

        /// <summary>
        /// Removes group depth layers without any selected controls.
        /// </summary>
        private void RemoveUnusedParentAndSubGroupsInSelectionLayer(ControlInfo model, ControlGroupInfo group)
        {
            var collection = Model.Groups;
            var found = true;
            // A layer counts as unused when no other selected control has one of these group
            // numbers.
            var descendantGroups = group.GetDescendantGroups(true).Select(g => g.ID).ToArray();

            // The control being deselected is excluded. Ungrouped selected controls are ignored
            // because they cannot keep a group layer in use.
            foreach (var m in SelectedItems.Cast<DesignerControl>().Select(c => c.Model as ControlInfo).Where(m => m != model && m.GroupNumber > 0))
            {
                if (descendantGroups.Contains(m.GroupNumber))
                {
                    found = false;
                }
            }

            // Example: deselecting the last selected control of group 7 removes 7's ID set from
            // the layer. Its parents are then checked, and a parent such as 5 stays if another
            // selected control's group number is in 5's set.
            if (found)
            {
                SelectionLayer.Remove(descendantGroups);

                // Go through the group hierarchy up...
                if (SelectionLayer.IsEmpty() == false)
                {
                    // Parents are checked only while the layer still has entries.
                    RemoveUnusedParentGroupsInSelectionLayer(model, group);
                }
            }
        }

        /// <summary>
        /// Removes group depth layers without any selected controls.
        /// </summary>
        private void RemoveUnusedParentGroupsInSelectionLayer(ControlInfo model, ControlGroupInfo group)
        {
            var collection = Model.Groups;
            // The parent IDs are walked in reverse order of GetParentIDs. Each parent's ID set is
            // dropped only if no other selected grouped control falls in it.
            var groupIDs = collection.GetParentIDs(group);

            foreach (var id in groupIDs.Reverse())
            {
                group = collection.Get(id);

                var found = true;
                var descendantGroups = group.GetDescendantGroups(true).Select(g => g.ID).ToArray();

                foreach (var m in SelectedItems.Cast<DesignerControl>().Select(c => c.Model as ControlInfo).Where(m => m != model && m.GroupNumber > 0))
                {
                    if (descendantGroups.Contains(m.GroupNumber))
                    {
                        found = false;
                    }
                }

                if (found)
                {
                    SelectionLayer.Remove(descendantGroups);

                    // Stops once the layer is empty, since no further entries remain to remove.
                    if (SelectionLayer.IsEmpty())
                        break;
                }
            }
        }

        /// <summary>
        /// True while either group adorner exists; the methods below create both together and
        /// remove both together.
        /// </summary>
        public virtual bool IsGroupAdornerActivated() =>
            GroupResizeAdorner != null || GroupMarginAdorner != null;

        public virtual void AddOrUpdateGroupAdorner()
        {
            if (SelectedItems != null)
            {
                // Nothing is created when the surface has no adorner layer.
                var layer = AdornerLayer.GetAdornerLayer(Surface);

                if (layer != null)
                {
                    // Every selected item must be a DesignerControl, or the cast throws.
                    var controls = SelectedItems.Cast<DesignerControl>().ToArray();

                    // Existing adorners are retargeted instead of recreated, so repeated calls
                    // don't stack adorners in the layer.
                    if (GroupResizeAdorner != null)
                    {
                        GroupResizeAdorner.UpdateControls(controls);
                    }
                    else
                    {
                        GroupResizeAdorner = new ResizeGroupAdorner(this, Surface, controls);
                        layer.Add(GroupResizeAdorner);
                    }

                    if (GroupMarginAdorner != null)
                    {
                        GroupMarginAdorner.UpdateControls(controls);
                    }
                    else
                    {
                        GroupMarginAdorner = new MarginGroupAdorner(this, Surface, controls);
                        layer.Add(GroupMarginAdorner);
                    }
                }
            }
        }

        public virtual void RemoveGroupAdorner()
        {
            // Removal happens only when both adorners exist and the layer is found; otherwise the
            // fields keep their values.
            if (GroupResizeAdorner != null && GroupMarginAdorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(Surface);

                if (layer != null)
                {
                    layer.Remove(GroupResizeAdorner);
                    layer.Remove(GroupMarginAdorner);
                    GroupResizeAdorner = null;
                    GroupMarginAdorner = null;
                }
            }
        }

        public void BeginBulkSelection()
        {
            // Deselect reads this flag to defer adorner updates and events until EndBulkSelection.
            IsBulkSelecting = true;
        }

        public void EndBulkSelection()
        {
            // An End call without a matching Begin does nothing.
            if (IsBulkSelecting == false)
                return;

            IsBulkSelecting = false;

            if (SupportsControlGroups)
            {
                // A snapshot of the final selection, used to update each item and to decide
                // whether an event is due.
                var previousSelection = SelectedItems.ToArray();

                if (IsMultipleSelection())
                {
                    // In multi-select, each item's own IsSelected flag is cleared and its adorners
                    // switch to the multi-select look. The group adorners added next frame the
                    // whole selection.
                    foreach (var item in previousSelection)
                    {
                        if (item.IsSelected)
                            item.IsSelected = false;

                        item.UpdateSelectionAdorners(true);
                    }

                    AddOrUpdateGroupAdorner();
                }
                else
                {
                    RemoveGroupAdorner();

                    // With at most one item, the primary item is marked selected and shows
                    // single-item adorners.
                    if (SelectedItem != null)
                    {
                        if (SelectedItem.IsSelected == false)
                            SelectedItem.IsSelected = true;

                        SelectedItem.UpdateSelectionAdorners(false);
                    }
                }

                if (previousSelection.Length > 0)
                {
                    // The distinct non-zero group numbers of the selection, passed as null when no
                    // selected control is grouped.
                    var groupIDs = SelectedControlModels.Where(m => m.GroupNumber > 0).Select(m => m.GroupNumber).Distinct().ToArray();

                    // true marks a selection event. It has no single group and lists every
                    // currently selected item.
                    RaiseEvent(new ControlOrGroupSelectionChangedEventArgs(
                        ControlOrGroupSelectionChangedEvent, 
                        this, 
                        true,
                        SelectedItem, 
                        null, 
                        groupIDs.Length > 0 ? groupIDs : null, 
                        SelectedItems.ToArray()));
                }
            }
        }

        public virtual void RefreshGroupAdorner()
        {
            // Makes the existing group adorners recompute their layout; it does nothing when they
            // are absent.
            if (GroupResizeAdorner != null)
                GroupResizeAdorner.UpdateLayout();

            if (GroupMarginAdorner != null)
                GroupMarginAdorner.UpdateLayout();
        }

        public virtual void SetGroupAdornersVisible(bool visible)
        {
            // Opacity 0 hides the adorners but keeps them in the layer, so they can reappear
            // without being recreated; EndControlDragCursorIfActive sets them back to 1.
            var opacity = visible ? 1d : 0d;

            if (GroupResizeAdorner != null)
                GroupResizeAdorner.Opacity = opacity;

            if (GroupMarginAdorner != null)
                GroupMarginAdorner.Opacity = opacity;
        }

        public void HideControlsForCursorDrag(DesignerControl[] controls, bool hideResizeAdorners = true)
        {
            if (controls == null)
                return;

            // Records whether resize adorners were hidden, so the end of the drag knows whether to
            // show them again. A later call overwrites this for every hidden control.
            _cursorDragToggledResizeAdorners = hideResizeAdorners;

            foreach (var control in controls)
            {
                // A control that is already hidden keeps its first saved opacity, so a second call
                // doesn't store 0 as the value to restore.
                if (control != null && _cursorDragHiddenControls.ContainsKey(control) == false)
                {
                    _cursorDragHiddenControls[control] = control.Opacity;
                    control.Opacity = 0;

                    if (hideResizeAdorners)
                        control.SetResizeAdornerVisible(false);
                }
            }
        }

        public void EndControlDragCursorIfActive()
        {
            // Returns early when no drag is active and nothing is hidden, so DeselectAll can call
            // it every time.
            if (_cursorDragHiddenControls.Count == 0 && IsControlDragInProgress == false)
                return;

            // Clears the cursor override and the cursor clip, then restores each hidden control's
            // saved opacity.
            Mouse.OverrideCursor = null;
            IsControlDragInProgress = false;
            DragCursorHelper.ReleaseCursorClip();

            foreach (var entry in _cursorDragHiddenControls)
            {
                entry.Key.Opacity = entry.Value;

                if (_cursorDragToggledResizeAdorners)
                    entry.Key.SetResizeAdornerVisible(true);
            }

            // Emptying the map and the flag lets the next drag start fresh; the group adorners go
            // back to full opacity.
            _cursorDragHiddenControls.Clear();
            _cursorDragToggledResizeAdorners = false;
            SetGroupAdornersVisible(true);
        }

        public virtual void AddOrUpdateHighlightAdorner(DesignerControl control)
        {
            // Wraps the single control in an array for the array overload.
            AddOrUpdateHighlightAdorner(new DesignerControl[] { control });
        }

        public virtual void AddOrUpdateHighlightAdorner(DesignerControl[] controls)
        {
            // Null or empty input is ignored. An existing adorner is made visible again and
            // retargeted instead of being recreated.
            if (controls != null && controls.Length > 0)
            {
                if (GroupHighlightAdorner != null)
                {
                    GroupHighlightAdorner.Visibility = Visibility.Visible;
                    GroupHighlightAdorner.UpdateControls(controls);
                }
                else
                {
                    var layer = AdornerLayer.GetAdornerLayer(Surface);

                    if (layer != null)
                    {
                        GroupHighlightAdorner = new HighlightGroupAdorner(this, Surface, controls);
                        layer.Add(GroupHighlightAdorner);
                    }
                }
            }
        }

        public virtual void RemoveHighlightAdorner(bool disableOnly = false)
        {
            if (GroupHighlightAdorner != null)
            {
                // Without an adorner layer for the surface, the adorner stays in place and the
                // field is kept.
                var layer = AdornerLayer.GetAdornerLayer(Surface);

                if (layer != null)
                {
                    layer.Remove(GroupHighlightAdorner);
                    GroupHighlightAdorner = null;
                }
            }
        }

        public virtual void AddOrUpdateSourceHighlightAdorner(DesignerControl[] controls)
        {
            if (controls != null && controls.Length > 0)
            {
                // Nothing is created or replaced when the surface has no adorner layer.
                var layer = AdornerLayer.GetAdornerLayer(Surface);

                if (layer != null)
                {
                    // A new source adorner is created on every call; the previous one is removed
                    // from the layer first, so the field and the layer hold only the latest one.
                    if (SourceHighlightAdorner != null)
                        layer.Remove(SourceHighlightAdorner);

                    SourceHighlightAdorner = new HighlightSourceAdorner(this, Surface, controls);
                    layer.Add(SourceHighlightAdorner);
                }
            }
        }

        public virtual void RemoveSourceHighlightAdorner()
        {
            if (SourceHighlightAdorner != null)
            {
                // The field is cleared only after a successful removal from the layer.
                var layer = AdornerLayer.GetAdornerLayer(Surface);

                if (layer != null)
                {
                    layer.Remove(SourceHighlightAdorner);
                    SourceHighlightAdorner = null;
                }
            }
        }

        public void GroupOrUngroupSelection()
        {
            // Acts only on a multiple selection. Example: group numbers {3,0} cause grouping,
            // because one control is ungrouped, while {3,3} or {3,4} cause ungrouping.
            if (IsMultipleSelection())
            {
                var controls = SelectedItems.Cast<DesignerControl>().Select(c => c.Model).OfType<ControlInfo>();

                if (controls.Any(m => m.GroupNumber == 0))
                    GroupSelection();
                else
                    UngroupSelection();
            }
        }

        /// <summary>
        /// Groups current selection.
        /// </summary>
        public void GroupSelection()
        {
            if (IsMultipleSelection())
            {
                // A fresh group number is written to every selected control before
                // ResetInvalidGroupNumbers runs.
                var groupNumber = GetNextFreeGroupNumber();
                SetGroupNumberForSelectedItems(groupNumber);
                ResetInvalidGroupNumbers();
                GetNextFreeGroupNumber();
                var items = SelectedItems.Cast<DesignerControl>().ToList();
                // The adorners are refreshed so the new grouping shows at once.
                items.ForEach(c => (c as ISelectable).UpdateSelectionAdorners(true));
                // The undo action records the current screen index and the grouped controls.
                var action = new GroupedSelectionAction(MainWindow.Current.ViewModel.CurrentScreenIndex, items);

                App.UndoManager.Add(action);
            }
        }

        /// <summary>
        /// Ungroups current selection.
        /// </summary>
        /// <param name="groupNumber">
        /// If negative, any current group number in the selection will be ungrouped. 
        /// If positive, the specified group number will be ungrouped.
        /// </param>
        public void UngroupSelection(int groupNumber = -1)
        {
            if (IsMultipleSelection())
            {
                IList<DesignerControl> items = null;

                // A positive number clears the group number on the items
                // SetGroupNumberForGroupItems returns for that group; otherwise every selected
                // control is cleared.
                if (groupNumber > 0)
                {
                    items = SetGroupNumberForGroupItems(groupNumber, 0);
                    ResetInvalidGroupNumbers();
                    items.ForEach(c => (c as ISelectable).UpdateSelectionAdorners(true));
                }
                else
                {
                    items = SelectedItems.Cast<DesignerControl>().ToList();

                    if (items.Count > 0)
                    {
                        // The recorded number comes from the first selected control only. If that
                        // control is ungrouped (0), no undo action is recorded.
                        groupNumber = (items[0].Model as ControlInfo).GroupNumber;
                    }

                    SetGroupNumberForSelectedItems(0);
                    ResetInvalidGroupNumbers();
                    items.ForEach(c => (c as ISelectable).UpdateSelectionAdorners(true));
                }

                // Undo is recorded only when a positive group number is known.
                if (groupNumber > 0)
                {
                    var action = new UngroupedSelectionAction(MainWindow.Current.ViewModel.CurrentScreenIndex, items, groupNumber);
                    App.UndoManager.Add(action);
                }
            }
        }

        #endregion

        #region Alignment Toolbar

        /// <summary>
        /// Aligns all controls to the surface top left corner.
        /// </summary>
        public void AlignSurfaceTopLeft()
        {
            // The modifier test is exact, so Ctrl+Shift together takes the else branch. On an
            // 800×600 surface, Ctrl gives position (20,20) and size 380×280; otherwise the quarter
            // is (0,0) at 400×300.
            Arrange(control =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    control.UpdateBounds(
                        position: new Point(20, 20),
                        size: new Size(Surface.ActualWidth / 2 - 20, Surface.ActualHeight / 2 - 20));
                }
                else
                {
                    control.UpdateBounds(
                        position: new Point(0, 0),
                        size: new Size(Surface.ActualWidth / 2, Surface.ActualHeight / 2));
                }
            });
        }

        /// <summary>
        /// Aligns all controls to the surface top side.
        /// </summary>
        public void AlignSurfaceTop()
        {
            // Surface size is read when the callback runs. On 800×600, Ctrl or Shift gives (20,20)
            // at 760×280; otherwise (0,0) at 800×300.
            Arrange(control =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    control.UpdateBounds(
                        position: new Point(20, 20),
                        size: new Size(Surface.ActualWidth - 40, Surface.ActualHeight / 2 - 20));
                }
                else
                {
                    control.UpdateBounds(
                        position: new Point(0, 0),
                        size: new Size(Surface.ActualWidth, Surface.ActualHeight / 2));
                }
            });
        }

        /// <summary>
        /// Aligns all controls to the surface top right corner.
        /// </summary>
        public void AlignSurfaceTopRight()
        {
            // The inset applies only to the outer edges, so the left edge stays on the midline. On
            // 800×600 that gives (400,20) at 380×280, ending at x 780; otherwise (400,0) at
            // 400×300.
            Arrange(control =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    control.UpdateBounds(
                        position: new Point(Surface.ActualWidth / 2, 20),
                        size: new Size(Surface.ActualWidth / 2 - 20, Surface.ActualHeight / 2 - 20));
                }
                else
                {
                    control.UpdateBounds(
                        position: new Point(Surface.ActualWidth / 2, 0),
                        size: new Size(Surface.ActualWidth / 2, Surface.ActualHeight / 2));
                }
            });
        }

        /// <summary>
        /// Aligns all controls to the surface bottom left corner.
        /// </summary>
        public void AlignSurfaceBottomLeft()
        {
            // On 800×600, Ctrl or Shift gives (20,300) at 380×280, ending at y 580, so the 20 gap
            // sits on the outer sides; otherwise (0,300) at 400×300.
            Arrange(control =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    control.UpdateBounds(
                        position: new Point(20, Surface.ActualHeight / 2),
                        size: new Size(Surface.ActualWidth / 2 - 20, Surface.ActualHeight / 2 - 20));
                }
                else
                {
                    control.UpdateBounds(
                        position: new Point(0, Surface.ActualHeight / 2),
                        size: new Size(Surface.ActualWidth / 2, Surface.ActualHeight / 2));
                }
            });
        }

        /// <summary>
        /// Aligns all controls to the surface bottom side.
        /// </summary>
        public void AlignSurfaceBottom()
        {
            // On 800×600, Ctrl or Shift gives (20,300) at 760×280; otherwise the whole lower half,
            // (0,300) at 800×300.
            Arrange(control =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    control.UpdateBounds(
                        position: new Point(20, Surface.ActualHeight / 2),
                        size: new Size(Surface.ActualWidth - 40, Surface.ActualHeight / 2 - 20));
                }
                else
                {
                    control.UpdateBounds(
                        position: new Point(0, Surface.ActualHeight / 2),
                        size: new Size(Surface.ActualWidth, Surface.ActualHeight / 2));
                }
            });
        }

        /// <summary>
        /// Aligns all controls to the surface bottom right corner.
        /// </summary>
        public void AlignSurfaceBottomRight()
        {
            // The inset shrinks only the size, not the position, leaving a 20 gap on the right and
            // bottom. On 800×600 that gives (400,300) at 380×280; otherwise 400×300.
            Arrange(control =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    control.UpdateBounds(
                        position: new Point(Surface.ActualWidth / 2, Surface.ActualHeight / 2),
                        size: new Size(Surface.ActualWidth / 2 - 20, Surface.ActualHeight / 2 - 20));
                }
                else
                {
                    control.UpdateBounds(
                        position: new Point(Surface.ActualWidth / 2, Surface.ActualHeight / 2),
                        size: new Size(Surface.ActualWidth / 2, Surface.ActualHeight / 2));
                }
            });
        }

        /// <summary>
        /// Aligns all controls to the surface left side.
        /// </summary>
        public void AlignSurfaceLeft()
        {
            // On 800×600, Ctrl or Shift gives (20,20) at 380×560, inset on the top, left and
            // bottom; otherwise the whole left half, (0,0) at 400×600.
            Arrange(control =>
            {
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    control.UpdateBounds(
                        position: new Point(20, 20),
                        size: new Size(Surface.ActualWidth / 2 - 20, Surface.ActualHeight - 40));
                }
                else
                {
                    control.UpdateBounds(
                        position: new Point(0, 0),
                        size: new Size(Surface.ActualWidth / 2, Surface.ActualHeight));
                }
            });
        }

        #endregion
    }

}
