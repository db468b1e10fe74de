/*
 * Handles pointer input on the thumb covering a group of selected designer controls. A
 * double-click raises synthetic mouse-down events on the control under the pointer inside a group
 * step-into scope. A left click with Ctrl, Shift or Alt alone raises them on a control at the
 * click point instead of moving the group. A drag runs in a fixed order: start, then deltas, then
 * completion. The start records old positions, the grab offset, a cursor clone, grid lines and a
 * distance adorner. Each delta moves the group within the surface bounds, and completion snaps,
 * records undo actions, syncs relative positions and clears the drag state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Moves cling controls by clicking and drag them.
/// </summary>
internal class MoveGroupThumb : DesignerGroupThumb
{
	/// <summary>
	/// Created in BeginCursorDrag and set as the global Mouse.OverrideCursor; cleared in
	/// EndCursorDrag.
	/// </summary>
	private Cursor _dragCursor;
	/// <summary>
	/// Non-null only between BeginCursorDrag and EndCursorDrag; OnLostMouseCapture uses it to tell
	/// whether a cursor drag is still active.
	/// </summary>
	private DesignerControl[] _dragControls;
	/// <summary>
	/// Pointer position relative to the group's top-left at drag start, kept constant during the
	/// drag; e.g. a click at (150, 80) on a group at (100, 60) stores (50, 20).
	/// </summary>
	private Vector _grabOffset;

	static MoveGroupThumb()
	{
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (MoveGroupThumb), new FrameworkPropertyMetadata(typeof (MoveGroupThumb)));
	}

	#region Protected Properties

	/// <summary>
	/// Margin positions parallel to Controls by index, captured at drag start and compared at
	/// completion to build undo actions.
	/// </summary>
	protected Point[] OldPositions { get; set; }

	/// <summary>
	/// Set by OnHitTestResultCallback during a double-click hit test; null means no designer
	/// control was under the pointer.
	/// </summary>
	protected DesignerControl HitTestResult { get; set; }

	/// <summary>
	/// Exists only between AddDistanceAdorner and RemoveDistanceAdorner; OnDragDeltaCore calls into
	/// it, so the adorner must be added at drag start first.
	/// </summary>
	protected DistanceMoveGroupAdorner DistanceAdorner { get; set; }

	#endregion

	#region Event Overrides

	protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
	{
		HitTestResult = null;

		// The filter lets every visual through, and the callback stops at the first hit that is a
		// DesignerControl or lies inside one.
		VisualTreeHelper.HitTest(ContainingSurface,
			OnHitTestFilter,
			OnHitTestResultCallback,
			new PointHitTestParameters(e.GetPosition(ContainingSurface)));

		if (HitTestResult != null)
		{
			// we got a control matching our criteria, the control the user clicked on
			// we'll send an artificial mouse down event to the candidate so that the control
			// is selected and the thumb can be activated.
			var control = HitTestResult;
			using (Designer.BeginGroupStepIntoScope())
			{
				var device = Mouse.PrimaryDevice; // device was already determined with the event, this is just the way of calling the event again
				// Preview then bubble, in the same order WPF raises a real mouse down, so handlers
				// on the control see a normal click sequence.
				var ea = new MouseButtonEventArgs(device, Environment.TickCount, MouseButton.Left);
				ea.RoutedEvent = Mouse.PreviewMouseDownEvent;
				ea.Source = control;
				control.RaiseEvent(ea);
				ea = new MouseButtonEventArgs(device, Environment.TickCount, MouseButton.Left);
				ea.RoutedEvent = Mouse.MouseDownEvent;
				ea.Source = control;
				control.RaiseEvent(ea);
			}

			// Marked handled so the base thumb does not also react to the double-click.
			e.Handled = true;
		}
		else
		{
			base.OnMouseDoubleClick(e);
		}
	}

	/// <summary>
	/// Reused across clicks: cleared at each left button down and filled with distinct controls in
	/// hit-test order.
	/// </summary>
	private readonly List<DesignerControl> _hitControls = new();

	protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
	{
		// While a modifier is held, bypass the outermost-control selection logic and pick
		// the topmost control at the click point so that click-through selection works.

		_hitControls.Clear();

		// Collects every control under the point rather than stopping at the first, so an
		// already-selected control below the frontmost one can still be chosen.
		VisualTreeHelper.HitTest(ContainingSurface,
			OnHitTestFilter,
			OnHitTestResultCollectAll,
			new PointHitTestParameters(e.GetPosition(ContainingSurface)));

		// Prefer an already-selected control at this point so the group thumb stays active,
		// then fall back to the frontmost control under the cursor.
		DesignerControl hitControl = _hitControls.FirstOrDefault(c => ContainingDesigner.SelectedItems.Contains(c as ISelectable))
		                             ?? _hitControls.FirstOrDefault();

		if (hitControl != null)
		{
			var modifiers = Keyboard.Modifiers;
			// Equality means only a single modifier held alone counts; Ctrl+Shift or no modifier
			// falls through to a normal group move.
			bool shouldFakeClick = modifiers == ModifierKeys.Control
			                       || modifiers == ModifierKeys.Shift
			                       || modifiers == ModifierKeys.Alt;

			if (shouldFakeClick)
			{
				MouseDevice device = Mouse.PrimaryDevice;
				var ea = new MouseButtonEventArgs(device, Environment.TickCount, MouseButton.Left);
				ea.RoutedEvent = Mouse.PreviewMouseDownEvent;
				ea.Source = hitControl;
				hitControl.RaiseEvent(ea);
				ea = new MouseButtonEventArgs(device, Environment.TickCount, MouseButton.Left);
				ea.RoutedEvent = Mouse.MouseDownEvent;
				ea.Source = hitControl;
				hitControl.RaiseEvent(ea);
			}

			if (shouldFakeClick)
			{
				// Consume the event so that the base implementation does not start a regular
				// move of the group and click-through selection can run.
				e.Handled = true;
				return;
			}
		}

		base.OnMouseLeftButtonDown(e);
	}

	/// <summary>
	/// Maps each hit visual to itself or its nearest DesignerControl ancestor and keeps going, so
	/// all controls at the point are gathered front to back.
	/// </summary>
	private HitTestResultBehavior OnHitTestResultCollectAll(HitTestResult result)
	{
		var control = result.VisualHit as DesignerControl ?? result.VisualHit.GetParentOfBaseType<DesignerControl>();
		if (control != null && !_hitControls.Contains(control))
			_hitControls.Add(control);

		return HitTestResultBehavior.Continue;
	}

	/// <summary>
	/// CanDrag returns false for an empty group, while Ctrl, Shift or Alt is held alone (the same
	/// check used for click-through), or if any ControlInfo model is Fixed.
	/// </summary>
	protected override bool CanDrag()
	{
		if (Controls.Length == 0)
		{
			return false;
		}

		// modifier keys are used for click-through selection, disable group moving
		if (Keyboard.Modifiers == ModifierKeys.Shift || Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control)
		{
			return false;
		}

		// One fixed control locks the whole group. A model that is not a ControlInfo gives null
		// here and is skipped.
		IEnumerable<ControlInfo> enumerable = this.Controls.Select(c => c.Model as ControlInfo);
		foreach (ControlInfo controlInfo in enumerable)
		{
			if (controlInfo != null && controlInfo.Fixed)
			{
				return false;
			}
		}

		return true;
	}

	// Thumb drag started
	protected override void OnDragStartedCore(object sender, DragStartedEventArgs e)
	{
		// save old positions
		OldPositions = this.Controls
			.ForEach(c => new Point(c.Margin.Left, c.Margin.Top))
			.ToArray();

		var controlsRect = ControlHelper.GetControlsRect(Controls);
		var mousePos = Mouse.GetPosition(ContainingSurface);
		// The grab offset is taken against the group's current bounding box, before any delta is
		// applied.
		_grabOffset = new Vector(mousePos.X - controlsRect.X, mousePos.Y - controlsRect.Y);

		// Starts the cursor clone before the adorner so that the real controls and group adorners
		// are already hidden.
		BeginCursorDrag(Controls);

		// The snapping option is read from the main-designer setting or the template setting,
		// depending on which designer hosts the surface.
		if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
		    (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid))
		{
			Rect cRect = ControlHelper.GetControlsRect(ControlHelper.GetControlRects(Controls));
			Point clickPoint = Mouse.GetPosition(ContainingSurface);
			double xx = clickPoint.X - cRect.X;
			double yy = clickPoint.Y - cRect.Y;
			// Picks the quadrant of the group that was clicked; e.g. a click 30 into a 100-wide
			// group gives left = true, so grid lines follow the left edge.
			bool left = xx < cRect.Width / 2;
			bool top = yy < cRect.Height / 2;

			ContainingSurface.CurrentGridLineSurface.StartDrag(top, left, !top, !left);
		}

		// Baselines are taken from unselected controls at this moment, so they stay fixed for the
		// whole drag.
		AddDistanceAdorner();
	}

	// Thumb drag delta (position change)
	protected override void OnDragDeltaCore(object sender, DragDeltaEventArgs e)
	{
		// Rects are re-read each tick, so deltas are relative to the group's current position, not
		// its start position.
		Rect[] controlRects = ControlHelper.GetControlRects(Controls);
		Rect controlsRect = ControlHelper.GetControlsRect(controlRects);

		double oldLeft = controlsRect.X;
		double oldTop = controlsRect.Y;

		double left = oldLeft;
		double top = oldTop;

		// get mouse movement delta
		Point mousePos = Mouse.GetPosition(ContainingSurface);
		// Delta is the wanted new X minus the current X; e.g. mouse 150, offset 50, rect X 90
		// gives deltaX 10.
		double deltaX = mousePos.X - _grabOffset.X - controlsRect.X;
		double deltaY = mousePos.Y - _grabOffset.Y - controlsRect.Y;

		// get max allowed distance for the group
		if (deltaX < 0)
		{
			// Limits the move left to the group's distance from the surface's left edge, so the
			// group stops at X = 0.
			double l = controlsRect.Left;
			if (-deltaX > l)
				deltaX = -l;
		}
		else if (deltaX > 0)
		{
			// Room to the right is the surface width minus the group's right edge; a larger delta
			// is cut to that.
			double l = ContainingSurface.ActualWidth - controlsRect.Right;
			if (deltaX > l)
				deltaX = l;
		}

		if (deltaY < 0)
		{
			double t = controlsRect.Top;
			if (-deltaY > t)
				deltaY = -t;
		}
		else if (deltaY > 0)
		{
			double t = ContainingSurface.ActualHeight - controlsRect.Bottom;
			if (deltaY > t)
				deltaY = t;
		}

		// update new left and right positions
		if (deltaX < 0)
		{
			// A second clamp of the target position to [0, surface width minus group width] in
			// each direction.
			left = Math.Max(0, controlsRect.X + deltaX);
		}
		else if (deltaX > 0)
		{
			left = Math.Min(ContainingSurface.ActualWidth - controlsRect.Width, controlsRect.X + deltaX);
		}

		// update new top and bottom positions
		if (deltaY < 0)
		{
			top = Math.Max(0, controlsRect.Y + deltaY);
		}
		else if (deltaY > 0)
		{
			top = Math.Min(ContainingSurface.ActualHeight - controlsRect.Height, controlsRect.Y + deltaY);
		}

		if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.OnControlBorders) ||
		    (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.OnControlBorders))
		{
			// With border snapping, the adorner may adjust left and top by reference to align with
			// baselines, so the final delta is computed after this call.
			DistanceAdorner.Update(ref left, ref top);
		}

		// Actual offsets to apply; both zero means clamping or snapping cancelled the move and
		// nothing is updated.
		double left2 = left - oldLeft;
		double top2 = top - oldTop;

		// when we actually moved, update controls
		if (!(left2 == 0 && top2 == 0))
		{
			UpdateControls(controlRects, left2, top2);

			if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
			    (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid))
			{
				// Grid lines follow the new box; the Ctrl flag is passed to the grid surface.
				ContainingSurface.CurrentGridLineSurface.MouseMove(left, top, controlsRect.Width, controlsRect.Height, Keyboard.Modifiers == ModifierKeys.Control);
			}
		}

		e.Handled = true;
	}

	// Thumb drag completed
	protected override void OnDragCompletedCore(object sender, DragCompletedEventArgs e)
	{
		// The cursor clone is ended first, so snapping and undo work on the real controls.
		EndCursorDrag();

		// Shift held alone also triggers grid snapping, even when the grid option is off.
		if ((ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
		    (!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid) ||
		    (Keyboard.Modifiers == ModifierKeys.Shift))
		{
			// Snaps only if the drag moved; the grid lines are hidden in either case.
			if (e.HorizontalChange != 0 || e.VerticalChange != 0)
				SnapToGrid();

			ContainingSurface.CurrentGridLineSurface.Visibility = Visibility.Hidden;
		}

		if (Controls.Length > 1)
		{
			// For multiple controls, one MovedControlAction per control whose margin position
			// changed is added to a single composite action, which is passed to the undo manager.
			var movedMultipleControlsAction = new MovedMultipleControlsAction(MainWindow.Current.ViewModel.CurrentScreenIndex);

			for (int i = 0; i < Controls.Length; i++)
			{
				DesignerControl control = Controls[i];
				Point controlOldPos = OldPositions[i];
				var controlNewPos = new Point(control.Margin.Left, control.Margin.Top);
				if (controlOldPos != controlNewPos)
				{
					var action = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, controlOldPos, controlNewPos);
					movedMultipleControlsAction.Add(action);
				}
			}

			App.UndoManager.Add(movedMultipleControlsAction, false);
		}
		else
		{
			// Undo
			DesignerControl control = Controls[0];
			// A single control gets a plain action, and only when its position changed.
			Point oldPos = OldPositions[0];
			var newPos = new Point(control.Margin.Left, control.Margin.Top);
			if (oldPos != newPos)
			{
				var action = new MovedControlAction(MainWindow.Current.ViewModel.CurrentScreenIndex, control, oldPos, newPos);
				App.UndoManager.Add(action, false);
			}
		}

		// Only models that are ControlInfo take part in syncing relative positions.
		ComponentHelper.SyncRelativePositionsAfterMove(Controls
			.Select(c => c.Model as ControlInfo)
			.Where(m => m != null));

		// Cleared so that the next drag must capture fresh positions at its start.
		OldPositions = null;
		HitTestResult = null;

		RemoveDistanceAdorner();
	}

	// Begin showing a cursor-attached clone of the controls being dragged.
	private void BeginCursorDrag(DesignerControl[] controls)
	{
		// Nothing to show for an empty or null set, so no cursor state is set up.
		if (controls == null || controls.Length == 0)
			return;

		// Ends any drag cursor that is already active before creating a new one.
		ContainingDesigner.EndControlDragCursorIfActive();

		Point mousePositionInCanvas = Mouse.GetPosition(ContainingSurface);

		DpiScale dpiScale = VisualTreeHelper.GetDpi(ContainingSurface);
		double dpiScaleX = dpiScale.DpiScaleX;

		bool useSnapToGridPreview =
			(ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOption() == SnappingOptions.SnapToGrid) ||
			(!ContainingDesigner.IsMainDesigner && SettingsHelper.ReadSelectedSnappingOptionForTemplate() == SnappingOptions.SnapToGrid);

		// The clone is built at the content scale and the horizontal DPI factor; the out point is
		// discarded.
		_dragCursor = DragCursorHelper.CreateDragCursor(
			controls,
			ContainingDesigner.ContentScale,
			dpiScaleX,
			mousePositionInCanvas,
			out Point _,
			showCornerResizeHints: true,
			showControlSnapBoundsOutlines: useSnapToGridPreview);

		Mouse.OverrideCursor = _dragCursor;
		ContainingDesigner.IsControlDragInProgress = true;

		// Keep the cursor inside the canvas so the controls being dragged never leave its bounds.
		DragCursorHelper.ConfineCursorToCanvas(controls, ContainingSurface, mousePositionInCanvas);

		// Remembered so that lost capture can still end the cursor drag.
		_dragControls = controls;
		// The real controls and group adorners are hidden while the cursor clone stands in for
		// them.
		ContainingDesigner.HideControlsForCursorDrag(controls, false);
		ContainingDesigner.SetGroupAdornersVisible(false);
	}

	// Restore the real controls and clear cursor state.
	private void EndCursorDrag()
	{
		// Clears local state and lets the designer end its cursor-drag mode; _dragControls
		// becoming null stops OnLostMouseCapture from repeating this.
		_dragCursor = null;
		ContainingDesigner.EndControlDragCursorIfActive();
		_dragControls = null;
	}

	protected override void OnLostMouseCapture(MouseEventArgs e)
	{
		base.OnLostMouseCapture(e);

		// Runs only if capture is lost while a cursor drag is still active.
		if (_dragControls != null)
			EndCursorDrag();
	}

	protected virtual void AddDistanceAdorner()
	{
		// Baselines from the unselected controls at the current scale are what the adorner aligns
		// the moving group against.
		DistanceHelper.GetBaselines(ContainingSurface, GetUnselectedControls(), ContainingDesigner.ContentScale, out BaselineCollection horizontalBaselines, out BaselineCollection verticalBaselines);

		DistanceAdorner = new DistanceMoveGroupAdorner(ContainingDesigner, ContainingSurface, Controls, horizontalBaselines, verticalBaselines);

		AdornerLayer layer = AdornerLayer.GetAdornerLayer(ContainingSurface);
		// Without an adorner layer the adorner is still kept in DistanceAdorner but is not shown.
		layer?.Add(DistanceAdorner);
	}

	protected virtual void RemoveDistanceAdorner()
	{
		if (DistanceAdorner != null)
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(ContainingSurface);
			layer?.Remove(DistanceAdorner);

			DistanceAdorner = null;
		}
	}

	#endregion

	#region Overrides

	/// <summary>
	/// Passes every visual to the result callback; virtual so that derived thumbs can narrow the
	/// hit test.
	/// </summary>
	protected virtual HitTestFilterBehavior OnHitTestFilter(DependencyObject o)
	{
		return HitTestFilterBehavior.Continue;
	}

	protected virtual HitTestResultBehavior OnHitTestResultCallback(HitTestResult result)
	{
		// Takes a direct DesignerControl hit or its nearest DesignerControl ancestor, and stops at
		// the first match.
		var o = result.VisualHit as DesignerControl;
		if (o != null)
		{
			HitTestResult = o;
			return HitTestResultBehavior.Stop;
		}

		DesignerControl parent = result.VisualHit.GetParentOfBaseType<DesignerControl>();
		if (parent != null)
		{
			HitTestResult = parent;
			return HitTestResultBehavior.Stop;
		}

		return HitTestResultBehavior.Continue;
	}

	/// <summary>
	/// SnapToGrid does nothing while Ctrl is held alone or for an empty group; otherwise it moves
	/// the group edge in the clicked quadrant onto the grid.
	/// </summary>
	protected override void SnapToGrid()
	{
		// try snapping the controls to the grid
		if (Keyboard.Modifiers == ModifierKeys.Control)
			return;

		if (Controls.Length == 0)
			return;

		Rect[] controlRects = ControlHelper.GetControlRects(Controls);
		Rect controlsRect = ControlHelper.GetControlsRect(controlRects);

		Point mousePos = Mouse.GetPosition(ContainingSurface);
		double xx = mousePos.X - controlsRect.X;
		double yy = mousePos.Y - controlsRect.Y;
		// Snaps the edge nearest the pointer: the left or top edge if the pointer is in that half,
		// otherwise the right or bottom edge.
		bool left = xx < controlsRect.Width / 2;
		bool top = yy < controlsRect.Height / 2;

		double valLeft;
		if (left)
		{
			controlsRect.Left.SnapToGrid(out valLeft);
		}
		else
		{
			(controlsRect.Left + controlsRect.Width).SnapToGrid(out valLeft);
		}

		double valTop;
		if (top)
		{
			controlsRect.Top.SnapToGrid(out valTop);
		}
		else
		{
			(controlsRect.Top + controlsRect.Height).SnapToGrid(out valTop);
		}

		// restrict to canvas bounds
		valLeft = Math.Clamp(valLeft, -controlsRect.Left, Math.Max(0, ContainingSurface.ActualWidth - controlsRect.Right));
		// The snap result is used as an offset and clamped to the free room on each side; e.g.
		// Left 10 and Right 790 on an 800 surface allow [-10, 10].
		valTop = Math.Clamp(valTop, -controlsRect.Top, Math.Max(0, ContainingSurface.ActualHeight - controlsRect.Bottom));

		// when we actually moved, update controls
		if (valLeft != 0 || valTop != 0)
		{
			UpdateControls(controlRects, valLeft, valTop);
		}
	}

	/// <summary>
	/// controlRects must be parallel to Controls; each control is placed at its own rect shifted by
	/// the same delta, keeping its current actual size.
	/// </summary>
	protected virtual void UpdateControls(Rect[] controlRects, double deltaX, double deltaY)
	{
		for (int i = 0; i < Controls.Length; i++)
		{
			DesignerControl control = Controls[i];
			Rect controlRect = controlRects[i];

			double newLeft = deltaX + controlRect.Left;
			double newTop = deltaY + controlRect.Top;

			control.UpdateBounds(new Point(newLeft, newTop), new Size(control.ActualWidth, control.ActualHeight));
		}
	}

	#endregion
}
