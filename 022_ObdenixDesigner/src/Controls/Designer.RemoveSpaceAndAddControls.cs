/*
 * Removes the spacing between selected controls and adds controls, models and control groups to
 * the designer. RemoveHSpace and RemoveVSpace pack a multi-selection along one axis. On the main
 * designer they hand grouped items to ArrangeGroup2Plus and Arrange. On other designers they line
 * controls up on both sides of the primary selected control and collect one undo action per moved
 * control. The AddControl family inserts the model into Model.Controls and its created control
 * into Surface at the same position, records an AddedControlAction where the method and the
 * UndoNoActionCreation flag allow it, and raises ControlAddedEvent. AddControlAtIndex also
 * registers the control with a master component instance and propagates the change.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Operations;
using Obdenix.Designer.UI.UndoManager.Actions;
using Clipboard = System.Windows.Clipboard;
using Point = System.Windows.Point;

namespace Obdenix.Designer.Controls
{
    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        /// <summary>
        /// Closes horizontal gaps in a multi-selection. The whole body is gated by
        /// IsMultipleSelection, so anything that check rejects leaves every control where it is.
        /// </summary>
        public void RemoveHSpace()
        {
            if (IsMultipleSelection())
            {
                if (IsMainDesigner)
                {
                    ArrangeGroup2Plus(
                        (masterRect, selectedControls, selectedItems) =>
                        {
                            // SortedList.Add throws when its comparer reports a key as already
                            // present, so whether items with the same left edge can both be added
                            // depends on DuplicateDoubleComparer.
                            var sorted = new SortedList<double, Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>(
                                new DuplicateDoubleComparer());

                            foreach (var pair in selectedItems)
                            {
                                sorted.Add(pair.Item1.Left, pair);
                            }
                            // Reassigning the lambda parameter makes the Arrange call below walk
                            // the items from left to right.
                            selectedItems = sorted.Values;

                            // lastRight holds the right edge of everything packed so far and
                            // starts at the master rectangle's left edge.
                            var lastRight = masterRect.Left;

                            Arrange(selectedItems, (rect, controls) =>
                            {
                                // Example: with masterRect.Left 10, an item spanning 10-60 takes
                                // the else branch and sets lastRight to 60. A next item spanning
                                // 80-120 gives move -20, which shifts its controls to 60-100 and
                                // sets lastRight to 100. Items end up flush, with no spacing. An
                                // item that starts at or before lastRight overlaps what is already
                                // packed and is not moved; it can only extend lastRight.
                                if (lastRight < rect.Left)
                                {
                                    // New group or gap
                                    var move = lastRight - rect.Left;

                                    if (move != 0)
                                    {
                                        foreach (var dc in controls)
                                        {
                                            // Every control of the item moves by the same offset,
                                            // so the item keeps its internal layout. Only the left
                                            // margin changes, and the current size is passed back
                                            // unchanged.
                                            dc.UpdateBounds(
                                                new Point(dc.Margin.Left + move, dc.Margin.Top),
                                                new Size(dc.ActualWidth, dc.ActualHeight));
                                        }
                                    }

                                    // The shifted right edge is used because rect still holds the
                                    // item's position from before the move.
                                    lastRight = rect.Right + move;
                                }
                                else if (lastRight < rect.Right)
                                {
                                    // Inside adjacent group
                                    lastRight = rect.Right;
                                }
                            });
                        });
                }
                else
                {
                    // Non-main designers pack controls on both sides of the primary selected
                    // control, which itself never moves. Every move is collected here so that it
                    // can be undone as one step.
                    var actions = new List<UndoAction>();
                    // SelectedItem is the anchor and is dereferenced directly, so in this branch
                    // it must be a DesignerControl.
                    var primaryControl = SelectedItem as DesignerControl;

                    // line is the anchor's rectangle, built from its Margin position and actual
                    // size. The right-side pass packs controls after it, and the left-side pass
                    // packs them before it.
                    var line = new Rect(primaryControl.Margin.Left, primaryControl.Margin.Top,
                        primaryControl.ActualWidth,
                        primaryControl.ActualHeight);
                    var multi = SelectedItems.Cast<DesignerControl>().ToArray();

                    var selectedControls = new List<DesignerControl>();
                    // Controls whose left edge is at or past the anchor's left edge go to the
                    // right-side pass. The remaining controls are handled by the left-side pass
                    // further down.
                    foreach (var c in multi.Where(c => c != primaryControl))
                    {
                        if (c.Margin.Left >= line.Left)
                            selectedControls.Add(c);
                    }

                    // Sort controls by left location
                    var withoutMaster = new List<DesignerControl>();
                    // Insertion sort by Margin.Left, ascending. Each control goes before the first
                    // one with a strictly greater left edge, so controls with equal left edges
                    // keep their selection order.
                    foreach (var control in selectedControls)
                    {
                        if (withoutMaster.Count == 0)
                        {
                            withoutMaster.Add(control);
                            continue;
                        }

                        var first = withoutMaster.FirstOrDefault(c => control.Margin.Left < c.Margin.Left);
                        if (first == null)
                        {
                            withoutMaster.Add(control);
                            continue;
                        }

                        withoutMaster.Insert(withoutMaster.IndexOf(first), control);
                    }

                    // Right side arrangement
                    for (var idx = 0; idx < withoutMaster.Count; idx++)
                    {
                        // Controls are placed in sorted order, so each one is compared only with
                        // the controls before it in withoutMaster.
                        var control = withoutMaster[idx];

                        var r = new Rect(control.Margin.Left, control.Margin.Top, control.ActualWidth,
                            control.ActualHeight);

                        // -1 means no earlier control shares this row. Otherwise newLeft becomes
                        // the largest right edge plus one among the earlier controls that do.
                        var newLeft = -1.0;
                        for (var j = idx - 1; j >= 0; j--)
                        {
                            var prevControl = withoutMaster[j];
                            var r2 = new Rect(prevControl.Margin.Left, prevControl.Margin.Top,
                                prevControl.ActualWidth, prevControl.ActualHeight);

                            // Two controls share a row unless one lies wholly above or below the
                            // other. Edges that only touch still count as the same row.
                            if (r.Top > r2.Bottom || r.Bottom < r2.Top) continue;

                            // Example: a same-row predecessor at Left 151 with width 40 has Right
                            // 191, which gives a candidate of 192, one unit of spacing.
                            var candidateLeft = r2.Right + 1;
                            if (newLeft < candidateLeft)
                                newLeft = candidateLeft;
                        }

                        // With no same-row predecessor, a control in the anchor's row starts one
                        // unit after the anchor, and a control in another row aligns its left edge
                        // with the anchor's. With the anchor at Left 100 and width 50, these give
                        // 151 and 100.
                        if (newLeft == -1)
                        {
                            newLeft = r.Top > line.Bottom || r.Bottom < line.Top
                                ? line.Left // row not directly adjacent → align to anchor
                                : line.Right + 1; // first in a new row → right after anchor
                        }

                        // HandleMoveAndResizeActions receives the move as a callback and returns
                        // an undo action or null. Only non-null results are collected.
                        var undoAction = HandleMoveAndResizeActions(control, () =>
                        {
                            // Only the horizontal position changes. Math.Max clamps newLeft at 0,
                            // so a control never gets a negative left margin.
                            control.UpdateBounds(new Point(Math.Max(0, newLeft), control.Margin.Top),
                                new Size(control.ActualWidth, control.ActualHeight));
                        });
                        if (undoAction != null)
                        {
                            actions.Add(undoAction);
                        }
                    }

                    // The list is reused for the controls to the left of the anchor's left edge,
                    // which is exactly the complement of the first filter.
                    selectedControls.Clear();
                    foreach (var c in multi.Where(c => c != primaryControl))
                    {
                        if (c.Margin.Left < line.Left)
                            selectedControls.Add(c);
                    }

                    // Sort controls by left location
                    var withoutMaster2 = new List<DesignerControl>();
                    // The same ascending insertion sort as above. The Reverse that follows orders
                    // these controls from nearest the anchor to farthest.
                    foreach (var control in selectedControls)
                    {
                        if (withoutMaster2.Count == 0)
                        {
                            withoutMaster2.Add(control);
                            continue;
                        }

                        var first = withoutMaster2.FirstOrDefault(c => control.Margin.Left < c.Margin.Left);
                        if (first == null)
                        {
                            withoutMaster2.Add(control);
                            continue;
                        }

                        withoutMaster2.Insert(withoutMaster2.IndexOf(first), control);
                    }
                    withoutMaster2.Reverse();

                    // Left side arrangement
                    for (var idx = 0; idx < withoutMaster2.Count; idx++)
                    {
                        var control = withoutMaster2[idx];

                        var r = new Rect(control.Margin.Left, control.Margin.Top, control.ActualWidth,
                            control.ActualHeight);

                        // double.MaxValue means no nearer control shares this row. Otherwise
                        // newLeft becomes the smallest placement that ends one unit before such a
                        // control.
                        var newLeft = double.MaxValue;
                        for (var j = idx - 1; j >= 0; j--)
                        {
                            var prevControl = withoutMaster2[j];
                            var r2 = new Rect(prevControl.Margin.Left, prevControl.Margin.Top,
                                prevControl.ActualWidth, prevControl.ActualHeight);

                            if (r.Top > r2.Bottom || r.Bottom < r2.Top) continue;

                            // Example: a nearer same-row control at Left 69 and a 30-wide control
                            // give 69 - 1 - 30 = 38, so this control spans 38-68.
                            var candidateLeft = r2.Left - 1 - control.ActualWidth;
                            if (newLeft > candidateLeft)
                                newLeft = candidateLeft;
                        }

                        // Without a same-row neighbour, the control ends one unit before the
                        // anchor's left edge whatever its row, unlike the right-side pass. An
                        // anchor at Left 100 and a width of 30 give 69.
                        if (newLeft == double.MaxValue)
                            newLeft = line.Left - 1 - control.ActualWidth;

                        // Math.Max clamps the result at 0 here as well.
                        var undoAction = HandleMoveAndResizeActions(control, () =>
                        {
                            control.UpdateBounds(new Point(Math.Max(0, newLeft), control.Margin.Top),
                                new Size(control.ActualWidth, control.ActualHeight));
                        });
                        if (undoAction != null)
                        {
                            actions.Add(undoAction);
                        }
                    }

                    // Several moves are wrapped in one CompositeUndoAction, tagged with the
                    // current screen index, so a single undo reverts the whole arrangement. A lone
                    // action is added directly, and nothing is recorded when no move produced an
                    // action.
                    if (actions.Count > 1)
                    {
                        var id = MainWindow.Current.ViewModel.CurrentScreenIndex;
                        var compositeAction = new CompositeUndoAction(id,
                            $"Arranged {actions.Count} control{(actions.Count > 1 ? "s" : string.Empty)}");
                        actions.ForEach(a => compositeAction.Add(a));
                        App.UndoManager.Add(compositeAction);
                    }
                    else if (actions.Count == 1)
                    {
                        App.UndoManager.Add(actions[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of RemoveHSpace. It runs the same steps with Top and Bottom in
        /// place of Left and Right, columns in place of rows, and heights in place of widths.
        /// </summary>
        public void RemoveVSpace()
        {
            if (IsMultipleSelection())
            {
                if (IsMainDesigner)
                {
                    ArrangeGroup2Plus(
                        (masterRect, selectedControls, selectedItems) =>
                        {
                            var sorted = new SortedList<double, Tuple<Rect, ControlInfo, ControlGroupInfo, DesignerControl[]>>(
                                new DuplicateDoubleComparer());

                            foreach (var pair in selectedItems)
                            {
                                // Items are keyed by their top edge, so Arrange below walks them
                                // from top to bottom.
                                sorted.Add(pair.Item1.Top, pair);
                            }
                            selectedItems = sorted.Values;

                            var lastBottom = masterRect.Top;

                            Arrange(selectedItems, (rect, controls) =>
                            {
                                // Example: with masterRect.Top 0, an item spanning 0-20 sets
                                // lastBottom to 20. A next item spanning 35-50 moves up by 15 to
                                // 20-35, and lastBottom becomes 35.
                                if (lastBottom < rect.Top)
                                {
                                    // New group or gap
                                    var move = lastBottom - rect.Top;

                                    if (move != 0)
                                    {
                                        foreach (var dc in controls)
                                        {
                                            dc.UpdateBounds(
                                                new Point(dc.Margin.Left, dc.Margin.Top + move),
                                                new Size(dc.ActualWidth, dc.ActualHeight));
                                        }
                                    }

                                    lastBottom = rect.Bottom + move;
                                }
                                else if (lastBottom < rect.Bottom)
                                {
                                    // Inside adjacent group
                                    lastBottom = rect.Bottom;
                                }
                            });
                        });
                }
                else
                {
                    var actions = new List<UndoAction>();
                    var primaryControl = SelectedItem as DesignerControl;

                    var line = new Rect(primaryControl.Margin.Left, primaryControl.Margin.Top,
                        primaryControl.ActualWidth,
                        primaryControl.ActualHeight);
                    var multi = SelectedItems.Cast<DesignerControl>().ToArray();

                    var selectedControls = new List<DesignerControl>();
                    foreach (var c in multi.Where(c => c != primaryControl))
                    {
                        // Controls at or below the anchor's top edge are packed downward from the
                        // anchor. The others are packed upward in the second pass.
                        if (c.Margin.Top >= line.Top)
                            selectedControls.Add(c);
                    }

                    // Sort controls by top location
                    var withoutMaster = new List<DesignerControl>();
                    foreach (var control in selectedControls)
                    {
                        if (withoutMaster.Count == 0)
                        {
                            withoutMaster.Add(control);
                            continue;
                        }

                        // Insertion sort by Margin.Top, ascending. Controls with equal tops keep
                        // their selection order.
                        var first = withoutMaster.FirstOrDefault(c => control.Margin.Top < c.Margin.Top);
                        if (first == null)
                        {
                            withoutMaster.Add(control);
                            continue;
                        }

                        withoutMaster.Insert(withoutMaster.IndexOf(first), control);
                    }

                    // Bottom side arrangement
                    for (var idx = 0; idx < withoutMaster.Count; idx++)
                    {
                        var control = withoutMaster[idx];

                        var r = new Rect(control.Margin.Left, control.Margin.Top, control.ActualWidth,
                            control.ActualHeight);

                        // -1 means no earlier control shares this column. Two controls share a
                        // column unless one lies wholly to the left or right of the other.
                        var newTop = -1.0;
                        for (var j = idx - 1; j >= 0; j--)
                        {
                            var prevControl = withoutMaster[j];
                            var r2 = new Rect(prevControl.Margin.Left, prevControl.Margin.Top,
                                prevControl.ActualWidth, prevControl.ActualHeight);

                            if (r.Left > r2.Right || r.Right < r2.Left) continue;

                            var candidateTop = r2.Bottom + 1;
                            if (newTop < candidateTop)
                                newTop = candidateTop;
                        }

                        // Example: an anchor at Top 40 with height 20 has line.Bottom 60. A first
                        // control in the anchor's column goes to Top 61, while one in another
                        // column aligns to Top 40.
                        if (newTop == -1)
                        {
                            newTop = r.Left > line.Right || r.Right < line.Left
                                ? line.Top // column not directly adjacent → align to anchor
                                : line.Bottom + 1; // first in a new column → below anchor
                        }

                        var undoAction = HandleMoveAndResizeActions(control, () =>
                        {
                            // Only Margin.Top changes, and it is clamped at 0.
                            control.UpdateBounds(new Point(control.Margin.Left, Math.Max(0, newTop)),
                                new Size(control.ActualWidth, control.ActualHeight));
                        });
                        if (undoAction != null)
                        {
                            actions.Add(undoAction);
                        }
                    }

                    selectedControls.Clear();
                    foreach (var c in multi.Where(c => c != primaryControl))
                    {
                        // Controls above the anchor's top edge are collected here. They are sorted
                        // ascending and then reversed, so the control nearest the anchor is placed
                        // first.
                        if (c.Margin.Top < line.Top)
                            selectedControls.Add(c);
                    }

                    // Sort controls by top location
                    var withoutMaster2 = new List<DesignerControl>();
                    foreach (var control in selectedControls)
                    {
                        if (withoutMaster2.Count == 0)
                        {
                            withoutMaster2.Add(control);
                            continue;
                        }

                        var first = withoutMaster2.FirstOrDefault(c => control.Margin.Top < c.Margin.Top);
                        if (first == null)
                        {
                            withoutMaster2.Add(control);
                            continue;
                        }

                        withoutMaster2.Insert(withoutMaster2.IndexOf(first), control);
                    }
                    withoutMaster2.Reverse();

                    // Top side arrangement
                    for (var idx = 0; idx < withoutMaster2.Count; idx++)
                    {
                        var control = withoutMaster2[idx];

                        var r = new Rect(control.Margin.Left, control.Margin.Top, control.ActualWidth,
                            control.ActualHeight);

                        // double.MaxValue means no nearer control shares this column. Otherwise
                        // newTop ends one unit above such a control: a neighbour at Top 30 and a
                        // height of 10 give 19.
                        var newTop = double.MaxValue;
                        for (var j = idx - 1; j >= 0; j--)
                        {
                            var prevControl = withoutMaster2[j];
                            var r2 = new Rect(prevControl.Margin.Left, prevControl.Margin.Top,
                                prevControl.ActualWidth, prevControl.ActualHeight);

                            if (r.Left > r2.Right || r.Right < r2.Left) continue;

                            var candidateTop = r2.Top - 1 - control.ActualHeight;
                            if (newTop > candidateTop)
                                newTop = candidateTop;
                        }

                        // Without a column neighbour, the control ends one unit above the anchor
                        // whatever its column. An anchor at Top 40 and a height of 10 give 29.
                        if (newTop == double.MaxValue)
                            newTop = line.Top - 1 - control.ActualHeight;

                        var undoAction = HandleMoveAndResizeActions(control, () =>
                        {
                            control.UpdateBounds(new Point(control.Margin.Left, Math.Max(0, newTop)),
                                new Size(control.ActualWidth, control.ActualHeight));
                        });
                        if (undoAction != null)
                        {
                            actions.Add(undoAction);
                        }
                    }

                    // Undo grouping works the same way as in RemoveHSpace.
                    if (actions.Count > 1)
                    {
                        var id = MainWindow.Current.ViewModel.CurrentScreenIndex;
                        var compositeAction = new CompositeUndoAction(id,
                            $"Arranged {actions.Count} control{(actions.Count > 1 ? "s" : string.Empty)}");
                        actions.ForEach(a => compositeAction.Add(a));
                        App.UndoManager.Add(compositeAction);
                    }
                    else if (actions.Count == 1)
                    {
                        App.UndoManager.Add(actions[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Filters by reference. A null controlToExclude skips the filter and returns every
        /// DesignerControl element.
        /// </summary>
        public IEnumerable<DesignerControl> GetControls(DesignerControl controlToExclude = null)
        {
            if (controlToExclude == null)
            {
                return GetElements<DesignerControl>();
            }
            
            return GetElements<DesignerControl>().Where(control => control != controlToExclude);
        }

        /// <summary>
        /// Returns the designer's controls minus the current selection. A single selected item goes
        /// through GetControls; several selected items use a membership test against a snapshot
        /// array.
        /// </summary>
        public IEnumerable<DesignerControl> GetControlsWithoutSelection()
        {
            if (SelectedItems.Count == 0)
                return GetControls();

            if (SelectedItems.Count == 1)
                return GetControls(SelectedItem as DesignerControl);

            // Where is deferred, but the array is filled now. Enumerating the result later
            // therefore still excludes the controls that were selected at call time.
            var controlsToExclude = SelectedItems.Cast<DesignerControl>().ToArray();
            return GetElements<DesignerControl>().Where(control => !controlsToExclude.Contains(control));
        }
        
        /// <summary>
        /// Creates a control from a type name. It resolves the type in DesignerControl's namespace
        /// and asks its static CreateModel for a model. It then applies the position, the package
        /// default styles and the caller's action, and adds the model. It returns null when no
        /// public static CreateModel is found or CreateModel returns null.
        /// </summary>
        public DesignerControl AddControl(string typeName, Point position, Action<ControlInfo> action = null)
        {
            // typeName is joined to DesignerControl's namespace. Because the name carries no
            // assembly, Type.GetType looks it up only in the calling assembly and the core
            // library.
            var fullQualifiedName = "{0}.{1}".ReplaceWith(typeof(DesignerControl).Namespace, typeName.GetOrThrowIfNullOrEmpty(nameof(typeName)));
            var type = Type.GetType(fullQualifiedName);

            // FlattenHierarchy lets a public static CreateModel declared on a base class be found.
            // The cast requires its result to be a ControlInfo.
            var toAdd = (ControlInfo)type.GetMethod("CreateModel", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy |
                                                               System.Reflection.BindingFlags.Public)?.Invoke(null, null);
            
            if (toAdd != null)
            {
                // Math.Round uses banker's rounding by default, so a drop at 12.5 becomes 12 and
                // one at 13.5 becomes 14. The right and bottom margins are zero.
                toAdd.Margin = new ThicknessInfo(Math.Round(position.X), Math.Round(position.Y), 0.0, 0.0);

                // Default styles are applied before the caller's action, so the action can
                // override any default style value.
                SetModelDefaultStyles(toAdd);
                
                action?.Invoke(toAdd);
                // In a template designer, ListView2Info and TileView2Info models lose their Name.
                // This runs after the action, so it clears even a name the action set.
                if (this is TemplateDesigner)
                {
                    if (toAdd is ListView2Info or TileView2Info)
                    {
                        toAdd.Name = null;
                    }
                }
               
                // Goes through AddControl(ControlInfo), which adds the model at the top and
                // selects the new control.
                return AddControl(toAdd);
            }

            return null;
        }

        /// <summary>
        /// Copies default style values stored in the package for this model's exact type. The JSON
        /// entry keyed by the full type name is deserialized into a template model, and each
        /// readable, writable instance property is copied from it when it carries
        /// CopyableStyleAttribute. A model with no stored entry is left unchanged.
        /// </summary>
        internal void SetModelDefaultStyles(ControlInfo model)
        {
            var type = model.GetType().FullName;
            if (MainWindow.Current.ViewModel.Package.PackageDefaultStylesInfo.PackageDefaultStyles.TryGetValue(type,
                    out var json))
            {
                var modelType = Type.GetType(type);
                var defaultStyleModel = JsonHelper.DeserializeModel(json, modelType);
                // NonPublic is included, so non-public properties with the attribute are copied
                // too. Properties without the attribute keep the model's own values.
                foreach (var prop in modelType.GetProperties(System.Reflection.BindingFlags.Public |
                                                             System.Reflection.BindingFlags.NonPublic |
                                                             System.Reflection.BindingFlags.Instance))
                {
                    if (prop.CanRead && prop.CanWrite &&
                        prop.GetCustomAttribute<CopyableStyleAttribute>() != null)
                    {
                        var defaultValue = prop.GetValue(defaultStyleModel);
                        prop.SetValue(model, defaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the model at the top and selects the resulting control.
        /// </summary>
        public DesignerControl AddControl(ControlInfo model)
        {
            return AddControl(model, true);
        }
        
        /// <summary>
        /// Adds the model and its new control at the top of both the model list and the surface,
        /// records undo, and raises ControlAddedEvent. The reported index is the model's position
        /// after insertion.
        /// </summary>
        public DesignerControl AddControl(ControlInfo model, bool select)
        {
            // Check if project has a custom font that is equal to the one we are adding.
            // If we find that a the project has a similar font, use that one instead.
            CustomFontHelper.CheckForExistingCustomFont(ObdenixProject.Package.Styles, model);

            var control = model.CreateControlFromModel();

            // The group id is reported as -1 whenever this designer does not support control
            // groups, whatever the model's GroupNumber.
            var groupId = SupportsControlGroups ? model.GroupNumber : -1;

            // Model.Controls and Surface are updated together so model order and visual order stay
            // matched. ApplyTemplate runs before BringToFront and before the event is raised.
            Model.Controls.AddAtTop(model);
            Surface.AddAtTop(control);
            control.ApplyTemplate();
            BringToFront(control);

            // The index is read after insertion, so both undo and the event carry the model's
            // actual position.
            var index = Model.Controls.IndexOf(model);

            //
            // Don't add create control in undo/redo action
            //
            if (!ObjectContext.Get<bool>(ObjectContextID.UndoNoActionCreation))
            {
                //  Undo Action --> Createion
                var modelInfo = new AddedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, model, index, groupId, -1);
                // Here the AddedControlAction gets a group index of -1, whereas AddControlAtIndex
                // passes the caller's value.
                App.UndoManager.Add(modelInfo);
            }

            // Create event message
            var ea = new ControlAddedEventArgs(ControlAddedEvent, this, control, index, groupId);
            // The event is raised even when the UndoNoActionCreation flag suppressed the undo
            // action.
            RaiseEvent(ea);

            if (select)
            {
                SelectOnly(control as ISelectable);
            }

            return control;
        }

        /// <summary>
        /// Inserts the model at the given index in both lists, optionally records undo, raises
        /// ControlAddedEvent, and always selects the new control. A groupID above -1 overwrites the
        /// model's GroupNumber; -1 leaves it as it is.
        /// </summary>
        public DesignerControl AddControlAtIndex(
            ControlInfo model,
            int index,
            int groupID = -1,
            int groupIndex = -1,
            bool addUndoAction = false)
        {
            if (groupID > -1 && model.GroupNumber != groupID)
            {
                model.GroupNumber = groupID;
            }
            
            var control = model.CreateControlFromModel();

            Model.Controls.AddAtIndex(model, index);
            Surface.AddAtIndex(control, index);
            control.ApplyTemplate();
            BringToFront(control);
            
            // Undo is recorded only when the caller asks for it and the UndoNoActionCreation flag
            // is off.
            if (addUndoAction)
            {
                if (!ObjectContext.Get<bool>(ObjectContextID.UndoNoActionCreation))
                {
                    //  Undo Action --> Createion
                    var modelInfo = new AddedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, model, index, groupID, groupIndex);
                    App.UndoManager.Add(modelInfo);
                }
            }

            // Create event message
            var ea = new ControlAddedEventArgs(ControlAddedEvent, this, control, index, groupID, groupIndex);
            RaiseEvent(ea);

            // Component propagation runs only on the main designer, only for group ids above 0,
            // and only when neither ObjectContext undo flag is set.
            if (IsMainDesigner && groupID > 0 && !ObjectContext.Get<bool>(ObjectContextID.UndoPropertySpecials) &&
                !ObjectContext.Get<bool>(ObjectContextID.UndoNoActionCreation))
            {
                // Only a master component instance drives propagation. loop is true when the
                // instance's ControlIdMap has no entry mapping to this model's ID, so a control
                // that is already mapped is not registered again.
                var instance = ComponentHelper.GetComponentInstanceForGroup(Model as ScreenInfo, groupID);
                if (instance is not null && ComponentHelper.IsMasterInstance(instance))
                {
                    var loop = !instance.ControlIdMap.ContainsValue(model.ID);
                    if (loop)
                    {
                        var definition = ComponentHelper.GetDefinition(instance);
                        if (definition is not null)
                        {
                            ComponentHelper.RegisterControlInComponent(definition, instance, model);

                            // Structural propagation is recorded as one undo action. Z-order
                            // propagation is checked only when structural propagation produced
                            // events, and it gets its own undo action. Both are added with false
                            // as the second argument.
                            var propagationEvents = ComponentHelper.PropagateStructuralChange(definition);
                            if (propagationEvents.Count > 0)
                            {
                                App.UndoManager.Add(new ComponentStructuralPropagationAction(definition.ComponentId, definition.Name, true, model.SourceControlId, instance.InstanceId, model.ID, propagationEvents), false);

                                // if control has moved in z order propagate again
                                var zPropagationEvents = ComponentHelper.PropagateZOrderChange(definition);
                                if (zPropagationEvents.Count > 0)
                                {
                                    App.UndoManager.Add(new ComponentZOrderPropagationAction(definition.ComponentId, zPropagationEvents), false);
                                }
                            }
                        }
                    }
                }
            }
            
            // Selection here is unconditional, unlike AddControl, which takes a select flag.
            SelectOnly(control as ISelectable);

            return control;
        }
        
        public DesignerControl AddControlAtBottom(ControlInfo model, bool addUndoAction = false)
        {
            // Inserts at index 0 with groupID 0. That sets the model's GroupNumber to 0 and skips
            // component propagation, which needs an id above 0. A group index of int.MaxValue is
            // passed on to undo and to the event.
            return AddControlAtIndex(model, 0, 0, int.MaxValue, addUndoAction);
        }

        public DesignerControl AddControlAtBottom(ControlInfo model, int index, int groupID = -1, bool addUndoAction = false)
        {
            // Same as the overload above but at the given index. The default groupID of -1 keeps
            // the model's GroupNumber.
            return AddControlAtIndex(model, index, groupID, int.MaxValue, addUndoAction);
        }

        /// <summary>
        /// Adds the model at the top and selects the control. It records no undo, does no custom
        /// font check and passes no group id. The event index is Model.Controls.Count - 1, and
        /// selection happens before the event is raised.
        /// </summary>
        public DesignerControl AddControlAtTop(ControlInfo model)
        {
            var control = (DesignerControl) model.CreateControlFromModel();

            Model.Controls.AddAtTop(model);
            Surface.AddAtTop(control);
            control.ApplyTemplate();
            BringToFront(control);
            SelectOnly(control as ISelectable);
            
            // Create event message
            var ea = new ControlAddedEventArgs(ControlAddedEvent, this, control, Model.Controls.Count - 1);
            RaiseEvent(ea);

            return control;
        }

        /// <summary>
        /// Creates a control group in Model.Groups and optionally sets its conditional formatting
        /// and package explorer item. It records undo on request and raises ControlGroupAddedEvent.
        /// </summary>
        public void AddControlGroupAtIndex(int groupID, string groupName, string groupConditionalFormatting,
            int parentGroupID, int parentGroupIndex, bool addUndoAction = false, PackageExplorerItemInfo packageExplorerItemInfo = null)
        {
            var controlGroupInfo = Model.Groups.AddNew(groupName, parentGroupID, groupID);
            // AddNew may return null, in which case the formatting and explorer item are skipped.
            // The undo action and the event below still run.
            if (controlGroupInfo != null)
            {
                // Formatting that is null or whitespace only is not applied, so the group keeps
                // its existing value.
                if (groupConditionalFormatting.IsNotNullOrWhiteSpace())
                {
                    controlGroupInfo.ConditionalFormatting = groupConditionalFormatting;
                }

                if (packageExplorerItemInfo != null)
                {
                    controlGroupInfo.PackageExplorerItemInfo = packageExplorerItemInfo;
                }
            }
            
            if (addUndoAction)
            {
                //  GroupUndo Action --> Createion
                if (!ObjectContext.Get<bool>(ObjectContextID.UndoNoActionCreation))
                {
                    var modelInfo = new AddedControlGroupAction(MainWindow.Current.ViewModel.CurrentScreenIndex, groupID, groupName, groupConditionalFormatting, parentGroupID, parentGroupIndex, packageExplorerItemInfo);
                    App.UndoManager.Add(modelInfo);
                }
            }

            // The event carries the group data but not packageExplorerItemInfo, which only the
            // undo action receives.
            var ea = new ControlGroupAddedEventArgs(ControlGroupAddedEvent, this, groupID, groupName, groupConditionalFormatting, parentGroupID, parentGroupIndex);
            RaiseEvent(ea);
        }
    }
}
