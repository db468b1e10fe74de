/*
 * Regroups controls and groups in a designer screen's tree. It wraps a selection in a new group,
 * dissolves groups into their parent, moves a group to another sibling slot, and groups a dragged
 * control with a target control. Moves are done by rebuilding: CopyGroupNodeAtIndex adds a new
 * group under the chosen parent, detaches each child control, retags its GroupNumber and re-adds
 * it at a surface index computed from the screen node, recursing into child groups. Children are
 * walked in reverse so that repeated insertion at group index 0 restores their order. Fixed and
 * hidden state flows from group to control through AdjustVisibilityAndLockState, and entry points
 * that open an undo scope make all steps one composite action.
 */
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obdenix.Designer.Helpers;

internal static class ControlGroupingHelper
{
    /// <summary>
    /// Looks the group up by ID in the designer model and hands it to the other overload; if the
    /// lookup gives null, that overload changes nothing.
    /// </summary>
    public static void AdjustVisibilityAndLockState(Controls.Designer designer, ControlInfo control, int groupID)
    {
        AdjustVisibilityAndLockState(control, designer.Model.Groups.Get(groupID));
    }

    /// <summary>
    /// Pushes a group's restrictive state down to one control: a fixed group makes the control
    /// fixed and locks that setting, and a hidden group hides the control and locks its visibility.
    /// It only tightens state: a control is never unfixed or unhidden here.
    /// </summary>
    public static void AdjustVisibilityAndLockState(ControlInfo control, ControlGroupInfo group)
    {
        // Controls with GroupNumber 0 or less count as ungrouped and are left alone.
        if(control != null && group != null
            && control.GroupNumber > 0)
        {
            if(group.Fixed)
            {
                control.Fixed = true;
                control.IsFixedLocked = true;
            }
            if(!group.Visibility)
            {
                control.Visibility = false;
                control.IsVisibilityLocked = true;
            }
        }
    }

    /// <summary>
    /// Same as the overload below, with the moved-control count discarded.
    /// </summary>
    public static ControlGroupInfo CopyGroupNodeAtIndex(Controls.Designer designer, TreeViewNodeItem screenNode, TreeViewNodeItem node, int parentGroupID, int parentGroupIndex)
    {
        return ControlGroupingHelper.CopyGroupNodeAtIndex(designer, screenNode, node, parentGroupID, parentGroupIndex, out int controlCount);
    }

