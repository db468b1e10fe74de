/*
 * Handles two things in the main window: creating and selecting hubflows in the flow editor, and
 * an Alt-driven slider for reordering the selected control or group among its siblings. Flow
 * handlers refresh the editor's name lists from the package and keep the tree selection in step
 * with the shown flow. The slider is built only when exactly one control or exactly one group is
 * selected. A drag opens an undo scope, copies the siblings into in-memory slots, moves slots and
 * rewrites only z-indices while stepping, and performs the single real reorder when the drag ends.
 * The _zOrder* fields are shared by the begin, step and end callbacks and live only from drag
 * begin to drag end.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Obdenix.Designer;

public partial class MainWindow : ObdenixWindow
{
	/// <summary>
	/// Builds a script named uniquely from "FlowFailureFunc" among the existing names, with
	/// flowName, stepIndex and message parameters, and lets the user edit it before it is added.
	/// </summary>
	private void OnCreateFailureFunctionClicked(object sender, RoutedEventArgs e)
	{
		this.TryRun(delegate
		{
			string[] existingNames = Core.ObdenixProject.Package.FunctionScripts.Select((FunctionScriptInfo f) => f.Name).ToArray();
			FunctionScriptInfo functionScriptInfo = new FunctionScriptInfo
			{
				Name = Obdenix.Common.Helpers.NameHelper.CreateUniqueName("FlowFailureFunc", existingNames, 0),
				IsUserVisible = true,
				Parameters = new FunctionScriptParameterInfoCollection
				{
					new FunctionScriptParameterInfo
					{
						ParameterName = "flowName"
					},
					new FunctionScriptParameterInfo
					{
						ParameterName = "stepIndex",
						ParameterType = FunctionScriptParameterType.Number
					},
					new FunctionScriptParameterInfo
					{
						ParameterName = "message"
					}
				},
				ReturnType = FunctionScriptParameterType.None
			};
			EditFunctionScriptSettingsDialog editFunctionScriptSettingsDialog = new EditFunctionScriptSettingsDialog(functionScriptInfo)
			{
				Owner = this
			};
			// ShowDialog returns a nullable bool, so any result other than false, including null,
			// counts as accepted.
			if (editFunctionScriptSettingsDialog.ShowDialog() != false)
			{
				// The dialog's Script replaces the local instance, so the name passed to the
				// editor below is the one returned by the dialog.
				functionScriptInfo = editFunctionScriptSettingsDialog.Script;
				TreeViewNodeItem node = GetGlobalFunctionsScriptRoot();
				// The returned task is not awaited, so the editor refresh below runs right after
				// the add is started.
				ViewModel.AddFunctionScriptAsync(functionScriptInfo, node);
				PackageInfo package = Core.ObdenixProject.Package;
				// Reloads every name list from the package and passes the new script's name as the
				// extra final argument.
				FlowEditor.SetData(FlowHelper.GetAllOrSpecialListNames(package), FlowHelper.GetAllListNames(package), FlowHelper.GetTimeElementNames(package), FlowHelper.GetReloadableListNames(package), FlowHelper.GetFailureFunctionNames(package), FlowHelper.GetTriggerFunctionNames(package), FlowHelper.GetExecuteFunctionNames(package), functionScriptInfo.Name);
			}
		});
	}

	/// <summary>
	/// Adds the new hubflow under the hubflow root node through the view model's command.
	/// </summary>
	private void OnAddHubflowButtonClick(object sender, RoutedEventArgs e)
	{
		this.TryRun(delegate
		{
            TreeViewNodeItem item = GetHubflowRoot();
            ViewModel.AddHubflowCommand.Execute(item);
		});
	}

    /// <summary>
    /// Pending edits are committed before the flow is switched, so they go to the flow the editor
    /// was showing, not to the new one.
    /// </summary>
    private void SetFlowOnEditor(FlowInfo flow)
    {
        FlowEditor.CommitPendingChanges();
        _selectedFlow = flow;
        FlowEditor.SetFlow(flow, ViewModel.Package.Flows);
    }

    /// <summary>
    /// Matches tree leaves by type Hubflow and by == against the flow. The selection is posted to
    /// the dispatcher, so it runs after the current work; with no match the tree selection is left
    /// unchanged.
    /// </summary>
    public void SetDesignerFlow(FlowInfo flow)
    {
        SetFlowOnEditor(flow);

        var hubflowRoot = GetHubflowRoot();
        var matchingItem = hubflowRoot.Children.OfType<TreeViewLeafItem>().FirstOrDefault(item => item.Type == TreeViewLeafItemTypes.Hubflow && item.Object == flow);
        if (matchingItem is not null)
            Dispatcher.BeginInvoke(() =>
            {
                matchingItem.IsSelected = true;
            });
    }

    /// <summary>
    /// Acts only for Data packages with a flow selected. It reloads the name lists and sets the
    /// same flow again, without first committing pending changes as SetFlowOnEditor does.
    /// </summary>
    internal void UpdateHubflowEditorIfRequired()
    {
        var package = ViewModel.Package;
        if (package.Type != PackageInfoTypes.Data)
            return;

        if (_selectedFlow is not null)
        {
            FlowEditor.SetData(FlowHelper.GetAllOrSpecialListNames(package), FlowHelper.GetAllListNames(package), FlowHelper.GetTimeElementNames(package), FlowHelper.GetReloadableListNames(package), FlowHelper.GetFailureFunctionNames(package), FlowHelper.GetTriggerFunctionNames(package), FlowHelper.GetExecuteFunctionNames(package));
            FlowEditor.SetFlow(_selectedFlow, ViewModel.Package.Flows);
        }
    }

    /// <summary>
    /// Returns the names of the script files using the given flow and the scripts referencing it
    /// </summary>
    private (List<string> GlobalScriptsUsingFlow, List<ScriptInfo> OtherScriptsUsingFlow) GetReferenceDataForFlow(FlowInfo flow)
    {
        // Both stay null when flow is null; with a flow, otherScripts is always a list, possibly
        // empty.
        List<string> globalScripts = null;
        List<ScriptInfo> otherScripts = null;

        if (flow is not null)
        {
            globalScripts = Core.ObdenixProject.Package.GetFlowUsedInScriptFileNames(flow.Name, out var referencesDetails);

            otherScripts = new List<ScriptInfo>();

            if (referencesDetails is not null && referencesDetails.Count > 0)
            {
                foreach (var reference in referencesDetails)
                {
                    // Only references whose third item is non-null are collected, and duplicates
                    // are kept.
                    if (reference.Item3 is not null)
                    {
                        otherScripts.Add(reference.Item3);
                    }
                }
            }
        }

        return (globalScripts, otherScripts);
    }

    /// <summary>
    /// Only Hidden and Visible are handled; Collapsed matches neither branch and changes nothing.
    /// </summary>
    private void OnBackStageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (BackStage.Visibility == Visibility.Hidden)
            {
                TemplatesContainer.Visibility = Visibility.Hidden;

                if (VideosIntroduction.IsVideosSectionAvailable)
                {
                    VideosIntroduction.IsVideosSectionVisible = true;
                }
            }
            else if (BackStage.Visibility == Visibility.Visible)
            {
                // Nine names, so Random.Next(Length) yields an index from 0 to 8.
                string[] templateNames = new string[]
                {
                    "Andon",
                    "Assembly",
                    "Downtime",
                    "Floorplan",
                    "Logistics",
                    "OEE",
                    "ProductionLine",
                    "Quality",
                    "SQCDP"
                };

                Random random = new Random();
                int randomIndex = random.Next(templateNames.Length);
                string selectedTemplate = templateNames[randomIndex];
                // For example, "Quality" gives
                // "/Resources/Images/BackStage/Templates/Quality.png", resolved as a relative URI.
                string imagePath = "/Resources/Images/BackStage/Templates/" + selectedTemplate + ".png";
                ChooseTemplateImage.Source = new BitmapImage(new Uri(imagePath, UriKind.Relative));

                // Runs every time the backstage becomes visible.
                InitCreateWithAISection();
            }
        });
    }

    #region Z-Order Slider

    /// <summary>
    /// A drag is in progress exactly while the undo scope exists: it is set in the Begin*Drag
    /// methods and cleared in EndZOrderDrag.
    /// </summary>
    private bool IsZOrderDragging => _zOrderDragScope is not null;

    /// <summary>
    /// Returns early if a slider already exists, there is no designer, the designer is not the main
    /// one, or no screen node is current.
    /// </summary>
    internal void ShowZOrderSliderForSelection()
    {
        this.TryRun(() =>
        {
            if (_zOrderSliderAdorner is not null || Designer is null || !Designer.IsMainDesigner)
                return;

            var screenNode = Designer.GetCurrentScreenNode();
            if (screenNode is null)
                return;

            var selectedGroups = Designer.GetSelectedGroupsAndSingleControls(true, out var selectedControls);

            DesignerControl[] controlsToMove;
            int siblingCount;
            int currentIndex;
            Action beginDrag;
            Func<int, bool> previewStep;
            Action endDrag;

            // A single control is moved on its own. GroupNumber 0 means its parent is the screen
            // node itself, and its visual is taken from Designer.SelectedItem.
            if (selectedGroups.Length == 0 && selectedControls.Length == 1)
            {
                var control = selectedControls[0];
                var designerControl = Designer.SelectedItem as DesignerControl;
                if (designerControl is null)
                    return;

                var parentGroupNode = control.GroupNumber == 0
                    ? screenNode
                    : screenNode.GetGroupNode(control.GroupNumber);
                siblingCount = parentGroupNode?.Items().Count() ?? 0;
                currentIndex = screenNode.CalculateGroupIndexForControl(control);
                controlsToMove = new[] { designerControl };
                beginDrag = () => BeginZOrderControlDrag(control);
                previewStep = ZOrderPreviewStep;
                endDrag = EndZOrderDrag;
            }
            else if (selectedGroups.Length == 1 && selectedControls.Length == 0)
            {
                var group = selectedGroups[0];
                var parentGroupNode = group.ParentID == 0
                    ? screenNode
                    : screenNode.GetGroupNode(group.ParentID);
                siblingCount = parentGroupNode?.Items().Count() ?? 0;
                currentIndex = screenNode.CalculateGroupIndexForGroup(group.ID);
                controlsToMove = Designer.GetControlsForGroup(group).ToArray();
                beginDrag = () => BeginZOrderGroupDrag(group);
                previewStep = ZOrderPreviewStep;
                endDrag = EndZOrderDrag;
            }
            else
            {
                // Mixed or multiple selections get no slider.
                return;
            }

            // With one sibling or fewer there is nowhere to move; a negative index or no visuals
            // also stops here.
            if (siblingCount <= 1 || currentIndex < 0 || controlsToMove.Length == 0)
                return;

            var surface = Designer.GetSurface();
            var adornerLayer = AdornerLayer.GetAdornerLayer(surface);
            if (adornerLayer is null)
                return;

            // The adorner gets the three callbacks: beginDrag creates the drag state, previewStep
            // moves it, and endDrag commits and clears it.
            _zOrderSliderAdorner = new ZOrderSliderAdorner(Designer, surface, controlsToMove, siblingCount, currentIndex, beginDrag, previewStep, endDrag);
            adornerLayer.Add(_zOrderSliderAdorner);
        });
    }

    /// <summary>
    /// While dragging this does nothing, so the adorner in use stays until EndZOrderDrag rebuilds
    /// it.
    /// </summary>
    internal void HideZOrderSlider()
    {
        this.TryRun(() =>
        {
            if (_zOrderSliderAdorner is null || IsZOrderDragging)
                return;

            RemoveZOrderSliderAdorner();
        });
    }

    /// <summary>
    /// The field is disposed and cleared even when no surface is found, so
    /// ShowZOrderSliderForSelection can create a new adorner afterwards.
    /// </summary>
    private void RemoveZOrderSliderAdorner()
    {
        if (_zOrderSliderAdorner is null)
            return;

        var surface = Designer?.GetSurface();
        if (surface is not null)
        {
            AdornerLayer.GetAdornerLayer(surface)?.Remove(_zOrderSliderAdorner);
        }

        _zOrderSliderAdorner.Dispose();
        _zOrderSliderAdorner = null;
    }

    /// <summary>
    /// Losing window focus hides the slider, unless a drag is running.
    /// </summary>
    private void OnDeactivated(object sender, EventArgs e)
    {
        HideZOrderSlider();
    }

    private void ReShowZOrderSliderIfAltHeld()
    {
        if (IsAltHeld)
        {
            ShowZOrderSliderForSelection();
        }
    }

    /// <summary>
    /// Either Alt key counts.
    /// </summary>
    private static bool IsAltHeld => Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

    internal void RefreshZOrderSliderForSelection()
    {
        this.TryRun(() =>
        {
            // During a drag the adorner in use must not be replaced.
            if (IsZOrderDragging)
                return;

            // Nothing visible and Alt not held: nothing to refresh.
            if (_zOrderSliderAdorner is null && !IsAltHeld)
                return;

            // Tear down the current adorner, then rebuild it for the new selection.
            // The rebuild only happens when Alt is still held.
            RemoveZOrderSliderAdorner();
            ReShowZOrderSliderIfAltHeld();
        });
    }

    /// <summary>
    /// Records the control as the drag subject and caches the screen node for the later commit. It
    /// then opens a composite undo scope so that the whole drag becomes one undo step.
    /// </summary>
    private void BeginZOrderControlDrag(ControlInfo control)
    {
        _zOrderDragIsGroup = false;
        _zOrderDragControl = control;
        _zOrderDragGroup = null;
        _zOrderDragScreenNode = Designer.GetCurrentScreenNode();

        _zOrderDragScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"), true);

        BuildPreviewSlots(control.GroupNumber, _zOrderDragScreenNode.CalculateGroupIndexForControl(control));
    }

    /// <summary>
    /// Same as the control variant, but the group's ParentID names the parent and the group's own
    /// index is the starting slot.
    /// </summary>
    private void BeginZOrderGroupDrag(ControlGroupInfo group)
    {
        _zOrderDragIsGroup = true;
        _zOrderDragControl = null;
        _zOrderDragGroup = group;
        _zOrderDragScreenNode = Designer.GetCurrentScreenNode();

        _zOrderDragScope = App.UndoManager.BeginScopeWithGeneralCompositeAction(ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#"), true);

        BuildPreviewSlots(group.ParentID, _zOrderDragScreenNode.CalculateGroupIndexForGroup(group.ID));
    }

    /// <summary>
    /// Snapshot every sibling of the object being reordered (ungrouped controls and whole groups,
    /// in their current order) into a list of slots. While dragging, slots are only re-ordered in
    /// memory and their z-indices updated. The actual re-order happens once when the drag ends.
    /// </summary>
    private void BuildPreviewSlots(int parentGroupID, int currentIndex)
    {
        // Both collections are rebuilt for each drag and released in EndZOrderDrag.
        _zOrderPreviewSlots = new List<List<DesignerControl>>();
        _zOrderPreviewOriginalZIndex = new Dictionary<DesignerControl, int>();
        // Origin and preview start equal; EndZOrderDrag commits only if they differ when the drag
        // ends.
        _zOrderOriginSlot = currentIndex;
        _zOrderPreviewSlot = currentIndex;

        var parentGroupNode = parentGroupID == 0
            ? _zOrderDragScreenNode
            : _zOrderDragScreenNode.GetGroupNode(parentGroupID);
        int count = parentGroupNode?.Items().Count() ?? 0;

        for (int index = 0; index < count; index++)
        {
            // A failed lookup adds no slot for that index.
            if (!_zOrderDragScreenNode.TryGetControlOrGroup(parentGroupID, index, out var control, out var group))
                continue;

            List<DesignerControl> slot;
            if (control is not null)
            {
                slot = new List<DesignerControl> { Designer.GetControlByID(control.ID) };
            }
            else
            {
                slot = Designer.GetControlsForGroup(group).ToList();
            }
            // Null visuals are dropped; a slot that ends up empty is still added and keeps its
            // position.
            slot = slot.Where(v => v is not null).ToList();

            foreach (var visual in slot)
            {
                // Stores the pre-drag z-index per visual so ResetPreviewZIndices can restore it.
                _zOrderPreviewOriginalZIndex[visual] = Panel.GetZIndex(visual);
            }

            _zOrderPreviewSlots.Add(slot);
        }
    }

    /// <summary>
    /// Move the slot at the current preview position by the given direction and reapply the
    /// preview z-indices.
    /// </summary>
    private bool ZOrderPreviewStep(int direction)
    {
        // For example, with slots [A,B,C], preview 0 and direction +1: target 1, A is removed
        // giving [B,C], inserted at 1 giving [B,A,C], and preview becomes 1. Out-of-range targets
        // return false and change nothing.
        int targetSlot = _zOrderPreviewSlot + direction;
        if (_zOrderPreviewSlots is null || targetSlot < 0 || targetSlot >= _zOrderPreviewSlots.Count)
            return false;

        var slot = _zOrderPreviewSlots[_zOrderPreviewSlot];
        _zOrderPreviewSlots.RemoveAt(_zOrderPreviewSlot);
        _zOrderPreviewSlots.Insert(targetSlot, slot);
        _zOrderPreviewSlot = targetSlot;

        ApplyPreviewZIndices();
        return true;
    }

    /// <summary>
    /// Slot 0 gets the highest z-index and each later slot one less. With three slots and base Z,
    /// they get Z+3, Z+2 and Z+1, so slot 0 is drawn on top.
    /// </summary>
    private void ApplyPreviewZIndices()
    {
        int zIndex = ZOrderPreviewBaseZIndex + _zOrderPreviewSlots.Count;
        foreach (var slot in _zOrderPreviewSlots)
        {
            foreach (var visual in slot)
            {
                Panel.SetZIndex(visual, zIndex);
            }
            zIndex--;
        }
    }

    /// <summary>
    /// Does nothing when no snapshot exists, for example after the state has been cleared.
    /// </summary>
    private void ResetPreviewZIndices()
    {
        if (_zOrderPreviewOriginalZIndex is null)
            return;

        foreach (var entry in _zOrderPreviewOriginalZIndex)
        {
            Panel.SetZIndex(entry.Key, entry.Value);
        }
    }

    /// <summary>
    /// Move the dragged object to the final preview slot.
    /// </summary>
    private void CommitZOrderReorder(bool isGroup, int targetSlot)
    {
        if (isGroup)
        {
            MoveGroupToSlot(_zOrderDragScreenNode, _zOrderDragGroup, targetSlot);
        }
        else
        {
            MoveControlToSlot(_zOrderDragScreenNode, _zOrderDragControl, targetSlot);
        }
    }

    /// <summary>
    /// Captures the state into locals, restores z-indices, commits if the position changed,
    /// disposes the undo scope, clears all drag fields, and finally rebuilds the slider on the
    /// dispatcher.
    /// </summary>
    private async void EndZOrderDrag()
    {
        bool isGroup = _zOrderDragIsGroup;
        var control = _zOrderDragControl;
        int targetSlot = _zOrderPreviewSlot;
        bool movedPosition = targetSlot != _zOrderOriginSlot;

        // Restore the original z-indices; the actual re-order below recalculates them.
        ResetPreviewZIndices();

        if (movedPosition)
        {
            // The reorder runs before the scope is disposed, so it falls inside the drag's
            // composite undo action.
            this.TryRun(() => CommitZOrderReorder(isGroup, targetSlot));
        }

        var group = _zOrderDragGroup;

        // From here IsZOrderDragging is false, so hide and refresh calls act again.
        _zOrderDragScope?.Dispose();
        _zOrderDragScope = null;
        _zOrderDragScreenNode = null;
        _zOrderDragControl = null;
        _zOrderDragGroup = null;
        _zOrderPreviewSlots = null;
        _zOrderPreviewOriginalZIndex = null;

        // Rebuild the slider against the new position. If Alt has been released in the meantime,
        // nothing is rebuilt and the slider stays hidden.
        await this.TryRunWithDispatcherAsync(() =>
        {
            // Removal comes first because ShowZOrderSliderForSelection returns early while an
            // adorner exists.
            RemoveZOrderSliderAdorner();
            ReShowZOrderSliderIfAltHeld();
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Perform the final re-order of the control within its parent. A drag is a single undo step.
    /// </summary>
    private void MoveControlToSlot(TreeViewNodeItem screenNode, ControlInfo control, int targetSlot)
    {
        // The original index is recomputed from the tree, not taken from the preview slots.
        int parentGroupNumber = control.GroupNumber;
        int originalIndex = screenNode.CalculateGroupIndexForControl(control);

        if (targetSlot < 0 || targetSlot == originalIndex)
            return;

        // For example, a control at slot 3 moving to slot 1 is removed, the object now at slot 1
        // is looked up, and the control is inserted one past that object's surface index.
        if (targetSlot < originalIndex)
        {
            // Remove the control first and reinsert it right above the object now at the target slot.
            Designer.RemoveControl(control);
            if (screenNode.TryGetControlOrGroup(parentGroupNumber, targetSlot, out var neighbourControl, out var neighbourGroup))
            {
                // For a neighbouring group, the index comes from
                // CalculateControlIndexInGroupForSurface instead of a single control's index.
                int insertIndex = neighbourControl is not null
                    ? screenNode.CalculateControlIndexForSurface(neighbourControl) + 1
                    : screenNode.CalculateControlIndexInGroupForSurface(neighbourGroup.ID, true);
                Designer.AddControlAtIndex(control, insertIndex, parentGroupNumber, targetSlot);
            }
        }
        else
        {
            // Look up the object at the target slot before removing the control, then reinsert it there.
            if (screenNode.TryGetControlOrGroup(parentGroupNumber, targetSlot, out var destinationControl, out var destinationGroup))
            {
                Designer.RemoveControl(control);
                // Moving to a higher slot inserts at the destination control's own surface index,
                // or one past the group's index.
                int insertIndex = destinationControl is not null
                    ? screenNode.CalculateControlIndexForSurface(destinationControl)
                    : screenNode.CalculateControlIndexInGroupForSurface(destinationGroup.ID, true) + 1;
                Designer.AddControlAtIndex(control, insertIndex, parentGroupNumber, targetSlot);
            }
        }
    }

    /// <summary>
    /// The helper's result replaces the drag group; when it returns null, the previous group is
    /// kept.
    /// </summary>
    private void MoveGroupToSlot(TreeViewNodeItem screenNode, ControlGroupInfo group, int targetSlot)
    {
        _zOrderDragGroup = ControlGroupingHelper.MoveGroupToSlot(Designer, screenNode, group, targetSlot) ?? _zOrderDragGroup;
    }

    #endregion
}
