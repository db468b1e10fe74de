using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Obdenix.Localization;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.UndoManager;
using Obdenix.Designer.UI.UndoManager.Actions;

namespace Obdenix.Designer
{
	public partial class MainWindow
	{
		/// <summary>
		/// Handles component propagation after controls have been moved between groups via tree view drag-and-drop.
		/// </summary>
		private void HandleComponentPropagationAfterDrop(ScreenInfo screen, int screenIndex, ControlInfo control, int oldGroupNumber)
		{
			// Instances are looked up before and after the move; only master instances count as
			// "in a component" for the cases below, and a slave instance is handled separately.
			ComponentInstanceInfo oldInstance = ComponentHelper.GetComponentInstanceForGroup(screen, oldGroupNumber);
			ComponentInstanceInfo newInstance = ComponentHelper.GetComponentInstanceForGroup(screen, control.GroupNumber);
			bool wasInComponent = oldInstance != null && ComponentHelper.IsMasterInstance(oldInstance);
			bool isNowInComponent = newInstance != null && ComponentHelper.IsMasterInstance(newInstance);

			// === CASE 1: Group reorder within a master instance ===
			// Same old and new group, control is in master instance
			if (oldGroupNumber == control.GroupNumber && oldGroupNumber > 0 && wasInComponent)
			{
				// Group reorder within master — propagate z-order to all slaves
				ComponentDefinitionInfo definition = ComponentHelper.GetDefinition(oldInstance);
				if (definition != null)
				{
					List<(string DefinitionId, int ScreenIndex, List<(string ControlId, int GroupNumber)> OldOrder)> savedOrders =
						ComponentHelper.PropagateZOrderChange(definition);
					if (savedOrders.Count > 0)
					{
						App.UndoManager.Add(
							new ComponentZOrderPropagationAction(definition.ComponentId, savedOrders));
						ReloadDesignerIfAffectedByZOrder(savedOrders, screenIndex);
						UpdatePackageExplorerZOrder(savedOrders);
					}
				}
			}

			// Case 1b: Group reorder within slave (same old and new group, viewing slave)
			// Record z-order override so threshold-line detection works correctly
			if (oldGroupNumber == control.GroupNumber && oldGroupNumber > 0 && oldInstance != null && !wasInComponent)
			{
				// A reorder inside a slave marks the instance as overriding its z-order, so later
				// master propagation treats the slave's order as its own.
				oldInstance.HasZOrderOverride = true;
			}

			// Remove control from component ControlIdMap if it leaves the component
			if (oldInstance != null && !wasInComponent)
			{
				// Was in a slave instance — normal unregistration from ControlIdMap
				if (newInstance == null || newInstance.InstanceId != oldInstance.InstanceId)
				{
					// No longer in the same component instance — remove from ControlIdMap
					string oldMasterCtrlId = null;
					foreach (KeyValuePair<string, string> kv in oldInstance.ControlIdMap)
					{
						if (kv.Value == control.ID)
						{
							oldMasterCtrlId = kv.Key;
							break;
						}
					}
					if (oldMasterCtrlId != null)
					{
						oldInstance.ControlIdMap.Remove(oldMasterCtrlId);
						control.SourceControlId = null;
						// The check keeps RemovedMasterControlIds free of duplicates when the same
						// control leaves more than once.
						if (!oldInstance.RemovedMasterControlIds.Contains(oldMasterCtrlId))
							oldInstance.RemovedMasterControlIds.Add(oldMasterCtrlId);
					}
				}
			}

			// === CASE 2: Control moved OUT of component (master instance) ===
			if (wasInComponent)
			{
				// Moving between groups of the same instance is not leaving the component; only a
				// different or absent instance counts.
				bool controlLeftComponent = newInstance == null || newInstance.InstanceId != oldInstance.InstanceId;

				if (controlLeftComponent)
				{
					ComponentDefinitionInfo definition = ComponentHelper.GetDefinition(oldInstance);
					if (definition != null)
					{
						string oldMasterCtrlId = ComponentHelper.UnregisterControlFromComponent(definition, oldInstance, control);
						// A null result means the control was not registered, so there is nothing
						// to propagate and no undo step is added.
						if (oldMasterCtrlId != null)
						{
							// The saved per-slave changes feed both the undo action and the
							// decision whether the visible screen must reload.
							List<(string InstanceId, int ScreenIndex, ControlInfo NewControl, string OldControlId, bool WasRenamed)> savedChanges =
								ComponentHelper.PropagateStructuralChange(definition);
							App.UndoManager.Add(
								new ComponentStructuralPropagationAction(
									definition.ComponentId, definition.Name, false,
									oldMasterCtrlId, oldInstance.InstanceId, control.ID, savedChanges));
							ReloadDesignerIfAffected(savedChanges, screenIndex);
							RebuildPackageExplorerPreservingScreen();
						}
					}
				}
			}

			// === CASE 3: Control moved INTO a component (master instance) ===
			if (isNowInComponent)
			{
				// Check if this is genuinely a new insertion (not just a group move within the same component)
				// A genuine insertion: the control was NOT in this component's ControlIdMap before
				// A group move: the control was already in this component's ControlIdMap
				bool isGenuineInsertion = oldInstance == null
					|| oldInstance.InstanceId != newInstance.InstanceId;

				if (isGenuineInsertion)
				{
					ComponentDefinitionInfo definition = ComponentHelper.GetDefinition(newInstance);
					if (definition != null)
					{
						// Check if control is already registered in this component's ControlIdMap
						bool alreadyRegistered = newInstance.ControlIdMap.ContainsValue(control.ID);

						if (!alreadyRegistered)
						{
							string masterControlId = ComponentHelper.RegisterControlInComponent(
								definition, newInstance, control);
							if (masterControlId != null)
							{
								List<(string InstanceId, int ScreenIndex, ControlInfo NewControl, string OldControlId, bool WasRenamed)> savedChanges =
									ComponentHelper.PropagateStructuralChange(definition);
								App.UndoManager.Add(
									new ComponentStructuralPropagationAction(
										definition.ComponentId, definition.Name, true,
										masterControlId, newInstance.InstanceId, control.ID, savedChanges));

								// Propagate z-order from master to ALL slaves (including newly added controls)
								List<(string DefinitionId, int ScreenIndex, List<(string ControlId, int GroupNumber)> OldOrder)> savedOrders =
									ComponentHelper.PropagateZOrderChange(definition);
								if (savedOrders.Count > 0)
								{
									App.UndoManager.Add(
										new ComponentZOrderPropagationAction(definition.ComponentId, savedOrders));
								}

								ReloadDesignerIfAffected(savedChanges, screenIndex);
							}
						}
						else
						{
							// Control already registered (e.g., group reorder) — just refresh which screen is displayed
							ScreenInfo currentScreen = Designer.Model as ScreenInfo;
							if (currentScreen != null)
							{
								Designer.LoadFromModel(currentScreen);
							}
						}

						// The tree is rebuilt for any move into a component, registered or not, so
						// the explorer shows current membership.
						RebuildPackageExplorerPreservingScreen();
					}
				}
			}
		}