    /// <summary>
    /// Rebuilds a group node as a new group under parentGroupID at parentGroupIndex and moves,
    /// rather than duplicates, every descendant control into the new structure. It returns null and
    /// changes nothing if node is not a group. controlCount is the total number of controls moved,
    /// nested groups included; CopyGroupNodeChildrenAtIndex uses it to advance its insertion index.
    /// </summary>
    public static ControlGroupInfo CopyGroupNodeAtIndex(Controls.Designer designer, TreeViewNodeItem screenNode, TreeViewNodeItem node, int parentGroupID, int parentGroupIndex, out int controlCount)
    {
        ControlGroupInfo copiedGroup = null;
        controlCount = 0;

        if(node.IsGroup(out ControlGroupInfo nodeGroup))
        {
            copiedGroup = designer.AddGroup(parentGroupID, parentGroupIndex, nodeGroup);
            if(nodeGroup.ComponentInstanceId != null)
            {
                // The source group's ComponentInstanceId is cleared only after AddGroup has
                // already received nodeGroup.
                nodeGroup.ComponentInstanceId = null;
            }

            // groups are copied with child groups and child controls
            if(parentGroupID > 0)
            {
                // inherit properties from parent group
                ControlGroupInfo parentGroup = designer.Model.Groups.Get(parentGroupID);
                if(parentGroup != null)
                {
                    // A nested copy takes its parent's state, so a copy placed under a hidden or
                    // fixed parent ends up hidden or fixed whatever the source group had.
                    copiedGroup.Fixed = parentGroup.Fixed;
                    copiedGroup.Visibility = parentGroup.Visibility;
                }
            }
            else
            {
                // copy original's properties for HTML/Dataset and library content
                copiedGroup.Fixed = nodeGroup.Fixed;
                copiedGroup.Visibility = nodeGroup.Visibility;
            }

            // copy group children in reverse - appending at a fixed index puts them in correct order
            foreach(var element in node.Items().Reverse().ToArray())
            {
                // Each control is detached, its old group is dropped if that leaves it empty, then
                // it is retagged, given the new group's lock state and reinserted.
                if(element.IsControl(out ControlInfo nodeControl))
                {
                    designer.RemoveControl(nodeControl);
                    designer.RemoveGroupIfEmpty(nodeControl.GroupNumber);
                    nodeControl.GroupNumber = copiedGroup.ID;

                    AdjustVisibilityAndLockState(nodeControl, copiedGroup);

                    // A negative index means the new group has no controls on the surface yet, so
                    // there is nothing inside it to anchor to.
                    int controlIndex = screenNode.CalculateControlIndexInGroupForSurface(copiedGroup.ID, true);
                    if(controlIndex < 0)
                    {
                        // group has no ordering yet (empty) - derive the index from its siblings or its parent
                        controlIndex = ControlGroupingHelper.CalculateSurfaceIndexForEmptyGroup(screenNode, copiedGroup, parentGroupID);
                    }
                    // Group index 0 puts each control first in the group. Because children are
                    // processed in reverse, the final order matches the source: children A, B, C
                    // are handled C, B, A, and each is inserted at the front, giving A, B, C.
                    designer.AddControlAtIndex(nodeControl, controlIndex, copiedGroup.ID, 0);
                    ++controlCount;
                }
                else if(element.IsGroup(out TreeViewNodeItem childNode))
                {
                    // Child groups are also rebuilt at group index 0, and their moved controls are
                    // added to this call's total.
                    ControlGroupingHelper.CopyGroupNodeAtIndex(designer, screenNode, childNode, copiedGroup.ID, 0, out int childControlCount);
                    controlCount += childControlCount;
                }
            }
        }

        return copiedGroup;
    }

    /// <summary>
    /// Finds a surface index for the first control of a group that has none yet. It locates the
    /// group among its parent's children, then anchors on the next sibling that follows. A
    /// following control gives its surface index plus one, for example 4 becomes 5. A following
    /// group gives its own index, looked up with the false flag. With no later sibling, it uses the
    /// parent group's index with the true flag, or 0 at screen level. Every failed lookup or
    /// negative index gives 0.
    /// </summary>
    private static int CalculateSurfaceIndexForEmptyGroup(TreeViewNodeItem screenNode, ControlGroupInfo newGroup, int parentGroupID)
    {
        // A parentGroupID of 0 means the group sits directly on the screen node.
        TreeViewNodeItem parentNode = parentGroupID == 0 ? screenNode : screenNode.GetGroupNode(parentGroupID);
        if(parentNode == null)
        {
            return 0;
        }

        var siblings = parentNode.Items().ToArray();
        int newGroupSiblingIndex = -1;
        for(int i = 0; i < siblings.Length; i++)
        {
            if(siblings[i].IsGroup(out ControlGroupInfo siblingGroup) && siblingGroup.ID == newGroup.ID)
            {
                newGroupSiblingIndex = i;
                break;
            }
        }

        if(newGroupSiblingIndex < 0)
        {
            return 0;
        }

        for(int i = newGroupSiblingIndex + 1; i < siblings.Length; i++)
        {
            if(siblings[i].IsControl(out ControlInfo nextControl))
            {
                int index = screenNode.CalculateControlIndexForSurface(nextControl);
                if(index < 0)
                {
                    return 0;
                }
                return index + 1;
            }
            else if(siblings[i].IsGroup(out ControlGroupInfo nextGroup))
            {
                int index = screenNode.CalculateControlIndexInGroupForSurface(nextGroup.ID, false);
                if(index < 0)
                {
                    return 0;
                }
                return index;
            }
        }

        if(parentGroupID == 0)
        {
            return 0;
        }

        int parentEndIndex = screenNode.CalculateControlIndexInGroupForSurface(parentGroupID, true);
        if(parentEndIndex < 0)
        {
            return 0;
        }
        return parentEndIndex;
    }

