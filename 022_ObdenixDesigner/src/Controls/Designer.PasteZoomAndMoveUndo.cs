/*
 * Pastes clipboard controls and groups onto the current screen, nudges pasted copies away from
 * identical controls already at the same spot, and wraps the zoom, pan and scroll calls. It also
 * opens the conditional-formatting dialog and records move and resize changes as undo actions. A
 * paste runs inside one composite undo scope: it renames controls against the names already in
 * use, rebuilds the copied group tree with new IDs, adds the controls, reattaches component
 * definitions to the rebuilt groups, and then queues selection of the new controls on the
 * dispatcher. The HandleMoveAndResizeActions overloads take a snapshot of sizes and positions, run
 * a layout action, and turn each difference into an undo action, which the Arrange methods hand to
 * the undo manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Common.Helpers;
using System;
using Binding = System.Windows.Data.Binding;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Obdenix.ExtensionKit;

namespace Obdenix.Designer.Controls
{
    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        #region - Public Methods -

        /// <summary>
        /// Pastes the controls, their group tree and any component definitions held on the
        /// clipboard. When validControlTypes is non-empty, only models whose exact runtime type is
        /// listed are kept, because the check compares GetType() and ignores subclasses. The method
        /// does nothing if the clipboard holds nothing usable or if no model survives the filter.
        /// </summary>
        public void PasteControlsOrGroupFromClipboard(params Type[] validControlTypes)
        {
            if (ClipboardHelper.TryGetControlModelsAndGroups(out var models, out var groups, out var oldPackageId, out var componentDefinitions))
            {
                if (validControlTypes != null && validControlTypes.Length > 0)
                {
                    // Loops over a snapshot array, so removing items from models does not change
                    // the collection being enumerated.
                    foreach (var model in models.ToArray())
                    {
                        if (!validControlTypes.Contains(model.GetType()))
                        {
                            models.Remove(model);
                        }
                    }
                }

                if (models.Count == 0)
                {
                    return;
                }

                var screenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;

                // Collects every non-blank name in use so that pasted controls and sub-controls
                // get names that don't clash. Each new name is added as soon as it is created, so
                // two pasted copies of "Label" become two different names.
                var names = Model.Controls
                                 .Where(c => !c.Name.IsNullOrWhiteSpace())
                                 .Select(c => c.Name)
                                 .ToList();

                // Names of nested sub-controls count as taken too. TileInfo controls are skipped
                // here, and the same exception applies when the pasted sub-controls are renamed
                // below.
                foreach (var c in Model.Controls)
                {
                    if (c.HasSubControls() && !(c is TileInfo))
                    {
                        foreach (var sc in c.GetSubControls(true))
                        {
                            names.AddOrIgnore(sc.Name);
                        }
                    }
                }

                var currentScreenNode = GetCurrentScreenNode();
                var screenInfo = currentScreenNode.Object as ScreenInfo;

                var createdControls = new List<DesignerControl>();

                // A copied group name is made unique against the groups already on the screen. The
                // group's ObjectData is used as the source name.
                Func<HierarchyGroupItem, string> groupNameCreator = item => Model.Groups.CreateUniqueNameIfAssigned(item.ObjectData as string);

                // Every group and control added below belongs to this one composite undo scope, so
                // a single undo removes the whole paste.
                using (App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_CopiedControlGroupInHierarchy_0", "#[ONSCREEN]#"), true))
                {
                    // Maps a group ID from the clipboard to the ID of the group created for it
                    // here. Controls and component definitions that shared a copied group then
                    // land in the same new group, and no duplicate is created.
                    var groupsDictionary = new Dictionary<int, int>();

                    foreach (var mc in models)
                    {
                        // Pasted models and their sub-controls get fresh IDs, so they never share
                        // an identity with the controls they were copied from.
                        mc.ResetID();

                        if (mc.HasSubControls() && !(mc is TileInfo))
                        {
                            foreach (var sc in mc.GetSubControls(true))
                            {
                                sc.ResetID();
                                sc.Name = sc.Name.IsNotNullOrWhiteSpace() ? NameHelper.CreateUniqueName(sc.Name, names.ToArray()) : null;

                                if (sc.Name != null && !names.Contains(sc.Name))
                                {
                                    names.Add(sc.Name);
                                }
                            }
                        }

                        var parentGroup = (ControlGroupInfo) null;

                        // For a grouped control, the chain from its group up to the root is walked
                        // first. Groups with ID 0 or less end the walk. Popping the stack then
                        // goes from the outermost group inward. For a chain root 3 → 7 → 9, group
                        // 3 is created or reused first, then 7 is created under it, then 9 under
                        // 7.
                        if (mc.GroupNumber > 0)
                        {
                            var parentStack = new Stack<HierarchyGroupItem>();

                            var g = groups.GetGroup(mc.GroupNumber);

                            while (g != null && g.ID > 0)
                            {
                                parentStack.Push(g);
                                g = g.Parent;
                            }

                            if (parentStack.Count > 0)
                            {
                                g = parentStack.Pop();

                                // The outermost group is created at the top level with AddGroup(0,
                                // 0, ...). Its conditional formatting is copied from a group in
                                // the current model with the same old ID, when such a group
                                // exists.
                                if (groupsDictionary.TryGetValue(g.ID, out var groupId))
                                {
                                    parentGroup = Model.Groups.Get(groupId);
                                }
                                else
                                {
                                    var newName = groupNameCreator(g);
                                    var existingGroup = Model.Groups.Get(g.ID);
                                    parentGroup = AddGroup(0, 0, newName, existingGroup?.ConditionalFormatting);
                                    groupsDictionary.Add(g.ID, parentGroup.ID);
                                }

                                while (parentStack.Count > 0)
                                {
                                    g = parentStack.Pop();

                                    if (groupsDictionary.TryGetValue(g.ID, out groupId))
                                    {
                                        parentGroup = Model.Groups.Get(groupId);
                                    }
                                    else
                                    {
                                        var newName = groupNameCreator(g);
                                        var existingGroup = Model.Groups.Get(g.ID);
                                        // Nested groups are created under the group just resolved,
                                        // with int.MaxValue as the position argument.
                                        parentGroup = AddGroup(parentGroup.ID, int.MaxValue, newName, existingGroup?.ConditionalFormatting);
                                        groupsDictionary.Add(g.ID, parentGroup.ID);
                                    }
                                }
                            }
                        }

                        // Only ungrouped controls are moved by CalculatePosition. Grouped controls
                        // keep their copied margins.
                        if (mc.GroupNumber == 0)
                        {
                            mc.Margin = CalculatePosition(Model.Controls.ToArray(), mc);
                        }

                        // Blank names become null. A set name gets a unique variant made against
                        // the names collected so far.
                        mc.Name = mc.Name.IsNotNullOrWhiteSpace() ? NameHelper.CreateUniqueName(mc.Name, names.ToArray()) : null;
                        // Pasted controls always start unfixed and visible, whatever state they
                        // had when they were copied.
                        mc.Fixed = false;
                        mc.Visibility = true;

                        if (!names.Contains(mc.Name))
                        {
                            names.Add(mc.Name);
                        }

                        // Ungrouped controls are added the normal way. Grouped controls are
                        // inserted at the index computed for their group on the surface. A new
                        // group that has no controls yet returns a negative index, so its parent
                        // group's index is used instead.
                        if (parentGroup == null)
                        {
                            createdControls.Add(AddControl(mc));
                        }
                        else
                        {
                            var index = currentScreenNode.CalculateControlIndexInGroupForSurface(parentGroup.ID, false);

                            if (index < 0)
                            {
                                index = currentScreenNode.CalculateControlIndexInGroupForSurface(parentGroup.ParentID, false);
                            }

                            createdControls.Add(AddControlAtIndex(mc, index, parentGroup.ID, 0, true));
                        }

                        // Tile and list view controls can refer to screens in scripts, so those
                        // references are updated from the source package to the title of the
                        // current screen.
                        if ((mc is TileView2Info || mc is ListView2Info) && screenInfo != null)
                        {
                            MainWindow.Current.ViewModel.Package.UpdateScreenInScripts(oldPackageId, screenInfo.Title, mc);
                        }
                    }

                    // Component definitions from the clipboard are keyed by their old group ID.
                    // Only the ones whose group was rebuilt in this paste are handled.
                    if (screenInfo != null && componentDefinitions is {Count: > 0})
                    {
                        foreach (var kvp in componentDefinitions)
                        {
                            var oldGroupId = kvp.Key;
                            var (componentId, componentName, color) = kvp.Value;

                            if (groupsDictionary.TryGetValue(oldGroupId, out var groupId))
                            {
                                var group = Model.Groups.Get(groupId);

                                if (group != null)
                                {
                                    var componentDefinition = ObdenixProject.Package?.ComponentDefinitions?.GetByComponentId(componentId);

                                    // The component covers the rebuilt group and all of its
                                    // descendant groups, so the controls are gathered from every
                                    // group ID in that set.
                                    var groupIds = new HashSet<int> {groupId};
                                    foreach (var g in group.GetDescendantGroups(false))
                                    {
                                        groupIds.Add(g.ID);
                                    }

                                    var controls = screenInfo.Controls.Where(c => groupIds.Contains(c.GroupNumber));

                                    if (componentDefinition != null)
                                    {
                                        // Handle existing component definition
                                        ComponentHelper.RegisterAsComponentInstance(componentDefinition, screenInfo, group, controls);
                                    }
                                    else
                                    {
                                        // Create a new component definition
                                        var newComponentDefinition = ComponentHelper.CreateComponentFromGroup(screenInfo, group, controls, componentName);

                                        // A color from the clipboard is applied only to a newly
                                        // created definition that has a non-empty color. Existing
                                        // definitions keep their own.
                                        if (newComponentDefinition != null && color.IsNotNullOrEmpty())
                                        {
                                            newComponentDefinition.Color = color;
                                        }
                                    }
                                }
                            }
                        }

                        // Call method only once, at the end
                        MainWindow.Current.ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);

                        // The components toolbar is refreshed only when a container is present,
                        // because of the null-conditional call.
                        MainWindow.Current.DesignerControlContainer?.RefreshComponentsToolbar();
                    }
                }

                // The previous selection is cleared before the new controls are selected.
                DeselectAll();

                if (createdControls.Count > 0)
                {
                    // Get the groups that should be selected later
                    var groupsToBeSelected = createdControls.Select(c => c.Model as ControlInfo).ToArray();
                    // Splits the new controls into whole groups, to be selected as groups, and
                    // single controls, to be selected on their own.
                    var selectedGroups = GetSelectedGroupsAndSingleControls(groupsToBeSelected, true, out var selectedSingleControls);

                    // Selection is queued on the dispatcher, so it runs after this method and the
                    // undo scope above have finished. Each selection kind sets its own
                    // ObjectContext flag inside a scope, and the flag lasts only for that block.
                    Dispatcher.InvokeAsync(() =>
                    {
                        using (ObjectContext.BeginScope())
                        {
                            ObjectContext.Set(ObjectContextID.ExplorerGroupSelection, true);
                            selectedGroups.ForEach(g => SelectGroup(g));
                        }

                        using (ObjectContext.BeginScope())
                        {
                            ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);
                            selectedSingleControls.ForEach(c => Select(c));
                        }
                        MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer(false);
                    }, DispatcherPriority.Normal);
                }
            }
        }

        /// <summary>
        /// Returns a margin for a pasted control, shifted by 20 units when a control that
        /// CheckIfControlsAreTheSame reports as identical already has exactly the same top-left
        /// corner. Candidates are tried in this order: diagonal down-right, down-left, up-left,
        /// up-right, then straight right, left, down, up. The first one that stays on the surface
        /// and whose corner is not in use wins. Example: the control is 80×40 at (100,50) on a
        /// 400×300 surface, and an identical copy is already at (100,50). Down-right gives
        /// (120,70), which fits and is free, so the result is (120,70). If no candidate works, the
        /// original corner is kept.
        /// </summary>
        private ThicknessInfo CalculatePosition(ControlInfo[] mclist, ControlInfo controlToAdd)
        {
            double left = controlToAdd.Margin.Left;
            double top = controlToAdd.Margin.Top;
            double controlWidth = controlToAdd.Width;
            double controlHeight = controlToAdd.Height;

            // The bounds come from the rendered size of the surface, so they are 0 until the
            // surface has been laid out.
            double surfaceWidth = Surface.ActualWidth;
            double surfaceHeight = Surface.ActualHeight;


            foreach (var mc in mclist)
            {
                // Only the first control in the list with the same corner is examined. Each path
                // through the body ends in a break, so the loop never goes on to a second match.
                if (mc.Margin.Left == left && mc.Margin.Top == top)
                {
                    // A different kind of control at the same corner is not treated as a
                    // collision, and the original position is kept.
                    if (!(ControlInfoExtensions.CheckIfControlsAreTheSame(mc, controlToAdd)))
                    {
                        break;
                    }

                    left += 20; // Right
                    top += 20; // Down

                    // Each diagonal candidate checks only the edges it moves toward. Down-right
                    // checks the right and bottom edges against the control's size, and up-left
                    // checks only that left and top are not negative.
                    if (left + controlWidth <= surfaceWidth && top + controlHeight <= surfaceHeight && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    // Subtracting 40 from the down-right point gives down-left (-20, +20) relative
                    // to the original corner. The later ±40 steps move round the square in the
                    // same way.
                    left -= 40; // Left


                    if (left >= 0 && top + controlHeight <= surfaceHeight && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    top -= 40; // Up

                    if (left >= 0 && top >= 0 && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    left += 40; // Right

                    if (left + controlWidth <= surfaceWidth && top >= 0 && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    // The diagonals failed, so the offsets restart from the original corner and
                    // try horizontal moves only.
                    left = controlToAdd.Margin.Left;
                    top = controlToAdd.Margin.Top;

                    left += 20;

                    if (left + controlWidth <= surfaceWidth && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    left -= 40;

                    if (left >= 0 && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    // The horizontal moves failed too, so vertical moves only are tried next.
                    left = controlToAdd.Margin.Left;
                    top = controlToAdd.Margin.Top;

                    top += 20; // Down

                    if (top + controlHeight <= surfaceHeight && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    top -= 40; // Up

                    if (top >= 0 && !IsPositionOccupied(mclist, left, top))
                    {
                        break;
                    }

                    // No candidate fit, so the control keeps its copied position even though it
                    // overlaps.
                    left = controlToAdd.Margin.Left;
                    top = controlToAdd.Margin.Top;

                    break;
                }
            }

            return new ThicknessInfo(left, top);
        }

        /// <summary>
        /// Returns true when any control has exactly this top-left corner. Sizes are not
        /// considered, so a partial overlap does not count as occupied.
        /// </summary>
        private bool IsPositionOccupied(ControlInfo[] mclist, double left, double top)
        {
            foreach (var mc in mclist)
            {
                if (mc.Margin.Left == left && mc.Margin.Top == top)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the screen's stored JSON representation into the dialog model. The dialog is
        /// shown modally, owned by the main window. The result is written back only when the dialog
        /// returns true, so cancelling leaves the screen's setting as it was.
        /// </summary>
        public void OpenConditionalFormattingDialog(ScreenInfo screenInfo)
        {
            var model = ConditionalFormattingConverter.FromJsonRepresentation(screenInfo.ConditionalFormatting);

            var dlg = new ConditionalFormattingDialog(screenInfo, model)
            {
                Owner = MainWindow.Current
            };

            if (dlg.ShowDialog() == true)
            {
                screenInfo.ConditionalFormatting = dlg.BindingString;
            }
        }

        /// <summary>
        /// Works like the screen overload, but reads and writes the conditional formatting of a
        /// single control.
        /// </summary>
        public void OpenConditionalFormattingDialog(ControlInfo controlInfo)
        {
            var model = ConditionalFormattingConverter.FromJsonRepresentation(controlInfo.ConditionalFormatting);

            var dlg = new ConditionalFormattingDialog(controlInfo, model)
            {
                Owner = MainWindow.Current
            };

            if (dlg.ShowDialog() == true)
            {
                controlInfo.ConditionalFormatting = dlg.BindingString;
            }
        }

        /// <summary>
        /// Thin passthroughs to BindingHelper. updateFunc, when given, receives the parsed
        /// DesignerBinding and returns the one to use.
        /// </summary>
        public Binding GetBinding(string text)
        {
            return BindingHelper.GetBinding(text);
        }

        public Binding GetBinding(string text, bool notifyOnSourceUpdated, bool notifyOnTargetUpdated, Func<DesignerBinding, DesignerBinding> updateFunc = null)
        {
            return BindingHelper.GetBinding(text, notifyOnSourceUpdated, notifyOnTargetUpdated, updateFunc);
        }

        public BindingInfo GetBindingBase(string text)
        {
            return BindingHelper.GetBindingInfo(text);
        }

        public BindingInfo GetBindingBase(string text, bool notifyOnSourceUpdated, bool notifyOnTargetUpdated, Func<DesignerBinding, DesignerBinding> updateFunc = null)
        {
            return BindingHelper.GetBindingInfo(text, notifyOnSourceUpdated, notifyOnTargetUpdated, updateFunc);
        }


        #region ZoomAndPanControl

        /// <summary>
        /// Zoom steps are additive by 0.1 of content scale, so 1.0 goes to 1.1 and then 1.2, not by
        /// a percentage factor. Any limits on the scale are left to ZoomAndPanControl.
        /// </summary>
        public void ZoomIn()
        {
            ZoomAndPanControl.ZoomTo(ZoomAndPanControl.ContentScale + 0.1);
        }

        /// <summary>
        /// Zooms by the same 0.1 step about the given content point instead of the default zoom
        /// center.
        /// </summary>
        public void ZoomIn(Point contentZoomCenter)
        {
            ZoomAndPanControl.ZoomAboutPoint(ZoomAndPanControl.ContentScale + 0.1, contentZoomCenter);
        }

        public void ZoomOut()
        {
            ZoomAndPanControl.ZoomTo(ZoomAndPanControl.ContentScale - 0.1);
        }

        public void ZoomOut(Point contentZoomCenter)
        {
            ZoomAndPanControl.ZoomAboutPoint(ZoomAndPanControl.ContentScale - 0.1, contentZoomCenter);
        }

        public void AnimatedZoomTo(Rect contentRect)
        {
            ZoomAndPanControl.AnimatedZoomTo(contentRect);
        }

        public void AnimatedZoomTo(double contentScale)
        {
            ZoomAndPanControl.AnimatedZoomTo(contentScale);
        }

        /// <summary>
        /// Animates to a rectangle the size of the screen, with a 12-unit margin added to the size.
        /// </summary>
        public void AnimatedZoomToFill()
        {
            AnimatedZoomTo(new Rect(new Size(ScreenWidth, ScreenHeight).AddMargin(12))); // Adds small margin (invisible frame)
        }

        /// <summary>
        /// Does nothing unless there is exactly one selected DesignerControl or there are several
        /// selected items. The rectangle passed to ZoomTo carries only a size, the item size plus a
        /// 12-unit margin, and SnapTo then centers the view on the middle of the item.
        /// </summary>
        public void ZoomToSelectedControl()
        {
            if (IsSingleSelection() && SelectedItem is DesignerControl item)
            {
                // Adds small margin (invisible frame)
                ZoomAndPanControl.ZoomTo(new Rect(new Size(item.ActualWidth, item.ActualHeight).AddMargin(12)));
                // The center comes from the control's margin plus half its rendered size. For a
                // 100×40 control at (20,30) that is (70,50).
                ZoomAndPanControl.SnapTo(new Point(item.Margin.Left + (item.ActualWidth / 2), item.Margin.Top + (item.ActualHeight / 2)));
            }
            else if (IsMultipleSelection())
            {
                // With several selected items, their combined bounds on the surface are zoomed to
                // and centered in the same way. Every selected item is cast to DesignerControl.
                var rect = ControlHelper.GetControlsRect(SelectedItems.Cast<DesignerControl>().ToArray(), Surface);
                // Adds small margin (invisible frame)
                ZoomAndPanControl.ZoomTo(new Rect(new Size(rect.Width, rect.Height).AddMargin(12)));
                ZoomAndPanControl.SnapTo(new Point(rect.Left + (rect.Width / 2), rect.Top + (rect.Height / 2)));
            }
        }

        public void SnapContentOffsetRelativeTo(double verticalChange, double horizontalChange)
        {
            ZoomAndPanControl.SnapContentOffsetRelativeTo(verticalChange, horizontalChange);
        }

        public void AnimatedSnapContentOffsetRelativeTo(double verticalChange, double horizontalChange)
        {
            ZoomAndPanControl.AnimatedSnapContentOffsetRelativeTo(verticalChange, horizontalChange);
        }

        #endregion


        #region Scrolling

        /// <summary>
        /// Scrolls to half of the scrollable extent on both axes, which centers the content in the
        /// viewport.
        /// </summary>
        public void ScrollToCenter()
        {
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.ScrollableHeight / 2);
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.ScrollableWidth / 2);
        }

        public void ScrollToLeftTop()
        {
            ScrollViewer.ScrollToVerticalOffset(0);
            ScrollViewer.ScrollToHorizontalOffset(0);
        }

        /// <summary>
        /// Relative scrolling adds the change to the current offset. Clamping to the valid range is
        /// left to ScrollViewer.
        /// </summary>
        public void ScrollToVerticalChange(double verticalChange)
        {
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + verticalChange);
        }

        public void ScrollToHorizontalChange(double horizontalChange)
        {
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + horizontalChange);
        }

        #endregion

        #endregion

        #region - Private Methods -

        /// <summary>
        /// Records the control's size from its model and its position from its own Margin, runs the
        /// action, and compares the two again. It returns a MovedControlAction, a
        /// ResizedControlAction, a composite of both when both changed, or null when nothing
        /// changed. A null action still produces a comparison, which then finds no change.
        /// </summary>
        private UndoAction HandleMoveAndResizeActions(DesignerControl control, Action action)
        {
            var ci = control.Model as ControlInfo;

            var oldSize = new Size(ci.Width, ci.Height);
            var oldLocation = new Point(control.Margin.Left, control.Margin.Top);


            // Invoke alignment function/aktion
            action?.Invoke();

            var newSize = new Size(ci.Width, ci.Height);
            var newLocation = new Point(control.Margin.Left, control.Margin.Top);

            MovedControlAction ah = null;
            ResizedControlAction oh = null;

            // Size and Point compare by value, so a change smaller than one unit still produces an
            // undo action.
            if (oldSize != newSize)
            {
                oh = new ResizedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldSize, newSize);
            }

            if (oldLocation != newLocation)
            {
                ah = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldLocation, newLocation);
            }

            // When both changed, the two actions are packed into one composite so that a single
            // undo step reverts the move and the resize together.
            if (ah != null && oh != null)
            {
                var result = new CompositeUndoAction(MainWindow.Current.ViewModel.CurrentScreenIndex, "Moved and resized " + control.GetDisplayName() + " control");
                result.Add(ah);
                result.Add(oh);
                return result;
            }

            if (ah != null)
            {
                return ah;
            }

            if (oh != null)
            {
                return oh;
            }

            return null;
        }

        /// <summary>
        /// Group version of the same snapshot and compare. Every size and position is captured
        /// before the action runs and again after it, so a layout action that moves several
        /// controls at once is measured fully. Returns null when the group, the controls or the
        /// action is missing, or when nothing changed.
        /// </summary>
        private UndoAction HandleMoveAndResizeActions(ControlGroupInfo group, DesignerControl[] groupControls, Action action)
        {
            if (group != null && groupControls != null && groupControls.Length > 0 && action != null)
            {
                var undoActions = new List<UndoAction>();
                // Both lists are filled in the same order as groupControls, so index i in each
                // list refers to the same control.
                var oldOldLocationAndSizes = new List<Tuple<Size, Point>>();
                var oldNewLocationAndSizes = new List<Tuple<Size, Point>>();

                foreach (var control in groupControls)
                {
                    var ci = control.Model as ControlInfo;

                    var oldSize = new Size(ci.Width, ci.Height);
                    var oldLocation = new Point(control.Margin.Left, control.Margin.Top);

                    oldOldLocationAndSizes.Add(new Tuple<Size, Point>(oldSize, oldLocation));
                }

                // Invoke alignment function/aktion
                action.Invoke();

                foreach (var control in groupControls)
                {
                    var ci = control.Model as ControlInfo;

                    var newSize = new Size(ci.Width, ci.Height);
                    var newLocation = new Point(control.Margin.Left, control.Margin.Top);

                    oldNewLocationAndSizes.Add(new Tuple<Size, Point>(newSize, newLocation));
                }

                for (var i = 0; i < groupControls.Length; i++)
                {
                    var control = groupControls[i];
                    var (oldSize, oldLocation) = oldOldLocationAndSizes[i];
                    var (newSize, newLocation) = oldNewLocationAndSizes[i];

                    MovedControlAction ah = null;
                    ResizedControlAction oh = null;

                    if (oldSize != newSize)
                    {
                        oh = new ResizedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldSize, newSize);
                    }

                    if (oldLocation != newLocation)
                    {
                        ah = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldLocation, newLocation);
                    }

                    if (ah != null && oh != null)
                    {
                        var res = new CompositeUndoAction(MainWindow.Current.ViewModel.CurrentScreenIndex, "Moved and resized " + control.GetDisplayName() + " control");
                        res.Add(ah);
                        res.Add(oh);
                        undoActions.Add(res);
                    }

                    if (ah != null)
                    {
                        undoActions.Add(ah);
                    }

                    if (oh != null)
                    {
                        undoActions.Add(oh);
                    }
                }

                // Several actions are wrapped in one composite named after the group and its
                // control count. A single action is returned on its own without a wrapper.
                if (undoActions.Count > 1)
                {
                    var result = new CompositeUndoAction(MainWindow.Current.ViewModel.CurrentScreenIndex, "Arranged control group '" + group.Name + "' with " + groupControls.Length);
                    undoActions.ForEach(result.Add);

                    return result;
                }

                if (undoActions.Count == 1)
                {
                    return undoActions[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Same as the group overload, for an array of controls with no owning group. The composite
        /// gets a fixed description.
        /// </summary>
        private UndoAction HandleMoveAndResizeActions(DesignerControl[] groupedControls, Action action)
        {
            if (groupedControls != null && groupedControls.Length > 0 && action != null)
            {
                var undoActions = new List<UndoAction>();
                var oldOldLocationAndSizes = new List<Tuple<Size, Point>>();
                var oldNewLocationAndSizes = new List<Tuple<Size, Point>>();

                foreach (var control in groupedControls)
                {
                    var ci = control.Model as ControlInfo;

                    var oldSize = new Size(ci.Width, ci.Height);
                    var oldLocation = new Point(control.Margin.Left, control.Margin.Top);

                    oldOldLocationAndSizes.Add(new Tuple<Size, Point>(oldSize, oldLocation));
                }

                // Invoke alignment function/aktion
                action.Invoke();

                foreach (var control in groupedControls)
                {
                    var ci = control.Model as ControlInfo;

                    var newSize = new Size(ci.Width, ci.Height);
                    var newLocation = new Point(control.Margin.Left, control.Margin.Top);

                    oldNewLocationAndSizes.Add(new Tuple<Size, Point>(newSize, newLocation));
                }

                for (var i = 0; i < groupedControls.Length; i++)
                {
                    var control = groupedControls[i];
                    var (oldSize, oldLocation) = oldOldLocationAndSizes[i];
                    var (newSize, newLocation) = oldNewLocationAndSizes[i];

                    MovedControlAction ah = null;
                    ResizedControlAction oh = null;

                    if (oldSize != newSize)
                    {
                        oh = new ResizedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldSize, newSize);
                    }

                    if (oldLocation != newLocation)
                    {
                        ah = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldLocation, newLocation);
                    }

                    if (ah != null && oh != null)
                    {
                        var res = new CompositeUndoAction(MainWindow.Current.ViewModel.CurrentScreenIndex, "Moved and resized " + control.GetDisplayName() + " control");
                        res.Add(ah);
                        res.Add(oh);
                        undoActions.Add(res);
                    }

                    if (ah != null)
                    {
                        undoActions.Add(ah);
                    }

                    if (oh != null)
                    {
                        undoActions.Add(oh);
                    }
                }

                if (undoActions.Count > 1)
                {
                    var result = new CompositeUndoAction(MainWindow.Current.ViewModel.CurrentScreenIndex, "Arranged groups controls");
                    undoActions.ForEach(result.Add);

                    return result;
                }

                if (undoActions.Count == 1)
                {
                    return undoActions[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Runs a single-control layout action on the primary selected item and adds the resulting
        /// undo action, if any, to the undo manager.
        /// </summary>
        private void Arrange(Action<DesignerControl> action)
        {
            if (SelectedItem != null)
            {
                var designerControl = SelectedItem as DesignerControl;

                // The delegate is passed in as the action to be measured, so the undo entry
                // reflects exactly what the layout action changed.
                var undoAction = HandleMoveAndResizeActions(designerControl, delegate { action?.Invoke(designerControl); });

                if (undoAction != null)
                {
                    App.UndoManager.Add(undoAction, false);
                }
            }
        }

        /// <summary>
        /// Multi-control arrangement applies only when more than one item is selected. It forwards
        /// every selected item with ignorePrimarySelection set to true.
        /// </summary>
        private void Arrange(Action<Rect, DesignerControl> action)
        {
            if (IsMultipleSelection())
            {
                Arrange(SelectedItems, true, action);
            }
        }

        /// <summary>
        /// Every item in the list is cast to DesignerControl before being passed on.
        /// </summary>
        private void Arrange(IList<ISelectable> selectedItems, bool ignorePrimarySelection, Action<Rect, DesignerControl> action)
        {
            Arrange(selectedItems.Cast<DesignerControl>().ToList(), ignorePrimarySelection, action);
        }

        #endregion
    }
}
