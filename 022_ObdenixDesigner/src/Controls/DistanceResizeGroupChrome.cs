/*
 * Snaps the edges of a group of controls being resized to nearby baselines and shows distance
 * guides for the snap. Update works one axis at a time. For each axis it picks the closest usable
 * baseline within a scaled snap distance, choosing the edge from the resize direction. An
 * AddVisuals method then rewrites the ref position and size so that edge lands on the baseline,
 * and adds guides. Finally, the RemoveVisual calls use the shared removal flags in Context to
 * decide which guides go.
 */
using Obdenix.Designer.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal class DistanceResizeGroupChrome : DistanceGroupChrome
{
	public DistanceResizeGroupChrome(DesignerControl[] controls, BaselineCollection baselinesX, BaselineCollection baselinesY)
		: base(controls, baselinesX, baselinesY)
	{
	}

	protected override void InitializeTemplate()
	{
		base.InitializeTemplate();
		// The as cast leaves LayoutRoot null when the template has no Grid named LayoutRoot.
		LayoutRoot = base.GetTemplateChild("LayoutRoot") as Grid;
	}

	public override void Update(Direction direction, ref double x, ref double y, ref double width, ref double height)
	{
		// Returning here leaves the ref position and size and all guide visuals untouched.
		if (IgnoreDistanceSupport()) return;

		// Context mixes two spaces: GroupRect is in unscaled units like x and y, while Left, Top,
		// Right, Bottom and the snap distance are scaled to compare with baseline ScaledValue;
		// e.g. scale 1.5, x 100, width 40 gives Left 150, Right 210 and snap distance 30.
		Context context = new Context();
		context.ContentScale = ContainingDesigner.ContentScale;
		context.GroupWidth = (width * context.ContentScale);
		context.GroupHeight = (height * context.ContentScale);
		context.GroupRect = new Rect(x, y, width, height);
		context.GroupBounds = new Bounds(context.GroupRect, context.GroupRect.Scale(context.ContentScale));
		context.SurfaceWidth = ContainingSurface.ActualWidth * context.ContentScale;
		context.SurfaceHeight = ContainingSurface.ActualHeight * context.ContentScale;
		context.Left = x * context.ContentScale;
		context.Top = y * context.ContentScale;
		context.Right = context.Left + context.GroupWidth;
		context.Bottom = context.Top + context.GroupHeight;
		context.CenterX = context.Left + context.GroupWidth / 2.0;
		context.CenterY = context.Top + context.GroupHeight / 2.0;
		context.Distance = 20.0 * context.ContentScale;
		context.MarginWidth = 20 * context.ContentScale;

		MatchTypes matchTypesY = MatchTypes.None;
		MatchTypes matchTypesX = MatchTypes.None;
		// Starting at MaxValue lets the first in-range baseline win, and the strict less-than
		// below keeps the earliest of equally close baselines.
		double distanceY = double.MaxValue;
		double distanceX = double.MaxValue;

		Baseline baselineY = null;
		Baseline baselineX = null;
		foreach (Baseline baseline in BaselinesY)
		{
			double distance = 0.0;
			// None is handled as a top-edge move here, but no horizontal branch accepts None, so
			// no X baseline is ever chosen for it.
			if (direction == Direction.None || direction == Direction.NorthWest || direction == Direction.North || direction == Direction.NorthEast)
			{
				if (context.Top.IsCloseTo(baseline.ScaledValue, context.Distance, out distance))
				{
					// A baseline qualifies if it has any item that is not a bottom margin, or a
					// bottom margin of a control overlapping the group horizontally; a baseline
					// holding only margins of controls off to the side is skipped.
					if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlBottomMargin || context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)))
					{
						// Rejects a top snap if the group, keeping its current scaled height from
						// that baseline, would reach past the surface's bottom.
						if (baseline.ScaledValue + context.GroupHeight <= context.SurfaceHeight)
						{
							if (distance < distanceY)
							{
								matchTypesY = MatchTypes.Top;
								baselineY = baseline;
								distanceY = distance;
							}
						}
					}
				}
			}
			else if (direction == Direction.SouthWest || direction == Direction.South || direction == Direction.SouthEast)
			{
				if (context.Bottom.IsCloseTo(baseline.ScaledValue, context.Distance, out distance))
				{
					if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlTopMargin || context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)))
					{
						// Mirrors the top check: the group hung above the baseline must not rise
						// above zero.
						if (baseline.ScaledValue - context.GroupHeight >= 0)
						{
							if (distance < distanceY)
							{
								matchTypesY = MatchTypes.Bottom;
								baselineY = baseline;
								distanceY = distance;
							}
						}
					}
				}
			}
		}

		foreach (Baseline baseline in BaselinesX)
		{
			double distance = 0.0;
			if (direction == Direction.NorthWest || direction == Direction.West || direction == Direction.SouthWest)
			{
				if (context.Left.IsCloseTo(baseline.ScaledValue, context.Distance, out distance))
				{
					// Same rule on the other axis: right-margin items count only for controls
					// overlapping the group vertically.
					if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlRightMargin || context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)))
					{
						if (baseline.ScaledValue + context.GroupWidth <= context.SurfaceWidth)
						{
							if (distance < distanceX)
							{
								matchTypesX = MatchTypes.Left;
								baselineX = baseline;
								distanceX = distance;
							}
						}
					}
				}
			}
			else if (direction == Direction.NorthEast || direction == Direction.East || direction == Direction.SouthEast)
			{
				if (context.Right.IsCloseTo(baseline.ScaledValue, context.Distance, out distance))
				{
					if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlLeftMargin || context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)))
					{
						if (baseline.ScaledValue - context.GroupWidth >= 0)
						{
							if (distance < distanceX)
							{
								matchTypesX = MatchTypes.Right;
								baselineX = baseline;
								distanceX = distance;
							}
						}
					}
				}
			}
		}

		// The removal flags are shared by both axes, so they are reset before each one; AddVisuals
		// methods clear the flag for each guide they show.
		context.ResetRemovalFlags();

		if (baselineY != null)
		{
			if (matchTypesY == MatchTypes.Top)
				AddVisualsTop(baselineY, ref y, ref height, context);
			else if (matchTypesY == MatchTypes.Bottom)
				AddVisualsBottom(baselineY, ref y, ref height, context);
		}

		// A flags govern the top guides and B flags the bottom ones; the horizontal pass below
		// reuses A for left and B for right.
		this.RemoveVisual<DistanceResizeGroupChrome, Line>(this, c => c.GroupLineTop, context.RemoveGroupLineA);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.GroupMarginTop, context.RemoveGroupMarginA);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.SurfaceMarginTop, context.RemoveSurfaceMarginA);
		this.RemoveVisual<DistanceResizeGroupChrome, Line>(this, c => c.GroupLineBottom, context.RemoveGroupLineB);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.GroupMarginBottom, context.RemoveGroupMarginB);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.SurfaceMarginBottom, context.RemoveSurfaceMarginB);

		context.ResetRemovalFlags();

		if (baselineX != null)
		{
			if (matchTypesX == MatchTypes.Left)
				AddVisualsLeft(baselineX, ref x, ref width, context);
			else if (matchTypesX == MatchTypes.Right)
				AddVisualsRight(baselineX, ref x, ref width, context);
		}

		this.RemoveVisual<DistanceResizeGroupChrome, Line>(this, c => c.GroupLineLeft, context.RemoveGroupLineA);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.GroupMarginLeft, context.RemoveGroupMarginA);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.SurfaceMarginLeft, context.RemoveSurfaceMarginA);
		this.RemoveVisual<DistanceResizeGroupChrome, Line>(this, c => c.GroupLineRight, context.RemoveGroupLineB);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.GroupMarginRight, context.RemoveGroupMarginB);
		this.RemoveVisual<DistanceResizeGroupChrome, Border>(this, c => c.SurfaceMarginRight, context.RemoveSurfaceMarginB);
	}

	/// <summary>
	/// Three independent checks run in order, and each later match overwrites y and height, so a
	/// control edge or margin match wins over the surface margin. Height is measured from the
	/// unchanged GroupRect.Bottom, keeping the bottom edge fixed; e.g. bottom 100 and baseline 25
	/// give y 25, height 75.
	/// </summary>
	private void AddVisualsTop(Baseline baseline, ref double y, ref double height, Context context)
	{
		if (baseline.Contains(BaselineItemTypes.SurfaceTopMargin))
		{
			y = 20.0;
			height = context.GroupRect.Bottom - baseline.Value;
			// Because baseline is passed by ref it may be replaced, and the item lookups below
			// then read that replacement.
			BaselinesY.SetIfContains(y, ref baseline);
			context.RemoveSurfaceMarginA = false;
			AddSurfaceMarginTop(context);
		}

		var items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom, BaselineItemTypes.ControlCenter);
		if (items.Length > 0)
		{
			y = baseline.Value;
			height = context.GroupRect.Bottom - baseline.Value;
			context.RemoveGroupLineA = false;
			AddGroupLineTop(context, items, baseline.ScaledValue);
		}

		items = baseline.GetItems(BaselineItemTypes.ControlBottomMargin);
		if (items.Length > 0)
		{
			// Only bottom margins of controls overlapping the group horizontally cause a snap and
			// a margin guide.
			var matches = items.Where(i => context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)).ToArray();
			if (matches.Length > 0)
			{
				y = baseline.Value;
				height = context.GroupRect.Bottom - baseline.Value;
				context.RemoveGroupMarginA = false;
				AddGroupMarginTop(context, matches, baseline.ScaledValue);
			}
		}
	}

	/// <summary>
	/// Only height changes here, so the top edge stays at GroupRect.Top; e.g. top 30 and baseline
	/// 120 give height 90.
	/// </summary>
	private void AddVisualsBottom(Baseline baseline, ref double y, ref double height, Context context)
	{
		if (baseline.Contains(BaselineItemTypes.SurfaceBottomMargin))
		{
			height = ContainingSurface.ActualHeight - 20.0 - context.GroupRect.Top;
			// y + height is the new bottom edge, 20 units above the surface's bottom.
			BaselinesY.SetIfContains(y + height, ref baseline);
			context.RemoveSurfaceMarginB = false;
			AddSurfaceMarginBottom(context);
		}

		var items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom, BaselineItemTypes.ControlCenter);
		if (items.Length > 0)
		{
			height = baseline.Value - context.GroupRect.Top;
			context.RemoveGroupLineB = false;
			AddGroupLineBottom(context, items, baseline.ScaledValue);
		}

		items = baseline.GetItems(BaselineItemTypes.ControlTopMargin);
		if (items.Length > 0)
		{
			var matches = items.Where(i => context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)).ToArray();
			if (matches.Length > 0)
			{
				height = baseline.Value - context.GroupRect.Top;
				context.RemoveGroupMarginB = false;
				AddGroupMarginBottom(context, matches, baseline.ScaledValue);
			}
		}
	}

	/// <summary>
	/// Horizontal counterpart of AddVisualsTop: the right edge stays at GroupRect.Right and margin
	/// matches need vertical overlap.
	/// </summary>
	private void AddVisualsLeft(Baseline baseline, ref double x, ref double width, Context context)
	{
		if (baseline.Contains(BaselineItemTypes.SurfaceLeftMargin))
		{
			x = 20.0;
			width = context.GroupRect.Right - baseline.Value;
			BaselinesX.SetIfContains(x, ref baseline);
			context.RemoveSurfaceMarginA = false;
			AddSurfaceMarginLeft(context);
		}

		var items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight, BaselineItemTypes.ControlCenter);
		if (items.Length > 0)
		{
			x = baseline.Value;
			width = context.GroupRect.Right - baseline.Value;
			context.RemoveGroupLineA = false;
			AddGroupLineLeft(context, items, baseline.ScaledValue);
		}

		items = baseline.GetItems(BaselineItemTypes.ControlRightMargin);
		if (items.Length > 0)
		{
			var matches = items.Where(i => context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)).ToArray();
			if (matches.Length > 0)
			{
				x = baseline.Value;
				width = context.GroupRect.Right - baseline.Value;
				context.RemoveGroupMarginA = false;
				AddGroupMarginLeft(context, matches, baseline.ScaledValue);
			}
		}
	}

	/// <summary>
	/// Horizontal counterpart of AddVisualsBottom: x is left as is and only width moves the right
	/// edge.
	/// </summary>
	private void AddVisualsRight(Baseline baseline, ref double x, ref double width, Context context)
	{
		if (baseline.Contains(BaselineItemTypes.SurfaceRightMargin))
		{
			width = ContainingSurface.ActualWidth - 20.0 - context.GroupRect.Left;
			BaselinesX.SetIfContains(x + width, ref baseline);
			context.RemoveSurfaceMarginB = false;
			AddSurfaceMarginRight(context);
		}

		var items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight, BaselineItemTypes.ControlCenter);
		if (items.Length > 0)
		{
			width = baseline.Value - context.GroupRect.Left;
			context.RemoveGroupLineB = false;
			AddGroupLineRight(context, items, baseline.ScaledValue);
		}

		items = baseline.GetItems(BaselineItemTypes.ControlLeftMargin);
		if (items.Length > 0)
		{
			// Width is set here before the overlap filter, so the right edge moves to this
			// baseline even when no left margin overlaps vertically; the guide is added only for
			// overlapping ones.
			width = baseline.Value - context.GroupRect.Left;
			var matches = items.Where(i => context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)).ToArray();
			if (matches.Length > 0)
			{
				context.RemoveGroupMarginB = false;
				AddGroupMarginRight(context, matches, baseline.ScaledValue);
			}
		}
	}
}