    /// <summary>
    /// Ungroups: moves a group's direct children into parentGroupID, starting at the surface index
    /// the group currently has. Each control goes in at the fixed parentGroupIndex with the next
    /// surface index. Each child group is rebuilt under the parent, and the surface index advances
    /// by the number of controls it moved. Each control's former group is removed through
    /// RemoveGroupIfEmpty once empty.
    /// </summary>
    public static void CopyGroupNodeChildrenAtIndex(Controls.Designer designer, TreeViewNodeItem screenNode, TreeViewNodeItem node, int parentGroupID, int parentGroupIndex)
    {
        if(node.IsGroup(out ControlGroupInfo nodeGroup))
        {
            // Read before any removal, while the group's controls are still on the surface.
            int groupIndex = screenNode.CalculateControlIndexInGroupForSurface(nodeGroup.ID, true);

            // remove all children from the group - order is inverted in addition - so we remove in reverse order
            foreach(var element in node.Items().Reverse().ToArray())
            {
                if(element.IsControl(out ControlInfo nodeControl))
                {
                    designer.RemoveControl(nodeControl);
                    designer.RemoveGroupIfEmpty(nodeControl.GroupNumber);
                    nodeControl.GroupNumber = parentGroupID;
                    designer.AddControlAtIndex(nodeControl, groupIndex, parentGroupID, parentGroupIndex);

                    // The surface index advances by one per control, so controls take consecutive
                    // positions starting at the group's old index.
                    ++groupIndex;
                }
                else if(element.IsGroup(out TreeViewNodeItem childNode))
                {
                    ControlGroupingHelper.CopyGroupNodeAtIndex(designer, screenNode, childNode, parentGroupID, parentGroupIndex, out int childControlCount);
                    groupIndex += childControlCount;
                }
            }
        }
    }

    /// <summary>
    /// Moves a group to targetSlot among its siblings under the same parent by rebuilding it; the
    /// returned group is the new copy, not the source. Null is returned for null arguments, an
    /// unknown group or a screen node, a negative or unchanged slot, or when nothing occupies
    /// targetSlot. Moving earlier inserts directly at targetSlot. Moving later inserts just after
    /// the slot's occupant, under that occupant's parent, because the source still counts among the
    /// siblings until it is removed.
    /// </summary>
    public static ControlGroupInfo MoveGroupToSlot(Controls.Designer designer, TreeViewNodeItem screenNode, ControlGroupInfo group, int targetSlot)
    {
        if(designer == null || screenNode == null || group == null)
        {
            return null;
        }

        TreeViewNodeItem node = screenNode.GetGroupNode(group.ID);
        if(node == null || node.IsScreen())
        {
            return null;
        }
        if(!(node.Object is ControlGroupInfo sourceGroup))
        {
            return null;
        }

        int oldParentID = sourceGroup.ParentID;
        // currentSlot is the group's index among its siblings, the same scale targetSlot uses.
        int currentSlot = screenNode.CalculateGroupIndexForGroup(sourceGroup.ID);

        if(targetSlot < 0 || targetSlot == currentSlot)
        {
            return null;
        }

        if(targetSlot < currentSlot)
        {
            // slot is before the group's current slot - insert at that index
            ControlGroupInfo movedGroup = CopyGroupNodeAtIndex(designer, screenNode, node, oldParentID, targetSlot);
            // The copy has taken all controls out of the source, so the source is now empty and
            // can be removed.
            designer.RemoveGroupIfEmpty(sourceGroup.ID);
            return movedGroup;
        }

        // slot is after - move the group after its target occupant in FlatList
        if(!screenNode.TryGetControlOrGroup(oldParentID, targetSlot, out ControlInfo targetControl, out ControlGroupInfo targetGroup))
        {
            return null;
        }

        ControlGroupInfo newGroup = null;
        if(targetControl != null)
        {
            // Adding one places the moved group directly after the target control in its group.
            // For example, a target at group index 2 gives insert index 3.
            int insertIndex = screenNode.CalculateGroupIndexForControl(targetControl) + 1;
            newGroup = ControlGroupingHelper.CopyGroupNodeAtIndex(designer, screenNode, node, targetControl.GroupNumber, insertIndex);
        }
        else if(targetGroup != null)
        {
            int insertIndex = screenNode.CalculateGroupIndexForGroup(targetGroup.ID) + 1;
            newGroup = ControlGroupingHelper.CopyGroupNodeAtIndex(designer, screenNode, node, targetGroup.ParentID, insertIndex);
        }

        designer.RemoveGroupIfEmpty(sourceGroup.ID);

        return newGroup;
    }