		/// <summary>
		/// Reloads the designer if any of the affected slaves is on the currently displayed screen.
		/// </summary>
		private void ReloadDesignerIfAffected(
			List<(string InstanceId, int ScreenIndex, ControlInfo NewControl, string OldControlId, bool WasRenamed)> slaveChanges,
			int currentScreenIndex)
		{
			foreach ((string InstanceId, int ScreenIndex, ControlInfo NewControl, string OldControlId, bool WasRenamed) change in slaveChanges)
			{
				if (change.ScreenIndex == currentScreenIndex)
				{
					ScreenInfo currentScreen = Designer.Model as ScreenInfo;
					if (currentScreen == null)
					{
						// Without a screen model there is nothing to reload, so the scan stops.
						break;
					}

					Designer.LoadFromModel(currentScreen);
					// One reload covers the whole screen, so further matching entries are ignored.
					return;
				}
			}
		}

		/// <summary>
		/// Reloads the designer if any of the affected z-order slaves is on the currently displayed screen.
		/// </summary>
		private void ReloadDesignerIfAffectedByZOrder(
			List<(string DefinitionId, int ScreenIndex, List<(string ControlId, int GroupNumber)> OldOrder)> savedOrders,
			int currentScreenIndex)
		{
			foreach ((string DefinitionId, int ScreenIndex, List<(string ControlId, int GroupNumber)> OldOrder) saved in savedOrders)
			{
				if (saved.ScreenIndex == currentScreenIndex)
				{
					ScreenInfo currentScreen = Designer.Model as ScreenInfo;
					if (currentScreen == null)
					{
						break;
					}

					Designer.LoadFromModel(currentScreen);
					return;
				}
			}
		}

