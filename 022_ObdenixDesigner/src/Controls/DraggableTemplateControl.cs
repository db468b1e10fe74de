/*
 * Base for draggable templated controls. It runs InitializeTemplate and then UpdateVisual once, on
 * the first template application. It routes each drag event to an overridable Core method guarded
 * by CanDrag, and logs exceptions instead of letting them propagate.
 */
using System;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal abstract class DraggableTemplateControl : DraggableControl
{
	protected bool Ignore { get; set; }
	protected bool TemplateApplied { get; private set; }

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		// The flag keeps a re-applied template from initializing a second time.
		if (!TemplateApplied)
		{
			InitializeTemplate();
			TemplateApplied = true;
			UpdateVisual();
		}
	}

	protected virtual void InitializeTemplate()
	{
	}

	protected virtual void UpdateVisual()
	{
	}

	protected override void OnDragStarted(ControlDragStartedEventArgs e)
	{
		try
		{
			if (!CanDrag())
			{
				// Marks the drag refused so completion skips its Core call.
				Ignore = true;
				return;
			}
			OnDragStartedCore(this, e);
		}
		catch (Exception ex)
		{
			LogHelper.Error(ex);
		}
	}
	protected override void OnDragDelta(ControlDragDeltaEventArgs e)
	{
		try
		{
			if (!CanDrag())
			{
				Ignore = true;
				return;
			}
			OnDragDeltaCore(this, e);
		}
		catch (Exception ex)
		{
			LogHelper.Error(ex);
		}
	}

	protected override void OnDragCompleted(ControlDragCompletedEventArgs e)
	{
		try
		{
			if (!Ignore) OnDragCompletedCore(this, e);
		}
		catch (Exception ex)
		{
			LogHelper.Error(ex);
		}
		finally
		{
			// Clearing Ignore in finally lets the next drag start fresh, even after a refused or
			// failing one.
			Ignore = false;
		}
	}

	protected virtual bool CanDrag()
	{
		// Dragging is off unless a subclass overrides this.
		return false;
	}

	protected virtual void OnDragStartedCore(object sender, ControlDragStartedEventArgs e)
	{
	}
	protected virtual void OnDragDeltaCore(object sender, ControlDragDeltaEventArgs e)
	{
	}
	protected virtual void OnDragCompletedCore(object sender, ControlDragCompletedEventArgs e)
	{
	}
}