    /// <summary>
    /// Counts the direct children, both controls and groups, under a parent, using the screen node
    /// for ID 0. A null screen node or an unknown group gives 0.
    /// </summary>
    public static int GetSiblingSlotCount(TreeViewNodeItem screenNode, int parentGroupID)
    {
        TreeViewNodeItem parentNode = parentGroupID == 0 ? screenNode : screenNode?.GetGroupNode(parentGroupID);
        if(parentNode == null)
        {
            return 0;
        }

        return parentNode.Items().Count();
    }

    /// <summary>
    /// Wraps a dragged control and a target control in a new group at the target's position, inside
    /// the target's parent group if that group's node is found, otherwise on the screen. Null is
    /// returned for null arguments, identical controls, or when AddGroup yields null. Both controls
    /// are re-added at the target's former surface index.
    /// </summary>
    public static ControlGroupInfo GroupControlWithControl(Controls.Designer designer, TreeViewNodeItem screenNode, ControlInfo control, ControlInfo targetControl)
    {
        if(designer == null || screenNode == null || control == null || targetControl == null || control == targetControl)
        {
            return null;
        }

        // Both indices are captured before any removal, while the target's position still reflects
        // its original place.
        int targetControlIndex = screenNode.CalculateControlIndexForSurface(targetControl);
        int parentGroupID = 0;
        int parentGroupIndex = screenNode.CalculateGroupIndexForControl(targetControl);

        if(targetControl.GroupNumber > 0)
        {
            TreeViewNodeItem parentGroupNode = screenNode.GetGroupNode(targetControl.GroupNumber);
            if(parentGroupNode?.Object is ControlGroupInfo parentGroup)
            {
                parentGroupID = parentGroup.ID;
            }
        }

        // create the new group
        var newGroup = designer.AddGroup(parentGroupID, parentGroupIndex, designer.Model.Groups.CreateUniqueName());
        if(newGroup == null)
        {
            return null;
        }

        // Only the dragged control's old group is checked for emptiness; the target's group holds
        // the new group.
        designer.RemoveControl(targetControl);

        // move the dragged control to the new group
        designer.RemoveControl(control);
        designer.RemoveGroupIfEmpty(control.GroupNumber);
        control.GroupNumber = newGroup.ID;

        // move the target control to the new group
        targetControl.GroupNumber = newGroup.ID;

        // Lock state comes from the parent group and is applied only to the dragged control.
        AdjustVisibilityAndLockState(designer, control, parentGroupID);

        designer.AddControlAtIndex(control, targetControlIndex, newGroup.ID, 0);
        designer.AddControlAtIndex(targetControl, targetControlIndex, newGroup.ID, 0);

        return newGroup;
    }

    #region Grouping