		/// <summary>
		/// Updates the PackageExplorer tree to reflect z-order changes.
		/// Reorders children in TreeViewNodeItems to match the canvas z-order.
		/// </summary>
		internal void UpdatePackageExplorerZOrder(
			List<(string DefinitionId, int ScreenIndex, List<(string ControlId, int GroupNumber)> OldOrder)> savedOrders)
		{
			PackageInfo package = ObdenixProject.Package;
			if (package == null) return;

			// The first tuple field is looked up as an instance id below, not as a definition id.
			foreach ((string definitionId, int screenIndex, List<(string ControlId, int GroupNumber)> _) in savedOrders)
			{
				TreeViewNodeItem screenNode = GetNodeForScreenIndex(screenIndex);
				if (screenNode == null) continue;

				// Find the component instance group
				ComponentInstanceInfo instance = package.ComponentInstances.GetByInstanceId(definitionId);
				if (instance == null || instance.ScreenGroupId < 1) continue;

				TreeViewNodeItem groupNode = screenNode.GetGroupNode(instance.ScreenGroupId);
				if (groupNode == null) continue;

				// Get the screen model to know the current z-order
				ScreenInfo screenModel = package.Screens.TryGetOrDefault(screenIndex);
				if (screenModel == null) continue;

				// Collect control IDs in z-order
				List<string> orderedControlIds = new List<string>();
				// Screen.Controls is walked in its own order, which is taken as the canvas z-order
				// for the component's controls.
				foreach (ControlInfo ctrl in screenModel.Controls)
				{
					if (instance.ControlIdMap.ContainsValue(ctrl.ID))
					{
						orderedControlIds.Add(ctrl.ID);
					}
				}

				// Reorder the TreeView children to match z-order
				// Collect group child items in the desired order
				List<object> reordered = new List<object>();
				foreach (string controlId in orderedControlIds)
				{
					// Find matching child in the group node
					TreeViewBaseItem foundItem = groupNode.Children.OfType<TreeViewBaseItem>()
						.FirstOrDefault(c => c.Object is ControlInfo info && info.ID == controlId);
					if (foundItem != null)
					{
						reordered.Add(foundItem);
					}
				}

				// Add any remaining children not matched (non-component controls in the group)
				foreach (object child in groupNode.Children.ToList())
				{
					if (!reordered.Contains(child))
					{
						reordered.Add(child);
					}
				}

				// Rebuild children order
				groupNode.Children.Clear();
				foreach (object child in reordered)
				{
					groupNode.Children.Add(child);
				}
			}
		}

		/// <summary>
		/// Rebuilds PackageExplorer tree while preserving the current screen selection.
		/// </summary>
		private void RebuildPackageExplorerPreservingScreen()
		{
			// The screen is remembered by index because rebuilding the explorer replaces every
			// node object.
			int currentScreenIndex = -1;
			ScreenInfo currentScreen = Designer.Model as ScreenInfo;
			if (currentScreen != null)
			{
				currentScreenIndex = ObdenixProject.Package?.Screens?.IndexOf(currentScreen) ?? -1;
			}

			ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);

