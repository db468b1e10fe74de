/*
 * Handles drag-and-drop in the package explorer tree for the main window: checks whether a dragged
 * control group or set of controls may land on a tree item, and performs drops of items, folders
 * and single controls. Each handler parses the drag string into a DragData, whose Type and
 * Value1..Value3 fields select the source object and its screen, and reads the target object from
 * the TreeViewItem's DataContext. Control moves run inside an undo scope that the finally block
 * disposes, follow a remove, regroup, re-add order, and end with component propagation. Z-order
 * helpers either flag a component instance as overridden or propagate a master's order to its
 * slaves and then refresh the panel z-index on the current surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.UndoManager.Actions;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer;

public partial class MainWindow : ObdenixWindow
{
	/// <summary>
	/// Value1 is the dragged group's screen index and Value2 its group ID. A target control whose
	/// ID equals Value3 is refused. Clearing changeDropPositionFromBelowToOn when the target is its
	/// parent's last child tells the caller not to turn a Below drop into an On drop there.
	/// </summary>
	private bool CanDropControlGroupOnPackageExplorerTreeView(TreeView? treeView, TreeViewItem? treeViewItem, string data, ref bool changeDropPositionFromBelowToOn)
	{
		// IsNotNullOrEmpty is negated, so an empty or null drag string is refused here just as in
		// the sibling handlers that use string.IsNullOrEmpty.
		if (treeView == null || treeViewItem == null || !data.IsNotNullOrEmpty())
		{
			return false;
		}
		DragData dragData = new DragData(data);
		int screenIndex = Convert.ToInt32(dragData.Value1);
		int id = Convert.ToInt32(dragData.Value2);
		string value = dragData.Value3;
		// The item holds either a node or a leaf, so at most one of these two casts is non-null.
		TreeViewNodeItem treeViewNodeItem = (treeViewItem as FrameworkElement)?.DataContext as TreeViewNodeItem;
		TreeViewLeafItem treeViewLeafItem = (treeViewItem as FrameworkElement)?.DataContext as TreeViewLeafItem;
		TreeViewNodeItem screenNode = null;
		ScreenInfo screenInfo = null;
		// The owning screen comes from the node itself or from a leaf's parent node. It is only
		// kept when it is both the drag's source screen and the screen currently shown in the
		// designer.
		if (((treeViewNodeItem != null ? treeViewNodeItem.GetParentScreenNode() : null) ?? (treeViewLeafItem != null ? treeViewLeafItem.Parent?.GetParentScreenNode() : null))?.Object is ScreenInfo screenInfo2 && this.GetScreenIndex(screenInfo2) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex)
		{
			screenInfo = screenInfo2;
		}
		if (screenInfo != null)
		{
			int targetGroupNumber = 0;
			// Finds the group the drop lands in: the target group itself, the group of a grouped
			// target control, or the group of a grouped control node that owns the target leaf.
			if (treeViewNodeItem?.Object is ControlGroupInfo controlGroupInfo)
			{
				targetGroupNumber = controlGroupInfo.ID;
			}
			else if (treeViewLeafItem?.Object is ControlInfo { GroupNumber: >0 } controlInfo)
			{
				targetGroupNumber = controlInfo.GroupNumber;
			}
			else if (treeViewLeafItem?.Parent?.Object is ControlInfo { GroupNumber: >0 } controlInfo2)
			{
				targetGroupNumber = controlInfo2.GroupNumber;
			}
			// Refuses to put a group that has no ComponentInstanceId inside a group owned by a
			// component instance. If the dragged ID is not found, Get returns null, the comparison
			// is true, and the drop is refused as well.
			if (targetGroupNumber > 0 && ComponentHelper.GetComponentInstanceForGroup(screenInfo, targetGroupNumber) != null && screenInfo.Groups.Get(id)?.ComponentInstanceId == null)
			{
				return false;
			}
		}
		// Dropping a group onto a group requires a different group ID and that the dragged group
		// is not an ancestor of the target; otherwise the hierarchy would contain itself.
		if (treeViewNodeItem?.Object is ControlGroupInfo controlGroupInfo2)
		{
			if (treeViewNodeItem.Parent.IsItemObjectLastChild(controlGroupInfo2))
			{
				changeDropPositionFromBelowToOn = false;
			}
			screenNode = treeViewNodeItem.GetParentScreenNode();
			if (screenNode != null && screenNode.Object is ScreenInfo screenInfo3 && this.GetScreenIndex(screenInfo3) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex && controlGroupInfo2.ID != id && !screenInfo3.Groups.IsParentOf(id, controlGroupInfo2))
			{
				return true;
			}
			return false;
		}
		if (treeViewLeafItem?.Object is ControlInfo controlInfo3)
		{
			TreeViewNodeItem? parent = treeViewLeafItem.Parent;
			if (parent.IsItemObjectLastChild(controlInfo3))
			{
				changeDropPositionFromBelowToOn = false;
			}
			// screenNode is still null at this point, because the group branch above always
			// returns, so the screen is taken from the leaf's parent node.
			screenNode = (screenNode ?? parent?.GetParentScreenNode());
			if (screenNode != null && screenNode.Object is ScreenInfo screenInfo4 && this.GetScreenIndex(screenInfo4) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex && controlInfo3.ID != value)
			{
				// For a grouped target control, the dragged group may not be an ancestor of that
				// control's group. An ungrouped control on the right screen is always accepted.
				if (controlInfo3.GroupNumber > 0)
				{
					if (!screenInfo4.Groups.IsParentOf(id, controlInfo3.GroupNumber))
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
			return false;
		}
		// Covers a leaf nested under a control node; only the control's ID and the screen are
		// checked.
		if (treeViewLeafItem?.Parent?.Object is ControlInfo controlInfo4)
		{
			TreeViewNodeItem? parent2 = treeViewLeafItem.Parent;
			if (parent2.IsItemObjectLastChild(controlInfo4))
			{
				changeDropPositionFromBelowToOn = false;
			}
			screenNode = (screenNode ?? parent2?.GetParentScreenNode());
			if (screenNode != null && screenNode.Object is ScreenInfo screenInfo5 && this.GetScreenIndex(screenInfo5) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex && controlInfo4.ID != value)
			{
				return true;
			}
			return false;
		}
		// A screen node, or a leaf directly under a screen, accepts the group when it is the
		// current screen and the drag's source.
		if (treeViewNodeItem?.Object is ScreenInfo screenInfo6 && this.GetScreenIndex(screenInfo6) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex)
		{
			return true;
		}
		if (treeViewLeafItem?.Parent?.Object is ScreenInfo screenInfo7 && this.GetScreenIndex(screenInfo7) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Value1 is the screen index and Value2 a semicolon-separated list of control IDs. Each ID is
	/// checked as its own single-control drag, and all of them must pass.
	/// </summary>
	private bool CanDropMultiControlsOnPackageExplorerTreeView(TreeView? treeView, TreeViewItem? treeViewItem, string data, ref bool changeDropPositionFromBelowToOn)
	{
		if (treeView == null || treeViewItem == null || string.IsNullOrEmpty(data))
		{
			return false;
		}
		DragData dragData = new DragData(data);
		int screenIndex = Convert.ToInt32(dragData.Value1);
		// RemoveEmptyEntries drops empty fields, so "a;;b;" yields two IDs; a drag with no IDs is
		// refused.
		string[] controlIds = (dragData.Value2 ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);
		if (controlIds.Length == 0)
		{
			return false;
		}
		// Dropping the selection onto one of its own controls is refused before any per-control
		// check runs.
		if (((treeViewItem as FrameworkElement)?.DataContext as TreeViewLeafItem)?.Object is ControlInfo controlInfo && controlIds.Contains(controlInfo.ID))
		{
			return false;
		}
		// The combined flag starts from the caller's value and can only be cleared. Example: with
		// IDs a, b, c, if only b's check clears its copy, the result is false.
		bool allowChangeDropPositionFromBelowToOn = changeDropPositionFromBelowToOn;
		foreach (string id in controlIds)
		{
			// Each control gets a fresh copy of the incoming flag, so one control's answer cannot
			// leak into the next check.
			bool changeDropPositionFromBelowToOn2 = changeDropPositionFromBelowToOn;
			// Rebuilds a single-control drag string in the Control|screen|id form that the
			// single-control check parses.
			string controlData = $"{DragDataTypes.Control}|{screenIndex}|{id}";
			if (!CanDropControlOnPackageExplorerTreeView(treeView, treeViewItem, controlData, ref changeDropPositionFromBelowToOn2))
			{
				return false;
			}
			if (!changeDropPositionFromBelowToOn2)
			{
				allowChangeDropPositionFromBelowToOn = false;
			}
		}
		changeDropPositionFromBelowToOn = allowChangeDropPositionFromBelowToOn;
		return true;
	}

	/// <summary>
	/// Moves a data, variable, script, screen or resource leaf into a folder node. Only node
	/// targets are handled; a drop on a leaf does nothing.
	/// </summary>
	private void DropItemOnPackageExplorerTreeView(TreeView? treeView, TreeViewItem? treeViewItem, string data)
	{
		if (treeView == null || treeViewItem == null || !data.IsNotNullOrEmpty())
		{
			return;
		}
		DragData dragData = new DragData(data);
		if (!(((treeViewItem as FrameworkElement)?.DataContext as TreeViewNodeItem) is TreeViewNodeItem targetNode))
		{
			return;
		}
		if (dragData.Type == DragDataTypes.Data)
		{
			if (GetDataItem(dragData.Value1) is TreeViewBaseItem dataItem)
			{
				ViewModel.MoveData(dataItem, targetNode);
			}
		}
		else if (dragData.Type == DragDataTypes.Variable)
		{
			if (GetVariableItem(dragData.Value1) is TreeViewBaseItem variableItem)
			{
				ViewModel.MoveVariable(variableItem, targetNode);
			}
		}
		else if (dragData.Type == DragDataTypes.TimerScript || dragData.Type == DragDataTypes.ActivationScript || dragData.Type == DragDataTypes.FunctionScript || dragData.Type == DragDataTypes.GlobalEventScript || dragData.Type == DragDataTypes.RefreshedScript || dragData.Type == DragDataTypes.ControlScript)
		{
			// Control scripts are found by the pair Value1 and Value2 within a screen; the other
			// script types are found by Value1 alone.
			TreeViewBaseItem? scriptItem = ((dragData.Type == DragDataTypes.ControlScript) ? GetControlScriptLeafInScreen(dragData.Value1, dragData.Value2) : GetScriptItem(dragData.Value1));
			if (scriptItem != null)
			{
				ViewModel.MoveScript(scriptItem, targetNode);
			}
		}
		else if (dragData.Type == DragDataTypes.Screen)
		{
			if (GetScreenItem(dragData.Value1) is TreeViewBaseItem screenItem)
			{
				ViewModel.MoveScreen(screenItem, targetNode);
			}
		}
		else
		{
			if (dragData.Type != DragDataTypes.Resource)
			{
				return;
			}
			// The resource can be matched by ID, path or source value. A resource still used by a
			// screen element is not moved; a message is shown instead.
			ResourceInfo resourceInfo = ViewModel.Package.Resources.GetByIdOrPathOrSourceValue(dragData.Value1);
			if (resourceInfo == null)
			{
				return;
			}
			if (ViewModel.Package.IsResourceElementUsed(resourceInfo))
			{
				MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_ResourceCannotBeMoved_SinceIt_sStillBoundedToAtLeastOneScree"));
				return;
			}
			// The tree leaf is looked up by the drag value first, then by the resource's path,
			// since the drag value may be any of the three keys.
			TreeViewLeafItem? treeViewLeafItem = GetResourceItem(dragData.Value1) ?? GetResourceItem(resourceInfo.Path);
			if (treeViewLeafItem != null)
			{
				ViewModel.MoveResource(treeViewLeafItem, targetNode);
			}
		}
	}

	/// <summary>
	/// Same dispatch as the item drop, but for folder nodes, and only onto node targets.
	/// </summary>
	private void DropFolderOnPackageExplorerTreeView(TreeView? treeView, TreeViewItem? treeViewItem, string data)
	{
		if (treeView == null || treeViewItem == null || !data.IsNotNullOrEmpty())
		{
			return;
		}
		DragData dragData = new DragData(data);
		if (!(((treeViewItem as FrameworkElement)?.DataContext as TreeViewNodeItem) is TreeViewNodeItem targetNode))
		{
			return;
		}
		if (dragData.Type == DragDataTypes.DataFolder)
		{
			if (GetDataFolderNode(dragData.Value1) is TreeViewNodeItem dataFolder)
			{
				ViewModel.MoveDataFolder(dataFolder, targetNode);
			}
		}
		else if (dragData.Type == DragDataTypes.VariableFolder)
		{
			if (GetVariableFolderNode(dragData.Value1) is TreeViewNodeItem variableFolder)
			{
				ViewModel.MoveVariableFolder(variableFolder, targetNode);
			}
		}
		else if (dragData.Type == DragDataTypes.TimerScript || dragData.Type == DragDataTypes.ActivationScript || dragData.Type == DragDataTypes.FunctionScript || dragData.Type == DragDataTypes.GlobalEventScript || dragData.Type == DragDataTypes.RefreshedScript || dragData.Type == DragDataTypes.ControlScript)
		{
			TreeViewNodeItem? scriptFolder = ((dragData.Type == DragDataTypes.ControlScript) ? GetControlScriptFolderInScreen(dragData.Value1, dragData.Value2) : GetScriptFolderNode(dragData.Value1));
			if (scriptFolder != null)
			{
				ViewModel.MoveScriptFolder(scriptFolder, targetNode);
			}
		}
		else
		{
			if (dragData.Type != DragDataTypes.ResourceFolder)
			{
				return;
			}
			bool isAnyResourceUsed = false;
			// Scans every resource under the dragged folder's path and stops at the first one in
			// use; one used resource blocks the whole folder move.
			foreach (ResourceInfo item in ViewModel.Package.Resources.GetResourcesBelowPath(dragData.Value1 ?? string.Empty))
			{
				if (ViewModel.Package.IsResourceElementUsed(item))
				{
					isAnyResourceUsed = true;
					break;
				}
			}
			if (isAnyResourceUsed)
			{
				MessageBoxHelper.Show(this, ResourcesHelper.GetValue("MainWindow_ResourceCannotBeMoved_SinceAtLeastOneResourceIsStillBoundedT"));
			}
			else if (GetResourceFolderNode(dragData.Value1) is TreeViewNodeItem resourceFolder)
			{
				ViewModel.MoveResourceFolder(resourceFolder, targetNode);
			}
		}
	}

	/// <summary>
	/// Value1 is the source screen index and Value2 the control ID. The target's screen node is
	/// needed because every insertion index below is computed from it.
	/// </summary>
	private void DropControlOnPackageExplorerTreeView(TreeView? treeView, TreeViewItem? treeViewItem, string data, DropPosition dropPosition)
	{
		if (treeView == null || treeViewItem == null || !data.IsNotNullOrEmpty())
		{
			return;
		}
		DragData dragData = new DragData(data);
		string? controlId = dragData.Value2;
		TreeViewNodeItem? treeViewNodeItem = (treeViewItem as FrameworkElement)?.DataContext as TreeViewNodeItem;
		TreeViewLeafItem? treeViewLeafItem = (treeViewItem as FrameworkElement)?.DataContext as TreeViewLeafItem;
		ScreenInfo? screenInfo = null;
		TreeViewNodeItem? screenNode = null;
		int screenIndex = Convert.ToInt32(dragData.Value1);
		if (treeViewNodeItem != null)
		{
			// A screen node is its own screen; any other node or leaf walks up to its parent
			// screen node.
			if (treeViewNodeItem.Type == TreeViewNodeItemTypes.Screen)
			{
				screenNode = treeViewNodeItem;
				screenInfo = treeViewNodeItem.Object as ScreenInfo;
			}
			else
			{
				screenNode = treeViewNodeItem?.GetParentScreenNode();
				screenInfo = screenNode?.Object as ScreenInfo;
			}
		}
		else if (treeViewLeafItem != null)
		{
			screenNode = treeViewLeafItem?.GetParentScreenNode();
			screenInfo = screenNode?.Object as ScreenInfo;
		}
		if (screenNode == null || screenInfo == null)
		{
			return;
		}
		ControlInfo? draggedControl = screenInfo.Controls.GetByID(controlId);
		// A control found on the target screen whose index in the package differs from the drag's
		// screen index came from another screen, so nothing is moved.
		if (draggedControl != null && ViewModel.Package.Screens.IndexOf(screenInfo) != screenIndex)
		{
			return;
		}
		// The control's group before the move is saved here because the branches below overwrite
		// GroupNumber. The saved value is what component propagation receives.
		int groupNumber = draggedControl?.GroupNumber ?? 0;
		IDisposable undoScope;
		// Dropping on a screen node ungroups the control and appends it at screen level.
		if (treeViewNodeItem?.Object is ScreenInfo)
		{
			// An ungrouped control that is already the screen's only child, or its first child, is
			// already in place, so no undo entry is made.
			if (draggedControl.GroupNumber == 0)
			{
				if (treeViewNodeItem.Children.Count == 1)
				{
					return;
				}
				if (treeViewNodeItem.First() is TreeViewBaseItem treeViewBaseItem && treeViewBaseItem.IsControl(out ControlInfo control) && control == draggedControl)
				{
					return;
				}
			}
			// All removal and re-adding steps share one composite undo scope labelled for the
			// screen. The finally disposes it even if a step throws.
			undoScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"));
			try
			{
				Designer.RemoveControl(draggedControl);
				// The control is taken off the surface before its former group is checked, so a
				// group that held only this control is counted as empty and removed.
				Designer.RemoveGroupIfEmpty(draggedControl.GroupNumber, -1);
				draggedControl.GroupNumber = 0;
				Designer.AddControl(draggedControl);
				HandleComponentPropagationAfterDrop(screenInfo, screenIndex, draggedControl, groupNumber);
				return;
			}
			finally
			{
				undoScope?.Dispose();
			}
		}
		if (treeViewNodeItem?.Object is ControlGroupInfo controlGroupInfo)
		{
			if (dropPosition == DropPosition.Above)
			{
				// A control already inside the group's parent and placed right after the group by
				// index is already where an Above drop would put it.
				if (draggedControl.GroupNumber == controlGroupInfo.ParentID)
				{
					int movedControlIndex = Designer.Model.CalculateGroupIndexForControl(draggedControl);
					int targetGroupIndex = Designer.Model.CalculateGroupIndexForGroup(controlGroupInfo.ID);
					if (movedControlIndex > -1 && targetGroupIndex > -1 && movedControlIndex == targetGroupIndex + 1)
					{
						return;
					}
				}
				undoScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"));
				try
				{
					// Removal comes before the index lookups so the computed positions do not
					// count the dragged control itself.
					Designer.RemoveControl(draggedControl);
					// firstIndex: true gives the index in front of the group; the Below branch passes
					// false to land after it.
					int controlIndexInGroupForSurface = screenNode.CalculateControlIndexInGroupForSurface(controlGroupInfo.ID, firstIndex: true);
					int parentID = controlGroupInfo.ParentID;
					// The control takes the group's own slot among its parent's children, so it
					// appears directly above the group.
					int groupIndexInGroup = screenNode.CalculateGroupIndexForGroup(controlGroupInfo.ID);
					Designer.RemoveGroupIfEmpty(draggedControl.GroupNumber, -1);
					draggedControl.GroupNumber = parentID;
					AdjustVisibilityAndLockState(draggedControl, parentID);
					Designer.AddControlAtIndex(draggedControl, controlIndexInGroupForSurface, parentID, groupIndexInGroup);
					HandleComponentPropagationAfterDrop(screenInfo, screenIndex, draggedControl, groupNumber);
					return;
				}
				finally
				{
					undoScope?.Dispose();
				}
			}
			// On moves the control into the group as its first child, at group index 0.
			if (dropPosition == DropPosition.On)
			{
				// A control that is already the group's only or first child would not move, so the
				// drop is ignored.
				if (controlGroupInfo.ID == draggedControl.GroupNumber)
				{
					if (treeViewNodeItem.Children.Count == 1)
					{
						return;
					}
					TreeViewBaseItem firstChild = treeViewNodeItem.First();
					if (firstChild != null && firstChild.IsControl(out ControlInfo firstControl) && firstControl == draggedControl)
					{
						return;
					}
				}
				undoScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"));
				try
				{
					Designer.RemoveControl(draggedControl);
					int controlIndexInGroupForSurface2 = screenNode.CalculateControlIndexInGroupForSurface(controlGroupInfo.ID, firstIndex: true);
					// The target group's ID is passed here where the other branches pass -1.
					Designer.RemoveGroupIfEmpty(draggedControl.GroupNumber, controlGroupInfo.ID);
					draggedControl.GroupNumber = controlGroupInfo.ID;
					AdjustVisibilityAndLockState(draggedControl, controlGroupInfo);
					Designer.AddControlAtIndex(draggedControl, controlIndexInGroupForSurface2, controlGroupInfo.ID, 0);
					HandleComponentPropagationAfterDrop(screenInfo, screenIndex, draggedControl, groupNumber);
					return;
				}
				finally
				{
					undoScope?.Dispose();
				}
			}
			// Below and BelowNode place the control after the group: the surface index comes from
			// the group's end, and the slot is the group's position plus one.
			if (dropPosition == DropPosition.Below || dropPosition == DropPosition.BelowNode)
			{
				undoScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"));
				try
				{
					Designer.RemoveControl(draggedControl);
					int controlIndexInGroupForSurface3 = screenNode.CalculateControlIndexInGroupForSurface(controlGroupInfo.ID, firstIndex: false);
					int parentID2 = controlGroupInfo.ParentID;
					int groupIndexInGroup2 = screenNode.CalculateGroupIndexForGroup(controlGroupInfo.ID) + 1;
					Designer.RemoveGroupIfEmpty(draggedControl.GroupNumber, -1);
					draggedControl.GroupNumber = parentID2;
					AdjustVisibilityAndLockState(draggedControl, parentID2);
					Designer.AddControlAtIndex(draggedControl, controlIndexInGroupForSurface3, parentID2, groupIndexInGroup2);
					HandleComponentPropagationAfterDrop(screenInfo, screenIndex, draggedControl, groupNumber);
					return;
				}
				finally
				{
					undoScope?.Dispose();
				}
			}
		}
		else
		{
			if (!(treeViewLeafItem?.Object is ControlInfo controlInfo))
			{
				return;
			}
			// A control inside a component instance's group cannot be grouped with another by
			// dropping on it, so the drop falls back to Above.
			if (dropPosition == DropPosition.On && ComponentHelper.GetComponentInstanceForGroup(screenInfo, controlInfo.GroupNumber) != null)
			{
				dropPosition = DropPosition.Above;
			}
			if (dropPosition == DropPosition.Above)
			{
				// Same adjacency test as for groups: a control already one slot after the target
				// in the same group is left alone.
				if (draggedControl.GroupNumber == controlInfo.GroupNumber)
				{
					int movedIndexInGroup = Designer.Model.CalculateGroupIndexForControl(draggedControl);
					int targetIndexInGroup = Designer.Model.CalculateGroupIndexForControl(controlInfo);
					if (movedIndexInGroup > -1 && targetIndexInGroup > -1 && movedIndexInGroup == targetIndexInGroup + 1)
					{
						return;
					}
				}
				undoScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"));
				try
				{
					Designer.RemoveControl(draggedControl);
					// Above adds one to the surface index and keeps the target's group index;
					// Below keeps the surface index and adds one to the group index. The surface
					// order and the tree order therefore run in opposite directions.
					int controlIndexInSurface = screenNode.CalculateControlIndexForSurface(controlInfo) + 1;
					int groupNumber2 = controlInfo.GroupNumber;
					// Unlike the group branches, dropping beside a control does not remove the
					// dragged control's former group even if it becomes empty.
					int groupIndexInSurface = screenNode.CalculateGroupIndexForControl(controlInfo);
					draggedControl.GroupNumber = groupNumber2;
					AdjustVisibilityAndLockState(draggedControl, groupNumber2);
					Designer.AddControlAtIndex(draggedControl, controlIndexInSurface, groupNumber2, groupIndexInSurface);
					HandleComponentPropagationAfterDrop(screenInfo, screenIndex, draggedControl, groupNumber);
					return;
				}
				finally
				{
					undoScope?.Dispose();
				}
			}
			if (dropPosition == DropPosition.On)
			{
				undoScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"));
				try
				{
					// On a plain control, ControlGroupingHelper combines the two controls using
					// the designer and screen node; no remove or re-add happens in this method.
					ControlGroupingHelper.GroupControlWithControl(Designer, screenNode, draggedControl, controlInfo);
					HandleComponentPropagationAfterDrop(screenInfo, screenIndex, draggedControl, groupNumber);
					return;
				}
				finally
				{
					undoScope?.Dispose();
				}
			}
			if (dropPosition == DropPosition.Below || dropPosition == DropPosition.BelowNode)
			{
				undoScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"));
				try
				{
					Designer.RemoveControl(draggedControl);
					int controlIndexInSurface2 = screenNode.CalculateControlIndexForSurface(controlInfo);
					int groupNumber3 = controlInfo.GroupNumber;
					int groupIndexInSurface2 = screenNode.CalculateGroupIndexForControl(controlInfo) + 1;
					draggedControl.GroupNumber = groupNumber3;
					AdjustVisibilityAndLockState(draggedControl, groupNumber3);
					Designer.AddControlAtIndex(draggedControl, controlIndexInSurface2, groupNumber3, groupIndexInSurface2);
					HandleComponentPropagationAfterDrop(screenInfo, screenIndex, draggedControl, groupNumber);
					return;
				}
				finally
				{
					undoScope?.Dispose();
				}
			}
		}
	}

	/// <summary>
	/// Handles z-order override marking and propagation after a BringToFront/SendToBack/BringForward/SendBackwards operation.
	/// </summary>
	private void HandleZOrderComponentPropagation(ControlInfo[] selectedControls, ControlGroupInfo[] selectedGroups)
	{
		// Only the first selected grouped control, or else the first selected group, that belongs
		// to a component instance is handled. Ungrouped controls are skipped.
		if (Designer.Model is not ScreenInfo screenInfo) return;

		// Mark affected controls/groups with HasZOrderOverride = true
		foreach (ControlInfo ctrl in selectedControls)
		{
			if (ctrl.GroupNumber > 0)
			{
				ComponentInstanceInfo? instance = ComponentHelper.GetComponentInstanceForGroup(screenInfo, ctrl.GroupNumber);
				if (instance != null)
				{
					// A slave instance keeps its own order by being flagged as overridden. A
					// master instance instead pushes its order to the definition's other
					// instances.
					if (!ComponentHelper.IsMasterInstance(instance))
					{
						instance.HasZOrderOverride = true;
					}
					else
					{
						ComponentDefinitionInfo? def = ComponentHelper.GetDefinition(instance);
						if (def != null)
						{
							List<(string ComponentId, int ScreenIndex, List<(string ControlId, int ZIndexOverride)> Changes)> changes = ComponentHelper.PropagateZOrderChange(def);
							// An undo action is recorded, and the live surface is updated, only
							// when propagation reported at least one changed control.
							if (changes.Count > 0)
							{
								App.UndoManager.Add(new ComponentZOrderPropagationAction(def.ComponentId, changes));
								SyncSurfaceZOrderForSlaves(def);
							}
						}
					}
					return; // Only need to process one
				}
			}
		}

		foreach (ControlGroupInfo grp in selectedGroups)
		{
			// A group may be the instance's root group or a direct child of it, so both its own ID
			// and its parent ID are tried.
			ComponentInstanceInfo? instance = ComponentHelper.GetComponentInstanceForGroup(screenInfo, grp.ID)
				?? ComponentHelper.GetComponentInstanceForGroup(screenInfo, grp.ParentID);
			if (instance != null)
			{
				if (!ComponentHelper.IsMasterInstance(instance))
				{
					instance.HasZOrderOverride = true;
				}
				else
				{
					ComponentDefinitionInfo? def = ComponentHelper.GetDefinition(instance);
					if (def != null)
					{
						List<(string ComponentId, int ScreenIndex, List<(string ControlId, int ZIndexOverride)> Changes)> changes = ComponentHelper.PropagateZOrderChange(def);
						if (changes.Count > 0)
						{
							App.UndoManager.Add(new ComponentZOrderPropagationAction(def.ComponentId, changes));
							SyncSurfaceZOrderForSlaves(def);
						}
					}
				}
				return;
			}
		}
	}

	/// <summary>
	/// Syncs the panel z-index of slave controls displayed on the current surface with their position in the screen's control list.
	/// </summary>
	private void SyncSurfaceZOrderForSlaves(ComponentDefinitionInfo definition)
	{
		// Works only while the designer shows a screen and a package is loaded; otherwise nothing
		// is synced.
		if (!(Designer?.Model is ScreenInfo currentScreen)) return;
		if (Core.ObdenixProject.Package == null) return;

		int currentIdx = ViewModel.CurrentScreenIndex;
		foreach (ComponentInstanceInfo instance in ComponentHelper.GetInstances(definition.ComponentId))
		{
			// The master instance and instances on other screens are skipped; only slaves on the
			// screen currently shown have surface wrappers.
			if (instance.InstanceId == definition.MasterInstanceId) continue;
			if (instance.ScreenIndex != currentIdx) continue;

			// ControlIdMap values are the slave's control IDs. IDs with no surface wrapper are
			// skipped.
			foreach (string slaveControlId in instance.ControlIdMap.Values)
			{
				Controls.DesignerControl? ctrlWrapper = Designer.GetControlByID(slaveControlId);
				if (ctrlWrapper == null) continue;

				int zIndex = -1;
				// The z-index is the control's position in the screen's control list. Example: a
				// slave at position 4 gets Panel z-index 4. An ID not found in the list leaves the
				// wrapper's z-index unchanged.
				for (int i = 0; i < currentScreen.Controls.Count; i++)
				{
					if (currentScreen.Controls[i].ID == slaveControlId) { zIndex = i; break; }
				}
				if (zIndex >= 0)
					System.Windows.Controls.Panel.SetZIndex(ctrlWrapper, zIndex);
			}
		}
	}
}