    /// <summary>
    /// Groups the current selection and reports its bounding box in controlsRect. A single control
    /// is wrapped in place. A lone group with no standalone controls is moved into a new group at
    /// its own slot. Any other selection gets a new group at the first selected control, or the
    /// first group if no control is selected. Every selected item then moves into it in tree order.
    /// Null is returned when there is no screen node, when the first selected control is in a
    /// component instance group, or when nothing is found.
    /// </summary>
    public static ControlGroupInfo CreateNewGroupFromSelection(Controls.Designer designer, int screenIndex, bool handleUndo, out Rect controlsRect)
    {
        var screenNode = designer.GetCurrentScreenNode();
        var screenInfo = designer.Model as ScreenInfo;
        ControlGroupInfo newGroup = null;
        var designerControls = designer.SelectedItems.Cast<DesignerControl>().ToArray();
        // Computed before any checks. An empty selection gives Rect.Empty, because the Min call in
        // GetControlsRect would throw.
        controlsRect = designerControls.Length > 0 ? ControlHelper.GetControlsRect(designerControls) : Rect.Empty;

        if(screenNode == null)
        {
            return null;
        }

        if(screenInfo != null && designerControls.Length > 0)
        {
            var firstControlInfo = designerControls[0].Model as ControlInfo;
            if(firstControlInfo != null &&
                screenInfo.GetComponentInstanceForGroup(firstControlInfo.GroupNumber) != null)
            {
                // not possible to group controls in component instances
                return null;
            }
        }

        // either there are 2 or more controls
        // OR there are 1+ controls and 1 group selected
        // OR there are 1+ groups

        if(designer.IsSingleSelection())
        {
            // other cases are handled when selection changes

            // group the selected control but stay in place
            var controlInfo = (designer.SelectedItem as DesignerControl).Model as ControlInfo;
            // Position values are read before RemoveControl changes the tree.
            int controlIndex = screenNode.CalculateControlIndexForSurface(controlInfo);
            int parentGroupID = controlInfo.GroupNumber;
            int parentGroupIndex = screenNode.CalculateGroupIndexForControl(controlInfo);

            // C# allows using on a null expression, so when handleUndo is false the steps run
            // without an undo scope.
            using(handleUndo ? App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_GroupedControlInHierarchy_0", "#[ONSCREEN]#"), true) : null)
            {
                newGroup = designer.AddGroup(parentGroupID, parentGroupIndex, designer.Model.Groups.CreateUniqueName());

                designer.RemoveControl(controlInfo);

                // change group
                controlInfo.GroupNumber = newGroup.ID;
                designer.AddControlAtIndex(controlInfo, controlIndex, newGroup.ID, -1);
            }
        }
        else
        {
            var selectedControlModels = designer.SelectedControlModels.ToArray();
            // Splits the selection into selected groups and the controls returned through
            // selectedControls.
            var selectedGroupNodes = designer.GetSelectedGroupsAndSingleControls(selectedControlModels, true, out var selectedControls);
            if(selectedGroupNodes.Length == 1 && selectedControls.Length == 0)
            {
                // only one group is selected so copy the group into a new group with the same parent
                var group = selectedGroupNodes[0];
                var node = screenNode.GetGroupNode(group.ID);
                int parentID = group.ParentID;
                int parentIndex = screenNode.CalculateGroupIndexForGroup(group.ID);

                using(handleUndo ? App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_GroupedControlGroupInHierarchy_0", "#[ONSCREEN]#"), true) : null)
                {
                    newGroup = designer.AddGroup(parentID, parentIndex, designer.Model.Groups.CreateUniqueName());

                    ControlGroupingHelper.CopyGroupNodeAtIndex(designer, screenNode, node, newGroup.ID, int.MaxValue);
                }
            }
            else
            {
                // multiple items or some controls are selected
                // find common parent
                var flatSelectionList = new List<InfoObject>();
                ControlInfo firstControl = null;
                ControlGroupInfo firstGroup = null;

                // Walking the flattened tree, rather than the selection, keeps flatSelectionList
                // in tree order and makes the first item in the tree decide the new group's parent
                // and position.
                foreach(var item in screenNode.Flatten(includeGroups: true).Where(i => !i.IsScreen()))
                {
                    if(item.IsControl(out ControlInfo control) && selectedControls.Contains(control))
                    {
                        if(firstControl == null)
                        {
                            firstControl = control;
                        }

                        flatSelectionList.Add(control);
                    }
                    else if(item.IsGroup(out ControlGroupInfo group) && selectedGroupNodes.Contains(group))
                    {
                        if(firstGroup == null)
                        {
                            firstGroup = group;
                        }

                        flatSelectionList.Add(group);
                    }
                }

                if(firstControl != null || firstGroup != null)
                {
                    using(handleUndo ? App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_GroupedControlsOrGroupsInHierarchy_0", "#[ONSCREEN]#"), true) : null)
                    {
                        // These placeholders are always overwritten, since the check above
                        // guarantees firstControl or firstGroup is set.
                        int parentID = -1;
                        int parentIndex = -1;

                        if(firstControl != null)
                        {
                            parentID = firstControl.GroupNumber;
                            parentIndex = screenNode.CalculateGroupIndexForControl(firstControl);
                        }
                        else
                        {
                            parentID = firstGroup.ParentID;
                            parentIndex = screenNode.CalculateGroupIndexForGroup(firstGroup.ID);
                        }

                        // create a new group as a child of the common parent
                        newGroup = designer.AddGroup(parentID, parentIndex, designer.Model.Groups.CreateUniqueName());

                        foreach(var item in flatSelectionList)
                        {
                            if(item is ControlInfo control)
                            {
                                // remove the control from its original group, add to the new group
                                int controlIndex = screenNode.CalculateControlIndexForSurface(control);

                                designer.RemoveControl(control);
                                designer.RemoveGroupIfEmpty(control.GroupNumber);

                                control.GroupNumber = newGroup.ID;

                                designer.AddControlAtIndex(control, controlIndex, newGroup.ID, int.MaxValue);
                            }
                            else if(item is ControlGroupInfo group)
                            {
                                var node = screenNode.GetGroupNode(group.ID);
                                ControlGroupingHelper.CopyGroupNodeAtIndex(designer, screenNode, node, newGroup.ID, int.MaxValue);
                            }
                        }
                    }
                }
            }
        }

        return newGroup;
    }

    /// <summary>
    /// Dissolves every selected group into its parent at the group's own index, all inside one undo
    /// scope, then clears the selection. It returns false when the selection is not multiple, there
    /// is no screen node, or no group is selected.
    /// </summary>
    public static bool UngroupSelection(Controls.Designer designer, int screenIndex)
    {
        if(!designer.IsMultipleSelection())
        {
            return false;
        }

        var screenNode = designer.GetCurrentScreenNode();
        if(screenNode == null)
        {
            return false;
        }

        var selectedControlModels = designer.SelectedControlModels.ToArray();
        var selectedGroupNodes = designer.GetSelectedGroupsAndSingleControls(selectedControlModels, true, out var _);

        if(selectedGroupNodes.Length == 0)
        {
            // nothing to ungroup
            return false;
        }

        using(App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_UngroupedControlGroupInHierarchy_0", "#[ONSCREEN]#"), true))
        {
            foreach(var group in selectedGroupNodes)
            {
                int parentID = group.ParentID;
                int parentIndex = screenNode.CalculateGroupIndexForGroup(group.ID);
                var node = screenNode.GetGroupNode(group.ID);

                ControlGroupingHelper.CopyGroupNodeChildrenAtIndex(designer, screenNode, node, parentID, parentIndex);
            }
        }

        designer.DeselectAll();

        return true;
    }

    #endregion
}