			if (currentScreenIndex >= 0)
			{
				TreeViewNodeItem screenRoot = GetScreenRoot();
				if (screenRoot != null)
				{
					screenRoot.Unhighlight();
					List<TreeViewNodeItem> screenNodes = screenRoot.Children.OfType<TreeViewNodeItem>()
						.Where(n => n.Type == TreeViewNodeItemTypes.Screen).ToList();
					// The index is checked against the rebuilt list because a screen may no longer
					// exist at that position.
					if (currentScreenIndex < screenNodes.Count)
					{
						screenNodes[currentScreenIndex].IsHighlighted = true;
						screenNodes[currentScreenIndex].IsExpanded = true;
					}
				}
			}
		}

		private void DropMultipleControlsOnPackageExplorerTreeView(
			TreeView treeView,
			TreeViewItem treeViewItem,
			string data,
			DropPosition dropPosition)
		{
			if (treeView == null || treeViewItem == null || data.IsNullOrEmpty())
			{
				return;
			}

			// Parse "CONTROLS|<screenIndex>|<guid1>;<guid2>;...;<guidN>"
			DragData dragData = new DragData(data);
			int screenIndex = Convert.ToInt32(dragData.Value1);
			string[] controlGuids = (dragData.Value2 ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);

			if (controlGuids.Length == 0)
			{
				return;
			}

			// Check for "drop ON a control" case first
			if (dropPosition == DropPosition.On)
			{
				TreeViewLeafItem leaf = treeViewItem.DataContext as TreeViewLeafItem;
				if (leaf != null && leaf.Object is ControlInfo targetControl)
				{
					ScreenInfo screen = ViewModel.Package.Screens.ElementAtOrDefault(screenIndex);
					if (screen != null)
					{
						TreeViewNodeItem currentScreenNode = Designer.GetCurrentScreenNode();
						// A multi-drop onto a control inside a component instance group falls
						// through to the ordinary per-control drop instead of forming a new group.
						if (currentScreenNode != null && ComponentHelper.GetComponentInstanceForGroup(screen, targetControl.GroupNumber) == null)
						{
							DropMultipleControlsAsNewGroupOnControl(screen, screenIndex, currentScreenNode, targetControl, controlGuids);
							return;
						}
					}
				}
			}

			// Determine insertion loop direction. Below / BelowNode use forward order so that
			// each insertion preserves the z-order of the batch. All other positions use reverse order.
			string[] orderedControlGuids = dropPosition == DropPosition.Below
				|| dropPosition == DropPosition.BelowNode
				? controlGuids
				: controlGuids.Reverse().ToArray();

			ObservableCollection<UndoAction> undoActions = App.UndoManager.UndoActions;
			// Counting before the loop tells how many undo steps the per-control drops add, e.g. 5
			// before and 8 after means 3 to merge.
			int initialUndoActionCount = undoActions.Count;

			foreach (string controlGuid in orderedControlGuids)
			{
				// Each control is re-encoded as a single-control payload and handed to the
				// single-control drop, which owns the per-control rules.
				string singleData = $"{DragDataTypes.Control}|{screenIndex}|{controlGuid}";
				DropControlOnPackageExplorerTreeView(treeView, treeViewItem, singleData, dropPosition);
			}

			// Merge per-loop actions into one GeneralCompositeAction
			int newUndoActionCount = undoActions.Count - initialUndoActionCount;
			// A single step needs no wrapping; only two or more per-control steps are merged so
			// one undo reverses the whole multi-control drop.
			if (newUndoActionCount > 1)
			{
				GeneralCompositeAction action = new GeneralCompositeAction(
					screenIndex,
					ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"),
					true);
				// The newest actions sit at the front of UndoActions, so indices 0..n-1 are this
				// drop's steps; adding from n-1 down to 0 puts them into the composite oldest
				// first.
				for (int i = newUndoActionCount - 1; i >= 0; i--)
				{
					action.Add(undoActions[i]);
				}
				// Removing index 0 n times drops exactly the steps just merged, leaving older
				// history untouched, before the single composite takes their place at the front.
				for (int i = 0; i < newUndoActionCount; i++)
				{
					undoActions.RemoveAt(0);
				}
				undoActions.Insert(0, action);
				// The merged composite is a fresh user action, so any pending redo history no
				// longer applies.
				App.UndoManager.RedoActions.Clear();
			}
		}

