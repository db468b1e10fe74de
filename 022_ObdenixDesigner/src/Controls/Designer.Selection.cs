#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Point = System.Windows.Point;

namespace Obdenix.Designer.Controls
{
    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        public bool MoveSelectedItemsTo(Directions direction)
        {
            bool moved = false;
            if (SelectedItem != null)
            {
                Arrange((uActions, primaryRect, overallRect, control) =>
                {
                    // Only plain or Shift-modified arrows move. Any other modifier leaves controls
                    // untouched and returns false.
                    if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        Point currentPosition = new Point(control.Margin.Left, control.Margin.Top);
                        Point newPosition = new Point();
                        MovedControlAction moveAction = null;
                        // Set before the boundary checks, so true is returned even when a control
                        // was already at the edge and did not move.
                        moved = true;

                        if (direction == Directions.Left)            // Move element left
                        {
                            // The overall rectangle of the selection is checked, not the single
                            // control, so all selected controls stop together at the surface edge.
                            if (overallRect.Left > 0)
                            {
                                if (Keyboard.Modifiers == ModifierKeys.None)
                                {
                                    // A plain arrow moves 1 unit. Shift moves 20, clamped at 0.
                                    // For example, a left margin of 12 becomes 0, not -8.
                                    newPosition = new Point(control.Margin.Left - 1, control.Margin.Top);
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }
                                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                                {
                                    newPosition = new Point(Math.Max(0, control.Margin.Left - 20), control.Margin.Top);
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }

                                // Records the old and new position on the current screen so the
                                // move can be undone. Only moves that passed the edge check are
                                // recorded.
                                moveAction =
                                    new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, currentPosition, newPosition);
                            }
                        }
                        else if (direction == Directions.Right)      // Move element right
                        {
                            if (overallRect.Right < Surface.ActualWidth)
                            {
                                if (Keyboard.Modifiers == ModifierKeys.None)
                                {
                                    newPosition = new Point(control.Margin.Left + 1, control.Margin.Top);
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }
                                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                                {
                                    newPosition = new Point(Math.Min(Math.Max(control.Margin.Left, Surface.ActualWidth - control.Width), control.Margin.Left + 20), control.Margin.Top);
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }

                                moveAction =
                                    new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, currentPosition, newPosition);
                            }
                        }
                        else if (direction == Directions.Up)         // Move element up
                        {
                            if (overallRect.Top > 0)
                            {
                                if (Keyboard.Modifiers == ModifierKeys.None)
                                {
                                    newPosition = new Point(control.Margin.Left, control.Margin.Top - 1);
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }
                                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                                {
                                    newPosition = new Point(control.Margin.Left, Math.Max(0, control.Margin.Top - 20));
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }

                                moveAction =
                                    new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, currentPosition, newPosition);
                            }
                        }
                        else if (direction == Directions.Down)       // Move element down
                        {
                            if (overallRect.Bottom < Surface.ActualHeight)
                            {
                                if (Keyboard.Modifiers == ModifierKeys.None)
                                {
                                    newPosition = new Point(control.Margin.Left, control.Margin.Top + 1);
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }
                                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                                {
                                    newPosition = new Point(control.Margin.Left, Math.Min(Math.Max(control.Margin.Top, Surface.ActualHeight - control.Height), control.Margin.Top + 20));
                                    control.UpdateBounds(newPosition, new Size(control.Width, control.Height));
                                }

                                moveAction =
                                    new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, currentPosition, newPosition);
                            }
                        }
                        // Controls that did not pass the edge check add no undo step.
                        if (moveAction != null)
                        {
                            uActions.Add(moveAction);
                        }
                    }
                });
            }

            return moved;
        }

        #region Controls Selection Support
        /// <summary>
        /// Updates the selection by selecting the given <see cref="ISelectable"/> control or control group.
        /// </summary>
        /// <param name="selectedItem">The selected item to base the selection update on.</param>
        /// <remarks><para>
        /// If the given <paramref name="selectedItem"/> does belong to a control group, the complete group will be selected.
        /// </para><para>
        /// There are three selection modes being supported:
        /// 1) Replace selection by a single selection.
        /// 2) Add selected item to the selection.
        /// 3) Remove selected item from the selection if already selected, otherwise add.
        /// </para><para>
        /// Replace single selection mode is triggered by pressing no key at all.
        /// Any other mode is triggered by holding a particular key while clicking on a surface selectable control with a primary mouse button.
        /// The Add and Remove selection mode is triggered by holding the <see cref="ModifierKeys.Shift"/> key.
        /// </para></remarks>
        public void UpdateSelection(ISelectable selectedItem)
        {
            if (SupportsControlGroups)
            {
                UpdateSelectionWithControlGroups(selectedItem);
            }
            else
            {
                UpdateSelectionWithoutControlGroups(selectedItem);
            }
        }

        /// <summary>
        /// Updates the selection by selecting the given <see cref="ISelectable"/> control or control group based on the control group selection support of this designer.
        /// </summary>
        /// <param name="selectedItem">The selected item to base the selection update on.</param>
        private void UpdateSelectionWithControlGroups(ISelectable selectedItem)
        {
            // A null item leaves the selection unchanged in group mode.
            if (selectedItem == null)
            {
                return;
            }

            // Tested as a bit flag, so Shift together with other keys still counts as additive
            // here.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)                    // Additive select/deselect
            {
                if (IsSingleSelection())
                {
                    // Add second or deselect
                    if (selectedItem.IsSelected)
                    {
                        Deselect(selectedItem);
                    }
                    else
                    {
                        Select(selectedItem);
                    }
                }
                else if (IsMultipleSelection())
                {
                    // Eventually toggle
                    if (SelectedItems.Contains(selectedItem))
                    {
                        Deselect(selectedItem);
                    }
                    else
                    {
                        Select(selectedItem);
                    }
                }
                else    // single selection starts new selection (e.g. because last control was deleted or moved to next screen)
                {
                    SelectOnly(selectedItem);
                }
            }
            else
                // Single select
            {
                SelectOnly(selectedItem);
            }
        }

        /// <summary>
        /// Updates the selection by selecting the given <see cref="ISelectable"/> control or control group based on the control group selection support of this designer.
        /// </summary>
        /// <param name="selectedItem">The selected item to base the selection update on.</param>
        private void UpdateSelectionWithoutControlGroups(ISelectable selectedItem)
        {
            // Exact comparison: a combination such as Ctrl+Shift falls through to the replacing
            // branch.
            if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)  // Additive select/deselect with Ctrl or Shift
            {
                if (selectedItem != null)
                {
                    if (selectedItem.IsSelected)
                    {
                        Deselect(selectedItem);
                    }
                    else
                    {
                        Select(selectedItem);
                    }
                }
            }
            else
            {
                // Clicking an already selected item keeps the multi-selection and only changes its
                // primary, so the group can be dragged from any member.
                if (SelectedItems.Contains(selectedItem))       // Makes the currently selected control the primary selected one (allows moving of multi-selection)
                {
                    UpdatePrimarySelection(selectedItem);
                }
                else
                {
                    SelectOnly(selectedItem);
                }
            }
        }

        /// <summary>
        /// Updates the primary selection to the specified <see cref="ISelectable"/> control or control group.
        /// </summary>
        /// <param name="selectedItem">The primary selected item.</param>
        public void UpdatePrimarySelection(ISelectable selectedItem)
        {
            // Only reorders when there is a real multi-selection and the primary changes; a single
            // selection or clicking the current primary leaves the list and adorners untouched.
            if (SelectedItems.Count > 1 && !SelectedItem.Equals(selectedItem))
            {
                // Moves the new primary to index 0 so the list order matches SelectedItem.
                // Removing first prevents a duplicate entry when the item is already in the list.
                SelectedItems.Remove(selectedItem);
                SelectedItems.Insert(0, selectedItem);
                ISelectable previousPrimarySelection = SelectedItem;
                SelectedItem = selectedItem;
                selectedItem.UpdateSelectionAdorners(true);

                // The old primary's adorners are refreshed after SelectedItem changes so they lose
                // their primary look. The new primary is refreshed first so it gains it.
                previousPrimarySelection.UpdateSelectionAdorners(true);
            }
        }

        /// <summary>
        /// Updates the primary selection to the specified <see cref="DesignerControl"/>.
        /// </summary>
        /// <param name="selectedControl">The primary selected <see cref="DesignerControl"/>.</param>
        public void UpdatePrimarySelection(DesignerControl selectedControl)
        {
            UpdatePrimarySelection(selectedControl as ISelectable);
        }
        #endregion

        #region Load & Reset
        /// <summary>
        /// Loads this designer from the given <see cref="RootInfo"/> model.
        /// </summary>
        /// <param name="model">The model to create this designer from.</param>
        public void LoadFromModel(RootInfo model)
        {
            if (model == null)
            {
                return;
            }

            if (IsMainDesigner)
            {
                // Remove and reset surface adorners
                RemoveGroupAdorner();
                RemoveHighlightAdorner(false);
            }

            // Deselect and reset selection
            foreach (ISelectable item in SelectedItems.ToArray())
            {
                item.IsSelected = false;
            }
            // Selection state is cleared before the visual is rebuilt, and the lists are reset
            // after, so no stale item outlives the reload.
            UpdateVisualFromModel(model);
            ResetSelection();
        }

        /// <summary>
        /// Resets all selections.
        /// </summary>
        public void ResetSelection()
        {
            // Clearing the selection also drops the cached screen node, since it refers to the
            // previous state.
            SelectedItems.Clear();
            SelectedItem = null;
            InvalidateScreenNodeCache();
        }

        /// <summary>
        /// Invalidates the cache of the last <see cref="TreeViewNodeItem"/> of the currently simulated <see cref="ScreenInfo"/>.
        /// </summary>
        public void InvalidateScreenNodeCache()
        {
            // -1 and null mark the cache as empty.
            CurrentScreenNodeIndex = -1;
            CurrentScreenRootNode = null;
        }
        #endregion

        #region Controls Selection Methods
        /// <summary>
        /// Determines whether there has been made a single selection (one control selected) using this designer.
        /// </summary>
        /// <returns><see langword="true"/> if a single selection is available; otherwise, <see langword="false"/>.</returns>
        public bool IsSingleSelection()
        {
            if (IsMainDesigner)
            {
                // Defined as "something selected but not multiple", so one grouped control that
                // stands for a group does not count as single here.
                return SelectedItems.Count > 0 && !IsMultipleSelection();
            }
            return SelectedItems.Count == 1;
        }

        /// <summary>
        /// Determines whether there has been made a single or multiple selection of at least two controls using this designer.
        /// </summary>
        /// <returns><see langword="true"/> if the selection is greater than one control; otherwise, <see langword="false"/>.</returns>
        public bool IsMultipleSelection()
        {
            if (IsMainDesigner)
            {
                // In the main designer, a single selected control still counts as multiple when it
                // belongs to a group (GroupNumber > 0) and no single is recorded in the selection
                // layer. Such a control stands in for its whole group.
                return SelectedItems.Count >= 2 || (SelectedItems.Count == 1 && SelectionLayer.SinglesCount == 0 && SelectedItem.ToControlModel().GroupNumber > 0);
            }
            
            return IsMultipleSelection(2);
        }

        public bool IsMultipleSelectionEnough()
        {
            if (IsMainDesigner)
            {
                // Determine selected groups and single controls
                var models = SelectedControlModels.ToArray();
                ControlInfo[] singleControls;
                var groups = GetSelectedGroupsAndSingleControls(models, true, out singleControls);
                if (groups.Length == 1 && singleControls.Length == 0)
                {
                    // Only one group is present: reset aggregation and get top level items of group
                    ControlGroupInfo group = groups[0];
                    // A lone selected group is opened one level, so its direct subgroups and
                    // direct controls are counted instead of the group as one unit. For example, a
                    // group holding two subgroups and one control counts as 3.
                    groups = GetGroupsAndSingleControlsOfGroup(group.ID, out singleControls);
                }

                // Strictly more than two units are needed here, unlike IsMultipleSelection, which
                // needs two.
                return groups.Length + singleControls.Length > 2;
            }

            return IsMultipleSelection(2);
        }

        /// <summary>
        /// Determines whether there has been made a multiple selection using this designer.
        /// </summary>
        /// <param name="minimumNumberOfSelectedItems">The value used for minimum number of items selected to determine whether a multiple selection
        /// has been made.</param>
        /// <returns><see langword="true"/> if the selection is greater or equal to <paramref name="minimumNumberOfSelectedItems"/> control/s;
        /// otherwise, <see langword="false"/>.</returns>
        public bool IsMultipleSelection(int minimumNumberOfSelectedItems)
        {
            return SelectedItems.Count >= minimumNumberOfSelectedItems;
        }
        public bool IsPrimarySelection(ISelectable selectedItem)
        {
            return SelectedItem != null && SelectedItem.Equals(selectedItem);
        }

        /// <summary>
        /// Selects or deselects the given control <see cref="ControlInfo">model</see>.
        /// </summary>
        /// <param name="selectedModel">The control <see cref="ControlInfo">model</see> that should be selected or deselected.</param>
        public void SelectOrDeselect(ControlInfo selectedModel)
        {
            // Matches by reference equality on the model. Nothing happens when no surface control
            // holds this model.
            ISelectable selectedItem = Surface.SelectableControls.FirstOrDefault(c => (c as DesignerControl)?.Model is ControlInfo model && model == selectedModel);
            SelectOrDeselect(selectedItem);
        }

        /// <summary>
        /// Selects or deselects the given control <see cref="ISelectable">selectable</see>.
        /// </summary>
        /// <param name="selectedItem">The control <see cref="ISelectable">selectable</see> that should be selected or deselected.</param>
        public void SelectOrDeselect(ISelectable selectedItem)
        {
            if (selectedItem != null)
            {
                if (SelectedItems.Contains(selectedItem))
                {
                    Deselect(selectedItem);
                }
                else
                {
                    Select(selectedItem);
                }
            }
        }

        /// <summary>
        /// Determines whether the given control group is selected.
        /// </summary>
        /// <returns><see langword="true"/> if the control group with the specified ID is selected; otherwise, <see langword="false"/>.</returns>
        public bool IsGroupSelected(int groupID)
        {
            return IsGroupSelected(Model.Groups.Get(groupID));
        }

        /// <summary>
        /// Determines whether the given control group is selected.
        /// </summary>
        /// <returns><see langword="true"/> if the specified control group is selected; otherwise, <see langword="false"/>.</returns>
        public bool IsGroupSelected(ControlGroupInfo group)
        {
            bool isSelected = false;
            if (group != null)
            {
                isSelected = true;
                // A group with no controls counts as selected.
                foreach (DesignerControl c in GetControlsForGroup(group))
                {
                    // Any unselected member makes the group unselected, so a partial selection
                    // returns false.
                    if (!SelectedItems.Contains(c as ISelectable))
                    {
                        isSelected = false;
                        break;
                    }
                }
            }
            return isSelected;
        }

        /// <summary>
        /// Determines whether a control's parent control group is selected.
        /// </summary>
        /// <returns><see langword="true"/> if the control's parent control group is selected; otherwise, <see langword="false"/>.</returns>
        public bool IsParentGroupSelected(ControlInfo model)
        {
            return IsParentGroupSelected(model, out int id);
        }

        /// <summary>
        /// Determines whether a control's parent control group is selected.
        /// </summary>
        /// <returns><see langword="true"/> if the control's parent control group is selected; otherwise, <see langword="false"/>.</returns>
        public bool IsParentGroupSelected(ControlInfo model, out int id)
        {
            // A group already in the selection layer has been stepped into, so its members act as
            // singles and no parent group counts as selected.
            if (!SelectionLayer.Contains(model.GroupNumber))
            {
                IList<int> parentIDs = Model.Groups.GetParentIDs(model.GroupNumber);
                // The control's own group is checked before its ancestors, so the innermost fully
                // selected group ID is returned in id.
                parentIDs.Insert(0, model.GroupNumber);
                foreach (int groupID in parentIDs)
                {
                    if (IsGroupSelected(groupID))
                    {
                        id = groupID;
                        return true;
                    }
                }
            }
            // id is -1 whenever false is returned, including when the layer already contains the
            // group.
            id = -1;
            return false;
        }

        /// <summary>
        /// Determines whether a <see cref="ControlGroupInfo">control group's</see> parent control group is selected.
        /// </summary>
        /// <returns><see langword="true"/> if the control's parent control group is selected; otherwise, <see langword="false"/>.</returns>
        public bool IsParentGroupSelected(ControlGroupInfo group)
        {
            return IsParentGroupSelected(group, out int id);
        }

        /// <summary>
        /// Determines whether a <see cref="ControlGroupInfo">control group's</see> parent control group is selected.
        /// </summary>
        /// <returns><see langword="true"/> if the control's parent control group is selected; otherwise, <see langword="false"/>.</returns>
        public bool IsParentGroupSelected(ControlGroupInfo group, out int id)
        {
            if (!SelectionLayer.Contains(group.ID))
            {
                // Unlike the ControlInfo overload, the group itself is not checked, only its
                // ancestors.
                foreach (int groupID in Model.Groups.GetParentIDs(group))
                {
                    if (IsGroupSelected(groupID))
                    {
                        id = groupID;
                        return true;
                    }
                }
            }
            id = -1;
            return false;
        }

        /// <summary>
        /// Gets the control groups and single controls of a specific control group.
        /// </summary>
        /// <param name="group">The group whoes control groups and single controls should be returned.</param>
        /// <param name="singleControls">The single controls the given control group contains.</param>
        /// <returns>The control groups and single controls of a specific control group.</returns>
        public ControlGroupInfo[] GetGroupsAndSingleControlsOfGroup(ControlGroupInfo group, out ControlInfo[] singleControls)
        {
            return GetGroupsAndSingleControlsOfGroup(group.ID, out singleControls);
        }

        /// <summary>
        /// Gets the control groups and single controls of a specific control group.
        /// </summary>
        /// <param name="groupID">The ID of the group whoes control groups and single controls should be returned.</param>
        /// <param name="singleControls">The single controls the given control group contains.</param>
        /// <returns>The control groups and single controls of a specific control group.</returns>
        public ControlGroupInfo[] GetGroupsAndSingleControlsOfGroup(int groupID, out ControlInfo[] singleControls)
        {
            List<ControlGroupInfo> groups = new List<ControlGroupInfo>();
            List<ControlInfo> controls = new List<ControlInfo>();
            foreach (ControlInfo model in GetControlModelsForGroup(groupID))
            {
                // Controls directly in the group are singles. Controls in a nested group are
                // reported through their own (innermost) group.
                if (model.GroupNumber == groupID)
                {
                    controls.Add(model);
                }
                else
                {
                    ControlGroupInfo group = Model.Groups.Get(model.GroupNumber);
                    // Object might be part of multiple groups
                    if (!groups.Contains(group))
                    {
                        groups.Add(group);
                    }
                }
            }
            singleControls = controls.ToArray();
            return groups.ToArray();
        }

        /// <summary>
        /// Gets only the selected control groups and single controls.
        /// </summary>
        /// <param name="returnOnlyTopGroups">
        /// Returns only the top group of a (nested) control group.
        /// This is mostly useful when there are more than one group selected.
        /// </param>
        /// <param name="selectedSingleControls">Selected single controls.</param>
        /// <returns>The selected control groups and single controls.</returns>
        public ControlGroupInfo[] GetSelectedGroupsAndSingleControls(bool returnOnlyTopGroups, out ControlInfo[] selectedSingleControls)
        {
            var selectedModels = SelectedControlModels.ToArray();
            return GetSelectedGroupsAndSingleControls(selectedModels, returnOnlyTopGroups, out selectedSingleControls);
        }

        /// <summary>
        /// Gets only the selected control groups and single controls.
        /// </summary>
        /// <param name="selectedModels">The selected control models to examine.</param>
        /// <param name="returnOnlyTopGroups">
        /// Returns only the top group of a (nested) control group.
        /// This is mostly useful when there are more than one group selected.
        /// </param>
        /// <param name="selectedSingleControls">Selected single controls.</param>
        /// <returns>The selected control groups and single controls.</returns>
        public ControlGroupInfo[] GetSelectedGroupsAndSingleControls(ControlInfo[] selectedModels, bool returnOnlyTopGroups, out ControlInfo[] selectedSingleControls)
        {
            var selectedGroups = new List<ControlGroupInfo>();
            var selectedControls = new List<ControlInfo>();
            foreach (ControlInfo model in selectedModels)
            {
                // A model whose group is in the selection layer was chosen individually after
                // stepping into that group, so it is reported as a single control, not as a group.
                if (SelectionLayer.Contains(model.GroupNumber))            // Top group level: Single control selection
                {
                    selectedControls.Add(model);
                }
                else if (!selectedGroups.Any(g => g.ID == model.GroupNumber))
                {
                    // Sub group level: Group selection
                    var newGroups =
                        GetSelectedGroupsModelIsPartOf(selectedModels, model);
                    foreach (ControlGroupInfo group in newGroups)
                    {
                        if (!selectedGroups.Contains(group))
                        {
                            selectedGroups.Add(group);
                        }
                    }
                    // If aggregation did not reach the model's own group, that group is not fully
                    // selected, and the model is kept as a single control.
                    if (!selectedGroups.Any(g => g.ID == model.GroupNumber))
                    {
                        selectedControls.Add(model);
                    }
                }
            }
            // Drops every group nested inside another collected group, so only the outermost
            // selected groups remain.
            if (returnOnlyTopGroups && selectedGroups.Count > 0)
            {
                foreach (ControlGroupInfo selectedGroup in selectedGroups.ToArray())
                {
                    foreach (ControlGroupInfo group in selectedGroup.GetDescendantGroups(false))
                    {
                        selectedGroups.Remove(group);
                    }
                }
            }
            selectedSingleControls = selectedControls.ToArray();
            return selectedGroups.ToArray();
        }

        /// <summary>
        /// Gets the groups the given <paramref name="model">control model</paramref> is part of.
        /// </summary>
        /// <param name="selectedModels">The currently selected control models.</param>
        /// <param name="model">The control model the relating groups to should be returned</param>
        /// <returns>The groups the given model is part of.</returns>
        public ControlGroupInfo[] GetSelectedGroupsModelIsPartOf(ControlInfo[] selectedModels, ControlInfo model)
        {
            var selectedGroups = new List<ControlGroupInfo>();
            if (model.GroupNumber > 0)
            {
                // List of model's parent groups
                IList<int> parentIDs = Model.Groups.GetParentIDs(model.GroupNumber);
                // The walk goes from the model's own group outward through its parents, in that
                // order.
                parentIDs.Insert(0, model.GroupNumber);

                foreach (var groupID in parentIDs)
                {
                    // We reached the root group of the model
                    if (SelectionLayer.Contains(groupID))
                    {
                        break;
                    }

                    // Check if all control models of the parent group are selected
                    bool isParentGroupSelected = true;
                    foreach (var m in GetControlModelsForGroup(groupID))
                    {
                        if (!selectedModels.Contains(m))
                        {
                            isParentGroupSelected = false;
                            break;
                        }
                    }

                    // Parent group wasn't fully selected, so we stop aggregation at this level
                    if (!isParentGroupSelected)
                    {
                        // Aggregation stops at the first group that is not fully selected. Outer
                        // groups cannot be fully selected either, since they contain this group.
                        break;
                    }

                    var group = Model.Groups.Get(groupID);
                    selectedGroups.Add(group);
                }
            }

            // Returns an empty array for an ungrouped model (GroupNumber 0 or less).
            return selectedGroups.ToArray();
        }

        /// <summary>
        /// Selects or deselects all controls of a given <see cref="ControlGroupInfo">group</see>.
        /// </summary>
        /// <param name="group">The group whoes controls should be selected or deselected.</param>
        public void SelectOrDeselectGroup(ControlGroupInfo group)
        {
            if (IsGroupSelected(group))
            {
                DeselectGroup(group);
            }
            else
            {
                SelectGroup(group);
            }
        }

        /// <summary>
        /// Selects all controls of a given <see cref="ControlGroupInfo">group</see>.
        /// </summary>
        /// <param name="group">The group whoes controls should be selected.</param>
        public void SelectGroup(ControlGroupInfo group)
        {
            if (group != null)
            {
                // The group was stepped into, so its members are currently singles. They are
                // deselected first so the group can be reselected as a unit.
                if (SelectionLayer.Contains(group.ID))
                {
                    foreach (DesignerControl control in GetControlsForGroup(group))
                    {
                        Deselect(control);
                    }
                }
                // Adding the parent to the selection layer makes this group the selectable level.
                // A top-level group (ParentID 0) needs no layer entry.
                if (group.ParentID > 0)
                {
                    SelectionLayer.Add(group.ParentID);
                }

                var firstControl = GetControlsForGroup(group).FirstOrDefault();
                if (firstControl != null)
                {
                    // Selecting one member is enough. Select expands it to the rest of the group
                    // through the additionGroup path.
                    Select(firstControl);
                }
            }
        }

        /// <summary>
        /// Selects the controls of only a given <see cref="ControlGroupInfo">group</see>.
        /// </summary>
        /// <param name="group">The group whoes controls should be selected.</param>
        /// <remarks>This function does not remove any selections from potential child groups.</remarks>
        public void SelectGroupOnly(ControlGroupInfo group)
        {
            // Everything is cleared first, so only this group's controls remain selected.
            DeselectAll();
            SelectGroup(group);
        }

        /// <summary>
        /// Deselects all controls of a given <see cref="ControlGroupInfo">group</see>.
        /// </summary>
        /// <param name="group">The group whoes controls should be deselected.</param>
        public void DeselectGroup(ControlGroupInfo group)
        {
            if (group != null)
            {
                foreach (DesignerControl control in GetControlsForGroup(group))
                {
                    Deselect(control);
                }
            }
        }

        /// <summary>
        /// Selects the given control <see cref="ControlInfo">model</see>.
        /// </summary>
        /// <param name="selectedModel">The control <see cref="ControlInfo">model</see> that should be selected.</param>
        public void Select(ControlInfo selectedModel)
        {
            ISelectable selectedItem = Surface.SelectableControls.FirstOrDefault(c => (c as DesignerControl)?.Model is ControlInfo model && model == selectedModel);
            if (selectedItem != null)
            {
                Select(selectedItem);
            }
        }

        /// <summary>
        /// Selects the given <see cref="ISelectable">selectable</see>.
        /// </summary>
        /// <param name="selectedItem">The control <see cref="ISelectable">selectable</see> that should be selected.</param>
        public void Select(ISelectable selectedItem)
        {
            if (selectedItem != null)
            {
                if (SupportsControlGroups)
                {
                    UnhighlightCurrentControlOrGroup();

                    // This path assumes the item is a DesignerControl whose Model is a
                    // ControlInfo.
                    DesignerControl selectedControl = selectedItem as DesignerControl;
                    ControlInfo selectedModel = selectedControl.Model as ControlInfo;
                    int groupID = selectedModel.GroupNumber;
                    ControlGroupInfo additionGroup = null;
                    int[] descendantGroupIDs = null;
                    List<ISelectable> newSelectedItems;
                    // Update selection layer
                    if (groupID > 0)
                    {
                        // These flags come from the ambient ObjectContext scope, set by explorer,
                        // rubber-band or double-click callers. Each defaults to false outside such
                        // a scope.
                        bool isGroupSelection = ObjectContext.Get(ObjectContextID.ExplorerGroupSelection, false),
                            isControlSelection = ObjectContext.Get(ObjectContextID.ExplorerControlSelection, false),
                            isRubberBandSelection = ObjectContext.Get(ObjectContextID.ExplorerRubberbandSelection, false),
                            isGroupSteppingInto = ObjectContext.Get(ObjectContextID.DesignerDoubleClickSelection, false);
                        // Alt, or a step-into double click, moves the selection one level deeper
                        // into nested groups.
                        bool isToggleSelection = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt || isGroupSteppingInto,
                            isAdditiveSelection = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                        // Picking a control from the explorer, or with Ctrl, selects just that
                        // control. Its group is opened in the layer and the control is recorded as
                        // a single.
                        if (!isGroupSelection && !isRubberBandSelection && (isControlSelection || isAdditiveSelection))
                        {
                            SelectionLayer.Add(groupID);
                            SelectionLayer.AddSingle(selectedItem);
                        }
                        else
                        {
                            // previousGroup is the group directly below the current top group on
                            // the way to the control's group. It is the unit that gets selected as
                            // a whole.
                            var topGroup = SelectionLayer.GetTopGroup(groupID, out var previousGroup);
                            // The control's own group is already the top open level, so the
                            // control is selected alone.
                            if (topGroup != null && topGroup.ID == groupID)
                            {
                                // Step into selection
                                SelectionLayer.AddSingle(selectedItem);
                            }
                            else
                            {
                                if (!isGroupSelection && !isRubberBandSelection && isToggleSelection)
                                {
                                    // Opens previousGroup in the layer, then recomputes the top
                                    // group so the selection lands one level deeper.
                                    SelectionLayer.Add(previousGroup.ID);
                                    topGroup = SelectionLayer.GetTopGroup(groupID, out previousGroup);
                                }
                                if (SelectionLayer.Contains(groupID))
                                {
                                    SelectionLayer.AddSingle(selectedItem);
                                }
                                else
                                {
                                    // The control's group is not open, so the whole previousGroup
                                    // with all its descendants is selected together.
                                    additionGroup = previousGroup;
                                }
                            }
                        }
                    }
                    // Update selected items
                    newSelectedItems = new List<ISelectable>();
                    // Guards against duplicate entries. Items that are already selected are not
                    // reported as newly selected.
                    if (!SelectedItems.Contains(selectedItem))
                    {
                        SelectedItems.Add(selectedItem);
                        newSelectedItems.Add(selectedItem);
                    }
                    // The first selected item becomes primary. Later selections never replace it
                    // here.
                    if (SelectedItem == null)
                    {
                        SelectedItem = selectedItem;
                    }
                    if (additionGroup != null)
                    {
                        descendantGroupIDs = ControlGroupInfoExtensions.GetDescendantGroupIDs(additionGroup, true);
                        // Pulls in every control of the addition group and its descendants, except
                        // the clicked item, which was already handled above.
                        foreach (ISelectable selectedControls in GetControlsForGroupIDs(descendantGroupIDs).ToArray().Cast<ISelectable>().Where(c => c != selectedItem))
                        {
                            if (!SelectedItems.Contains(selectedControls))
                            {
                                SelectedItems.Add(selectedControls);
                                newSelectedItems.Add(selectedControls);
                            }
                        }
                    }

                    // During bulk selection only the IsSelected flags are set. Adorners, the event
                    // and the group adorner are skipped so repeated calls from a loop stay cheap.
                    if (IsBulkSelecting)
                    {
                        foreach (ISelectable item in newSelectedItems)
                        {
                            if (!item.IsSelected)
                            {
                                item.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        // Update item's selection state and adorner visibility
                        bool isMultipleSelection = IsMultipleSelection();
                        if (isMultipleSelection)
                        {
                            // With a multi-selection, IsSelected is cleared on every item, and the
                            // shared group adorner shows the selection instead of per-item
                            // adorners.
                            foreach (ISelectable item in SelectedItems)
                            {
                                if (item.IsSelected)
                                {
                                    item.IsSelected = false;
                                }
                                item.UpdateSelectionAdorners(isMultipleSelection);
                            }
                        }
                        else
                        {
                            selectedItem.IsSelected = true;
                            SelectedItem.UpdateSelectionAdorners(isMultipleSelection);
                        }

                        RaiseEvent(new ControlOrGroupSelectionChangedEventArgs(
                            ControlOrGroupSelectionChangedEvent, this, true, selectedItem, additionGroup, descendantGroupIDs, newSelectedItems.ToArray()));

                        // Update group adorner
                        if ((selectedItem as DesignerControl).GetDesigner() != null)
                        {
                            if (isMultipleSelection)
                            {
                                AddOrUpdateGroupAdorner();
                            }
                            else
                            {
                                RemoveGroupAdorner();
                            }
                        }
                    }
                }
                else
                {
                    if (!SelectedItems.Contains(selectedItem))
                    {
                        SelectedItems.Add(selectedItem);
                    }
                    // Without group support, the first selected item also stays primary, and every
                    // later Select just adds to the list.
                    if (SelectedItem == null)
                    {
                        SelectedItem = selectedItem;
                    }
                    selectedItem.IsSelected = true;
                    SelectedItem.UpdateSelectionAdorners(SelectedItems.Count > 1);
                    RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
                }
            }
        }

        /// <summary>
        /// Selects the given <see cref="DesignerControl"/>.
        /// </summary>
        /// <param name="selectedControl">The <see cref="DesignerControl"/> that should be selected.</param>
        public void Select(DesignerControl selectedControl)
        {
            Select(selectedControl as ISelectable);
        }

        /// <summary>
        /// Selects only the given <see cref="ISelectable">selectable</see> control and deselects all others.
        /// </summary>
        /// <param name="selectedItem">The control <see cref="ISelectable">selectable</see> that should be selected.</param>
        public void SelectOnly(ISelectable selectedItem)
        {
            // The item itself is passed to DeselectAll, so it is not deselected and reselected.
            DeselectAll(selectedItem);
            Select(selectedItem);
        }

        /// <summary>
        /// Scopes "step into a group control"-selection state.
        /// </summary>
        /// <returns>The <see cref="IDisposable">disposable</see> object that ends the scope.</returns>
        public static IDisposable BeginGroupStepIntoScope()
        {
            // Begins a nested ObjectContext scope, so the double-click flag set next applies only
            // until the scope is disposed.
            IDisposable scope = ObjectContext.BeginScope(true);
            ObjectContext.Set(ObjectContextID.DesignerDoubleClickSelection, true);
            return scope;
        }

        /// <summary>
        /// Updates the selection by selecting the given <see cref="ISelectable"/> control or control group.
        /// </summary>
        /// <param name="selectedItem">The selected item to base the selection update on.</param>
        /// <remarks>
        /// This function updates the selection as described in <see cref="UpdateSelection(ISelectable)"/>.
        /// </remarks>
        public void UpdateSelectionSteppingIntoGroup(ISelectable selectedItem)
        {
            // The step-into flag holds only for this one selection update.
            using (BeginGroupStepIntoScope())
            {
                UpdateSelection(selectedItem);
            }
        }

        /// <summary>
        /// Selects only the control with the specified index and deselects all others.
        /// </summary>
        /// <param name="selectedIndex">The index of the control that should be selected.</param>
        public void SelectOnly(int selectedIndex)
        {
            // Nothing happens when the surface has no control at this index and returns null.
            DesignerControl control = Surface[selectedIndex];
            if (control != null)
            {
                SelectOnly(control);
            }
        }

        /// <summary>
        /// Selects only the given control <see cref="ControlInfo">model</see> and deselects all others.
        /// </summary>
        /// <param name="model">The control <see cref="ControlInfo">model</see> that should be selected.</param>
        public void SelectOnly(ControlInfo model)
        {
            DesignerControl controlToSelect = Surface.Controls.FirstOrDefault(c => c.Model.Equals(model));
            if (controlToSelect != null)
            {
                SelectOnly(controlToSelect as ISelectable);
            }
        }

        /// <summary>
        /// Selects only the given <see cref="DesignerControl"/> and deselects all others.
        /// </summary>
        /// <param name="selectedControl">The <see cref="DesignerControl"/> that should be selected.</param>
        public void SelectOnly(DesignerControl selectedControl)
        {
            SelectOnly(selectedControl as ISelectable);
        }

        /// <summary>
        /// Shows a warning that announces the search bar.
        /// </summary>
        public void ShowSearchBar()
        {
            MessageBoxHelper.ShowWarning(MainWindow.Current, "This will open the new searchbar.");
        }

        /// <summary>
        /// Selects all selectable controls on this design surface.
        /// </summary>
        public void SelectAll()
        {
            // Each control goes through Select, so group expansion and adorner updates run for
            // every item.
            Surface.SelectableControls.ForEach(i => Select(i));
        }

        /// <summary>
        /// Selects all selectable controls on this design surface.
        /// </summary>
        /// <param name="itemToExclude">A <see cref="ISelectable"/> that should be excluded from select all.</param>
        public void SelectAll(ISelectable itemToExclude)
        {
            // Equals is called on each control, so a null item excludes nothing.
            Surface.SelectableControls.Where(i => !i.Equals(itemToExclude)).ForEach(i => Select(i));
        }

        /// <summary>
        /// Selects all selectable controls on this design surface.
        /// </summary>
        /// <param name="controlToExclude">A <see cref="DesignerControl"/> that should be excluded from select all.</param>
        public void SelectAll(DesignerControl controlToExclude)
        {
            SelectAll(controlToExclude as ISelectable);
        }

        /// <summary>
        /// Deselects the given control <see cref="ControlInfo">model</see>.
        /// </summary>
        /// <param name="selectedModel">The control <see cref="ControlInfo">model</see> that should be deselected.</param>
        public void Deselect(ControlInfo selectedModel)
        {
            ISelectable selectedItem = Surface.SelectableControls.FirstOrDefault(c => (c as DesignerControl)?.Model is ControlInfo model && model == selectedModel);
            if (selectedItem != null)
            {
                Deselect(selectedItem);
            }
        }
        #endregion

        public void InvokeAction(ControlInfo model)
        {
            DesignerControl control = Surface.Controls.FirstOrDefault(c => c.Model.Equals(model));
            if (control != null)
            {
                // The control is selected before its action runs. DefaultAction runs only when
                // CustomAction returns false.
                Select(model);
                if (!control.CustomAction())
                {
                    control.DefaultAction();
                }
            }
        }
    }
}
