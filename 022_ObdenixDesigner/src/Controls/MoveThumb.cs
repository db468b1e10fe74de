/*
 * Moves the selected designer controls while this thumb is dragged, keeping them inside the
 * containing surface, optionally snapping them to the grid or to distances from other controls,
 * and recording the move for undo. On drag start it records each selected control's margin
 * position and prepares a custom drag cursor. It then either starts the grid-line overlay or adds
 * a distance adorner. Delta events do nothing until the left mouse button is down, then activate
 * the cursor drag once. After that they move either a separately selected primary control alone,
 * or the whole selection by one shared, clamped offset. Completion ends the cursor drag, applies
 * grid snapping, pushes move actions to the undo manager, syncs relative positions and removes the
 * adorner, and OldPositions must be filled at drag start before delta and completion index it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Thumb controlling the move action in a DesignerControl.
    /// </summary>
    internal class MoveThumb : DesignerThumb
    {
        /// <summary>
        /// Cursor built at drag start from the selected controls; it is applied only when the
        /// cursor drag activates and is cleared when the drag ends.
        /// </summary>
        private Cursor? _dragCursor;
        /// <summary>
        /// Controls the drag cursor was built from; ActivateCursorDrag confines the mouse and hides
        /// these controls.
        /// </summary>
        private DesignerControl[]? _dragControls;
        /// <summary>
        /// Becomes true on the first delta seen while the left button is down; completion and loss
        /// of mouse capture use it to decide whether the cursor drag must be ended.
        /// </summary>
        private bool _cursorDragActive;
        /// <summary>
        /// Mouse position relative to the containing surface at drag start, used as the anchor when
        /// building the cursor and confining it.
        /// </summary>
        private System.Windows.Point _dragStartMouse;

        /// <summary>
        /// Win32 virtual-key code of the left mouse button, passed to GetAsyncKeyState.
        /// </summary>
        private const int VK_LBUTTON = 1;

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// Margin left/top of each selected control at drag start, in SelectedItems order, so entry
        /// i pairs with the i-th selected control read again later.
        /// </summary>
        protected System.Windows.Point[]? OldPositions { get; set; }

        /// <summary>
        /// Created by AddDistanceAdorner at drag start, except when several controls are dragged in
        /// grid mode; null outside a drag.
        /// </summary>
        protected DistanceMoveAdorner? DistanceAdorner { get; set; }

        protected Border? HighlightFrame { get; set; }

        static MoveThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MoveThumb), new FrameworkPropertyMetadata(typeof(MoveThumb)));
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // If the template has no part with this name the frame stays null; the highlight
            // methods only touch it when TemplateApplied is true.
            HighlightFrame = GetTemplateChild("HighlightFrame") as Border;
        }


        protected override Designer GetDesignerCore()
        {
            var control = GetDesignerControl();

            if (control == null)
            {
                return null;
            }

            return control.GetDesigner();
        }

        protected override DesignerControl GetDesignerControlCore()
        {
            // Nearest ancestor of the thumb that is a DesignerControl or derives from it.
            return this.GetParentOfTypeOrBaseType<DesignerControl>();
        }

        /// <summary>
        /// Determines if the Thumb is currently highlighted or not.
        /// </summary>
        /// <returns><c>true</c> if the Thumb is highlighted, otherwise <c>false</c>.</returns>
        public bool IsHighlighted()
        {
            // Reads as not highlighted whenever the template is not applied, even if Highlight was
            // called.
            return TemplateApplied && this.HighlightFrame!.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Highlights the designer thumb.
        /// </summary>
        public void Highlight()
        {
            if (TemplateApplied)
            {
                HighlightFrame!.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Disables the highlight effect of the thumb.
        /// </summary>
        public void Unhighlight()
        {
            if (TemplateApplied)
            {
                HighlightFrame!.Visibility = Visibility.Collapsed;
            }
        }

        protected override bool CanDrag()
        {
            // Refused with an empty selection or while exactly one of Shift, Control or Alt is
            // held; a combination such as Shift+Control matches none of these comparisons and
            // still allows dragging.
            if (ContainingDesigner.SelectedItems.Count == 0
                || (Keyboard.Modifiers == ModifierKeys.Shift
                    || Keyboard.Modifiers == ModifierKeys.Control
                    || Keyboard.Modifiers == ModifierKeys.Alt))
            {
                return false;
            }

            return true;
        }

        private DesignerControl GetPrimaryDragControl()
        {
            // If exactly one control is selected and it is not this thumb's control, that selected
            // control is the one moved. Example: thumb on A, selection {B}, so B is returned. In
            // every other case the thumb's own control is primary.
            if (ContainingDesigner.SelectedItems.Count == 1 && !ContainingDesigner.SelectedItems.Contains(ContainingControl as ISelectable))
            {
                return ContainingDesigner.SelectedItems.FirstOrDefault() as DesignerControl ?? ContainingControl;
            }

            return ContainingControl;
        }

        protected override void OnDragStartedCore(object sender, DragStartedEventArgs e)
        {
            // Starting positions for undo, captured before anything moves.
            this.OldPositions = ContainingDesigner.SelectedItems.Cast<DesignerControl>()
                .ForEach(c => new System.Windows.Point(c.Margin.Left, c.Margin.Top)).ToArray();

            _cursorDragActive = false;
            // Read before PrepareCursorDrag, which uses it as the cursor anchor.
            _dragStartMouse = Mouse.GetPosition(ContainingSurface);
            PrepareCursorDrag(ContainingDesigner.SelectedItems.Cast<DesignerControl>().ToArray());

            if (ContainingDesigner.CurrentSnappingOption == SnappingOptions.SnapToGrid)
            {
                var controls = ContainingDesigner.SelectedItems.Cast<DesignerControl>().ToArray();

                if (controls.Length > 1)
                {
                    // Builds the bounding box of all selected controls, starting from the first
                    // control and widening it with each control's margin and actual size.
                    var controlTop = controls[0].Margin.Top;
                    var controlBottom = controls[0].Margin.Top + controls[0].ActualHeight;
                    var controlLeft = controls[0].Margin.Left;
                    var controlRight = controls[0].Margin.Left + controls[0].ActualWidth;

                    for (int i = 0; i < controls.Length; i++)
                    {
                        var control = controls[i];
                        controlTop = controlTop <= control.Margin.Top ? controlTop : control.Margin.Top;
                        controlBottom = controlBottom >= control.Margin.Top + control.ActualHeight ? controlBottom : control.Margin.Top + control.ActualHeight;
                        controlLeft = controlLeft <= control.Margin.Left ? controlLeft : control.Margin.Left;
                        controlRight = controlRight >= control.Margin.Left + control.ActualWidth ? controlRight : control.Margin.Left + control.ActualWidth;
                    }

                    var cursorPosition = Mouse.GetPosition(ContainingSurface);
                    var cursorY = cursorPosition.Y - controlTop;
                    var cursorX = cursorPosition.X - controlLeft;

                    // Picks the half of the box the cursor is in. Example: box top 100, bottom
                    // 300, cursor Y 150 gives cursorY 50, below half the height 100, so toTop is
                    // true. The chosen half and its opposite are passed as the four flags.
                    var toTop = cursorY < (controlBottom - controlTop) / 2;
                    var toLeft = cursorX < (controlRight - controlLeft) / 2;

                    ContainingSurface.CurrentGridLineSurface.StartDrag(toTop, toLeft, !toTop, !toLeft);

                    // Returning here skips AddDistanceAdorner, so grid mode with several controls
                    // runs without a distance adorner.
                    return;
                }
                else
                {
                    // Single selection: the half is judged relative to the primary control itself,
                    // using its Width and Height.
                    var control = GetPrimaryDragControl();
                    var cursorPosition = Mouse.GetPosition(control);
                    var toLeft = cursorPosition.X < control.Width / 2;
                    var toTop = cursorPosition.Y < control.Height / 2;
                    ContainingSurface.CurrentGridLineSurface.StartDrag(toTop, toLeft, !toTop, !toLeft);
                }

            }

            AddDistanceAdorner();
        }

        protected override void OnDragDeltaCore(object sender, DragDeltaEventArgs e)
        {
            var controls = ContainingDesigner.SelectedItems.Cast<DesignerControl>().ToArray();

            // Until GetAsyncKeyState reports the button currently down (high bit 0x8000), deltas
            // are ignored; once it is, the custom cursor is activated a single time for this drag.
            if (!_cursorDragActive)
            {
                if ((GetAsyncKeyState(VK_LBUTTON) & 0x8000) == 0)
                {
                    return;
                }

                ActivateCursorDrag();
                _cursorDragActive = true;
            }

            // Rects relative to the surface, taken before this delta moves anything and indexed
            // like controls.
            var rects = ControlHelper.GetControlRects(controls, ContainingSurface);

            var primaryControl = GetPrimaryDragControl();

            // Separate primary control: its position is the recorded start plus the event's
            // change, clamped to between 0 and surface size minus control size. Example: start X
            // 380, change +50, surface 500, width 100, so X becomes 400.
            if (primaryControl != ContainingControl)
            {
                var oldPosition = OldPositions![0];
                var newLeft = Math.Clamp(oldPosition.X + e.HorizontalChange, 0, Math.Max(0, ContainingSurface.ActualWidth - primaryControl.ActualWidth));
                var newTop = Math.Clamp(oldPosition.Y + e.VerticalChange, 0, Math.Max(0, ContainingSurface.ActualHeight - primaryControl.ActualHeight));

                if (ContainingDesigner.CurrentSnappingOption == SnappingOptions.DistanceToOtherControlsAndParent)
                {
                    // In distance mode the adorner may adjust the candidate position through the
                    // ref arguments before it is applied.
                    DistanceAdorner!.Update(ref newLeft, ref newTop);
                }

                primaryControl.UpdateBounds(new System.Windows.Point(newLeft, newTop), new System.Windows.Size(primaryControl.ActualWidth, primaryControl.ActualHeight));

                if (ContainingDesigner.CurrentSnappingOption == SnappingOptions.SnapToGrid)
                {
                    ContainingSurface.CurrentGridLineSurface.MouseMove(newLeft, newTop, primaryControl.ActualWidth, primaryControl.ActualHeight, Keyboard.Modifiers == ModifierKeys.Control);
                }

                // Handled and returned so the group path below does not also move controls.
                e.Handled = true;

                return;
            }

            // Group path: the change is reduced so that no selected control crosses a surface
            // edge. Example: leftmost rect at X 15 and change -40 gives a corrected change of -15.
            var correctedHorizontalChange = e.HorizontalChange;
            var correctedVerticalChange = e.VerticalChange;

            if (e.HorizontalChange < 0)
            {
                var minLeft = rects.Min(r => r.Left);

                if (-e.HorizontalChange > minLeft)
                {
                    correctedHorizontalChange = -minLeft;
                }
            }
            else if (e.HorizontalChange > 0)
            {
                // Moving right is limited by the smallest gap between any rect's right edge and
                // the surface's actual width.
                var surfaceRight = ContainingSurface.ActualWidth;
                var minRight = rects.Min(r => surfaceRight - r.Right);

                if (e.HorizontalChange > minRight)
                {
                    correctedHorizontalChange = minRight;
                }
            }

            if (e.VerticalChange < 0)
            {
                var minTop = rects.Min(r => r.Top);

                if (-e.VerticalChange > minTop)
                {
                    correctedVerticalChange = -minTop;
                }
            }
            else if (e.VerticalChange > 0)
            {
                var surfaceBottom = ContainingSurface.ActualHeight;
                var minBottom = rects.Min(r => surfaceBottom - r.Bottom);

                if (e.VerticalChange > minBottom)
                {
                    correctedVerticalChange = minBottom;
                }
            }

            // Target position of the thumb's own control; on an axis with zero corrected change it
            // stays at its current margin, otherwise it is clamped to 0 or to the surface size
            // minus its size.
            var dragedNewLeft = ContainingControl.Margin.Left;

            if (correctedHorizontalChange < 0)
            {
                dragedNewLeft = Math.Max(0, ContainingControl.Margin.Left + correctedHorizontalChange);
            }
            else if (correctedHorizontalChange > 0)
            {
                dragedNewLeft = Math.Min(ContainingSurface.Width - ContainingControl.ActualWidth, ContainingControl.Margin.Left + correctedHorizontalChange);
            }

            var dragedNewTop = ContainingControl.Margin.Top;

            if (correctedVerticalChange < 0)
            {
                dragedNewTop = Math.Max(0, ContainingControl.Margin.Top + correctedVerticalChange);
            }
            else if (correctedVerticalChange > 0)
            {
                dragedNewTop = Math.Min(ContainingSurface.Height - ContainingControl.ActualHeight, ContainingControl.Margin.Top + correctedVerticalChange);
            }

            if (ContainingDesigner.CurrentSnappingOption == SnappingOptions.DistanceToOtherControlsAndParent)
            {
                DistanceAdorner!.Update(ref dragedNewLeft, ref dragedNewTop);
            }

            // If the adorner left a negative coordinate, nothing moves for this delta, but the
            // event is still marked handled.
            if (dragedNewLeft >= 0 && dragedNewTop >= 0)
            {
                if (controls.Length > 1)
                {
                    // The offset of the thumb's control is added to each control's pre-move rect,
                    // so the whole group keeps its layout.
                    var offsetX = dragedNewLeft - ContainingControl.Margin.Left;
                    var offsetY = dragedNewTop - ContainingControl.Margin.Top;

                    // In grid mode the grid-line surface receives the bounding box as accumulated
                    // so far on each loop pass; holding Control is passed as its last argument.
                    var controlTop = controls[0].Margin.Top;
                    var controlBottom = controls[0].Margin.Top + controls[0].ActualHeight;
                    var controlLeft = controls[0].Margin.Left;
                    var controlRight = controls[0].Margin.Left + controls[0].ActualWidth;

                    for (int i = 0; i < controls.Length; i++)
                    {
                        var control = controls[i];
                        controlTop = controlTop <= control.Margin.Top ? controlTop : control.Margin.Top;
                        controlBottom = controlBottom >= control.Margin.Top + control.ActualHeight ? controlBottom : control.Margin.Top + control.ActualHeight;
                        controlLeft = controlLeft <= control.Margin.Left ? controlLeft : control.Margin.Left;
                        controlRight = controlRight >= control.Margin.Left + control.ActualWidth ? controlRight : control.Margin.Left + control.ActualWidth;

                        var rect = rects[i];
                        var left = offsetX + rect.Left;
                        var top = offsetY + rect.Top;

                        control.UpdateBounds(new System.Windows.Point(left, top), new System.Windows.Size(control.ActualWidth, control.ActualHeight));

                        if (ContainingDesigner.CurrentSnappingOption == SnappingOptions.SnapToGrid)
                        {
                            ContainingSurface.CurrentGridLineSurface.MouseMove(controlLeft, controlTop, controlRight - controlLeft, controlBottom - controlTop, Keyboard.Modifiers == ModifierKeys.Control);
                        }
                    }
                }
                else
                {
                    // Single control: placed directly at the computed position, keeping its actual
                    // size.
                    ContainingControl.UpdateBounds(new System.Windows.Point(dragedNewLeft, dragedNewTop), new System.Windows.Size(ContainingControl.ActualWidth, ContainingControl.ActualHeight));

                    if (ContainingDesigner.CurrentSnappingOption == SnappingOptions.SnapToGrid)
                    {
                        ContainingSurface.CurrentGridLineSurface.MouseMove(dragedNewLeft, dragedNewTop, ContainingControl.ActualWidth, ContainingControl.ActualHeight, Keyboard.Modifiers == ModifierKeys.Control);

                    }
                }
            }

            e.Handled = true;
        }

        protected override void OnDragCompletedCore(object sender, DragCompletedEventArgs e)
        {
            if (_cursorDragActive)
            {
                EndCursorDrag();
                _cursorDragActive = false;
            }
            else
            {
                // The cursor drag never activated, so the prepared cursor and control list are
                // just dropped.
                _dragCursor = null;
                _dragControls = null;
            }

            // A click without movement on a control that is not selected turns into selecting that
            // control instead of a move, and no undo entry is recorded.
            if (e.HorizontalChange == 0.0 && e.VerticalChange == 0.0 && !ContainingDesigner.SelectedItems.Contains(ContainingControl as ISelectable))
            {
                RemoveDistanceAdorner();
                ContainingSurface.CurrentGridLineSurface.Visibility = Visibility.Collapsed;
                ContainingDesigner.UpdateSelection(ContainingControl as ISelectable);

                return;
            }

            // Snapping at release happens in grid mode or while Shift is held; the grid-line
            // surface is hidden in either case.
            if (ContainingDesigner.CurrentSnappingOption == SnappingOptions.SnapToGrid || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (e.HorizontalChange != 0.0 || e.VerticalChange != 0.0)
                {
                    SnapToGrid();
                }

                ContainingSurface.CurrentGridLineSurface.Visibility = Visibility.Collapsed;
            }

            // Read in the same order as at drag start, so OldPositions[i] belongs to controls[i].
            var controls = ContainingDesigner.SelectedItems.Cast<DesignerControl>().ToArray();

            if (controls.Length > 1)
            {
                // Controls whose position did not change are left out, and the group action is
                // pushed only if at least one control moved.
                var moveMultipleAction = new MovedMultipleControlsAction(MainWindow.Current.ViewModel.CurrentScreenIndex);

                for (int i = 0; i < controls.Length; i++)
                {
                    var control = controls[i];
                    var oldPosition = OldPositions![i];
                    var newPosition = new System.Windows.Point(control.Margin.Left, control.Margin.Top);

                    if (oldPosition != newPosition)
                    {
                        var action = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldPosition, newPosition);

                        moveMultipleAction.Add(action);
                    }
                }

                if (moveMultipleAction.ActionCount > 0)
                {
                    App.UndoManager.Add(moveMultipleAction);
                }
            }
            else
            {
                // Uses index 0 for both arrays, relying on the selection being non-empty as
                // CanDrag required when the drag began.
                var control = controls[0];
                var oldPosition = OldPositions![0];
                var newPosition = new System.Windows.Point(control.Margin.Left, control.Margin.Top);

                if (oldPosition != newPosition)
                {
                    var action = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldPosition, newPosition);

                    App.UndoManager.Add(action);
                }
            }

            // Models that are not ControlInfo are filtered out before syncing.
            ComponentHelper.SyncRelativePositionsAfterMove(controls
                .Select(c => c.Model as DataModels.ControlInfo)
                .Where(m => m != null)!);

            RemoveDistanceAdorner();
        }

        private void PrepareCursorDrag(DesignerControl[] controls)
        {
            // With no controls, the cursor fields stay unchanged, and ActivateCursorDrag does
            // nothing while either is null.
            if (controls == null || controls.Length == 0)
            {
                return;
            }

            _dragControls = controls;

            var snapToGrid = ContainingDesigner.CurrentSnappingOption == SnappingOptions.SnapToGrid;
            var dpiScale = VisualTreeHelper.GetDpi(ContainingSurface).DpiScaleX;
            var isGroupSelection = IsGroupSelection();

            // The cursor differs for group selections and grid snapping; the extra out value is
            // discarded.
            _dragCursor = DragCursorHelper.CreateDragCursor(controls, ContainingDesigner.ContentScale, dpiScale, _dragStartMouse, out _, isGroupSelection, snapToGrid);
        }

        private bool IsGroupSelection()
        {
            // A group selection means at least one group is selected and no ungrouped single
            // controls are.
            return ContainingDesigner.GetSelectedGroupsAndSingleControls(true, out var singleControls).Length != 0 && singleControls.Length == 0;
        }

        private void ActivateCursorDrag()
        {
            if (_dragCursor == null || _dragControls == null)
            {
                return;
            }

            // Any control drag cursor already active in the designer is ended before this drag
            // takes over the global cursor override.
            ContainingDesigner.EndControlDragCursorIfActive();
            Mouse.OverrideCursor = _dragCursor;
            ContainingDesigner.IsControlDragInProgress = true;
            DragCursorHelper.ConfineCursorToCanvas(_dragControls, ContainingSurface, _dragStartMouse);
            ContainingDesigner.HideControlsForCursorDrag(_dragControls, true);
        }

        private void EndCursorDrag()
        {
            // Drops this thumb's cursor and control list and asks the designer to end its control
            // drag cursor.
            _dragCursor = null;
            ContainingDesigner.EndControlDragCursorIfActive();
            _dragControls = null;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // Losing capture during an active cursor drag ends it too; the flag is reset so it is
            // ended only once.
            base.OnLostMouseCapture(e);

            if (_cursorDragActive)
            {
                EndCursorDrag();
                _cursorDragActive = false;
            }
        }

        protected virtual void AddDistanceAdorner()
        {
            // Baselines come from the controls outside the selection, so moving controls are
            // measured against the others and not against themselves.
            DistanceHelper.GetBaselines(ContainingSurface, ContainingDesigner.GetControlsWithoutSelection().ToArray(), ContainingDesigner.ContentScale, out var baselinesX, out var baselinesY);
            this.DistanceAdorner = new DistanceMoveAdorner(this.ContainingDesigner, this.ContainingSurface, GetPrimaryDragControl(), baselinesX, baselinesY);

            var layer = AdornerLayer.GetAdornerLayer(this.ContainingSurface);
            // Without an adorner layer the adorner is created but not shown.
            layer?.Add(this.DistanceAdorner);
        }

        protected virtual void RemoveDistanceAdorner()
        {
            if (this.DistanceAdorner != null)
            {
                // Disposed and removed, then reset to null so a second call does nothing.
                this.DistanceAdorner.Dispose();
                var layer = AdornerLayer.GetAdornerLayer(this.ContainingSurface);
                layer?.Remove(this.DistanceAdorner);
                this.DistanceAdorner = null;
            }
        }

        protected override void SnapToGrid()
        {
            // Holding Control at release skips snapping.
            if(Keyboard.Modifiers == ModifierKeys.Control)
            {
                return;
            }

            var control = GetPrimaryDragControl();
            var cursorPosition = Mouse.GetPosition(control);

            // The snapped edge follows the cursor: in the left half the left edge snaps; otherwise
            // the right edge snaps and the width is subtracted again. The same applies vertically.
            var toLeft = cursorPosition.X < control.Width / 2;
            var toTop = cursorPosition.Y < control.Height / 2;

            var left = toLeft ? control.Margin.Left.SnapToGrid(out var xOffset) : (control.Margin.Left + control.Width).SnapToGrid(out xOffset) - control.Width;
            var top = toTop ? control.Margin.Top.SnapToGrid(out var yOffset) : (control.Margin.Top + control.Height).SnapToGrid(out yOffset) - control.Height;

            // Snapping cannot push the control past the surface's top or left edge.
            left = left < 0 ? 0 : left;
            top = top < 0 ? 0 : top;

            control.UpdateBounds(new System.Windows.Point(left, top), new System.Windows.Size(control.Width, control.Height));

            // The other selected controls are shifted by the offsets reported while snapping the
            // primary control, so the group keeps its layout.
            var controlsWithoutMain = ContainingDesigner.SelectedItems.Cast<DesignerControl>().Where(c => !c.Equals(control)).ToArray();

            if (controlsWithoutMain.Length > 0)
            {
                controlsWithoutMain.ForEach(c =>
                c.UpdateBounds(new System.Windows.Point(c.Margin.Left + xOffset, c.Margin.Top + yOffset), new System.Windows.Size(c.Width, c.Height)));
            }
        }
    }

}