		private void DropMultipleControlsAsNewGroupOnControl(
			ScreenInfo screen,
			int screenIndex,
			TreeViewNodeItem screenNode,
			ControlInfo targetControl,
			string[] controlGuids)
		{
			List<ControlInfo> siblings = new List<ControlInfo>();
			foreach (string guid in controlGuids)
			{
				// The target is excluded from the siblings because it is added separately, last,
				// into the new group.
				if (guid == targetControl.ID)
				{
					continue;
				}
				ControlInfo c = screen.Controls.GetByID(guid);
				if (c != null)
				{
					siblings.Add(c);
				}
			}

			// Dropping only the target onto itself changes nothing, so no group or undo step is
			// created.
			if (siblings.Count == 0)
			{
				return;
			}

			int oldGroupNumber = targetControl.GroupNumber;

			using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
				screenIndex,
				ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"),
				true))
			{
				// Capture positions BEFORE any removal
				int controlIndex = screenNode.CalculateControlIndexForSurface(targetControl);
				int oldParentGroupID = 0;
				int oldParentGroupIndex = screenNode.CalculateGroupIndexForControl(targetControl);
				if (targetControl.GroupNumber > 0)
				{
					oldParentGroupID = (screenNode.GetGroupNode(targetControl.GroupNumber).Object as ControlGroupInfo).ID;
				}

				// Create the new group
				ControlGroupInfo newGroup = Designer.AddGroup(
					oldParentGroupID,
					oldParentGroupIndex,
					screen.Groups.CreateUniqueName());

				// Capture source groups of the siblings (may be multiple distinct groups)
				List<int> sourceGroupNumbers = siblings.Select(c => c.GroupNumber).Distinct().ToList();

				// Remove target + siblings from canvas + model
				Designer.RemoveControl(targetControl);
				foreach (ControlInfo sibling in siblings)
				{
					Designer.RemoveControl(sibling);
				}

				// Cleanup now-empty source groups (skip the new group itself)
				foreach (int sourceGroupID in sourceGroupNumbers.Where(g => g != newGroup.ID))
				{
					Designer.RemoveGroupIfEmpty(sourceGroupID, -1);
				}

				// Reassign GroupNumber on each control BEFORE any AddControlAtIndex calls.
				targetControl.GroupNumber = newGroup.ID;
				foreach (ControlInfo sibling in siblings)
				{
					sibling.GroupNumber = newGroup.ID;
				}

				// Adjust visibility/lock based on the old PARENT group (so siblings state is preserved)
				AdjustVisibilityAndLockState(targetControl, oldParentGroupID);
				foreach (ControlInfo sibling in siblings)
				{
					AdjustVisibilityAndLockState(sibling, oldParentGroupID);
				}

				// Insert siblings back into the new group in reverse order at controlIndex.
				for (int i = siblings.Count - 1; i >= 0; i--)
				{
					Designer.AddControlAtIndex(siblings[i], controlIndex, newGroup.ID, 0);
				}

				// Insert target last
				Designer.AddControlAtIndex(targetControl, controlIndex, newGroup.ID, 0);

				// Component propagation
				HandleComponentPropagationAfterDrop(screen, screenIndex, targetControl, oldGroupNumber);
			}
		}

		private void DropControlGroupOnPackageExplorerTreeView(
			TreeView treeView,
			TreeViewItem treeViewItem,
			string data,
			DropPosition dropPosition)
		{
			if (treeView == null || treeViewItem == null || data.IsNullOrEmpty())
			{
				return;
			}

			DragData dragData = new DragData(data);
			int id = Convert.ToInt32(dragData.Value2);

			TreeViewNodeItem targetNode = treeViewItem?.DataContext as TreeViewNodeItem;
			TreeViewLeafItem targetLeaf = treeViewItem?.DataContext as TreeViewLeafItem;

			ScreenInfo screen = null;
			TreeViewNodeItem screenNode = null;
			int oldScreenIndex = Convert.ToInt32(dragData.Value1);

			if (targetNode != null)
			{
				if (targetNode.Type == TreeViewNodeItemTypes.Screen)
				{
					screenNode = targetNode;
					screen = targetNode.Object as ScreenInfo;
				}
				else
				{
					screenNode = targetNode?.GetParentScreenNode();
					screen = screenNode?.Object as ScreenInfo;
				}
			}
			else if (targetLeaf != null)
			{
				screenNode = targetLeaf?.GetParentScreenNode();
				screen = screenNode?.Object as ScreenInfo;
			}

			if (screenNode == null || screen == null)
			{
				return;
			}

			// If the control group is moved to another screen, it is first removed, so this can be ignored
			ControlGroupInfo controlGroup = screen.Groups.Get(id);
			// A group that already exists on a different target screen was removed during a
			// cross-screen move, so this drop is ignored.
			if (controlGroup != null && ViewModel.Package.Screens.IndexOf(screen) != oldScreenIndex)
			{
				return;
			}

			TreeViewNodeItem groupNode = screenNode.GetGroupNode(id);

			// Snapshot old control.GroupNumber values for every control in this group's subtree.
			Dictionary<string, int> oldControlGroupNumbers = new Dictionary<string, int>();
			CollectControlGroupNumbers(groupNode, oldControlGroupNumbers);

			if (targetNode?.Object is ScreenInfo)
			{
				if (controlGroup.ParentID == 0)
				{
					// no reordering required
					if (targetNode.Children.Count == 1)
					{
						return;
					}

					TreeViewBaseItem firstItem = targetNode.First();
					ControlGroupInfo firstControlGroup;
					if (firstItem != null && firstItem.IsGroup(out firstControlGroup) && firstControlGroup.ID == controlGroup.ID)
					{
						// group is already the first group, so there is a no need to reorder it
						return;
					}
				}

				using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
					oldScreenIndex,
					ResourcesHelper.GetValue("UndoManager_RearrangedControlGroupInHierarchy_0", "#[ONSCREEN]#"),
					true))
				{
					CopyGroupNodeAtIndex(screenNode, groupNode, 0, 0);
					// The copy leaves the original group behind, so it is removed once its
					// contents have moved.
					Designer.RemoveGroupIfEmpty(controlGroup.ID, -1);
					PropagateComponentChangesAfterGroupMove(screen, oldScreenIndex, oldControlGroupNumbers);
				}
			}
			else if (targetNode?.Object is ControlGroupInfo otherControlGroup)
			{
				if (dropPosition == DropPosition.Above)
				{
					using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
						oldScreenIndex,
						ResourcesHelper.GetValue("UndoManager_RearrangedControlGroupInHierarchy_0", "#[ONSCREEN]#"),
						true))
					{
						int groupIndex = screenNode.CalculateGroupIndexForGroup(otherControlGroup.ID);
						CopyGroupNodeAtIndex(screenNode, groupNode, otherControlGroup.ParentID, groupIndex);
						Designer.RemoveGroupIfEmpty(controlGroup.ID, -1);
						PropagateComponentChangesAfterGroupMove(screen, oldScreenIndex, oldControlGroupNumbers);
					}
				}
				else if (dropPosition == DropPosition.On)
				{
					// Must not join a component instance group
					if (ComponentHelper.GetComponentInstanceForGroup(screen, otherControlGroup.ID) != null)
					{
						return;
					}

					if (otherControlGroup.ID == controlGroup.ParentID)
					{
						// no reordering required
						if (targetNode.Children.Count == 1)
						{
							return;
						}

						TreeViewBaseItem firstItem = targetNode.First();
						ControlGroupInfo firstControlGroup;
						if (firstItem != null && firstItem.IsGroup(out firstControlGroup) && firstControlGroup.ID == controlGroup.ID)
						{
							// group is already the first group, so there is a no need to reorder it
							return;
						}
					}

					using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
						oldScreenIndex,
						ResourcesHelper.GetValue("UndoManager_RearrangedControlGroupInHierarchy_0", "#[ONSCREEN]#"),
						true))
					{
						CopyGroupNodeAtIndex(screenNode, groupNode, otherControlGroup.ID, 0);
						Designer.RemoveGroupIfEmpty(controlGroup.ID, -1);
						PropagateComponentChangesAfterGroupMove(screen, oldScreenIndex, oldControlGroupNumbers);
					}
				}
				else if (dropPosition == DropPosition.Below || dropPosition == DropPosition.BelowNode)
				{
					using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
						oldScreenIndex,
						ResourcesHelper.GetValue("UndoManager_RearrangedControlGroupInHierarchy_0", "#[ONSCREEN]#"),
						true))
					{
						// Plus one places the group right after the target group instead of before
						// it.
						int groupIndex = screenNode.CalculateGroupIndexForGroup(otherControlGroup.ID) + 1;
						CopyGroupNodeAtIndex(screenNode, groupNode, otherControlGroup.ParentID, groupIndex);
						Designer.RemoveGroupIfEmpty(controlGroup.ID, -1);
						PropagateComponentChangesAfterGroupMove(screen, oldScreenIndex, oldControlGroupNumbers);
					}
				}
			}
			else if (targetLeaf?.Object is ControlInfo otherControl)
			{
				if (dropPosition == DropPosition.Above)
				{
					using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
						oldScreenIndex,
						ResourcesHelper.GetValue("UndoManager_RearrangedControlGroupInHierarchy_0", "#[ONSCREEN]#"),
						true))
					{
						int groupIndex = screenNode.CalculateGroupIndexForControl(otherControl);
						CopyGroupNodeAtIndex(screenNode, groupNode, otherControl.GroupNumber, groupIndex);
						Designer.RemoveGroupIfEmpty(controlGroup.ID, -1);
						PropagateComponentChangesAfterGroupMove(screen, oldScreenIndex, oldControlGroupNumbers);
					}
				}
				else if (dropPosition == DropPosition.On)
				{
					using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
						oldScreenIndex,
						ResourcesHelper.GetValue("UndoManager_RearrangedControlGroupInHierarchy_0", "#[ONSCREEN]#"),
						true))
					{
						int controlIndex = screenNode.CalculateControlIndexForSurface(otherControl);
						int groupIndex = screenNode.CalculateGroupIndexForControl(otherControl);

						// Dropping a group on a control wraps that control in a new group, and the
						// dragged group is then appended at the end of it via int.MaxValue.
						ControlGroupInfo newGroup = Designer.AddGroup(otherControl.GroupNumber, groupIndex);
						Designer.RemoveControl(otherControl);
						otherControl.GroupNumber = newGroup.ID;
						Designer.AddControlAtIndex(otherControl, controlIndex, newGroup.ID, -1);

						CopyGroupNodeAtIndex(screenNode, groupNode, newGroup.ID, int.MaxValue);
						Designer.RemoveGroupIfEmpty(controlGroup.ID, -1);
						PropagateComponentChangesAfterGroupMove(screen, oldScreenIndex, oldControlGroupNumbers);
					}
				}
				else if (dropPosition == DropPosition.Below || dropPosition == DropPosition.BelowNode)
				{
					using (App.UndoManager.BeginScopeWithGeneralCompositeAction(
						oldScreenIndex,
						ResourcesHelper.GetValue("UndoManager_RearrangedControlGroupInHierarchy_0", "#[ONSCREEN]#"),
						true))
					{
						int groupIndex = screenNode.CalculateGroupIndexForControl(otherControl) + 1;
						CopyGroupNodeAtIndex(screenNode, groupNode, otherControl.GroupNumber, groupIndex);
						Designer.RemoveGroupIfEmpty(controlGroup.ID, -1);
						PropagateComponentChangesAfterGroupMove(screen, oldScreenIndex, oldControlGroupNumbers);
					}
				}
			}
		}

		/// <summary>
		/// Recursively collects every control in a group node subtree as (controlId -> oldGroupNumber) pairs.
		/// Used to snapshot pre-move GroupNumber values before a group-move operation mutates them.
		/// </summary>
		private void CollectControlGroupNumbers(TreeViewNodeItem groupNode, Dictionary<string, int> result)
		{
			foreach (TreeViewBaseItem child in groupNode.Items().ToArray())
			{
				if (child.IsControl(out ControlInfo control))
				{
					// A control id maps to a single group number; a repeated id keeps the last
					// value seen.
					result[control.ID] = control.GroupNumber;
				}
				else if (child.IsGroup(out TreeViewNodeItem childGroup))
				{
					CollectControlGroupNumbers(childGroup, result);
				}
			}
		}

		/// <summary>
		/// Runs component propagation for every control that was inside the moved group,
		/// using the group number the control had before the move.
		/// </summary>
		private void PropagateComponentChangesAfterGroupMove(
			ScreenInfo screen,
			int screenIndex,
			Dictionary<string, int> oldControlGroupNumbers)
		{
			foreach (KeyValuePair<string, int> kvp in oldControlGroupNumbers)
			{
				// Controls no longer on this screen after the move are skipped, since there is
				// nothing left on it to propagate.
				ControlInfo control = screen.Controls.GetByID(kvp.Key);
				if (control != null)
				{
					HandleComponentPropagationAfterDrop(screen, screenIndex, control, kvp.Value);
				}
			}
		}

		private void AdjustVisibilityAndLockState(ControlInfo control, int groupID) =>
			ControlGroupingHelper.AdjustVisibilityAndLockState(Designer, control, groupID);

		private void AdjustVisibilityAndLockState(ControlInfo control, ControlGroupInfo group) =>
			ControlGroupingHelper.AdjustVisibilityAndLockState(control, group);

		private ControlGroupInfo CopyGroupNodeAtIndex(TreeViewNodeItem screenNode, TreeViewNodeItem node, int parentGroupID, int parentGroupIndex) =>
			ControlGroupingHelper.CopyGroupNodeAtIndex(Designer, screenNode, node, parentGroupID, parentGroupIndex);

		private ControlGroupInfo CopyGroupNodeAtIndex(
			TreeViewNodeItem screenNode,
			TreeViewNodeItem node,
			int parentGroupID,
			int parentGroupIndex,
			out int controlCount) =>
			ControlGroupingHelper.CopyGroupNodeAtIndex(Designer, screenNode, node, parentGroupID, parentGroupIndex, out controlCount);

		private void CopyGroupNodeChildrenAtIndex(TreeViewNodeItem screenNode, TreeViewNodeItem node, int parentGroupID, int parentGroupIndex) =>
			ControlGroupingHelper.CopyGroupNodeChildrenAtIndex(Designer, screenNode, node, parentGroupID, parentGroupIndex);

		private void ChangeGroupID(TreeViewNodeItem screenNode, TreeViewNodeItem node, ControlGroupInfo group, int newGroupID)
		{
			// ToArray snapshots the controls first, so reassigning their group numbers does not
			// disturb the enumeration.
			Designer.GetControlsForGroupIDs(new[] { group.ID }).ToArray()
				.ForEach(c => (c.Model as ControlInfo).GroupNumber = newGroupID);

			group.Groups.ForEach(g => g.ParentID = newGroupID);
			group.ID = newGroupID;
		}
	}
}
