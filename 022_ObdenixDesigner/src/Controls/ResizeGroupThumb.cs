/*
 * Resizes a selection of designer controls together by dragging one handle of their shared
 * bounding box, and scales each control in proportion. At drag start it records each control's
 * rect and that rect's position and size as fractions of the group bounds. It also sets up
 * grid-line and measurement adorners, and it reads which handle is being dragged from Tag. Each
 * drag delta clamps the moving edges, optionally snaps to nearby controls, and lays the controls
 * out again from the stored fractions. On completion it may snap to the grid, records one
 * composite undo action, propagates the resize for a master component instance and clears the drag
 * state.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Point = System.Windows.Point;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Handle thumb for group resizing; the handle's compass direction comes from its Tag string,
    /// parsed by GetDirection.
    /// </summary>
    internal class ResizeGroupThumb : DesignerGroupThumb
    {
        /// <summary>
        /// Rects of the controls as captured at drag start, in the same order as Controls; null
        /// outside a drag.
        /// </summary>
        protected Rect[] ControlRects { get; set; }
        /// <summary>
        /// Per-control position and size as fractions of the group bounds at drag start, indexed
        /// like Controls; UpdateControls depends on them, and they are null outside a drag.
        /// </summary>
        protected Rect[] ControlRatios { get; set; }
        protected SizeGroupAdorner BoundsAdorner { get; set; }
        protected DistanceResizeGroupAdorner DistanceAdorner { get; set; }

        static ResizeGroupThumb()
        {
            // Makes WPF look up a default style keyed by this type rather than the base thumb's
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeGroupThumb), new FrameworkPropertyMetadata(typeof(ResizeGroupThumb)));
        }

        protected override bool CanDrag()
        {
            // No resize starts for an empty selection or while exactly Ctrl or exactly Shift is
            // held.
            if (Controls.Length == 0 || System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control || System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
            {
                return false;
            }

            return true;
        }

        protected override void OnDragStartedCore(object sender, DragStartedEventArgs e)
        {
            var controlRects = ControlHelper.GetControlRects(Controls);
            var groupRect = ControlHelper.GetControlsRect(controlRects);

            var index = 0;

            ControlRects = controlRects;
            // The shared index walks controlRects in step with Controls, so ratio i always belongs
            // to control i. For example, a group at (100,50) sized 200x100 and a control at
            // (150,75) sized 50x25 give the ratio rect (0.25,0.25,0.25,0.25).
            ControlRatios = Controls.ForEach(c =>
            {
                var rect = controlRects[index++];

                var physicalX = (rect.X - groupRect.X) / groupRect.Width;
                var physicalY = (rect.Y - groupRect.Y) / groupRect.Height;
                var physicalWidth = rect.Width / groupRect.Width;
                var physicalHeight = rect.Height / groupRect.Height;

                return new Rect(physicalX, physicalY, physicalWidth, physicalHeight);
            }).ToArray();

            // Grid snapping is read from the main-designer setting or the template setting,
            // depending on which designer hosts the controls.
            if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) || (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid))
            {
                // Breaks the handle direction into the four edges it moves. NorthEast, for
                // example, flags north and east, so the grid-line surface follows only those
                // edges.
                var direction = GetDirection();
                var lineSurface = ContainingSurface.CurrentGridLineSurface;
                var north = direction == Direction.NorthWest || direction == Direction.North || direction == Direction.NorthEast;
                var west = direction == Direction.NorthWest || direction == Direction.West || direction == Direction.SouthWest;
                var south = direction == Direction.SouthWest || direction == Direction.South || direction == Direction.SouthEast;
                var east = direction == Direction.SouthEast || direction == Direction.East || direction == Direction.NorthEast;

                lineSurface.StartDrag(north, west, south, east);
            }

            AddBoundsAdorner();
            AddDistanceAdorner();
        }

        protected override void OnDragDeltaCore(object sender, DragDeltaEventArgs e)
        {
            // Bounds are re-read from the live controls on every delta, so each change is applied
            // to the current layout rather than to the drag-start layout.
            var controlRects = ControlHelper.GetControlRects(Controls);
            var groupRect = ControlHelper.GetControlsRect(controlRects);

            double x = groupRect.X, y = groupRect.Y, width = groupRect.Width, height = groupRect.Height;

            var direction = GetDirection();

            // Converts screen pixels into surface units. At a scale of 2, a 10-pixel horizontal
            // drag moves the edge by 5.
            var scale = ContainingDesigner.ContentScale;
            var delta = e.VerticalChange / scale;
            var delta2 = e.HorizontalChange / scale;

            if (delta2 != 0)
            {
                double d2 = 0;

                switch (direction)
                {
                    case Direction.NorthWest:
                    case Direction.SouthWest:
                    case Direction.West:

                        if (delta2 < 0)
                        {
                            // Moving the left edge leftward stops at the surface's left side. With
                            // Left = 30 and delta2 = -50, d2 becomes -30.
                            var minWidth = groupRect.Left;
                            d2 = -delta2 > minWidth ? -minWidth : delta2;
                        }
                        else if (delta2 > 0)
                        {
                            // Moving the left edge inward is capped by the smallest room any
                            // control has above its MinWidth.
                            var windowWidth = Controls.Min(c => c.ActualWidth - c.MinWidth);
                            d2 = delta2 > windowWidth ? windowWidth : delta2;
                        }

                        // Shifting x and shrinking width by the same amount keeps the right edge
                        // in place.
                        x += d2;
                        width -= d2;
                        break;

                    case Direction.NorthEast:
                    case Direction.East:
                    case Direction.SouthEast:

                        if (delta2 < 0)
                        {
                            // Pulling the right edge inward is capped by the smallest width slack
                            // among the controls.
                            var xi = Controls.Min(c => c.ActualWidth - c.MinWidth);
                            d2 = -delta2 > xi ? -xi : delta2;
                        }
                        else if (delta2 > 0)
                        {
                            // Pushing the right edge outward is capped by the least space any
                            // control has before the surface's right side.
                            var xi = controlRects.Min(r => ContainingSurface.ActualWidth - r.Right);
                            d2 = delta2 > xi ? xi : delta2;
                        }

                        width += d2;
                        break;
                }
            }

            if (delta != 0)
            {
                switch (direction)
                {
                    case Direction.NorthWest:
                    case Direction.NorthEast:
                    case Direction.North:
                        {
                            var d = 0d;

                            if (delta < 0)
                            {
                                // Moving the top edge upward stops at the surface's top. Adding d
                                // to y and subtracting it from height keeps the bottom edge fixed.
                                var minHeight = groupRect.Top;
                                d = -delta > minHeight ? -minHeight : delta;
                            }
                            else if (delta > 0)
                            {
                                // Moving the top edge down is capped by the smallest room any
                                // control has above its MinHeight.
                                var l = Controls.Min(c => c.ActualHeight - c.MinHeight);
                                d = delta > l ? l : delta;
                            }

                            y += d;
                            height -= d;
                        }
                        break;

                    case Direction.SouthWest:
                    case Direction.South:
                    case Direction.SouthEast:
                        {
                            var d = 0d;

                            if (delta < 0)
                            {
                                // Pulling the bottom edge up is capped by the smallest height
                                // slack among the controls.
                                var minHeight = Controls.Min(c => c.ActualHeight - c.MinHeight);
                                d = -delta > minHeight ? -minHeight : delta;
                            }
                            else if (delta > 0)
                            {
                                // Pushing the bottom edge down is capped by the least space left
                                // below any control.
                                var xi = controlRects.Min(r => ContainingSurface.ActualHeight - r.Bottom);
                                d = delta > xi ? xi : delta;
                            }

                            height += d;
                        }
                        break;
                }
            }

            // Adjust bounds with distance adorner only if snap to controls is selected
            if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToControls) || (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToControls))
            {
                // The distance adorner may adjust all four bounds through the ref arguments before
                // they are applied.
                DistanceAdorner.Update(direction, ref x, ref y, ref width, ref height);
            }
            else if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) || (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid))
            {
                // Adjust bounds with resize grid line adorner
                ContainingSurface.CurrentGridLineSurface.Resize(x, y, groupRect.Width, groupRect.Height, Keyboard.Modifiers == ModifierKeys.Control);
            }

            // Values passed to the grid-line surface are not written back, so only clamping and
            // control snapping shape this rect.
            var rect = new Rect(x, y, width, height);

            UpdateControls(rect);

            e.Handled = true;
        }

        protected override void OnDragCompletedCore(object sender, DragCompletedEventArgs e)
        {
            
            // if grid line snapping was used, call snaptogrid the final time to ensure correct snapping (and no overshooting because of too fast drags)
            if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
               (!ContainingDesigner.IsMainDesigner && (SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid)) ||
               (Keyboard.Modifiers == ModifierKeys.Shift))
            {

                // SnapToGrid does nothing while Ctrl is held. Holding Shift on release also
                // reaches this branch when grid snapping isn't selected.
                SnapToGrid();

                // Hides resize grid lines
                ContainingSurface.CurrentGridLineSurface.Visibility = Visibility.Collapsed;
            }
            // All per-control changes are gathered into one action, so the whole group resize
            // forms a single undo step.
            var action = new ResizedMultipleControlsAction(MainWindow.Current.ViewModel.CurrentScreenIndex);

            for (var i = 0; i < Controls.Length; i++)
            {
                var control = Controls[i];
                // Compares the rect captured at drag start with the control's current Margin
                // position and actual size. A move entry is added only if the position differs,
                // and a resize entry only if the size differs.
                var rect = ControlRects[i];

                var newLocation = new Point(rect.X, rect.Y);
                var oldLocation = new Point(control.Margin.Left, control.Margin.Top);
                var newSize = new Size(rect.Width, rect.Height);
                var oldSize = new Size(control.ActualWidth, control.ActualHeight);

                if (newLocation != oldLocation)
                {
                    var a = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, newLocation, oldLocation);
                    action.Add(a);
                }

                if (newSize != oldSize)
                {
                    var a = new ResizedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, newSize, oldSize);
                    action.Add(a);
                }
            }

            App.UndoManager.Add(action, false);

            // Propagate
            var firstInstance = Controls.Select(c => c.Model as ControlInfo).FirstOrDefault(m => m != null);

            if (firstInstance != null)
            {
                var instance = ComponentHelper.GetInstanceForControl(firstInstance);

                if (instance != null && ComponentHelper.IsMasterInstance(instance))
                {
                    var definition = ComponentHelper.GetDefinition(instance);

                    if (definition != null)
                    {
                        ComponentHelper.PropagateGroupResize(definition);
                    }
                }
            }

            // The drag state is cleared last because the undo entries above and SnapToGrid's
            // UpdateControls still read ControlRects and ControlRatios.
            ControlRects = null;
            ControlRatios = null;

            RemoveBoundsAdorner();
            RemoveDistanceAdorner();

            // Controls that implement IResizeUpdate are notified once after the whole resize, not
            // on every delta.
            Controls.Cast<DesignerControl>().Where(c => c is IResizeUpdate).ForEach(c => ((IResizeUpdate)c).UpdateAfterResizeFinished());
        }

        protected virtual void AddBoundsAdorner()
        {
            // The bounds adorner receives the Tag string, or an empty string when Tag is null.
            BoundsAdorner = new SizeGroupAdorner(ContainingDesigner, ContainingSurface, Controls, Tag?.ToString() ?? string.Empty);
            // If the surface has no adorner layer, the adorner is still kept in BoundsAdorner but
            // is not shown.
            AdornerLayer.GetAdornerLayer(ContainingSurface)?.Add(BoundsAdorner);
        }

        protected virtual void RemoveBoundsAdorner()
        {
            if (BoundsAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(ContainingSurface)?.Remove(BoundsAdorner);
                BoundsAdorner = null;
            }
        }

        protected virtual void AddDistanceAdorner()
        {
            // Measurement baselines come only from controls outside the selection, at the current
            // zoom, so the group is never measured against itself.
            DistanceHelper.GetBaselines(ContainingSurface, GetUnselectedControls(), ContainingDesigner.ContentScale, out var horizontalBaselines, out var verticalBaselines);

            DistanceAdorner = new DistanceResizeGroupAdorner(ContainingDesigner, ContainingSurface, Controls, horizontalBaselines, verticalBaselines);
            AdornerLayer.GetAdornerLayer(ContainingSurface)?.Add(DistanceAdorner);

        }

        protected virtual void RemoveDistanceAdorner()
        {
            if (DistanceAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(ContainingSurface)?.Remove(DistanceAdorner);
                DistanceAdorner = null;
            }
        }

        /// <summary>
        /// Enum.Parse throws when Tag is null or is not a Direction name, so every handle needs a
        /// valid Tag before any drag.
        /// </summary>
        protected virtual Direction GetDirection() => (Direction)System.Enum.Parse(typeof(Direction), Tag as string);

        protected override void SnapToGrid()
        {
            // If control is pressed, no snapping should happen
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                return;
            }
            // Snaps the current group bounds, not the drag-start bounds.
            var rect = ControlHelper.GetControlsRect(ControlHelper.GetControlRects(Controls));

            var x = rect.X;
            var y = rect.Y;
            var width = rect.Width;
            var height = rect.Height;

            var dX = 0d;
            var dY = 0d;

            switch (GetDirection())
            {
                case Direction.West:

                    // Snaps the left edge and reduces the width by the reported shift dX, so the
                    // right edge stays put.
                    x = x.SnapToGrid(out dX);
                    width -= dX;
                    break;

                case Direction.East:

                    // Snaps the right edge (x + width) and recomputes the width from the unchanged
                    // x. dX here serves only to detect a change.
                    width = (width + x).SnapToGrid(out dX) - x;
                    break;

                case Direction.North:

                    y = y.SnapToGrid(out dY);
                    height -= dY;
                    break;

                case Direction.South:

                    height = (height + y).SnapToGrid(out dY) - y;
                    break;

                case Direction.NorthWest:

                    x = x.SnapToGrid(out dX); y = y.SnapToGrid(out dY);
                    width -= dX; height -= dY;
                    break;
                case Direction.NorthEast:

                    width = (width + x).SnapToGrid(out dX) - x; y = y.SnapToGrid(out dY);
                    height -= dY;
                    break;

                case Direction.SouthWest:

                    x = x.SnapToGrid(out dX);
                    width -= dX; height = (height + y).SnapToGrid(out dY) - y;
                    break;
                case Direction.SouthEast:
                    width = (width + x).SnapToGrid(out dX) - x;
                    height = (height + y).SnapToGrid(out dY) - y;
                    break;

            }
            // Controls are laid out again only when some edge actually moved to the grid.
            if (dX != 0 || dY != 0)
            {
                var updatedRect = new Rect(x, y, width, height);
                UpdateControls(updatedRect);
            }
        }

        /// <summary>
        /// Needs the ControlRatios captured in OnDragStartedCore, in the same order as Controls.
        /// </summary>
        protected virtual void UpdateControls(Rect newRect)
        {
            for (var i = 0; i < Controls.Length; i++)
            {
                var control = Controls[i];

                var ratio = ControlRatios[i];

                var w = newRect.Width * ratio.Width;
                var h = newRect.Height * ratio.Height;
                // Maps each fraction back onto the new bounds. With newRect (100,50,400,200) and
                // ratio (0.25,0.25,0.25,0.25), the control lands at (200,100) with size 100x50.
                var x = newRect.Width * ratio.X + newRect.X;
                var y = newRect.Height * ratio.Y + newRect.Y;

                // The scaled bounds are rounded to two decimal places.
                control.UpdateBounds(new Point(x, y), new Size(w, h), 2);
            }
        }
    }
}
