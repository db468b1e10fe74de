/*
 * Arranges selected controls and control groups and keeps control group numbers tidy. Each Arrange
 * variant collects the controls or groups to move and works out a reference rectangle: the primary
 * selection, the selection's bounding box, the screen or a parent group. It then runs a
 * caller-supplied action on each one. Most variants wrap that action in HandleMoveAndResizeActions
 * and keep whatever undo entries it returns. Those entries go to App.UndoManager, as one composite
 * when there are several or as a single entry otherwise. The group variants first split the
 * selection into whole groups and loose controls with GetSelectedGroupsAndSingleControls, and the
 * group-number helpers keep ControlInfo.GroupNumber compact, with 0 meaning ungrouped.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Obdenix.Designer.Controls
{
    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        /// <summary>
        /// Applies action to each control using the primary selection's rectangle as the reference.
        /// With ignorePrimarySelection the primary control is skipped, so aligning to it leaves it
        /// in place. A null or empty list does nothing.
        /// </summary>
        private void Arrange(IList<DesignerControl> selectedItems, bool ignorePrimarySelection, Action<Rect, DesignerControl> action)
        {
            if ((selectedItems?.Count ?? 0) > 0)
            {
                List<UndoAction> uActions = new List<UndoAction>();

                DesignerControl primaryControl = SelectedItem as DesignerControl;
                // Position comes from Margin, since controls sit on the surface by their left/top
                // margin, and size from the rendered size. The rectangle is taken once, before
                // anything moves, so every control aligns to the same values even when the primary
                // control is in the list.
                Rect primaryRect = new Rect(primaryControl.Margin.Left, primaryControl.Margin.Top, primaryControl.ActualWidth, primaryControl.ActualHeight);


                IEnumerable<DesignerControl> selectedControls = (ignorePrimarySelection)
                    ? selectedItems.Where(item => !item.Equals(SelectedItem))
                    : selectedItems;
                selectedControls.ForEach(c =>
                {
                    // HandleMoveAndResizeActions runs the lambda and returns an undo entry for the
                    // change; a null result is skipped.
                    UndoAction uAction = HandleMoveAndResizeActions(c, () =>
                    {
                        action?.Invoke(primaryRect, c);
                    });
                    if (uAction != null) uActions.Add(uAction);
                });

                // Several entries become one composite tagged with the current screen index, so a
                // single undo reverts the whole arrange. One entry is added as is, and zero
                // entries add nothing.
                if (uActions.Count > 1)
                {
                    int screenID = MainWindow.Current.ViewModel.CurrentScreenIndex;
                    CompositeUndoAction compositeAction = new CompositeUndoAction(screenID, $"Arranged {uActions.Count} control{(uActions.Count > 1 ? "s" : String.Empty)}");
                    uActions.ForEach(a =>
                    {
                        compositeAction.Add(a);
                    });
                    App.UndoManager.Add(compositeAction);
                }
                else if (uActions.Count == 1)
                {
                    App.UndoManager.Add(uActions[0]);
                }
            }
        }

        /// <summary>
        /// Each item carries its own reference rectangle (Item1) and the controls that move
        /// together (Item4: a group's controls or a one-element array). The controls of one item
        /// share one undo entry. Item2 and Item3 are not read here.
        /// </summary>
        private void Arrange(IList<Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>> selectedItems, Action<Rect, DesignerControl[]> action)
        {
            if ((selectedItems?.Count ?? 0) > 0)
            {
                List<UndoAction> uActions = new List<UndoAction>();

                selectedItems.ForEach(i =>
                {
                    UndoAction uAction = HandleMoveAndResizeActions(i.Item4, () =>
                    {
                        action?.Invoke(i.Item1, i.Item4);
                    });
                    if (uAction != null) uActions.Add(uAction);
                });

                if (uActions.Count > 1)
                {
                    int screenID = MainWindow.Current.ViewModel.CurrentScreenIndex;
                    CompositeUndoAction compositeAction = new CompositeUndoAction(screenID, $"Arranged {uActions.Count} control{(uActions.Count > 1 ? "s" : String.Empty)}");
                    uActions.ForEach(a =>
                    {
                        compositeAction.Add(a);
                    });
                    App.UndoManager.Add(compositeAction);
                }
                else if (uActions.Count == 1)
                {
                    App.UndoManager.Add(uActions[0]);
                }
            }
        }

        /// <summary>
        /// Unlike the other variants, the action receives the undo list and adds its own entries.
        /// It also gets the primary rectangle and the bounding rectangle of all non-fixed selected
        /// controls.
        /// </summary>
        private void Arrange(Action<IList<UndoAction>, Rect, Rect, DesignerControl> action)
        {
            DesignerControl primaryControl = SelectedItem as DesignerControl;
            Rect primaryRect = new Rect(primaryControl.Margin.Left, primaryControl.Margin.Top, primaryControl.ActualWidth, primaryControl.ActualHeight);

            List<UndoAction> uActions = new List<UndoAction>();

            // The bounds start inverted so the first control sets them. For example, controls at
            // (10,20) sized 30x40 and at (50,5) sized 10x10 give left 10, top 5, right 60 and
            // bottom 60, hence Rect(10,5,50,55).
            double left = double.MaxValue;
            double top = double.MaxValue;
            double right = double.MinValue;
            double bottom = double.MinValue;

            // Fixed controls are left out of both the bounds and the action; if every selected
            // control is fixed, nothing is done or recorded.
            DesignerControl[] controls = SelectedItems
                .Cast<DesignerControl>()
                .Where(c => !c.IsFixed())
                .ToArray();
            if (controls.Length > 0)
            {
                controls.ForEach(c =>
                {
                    left = Math.Min(left, c.Margin.Left);
                    top = Math.Min(top, c.Margin.Top);

                    right = Math.Max(right, c.Margin.Left + c.ActualWidth);
                    bottom = Math.Max(bottom, c.Margin.Top + c.ActualHeight);
                });

                Rect overallRect = new Rect(left, top, right - left, bottom - top);

                controls.ForEach(c =>
                {
                    action?.Invoke(uActions, primaryRect, overallRect, c);
                });

                int screenID = MainWindow.Current.ViewModel.CurrentScreenIndex;
                CompositeUndoAction compositeAction = new CompositeUndoAction(screenID, $"Arranged {uActions.Count} control{(uActions.Count > 1 ? "s" : String.Empty)}");
                uActions.ForEach(a =>
                {
                    compositeAction.Add(a);
                });
                App.UndoManager.Add(compositeAction);

                // Design Editor Control Edit, resize and movement relative positions
                ComponentHelper.SyncRelativePositionsAfterMove(
                    controls
                    .Select(c => c.Model as ControlInfo)
                    .Where(m => m != null));
            }
        }

        /// <summary>
        /// controlAction handles each loose control, and groupAction handles each whole group
        /// together with that group's own rectangle and controls. Both receive masterRect as the
        /// shared reference.
        /// </summary>
        private void ArrangeGroup(Action<Rect, DesignerControl> controlAction, Action<Rect, Rect, DesignerControl[]> groupAction)
        {
            if (SelectedItems.Count > 0)
            {
                List<UndoAction> uxActions = new List<UndoAction>();

                Rect masterRect = default;

                ControlGroupInfo[] selectedGroups = GetSelectedGroupsAndSingleControls(
                    SelectedControlModels.ToArray(),
                    true,
                    out ControlInfo[] selectedModels);
                Dictionary<ControlGroupInfo, DesignerControl[]> selectedGroupsToControlsMap = new Dictionary<ControlGroupInfo, DesignerControl[]>();

                // A single loose control with no groups has nothing to arrange against, so the
                // call ends without change.
                if (selectedGroups.Length == 0 && selectedModels.Length <= 1)
                    return;

                // A lone selected group is arranged within its container. That is the full screen
                // when the group is top-level (ParentID 0), otherwise the bounding rectangle of
                // its parent group's controls.
                if (selectedGroups.Length == 1 && selectedModels.Length == 0)
                {
                    ControlGroupInfo selectedGroup = selectedGroups[0];
                    if (selectedGroup.ParentID == 0)
                    {
                        masterRect = new Rect(0, 0, ScreenWidth, ScreenHeight);
                    }
                    else
                    {
                        DesignerControl[] parentControls = GetControlsForGroup(selectedGroup.ParentID).ToArray();
                        masterRect = ControlHelper.GetControlsRect(parentControls);
                    }
                }
                else
                {
                    // Otherwise the reference is the bounding rectangle of all selected groups'
                    // controls and all loose controls together.
                    List<DesignerControl> groupItems = new List<DesignerControl>();
                    foreach (ControlGroupInfo selectedGroup in selectedGroups)
                    {
                        // Dictionary.Add throws if the same group appears twice in selectedGroups.
                        DesignerControl[] controls = GetControlsForGroup(selectedGroup).ToArray();
                        groupItems.AddRange(controls);

                        // make sure we cache the group controls for later group arrange operation
                        selectedGroupsToControlsMap.Add(selectedGroup, controls);
                    }

                    foreach (ControlInfo selectedModel in selectedModels)
                    {
                        groupItems.Add(GetControlByID(selectedModel.ID));
                    }

                    masterRect = ControlHelper.GetControlsRect(groupItems.ToArray());
                }

                // first handle all selected controls
                selectedModels.ForEach(model =>
                {
                    DesignerControl control = GetControlByID(model.ID);
                    UndoAction uxAction = HandleMoveAndResizeActions(control, () =>
                    {
                        controlAction?.Invoke(masterRect, control);
                    });
                    if (uxAction != null) uxActions.Add(uxAction);
                });

                // then handle the actual selected control groups
                selectedGroups.ForEach(group =>
                {
                    // In the lone-group case the map was never filled, so the group's controls are
                    // looked up here.
                    if (!selectedGroupsToControlsMap.TryGetValue(group, out DesignerControl[] groupControls))
                    {
                        groupControls = GetControlsForGroup(group).ToArray();
                    }

                    // groupRect is measured before groupAction runs, so the action sees the
                    // group's current extent and can offset all its controls together.
                    Rect groupRect = ControlHelper.GetControlsRect(groupControls);

                    // This overload records one undo entry covering every control of the group.
                    UndoAction uxAction = HandleMoveAndResizeActions(group, groupControls, () =>
                    {
                        groupAction?.Invoke(masterRect, groupRect, groupControls);
                    });
                    if (uxAction != null) uxActions.Add(uxAction);
                });

                if (uxActions.Count > 1)
                {
                    CompositeUndoAction compositeAction = new CompositeUndoAction(
                        MainWindow.Current.ViewModel.CurrentScreenIndex,
                        $"Arranged control groups and single controls");

                    uxActions.ForEach(compositeAction.Add);
                    App.UndoManager.Add(compositeAction);
                }
                else if (uxActions.Count == 1)
                {
                    App.UndoManager.Add(uxActions[0]);
                }
            }
        }

        /// <summary>
        /// Builds arrangement units for operations needing at least two items. Each unit is a whole
        /// group or a loose control, stored as (bounding rect, loose model or null, group or null,
        /// controls). Selecting exactly one group arranges that group's own subgroups and direct
        /// controls instead.
        /// </summary>
        private void ArrangeGroup2Plus(Action<Rect, IList<DesignerControl>, IList<Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>> action)
        {
            if (SelectedItems.Count > 1)
            {
                ControlInfo[] selectedModels = SelectedControlModels.ToArray();

                ControlGroupInfo[] selectedGroups = GetSelectedGroupsAndSingleControls(selectedModels, true, out ControlInfo[] singleModels);

                List<DesignerControl> groupItems = new List<DesignerControl>();

                if (selectedGroups.Length == 1 && singleModels.Length == 0)
                {
                    ControlGroupInfo selectedGroup = selectedGroups[0];
                    selectedGroups = GetGroupsAndSingleControlsOfGroup(selectedGroup.ID, out singleModels);
                }

                // One group plus one loose control makes two units and proceeds. A lone group
                // whose content is a single subgroup gives one unit, and nothing happens.
                bool arrangeGroups = selectedGroups.Length + singleModels.Length > 1;

                if (arrangeGroups)
                {
                    List<Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>> groups = new List<Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>();

                    foreach (ControlGroupInfo selectedGroup in selectedGroups)
                    {
                        DesignerControl[] controls = GetControlsForGroup(selectedGroup).ToArray();
                        Rect groupRect = ControlHelper.GetControlsRect(controls);
                        groups.Add(new Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>(groupRect, null, selectedGroup, controls));
                        groupItems.AddRange(controls);
                    }

                    foreach (ControlInfo singleModel in singleModels)
                    {
                        DesignerControl dc = GetControlByID(singleModel.ID);
                        Rect groupRect = ControlHelper.GetControlsRect(new DesignerControl[] { dc });
                        groups.Add(new Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>(groupRect, singleModel, null, new DesignerControl[] { dc }));
                        groupItems.Add(dc);
                    }
                    Rect masterRect = ControlHelper.GetControlsRect(groupItems.ToArray());

                    // The action receives the union rectangle of all units, the flat list of every
                    // control involved, and the units themselves. No undo entry is created here.
                    action?.Invoke(masterRect, groupItems, groups);
                }

                //
                //  each selected control / control group will be aligned relative
                //  to the master selection rectangle (Rect masterRect)
                //
            }
        }

        /// <summary>
        /// Works the same as ArrangeGroup2Plus but needs more than two selected items and more than
        /// two units.
        /// </summary>
        private void ArrangeGroup3Plus(Action<Rect, IList<DesignerControl>, IList<Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>> action)
        {
            if (SelectedItems.Count > 2)
            {
                ControlInfo[] selectedModels = SelectedControlModels.ToArray();

                ControlGroupInfo[] selectedGroups = GetSelectedGroupsAndSingleControls(selectedModels, true, out ControlInfo[] singleModels);

                List<DesignerControl> groupItems = new List<DesignerControl>();

                if (selectedGroups.Length == 1 && singleModels.Length == 0)
                {
                    ControlGroupInfo selectedGroup = selectedGroups[0];
                    selectedGroups = GetGroupsAndSingleControlsOfGroup(selectedGroup.ID, out singleModels);
                }

                bool arrangeGroups = selectedGroups.Length + singleModels.Length > 2;

                if (arrangeGroups)
                {
                    List<Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>> groups = new List<Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>();

                    foreach (ControlGroupInfo selectedGroup in selectedGroups)
                    {
                        DesignerControl[] controls = GetControlsForGroup(selectedGroup).ToArray();
                        Rect groupRect = ControlHelper.GetControlsRect(controls);
                        groups.Add(new Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>(groupRect, null, selectedGroup, controls));
                        groupItems.AddRange(controls);
                    }

                    foreach (ControlInfo singleModel in singleModels)
                    {
                        DesignerControl dc = GetControlByID(singleModel.ID);
                        Rect groupRect = ControlHelper.GetControlsRect(new DesignerControl[] { dc });
                        groups.Add(new Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>(groupRect, singleModel, null, new DesignerControl[] { dc }));
                        groupItems.Add(dc);
                    }
                    Rect masterRect = ControlHelper.GetControlsRect(groupItems.ToArray());

                    action?.Invoke(masterRect, groupItems, groups);
                }

                //
                //  each selected control / control group will be aligned relative
                //  to the master selection rectangle (Rect masterRect)
                //
            }
        }

        /// <summary>
        /// Renumbers existing groups to 1..n in ascending order of their current numbers, closing
        /// gaps, and returns n+1. For example, numbers 2, 2, 5 become 1, 1, 2 and the result is 3;
        /// with no grouped controls it returns 1. It changes models as a side effect.
        /// </summary>
        private int GetNextFreeGroupNumber()
        {
            IOrderedEnumerable<IGrouping<int, ControlInfo>> groupedModels = GetControls()
                .Select(c => c.Model)
                .OfType<ControlInfo>()
                .Where(m => m.GroupNumber > 0)
                .GroupBy(m => m.GroupNumber)
                .OrderBy(g => g.Key);

            // indizes start at 1 for 0 marks control with no group assignements
            int index = 1;
            foreach (IGrouping<int, ControlInfo> group in groupedModels)
            {
                // Keys are distinct, ascending and at least 1, so index never exceeds the current
                // key, and only groups above their slot are rewritten. Renumbering during the loop
                // is fine because OrderBy buffers all groups when enumeration starts.
                if (index < group.Key)
                {
                    foreach (ControlInfo model in group)
                    {
                        model.GroupNumber = index;
                    }
                }

                ++index;
            }

            return index;
        }

        /// <summary>
        /// Moves every control whose ControlInfo has groupNumber to newGroupNumber and returns
        /// those controls. Models that are not ControlInfo compare as -1, so a non-negative number
        /// never matches them.
        /// </summary>
        private IList<DesignerControl> SetGroupNumberForGroupItems(int groupNumber, int newGroupNumber)
        {
            // The matching controls are materialized first, so changing GroupNumber below cannot
            // change which controls are returned.
            List<DesignerControl> items = GetControls()
                .Where(c => ((c.Model as ControlInfo)?.GroupNumber ?? -1) == groupNumber)
                .ToList();

            items
                .Select(c => c.Model)
                .OfType<ControlInfo>()
                .ToList()
                .ForEach(m => m.GroupNumber = newGroupNumber);

            return items;
        }

        /// <summary>
        /// Puts every selected ControlInfo into groupNumber, replacing any earlier group; models
        /// that are not ControlInfo are ignored.
        /// </summary>
        private void SetGroupNumberForSelectedItems(int groupNumber)
        {
            SelectedItems
                .Cast<DesignerControl>()
                .Select(c => c.Model)
                .OfType<ControlInfo>()
                .ToList()
                .ForEach(m => m.GroupNumber = groupNumber);
        }

        private void ResetInvalidGroupNumbers()
        {
            // Reset invalid group numbers if there is no group with more
            // than one control with a valid group nnmber.
            IEnumerable<IGrouping<int, ControlInfo>> groupedModels = GetControls()
                .Select(c => c.Model)
                .OfType<ControlInfo>()
                .Where(m => m.GroupNumber > 0)
                .GroupBy(m => m.GroupNumber);

            // For example, numbers 1, 1, 3 become 1, 1, 0, since a group needs at least two
            // members.
            foreach (IGrouping<int, ControlInfo> group in groupedModels)
            {
                ControlInfo[] groupItems = group.ToArray();
                if (groupItems.Length < 2)
                {
                    groupItems.ForEach(m => m.GroupNumber = 0);
                }
            }
        }

        // sort alignment numbers ascending
        // but keep duplicates
        private class DuplicateDoubleComparer : IComparer<double>
        {
            /// <summary>
            /// Because this never returns 0, equal values never count as the same key. A sorted
            /// collection using this comparer therefore stores every duplicate instead of rejecting
            /// it, and a lookup by value cannot match an existing entry.
            /// </summary>
            public int Compare(double a, double b)
            {
                int res = a.CompareTo(b);
                if (res == 0)
                {
                    return 1;
                }
                else
                {
                    return res;
                }
            }
        }
    }
}
