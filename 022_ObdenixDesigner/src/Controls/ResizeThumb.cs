/*
 * Resizes the selected designer controls when one of the directional handles is dragged; the
 * handle's direction is read from its Tag. On drag start it records each selected control's
 * original margin position and actual size, and makes the owning control the primary selection. It
 * also attaches size and distance adorners and, when grid snapping is on, starts a grid-line drag
 * for the edges being moved. Each drag delta is scaled, clamped against the surface edges and
 * minimum sizes of the whole selection, applied to the owning control and mirrored onto the other
 * selected controls. On completion it may snap to the grid, records undo actions from the saved
 * map, pushes size changes to master instances and removes the adorners.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
	internal class ResizeThumb : DesignerThumb
	{
		/// <summary>
		/// Original top-left margin and actual size of each selected control, captured at drag
		/// start and read at completion to build undo actions; it is set to null once the drag
		/// finishes.
		/// </summary>
		protected Dictionary<DesignerControl, Tuple<Point, System.Windows.Size>> OldSizeMap { get; set; }

		protected SizeAdorner BoundsAdorner { get; set; }

		protected DistanceResizeAdorner DistanceAdorner { get; set; }

		static ResizeThumb()
		{
			ResizeThumb.DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeThumb), new FrameworkPropertyMetadata(typeof(ResizeThumb)));
		}

		protected override Designer GetDesignerCore()
		{
			return this.GetParentOfTypeOrBaseType<DesignerChrome>()?.ContainingDesigner;
		}

		protected override DesignerControl GetDesignerControlCore()
		{
			return this.GetParentOfTypeOrBaseType<DesignerChrome>().Control;
		}

		protected override bool CanDrag()
		{
			// Only Shift alone or Control alone blocks the drag, because the comparison is for
			// equality; Shift together with Control still allows it.
			if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.Modifiers == ModifierKeys.Control)
				return false;

			return true;
		}

		protected override void OnDragStartedCore(object sender, DragStartedEventArgs e)
		{
			// Must be captured before any bounds change so completion can compare old and new
			// geometry; it uses ActualWidth and ActualHeight, not Width and Height.
			OldSizeMap = ContainingDesigner.SelectedItems.Cast<DesignerControl>().ToDictionary(
				c => c,
				c => new Tuple<Point, System.Windows.Size>(new Point(c.Margin.Left, c.Margin.Top), new System.Windows.Size(c.ActualWidth, c.ActualHeight)));

			ContainingDesigner.UpdatePrimarySelection(ContainingControl);

			AddBoundsAdorner();
			AddDistanceAdorner();

			// The main designer and template designers read separate snapping settings; the same
			// two-branch test recurs in the delta and completion handlers.
			if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
			    (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid))
			{
				var direction = GetDirection();
				var gridLineSurface = ContainingSurface.CurrentGridLineSurface;

				// Only the edges the handle moves are snapped: a NorthWest handle sets snapLeft
				// and snapTop and leaves right and bottom unsnapped.
				var snapLeft = (direction == Direction.NorthWest || direction == Direction.West || direction == Direction.SouthWest);
				var snapTop = (direction == Direction.NorthWest || direction == Direction.North || direction == Direction.NorthEast);
				var snapRight = (direction == Direction.SouthEast || direction == Direction.East || direction == Direction.NorthEast);
				var snapBottom = (direction == Direction.SouthWest || direction == Direction.South || direction == Direction.SouthEast);

				gridLineSurface.StartDrag(snapTop, snapLeft, snapBottom, snapRight);
			}
		}

		protected override void OnDragDeltaCore(object sender, DragDeltaEventArgs e)
		{
			var surface = ContainingSurface;
			var control = ContainingControl;

			var selectedControls = ContainingDesigner.SelectedItems.Cast<DesignerControl>().ToArray();
			var selectedRects = ControlHelper.GetControlRects(selectedControls, surface);
			
			var oldLeft = control.Margin.Left;
			var oldTop = control.Margin.Top;
			var oldWidth = control.ActualWidth;
			var oldHeight = control.ActualHeight;

			var new_left = oldLeft;
			var new_top = oldTop;
			var new_width = oldWidth;
			var new_height = oldHeight;

			var direction = GetDirection();
			var scale = ContainingDesigner.ContentScale;

			// Drag deltas arrive in scaled pixels; dividing by ContentScale converts them to
			// layout units, so 20 pixels at scale 2 becomes 10.
			var verticalChange = e.VerticalChange / scale;
			var horizontalChange = e.HorizontalChange / scale;

			if (horizontalChange != 0.0)
			{
				switch (direction)
				{
					case Direction.NorthWest:
					case Direction.SouthWest:
					case Direction.West:

						// Left-side handles move the left margin and shrink the width by the same
						// delta, so the right edge stays where it is.
						var delta = 0.0;

						if (horizontalChange < 0.0)
						{
							// Growing to the left is clamped by the smallest left offset in the
							// selection, so no control crosses the surface's left edge: with lefts
							// 15 and 40 and a change of -25, delta becomes -15.
							var minLeft = selectedRects.Min(r => r.Left);
							delta = Math.Abs(horizontalChange) > minLeft ? -minLeft : horizontalChange;
						}
						else if (horizontalChange > 0.0)
						{
							// Shrinking is clamped by the smallest room above MinWidth across the
							// selection, so each control keeps its minimum: with room 10 and a
							// change of 30, delta becomes 10.
							var minWidth = selectedControls.Min(c => c.ActualWidth - c.MinWidth);
							delta = horizontalChange > minWidth ? minWidth : horizontalChange;
						}

						new_left += delta;
						new_width -= delta;

						break;

					case Direction.NorthEast:
					case Direction.East:
					case Direction.SouthEast:

						var delta2 = 0.0;

						if (horizontalChange < 0.0)
						{
							var minWidth = selectedControls.Min(c => c.ActualWidth - c.MinWidth);
							delta2 = Math.Abs(horizontalChange) > minWidth ? -minWidth : horizontalChange;
						}
						else if (horizontalChange > 0.0)
						{
							// Growing to the right is limited by the smallest gap between any
							// selected rect's right side and the surface width.
							var minRight = selectedRects.Min(r => surface.ActualWidth - r.Right);
							delta2 = horizontalChange > minRight ? minRight : horizontalChange;
						}

						new_width += delta2;

						break;
				}
			}

			if (verticalChange != 0.0)
			{
				switch (direction)
				{
					case Direction.NorthEast:
					case Direction.North:
					case Direction.NorthWest:

						var delta = 0.0;

						if (verticalChange < 0.0)
						{
							// Vertical handling mirrors the horizontal case: top handles are
							// clamped by the smallest top offset and by the room above MinHeight.
							var minTop = selectedRects.Min(r => r.Top);
							delta = Math.Abs(verticalChange) > minTop ? -minTop : verticalChange;
						}
						else if (verticalChange > 0.0)
						{
							var minHeight = selectedControls.Min(c => c.ActualHeight - c.MinHeight);
							delta = verticalChange > minHeight ? minHeight : verticalChange;
						}

						new_top += delta;
						new_height -= delta;

						break;

					case Direction.SouthWest:
					case Direction.South:
					case Direction.SouthEast:
						var delta2 = 0.0;

						if (verticalChange < 0.0)
						{
							var minHeight = selectedControls.Min(c => c.ActualHeight - c.MinHeight);
							delta2 = Math.Abs(verticalChange) > minHeight ? -minHeight : verticalChange;
						}
						else if (verticalChange > 0.0)
						{
							// Growing downwards is limited by the smallest gap between any
							// selected rect's bottom and the surface height.
							var minBottom = selectedRects.Min(r => surface.ActualHeight - r.Bottom);
							delta2 = verticalChange > minBottom ? minBottom : verticalChange;
						}

						new_height += delta2;
						break;
				}
			}

			if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.None) ||
			    (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.None))
			{
				// With snapping off, the distance adorner receives the proposed bounds by
				// reference and may change them before they are applied.
				DistanceAdorner.Update(direction, ref new_left, ref new_top, ref new_width, ref new_height);
			}
			else if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
			         (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid))
			{
				// Passes the control's current actual size rather than the proposed one, and
				// passes whether Control is held as the final flag.
				ContainingSurface.CurrentGridLineSurface.Resize(new_left, new_top, ContainingControl.ActualWidth, ContainingControl.ActualHeight, Keyboard.Modifiers == ModifierKeys.Control);
			}

			// A non-positive proposed size skips the whole update, so no selected control changes
			// for this delta.
			if (new_width > 0.0 && new_height > 0.0)
			{
				control.UpdateBounds(new Point(new_left, new_top), new System.Windows.Size(new_width, new_height));

				// Differences are measured against the owning control's geometry before this
				// delta. They are then added to each other control's rect, so the selection moves
				// and resizes by the same amounts. This relies on GetControlRects returning rects
				// in the same order as selectedControls.
				var deltaX = new_left - oldLeft;
				var deltaY = new_top - oldTop;
				var deltaWidth = new_width - oldWidth;
				var deltaHeight = new_height - oldHeight;

				for (int i = 0; i < selectedControls.Length; i++)
				{
					var dc = selectedControls[i];

					if (!dc.Equals(control))
					{
						var r = selectedRects[i];

						var left = deltaX + r.Left;
						var top = deltaY + r.Top;
						var width = deltaWidth + r.Width;
						var height = deltaHeight + r.Height;

						dc.UpdateBounds(new Point(left, top), new System.Windows.Size(width, height));
					}
				}
			}

			e.Handled = true;
		}

		protected override void OnDragCompletedCore(object sender, DragCompletedEventArgs e)
		{
			// Holding Shift at release forces a snap even when grid snapping is off; the grid-line
			// surface is hidden in the same branch.
			if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
			    (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid) ||
			(Keyboard.Modifiers == ModifierKeys.Shift))
			{
				SnapToGrid();
				ContainingSurface.CurrentGridLineSurface.Visibility = Visibility.Collapsed;
			}

			var selectedControls = ContainingDesigner.SelectedItems.Cast<DesignerControl>().ToArray();

			var multipleControlsAction = new ResizedMultipleControlsAction(MainWindow.Current.ViewModel.CurrentScreenIndex);

			// With several controls selected, each one's original geometry is looked up in
			// OldSizeMap by key; the single-control branch reads the map's first entry instead.
			if (selectedControls.Length > 1)
			{
				for (var i = 0; i < selectedControls.Length; i++)
				{
					var dc = selectedControls[i];

					var osm = OldSizeMap[dc];
					var oldLeftTop = osm.Item1;
					var newLeftTop = new Point(dc.Margin.Left, dc.Margin.Top);

					var oldSize = osm.Item2;
					var newSize = new System.Windows.Size(dc.ActualWidth, dc.ActualHeight);

					// Move and resize entries are added only for the parts that changed, all
					// collected into one composite action that is handed to the undo manager.
					if (oldLeftTop != newLeftTop)
					{
						var moveAction = new MovedControlAction(
							MainWindow.Current.ViewModel.CurrentScreenIndex,
							dc,
							oldLeftTop,
							newLeftTop);

						multipleControlsAction.Add(moveAction);
					}

					if (oldSize != newSize)
					{
						var resizeAction = new ResizedControlAction(
							MainWindow.Current.ViewModel.CurrentScreenIndex,
							dc,
							oldSize,
							newSize);

						multipleControlsAction.Add(resizeAction);
					}
				}
			}
			else
			{
				var dc = selectedControls[0];

				var osm = OldSizeMap.FirstOrDefault().Value;
				var oldLeftTop = osm.Item1;
				var newLeftTop = new Point(dc.Margin.Left, dc.Margin.Top);

				var oldSize = osm.Item2;
				var newSize = new System.Windows.Size(dc.ActualWidth, dc.ActualHeight);

				if (oldLeftTop != newLeftTop)
				{
					var moveAction = new MovedControlAction(
						MainWindow.Current.ViewModel.CurrentScreenIndex,
						dc,
						oldLeftTop,
						newLeftTop);

					multipleControlsAction.Add(moveAction);
				}

				if (oldSize != newSize)
				{
					var resizeAction = new ResizedControlAction(
						MainWindow.Current.ViewModel.CurrentScreenIndex,
						dc,
						oldSize,
						newSize);

					multipleControlsAction.Add(resizeAction);
				}
			}

			App.UndoManager.Add(multipleControlsAction, false);

			foreach (var dc in selectedControls)
			{
				if (dc.Model is DataModels.ControlInfo controlInfo)
				{
					if (OldSizeMap != null && OldSizeMap.GetValueOrDefault(dc) is { } tuple)
					{
						var oldSize = tuple.Item2;
						var newSize = new System.Windows.Size(dc.ActualWidth, dc.ActualHeight);

						if (oldSize != newSize)
						{
							var instanceInfo = ComponentHelper.GetInstanceForControl(controlInfo);
							if (instanceInfo != null && ComponentHelper.IsMasterInstance(instanceInfo))
							{
								// Width and Height are sent to the master separately, and only
								// when they changed by more than half a unit; a change from 100 to
								// 100.4 is ignored.
								if (Math.Abs(oldSize.Width - newSize.Width) > 0.5)
									ComponentHelper.ApplyPropertyToMaster(instanceInfo, controlInfo.ID, "Width", oldSize.Width, newSize.Width);

								if (Math.Abs(oldSize.Height - newSize.Height) > 0.5)
									ComponentHelper.ApplyPropertyToMaster(instanceInfo, controlInfo.ID, "Height", oldSize.Height, newSize.Height);
							}
						}
					}
				}
			}

			ComponentHelper.SyncRelativePositionsAfterMove(selectedControls.Select(c => c.Model as DataModels.ControlInfo).Where(m => m != null));

			// Reset after use; OnDragStartedCore builds a fresh map for the next drag.
			OldSizeMap = null;

			RemoveBoundsAdorner();
			RemoveDistanceAdorner();

			// Controls that implement IResizeUpdate get a final callback after the adorners are
			// removed.
			ContainingDesigner.SelectedItems.Cast<DesignerControl>()
				.Where(c => c is IResizeUpdate)
				.ForEach(c => ((IResizeUpdate)c).UpdateAfterResizeFinished());
		}

		protected virtual void AddBoundsAdorner()
		{
			// The Tag text, which names the handle's direction, is passed to the size adorner; a
			// missing Tag becomes an empty string.
			BoundsAdorner = new SizeAdorner(ContainingDesigner, ContainingControl, Tag?.ToString() ?? string.Empty);
			AdornerLayer.GetAdornerLayer(ContainingDesigner)?.Add(BoundsAdorner);
		}

		protected virtual void RemoveBoundsAdorner()
		{
			if (BoundsAdorner != null)
			{
				AdornerLayer.GetAdornerLayer(ContainingDesigner)?.Remove(BoundsAdorner);
				BoundsAdorner = null;
			}
		}

		protected virtual void AddDistanceAdorner()
		{
			// Baselines come from the controls outside the selection at the current scale, so
			// distances are measured against the unselected controls only.
			DistanceHelper.GetBaselines(ContainingSurface, ContainingDesigner.GetControlsWithoutSelection().ToArray(), ContainingDesigner.ContentScale,
				out var horizontalLines, out var verticalLines);

			DistanceAdorner = new DistanceResizeAdorner(ContainingDesigner, ContainingSurface, ContainingControl, horizontalLines, verticalLines);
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

		protected virtual Direction GetDirection()
		{
			// Tag must hold the exact name of a Direction member; Enum.Parse throws on null or
			// unknown text.
			return (Direction)Enum.Parse(typeof(Direction), Tag as string);
		}

		protected override void SnapToGrid()
		{
			// Holding Control at release turns snapping off for this resize.
			if (Keyboard.Modifiers == ModifierKeys.Control)
				return;

			var control = ContainingControl;
			var direction = GetDirection();

			var snapLeft = (direction == Direction.SouthWest || direction == Direction.West || direction == Direction.NorthWest);
			var snapTop = (direction == Direction.North || direction == Direction.NorthEast || direction == Direction.NorthWest);
			var snapRight = (direction == Direction.East || direction == Direction.NorthEast || direction == Direction.SouthEast);
			var snapBottom = (direction == Direction.South || direction == Direction.SouthWest || direction == Direction.SouthEast);

			var xOffset = 0.0;
			var yOffset = 0.0;

			// The SnapToGrid extension returns the snapped value and reports an offset through its
			// out parameter; edges the handle does not move keep their margins.
			var newLeft = snapLeft ? control.Margin.Left.SnapToGrid(out xOffset) : control.Margin.Left;
			var newTop = snapTop ? control.Margin.Top.SnapToGrid(out yOffset) : control.Margin.Top;

			var xOffset2 = 0.0;
			var yOffset2 = 0.0;

			// The far edge is snapped as an absolute coordinate, Width plus newLeft, and turned
			// back into a width by subtracting newLeft. For left or top handles, both reported
			// offsets are then subtracted as well.
			var newWidth = snapLeft | snapRight ? (control.Width + newLeft).SnapToGrid(out xOffset2) - newLeft : control.Width;
			var newHeight = snapTop | snapBottom ? (control.Height + newTop).SnapToGrid(out yOffset2) - newTop : control.Height;

			newWidth = snapLeft ? newWidth - xOffset2 - xOffset : newWidth;
			newHeight = snapTop ? newHeight - yOffset2 - yOffset : newHeight;

			control.UpdateBounds(new Point(newLeft, newTop), new System.Windows.Size(newWidth, newHeight));

			// The other selected controls keep their positions; only the left and top snap offsets
			// are added to their Width and Height.
			var otherSelectedControls = ContainingDesigner.SelectedItems.Cast<DesignerControl>().Where(c => !c.Equals(control)).ToArray();
			if (otherSelectedControls.Length != 0)
			{
				otherSelectedControls.ForEach(c => c.UpdateBounds(
					new Point(c.Margin.Left, c.Margin.Top),
					new System.Windows.Size(c.Width + xOffset, c.Height + yOffset)));
			}
		}
	}
}
