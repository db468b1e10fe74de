/*
 * Registers two attached properties with static accessors for UIElements: a dragging flag that
 * defaults to false, and a drop position that defaults to Undefined.
 */
using System.Windows;

namespace Obdenix.Designer.Controls;

internal static class DragDropProperties
{
	public static readonly DependencyProperty IsBeingDraggedProperty =
		DependencyProperty.RegisterAttached(
			"IsBeingDragged",
			typeof(bool),
			typeof(DragDropProperties),
			new FrameworkPropertyMetadata(false));

	public static readonly DependencyProperty DropPositionForTargetProperty =
		DependencyProperty.RegisterAttached(
			"DropPositionForTarget",
			typeof(DropPosition),
			typeof (DragDropProperties),
			new FrameworkPropertyMetadata(DropPosition.Undefined));

	public static void SetIsBeingDragged(UIElement element, bool value)
	{
		element.SetValue(IsBeingDraggedProperty, value);
	}

	/// <summary>
	/// Reads IsBeingDraggedProperty, the value written by SetIsBeingDragged, and unboxes it as
	/// bool.
	/// </summary>
	public static bool GetPropertyScripts(UIElement element)
	{
		return (bool)element.GetValue(IsBeingDraggedProperty);
	}

	public static void SetDropPositionForTarget(UIElement element, DropPosition value)
	{
		element.SetValue(DropPositionForTargetProperty, value);
	}

	public static DropPosition GetDropPositionForTarget(UIElement element)
	{
		return (DropPosition)element.GetValue(DropPositionForTargetProperty);
	}
}
