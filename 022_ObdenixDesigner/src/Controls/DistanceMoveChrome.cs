/*
 * Snaps a control being dragged to nearby alignment baselines and shows guide lines and margin
 * markers for the match. Update scales the proposed x and y by the designer's content scale. On
 * each axis it picks the closest baseline within 20 scaled units that the control's top, bottom or
 * center (left, right or center) can reach, and hands it to the matching AddVisuals helper with
 * master set. That helper rewrites y or x through ref, and the other two edges are then looked up
 * at the snapped position and drawn as secondary matches. A shared Context carries the scaled
 * geometry and the removal flags that decide which guide visuals are cleared after each axis.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls;

internal class DistanceMoveChrome : DistanceChrome
{
    public DistanceMoveChrome(DesignerControl control, BaselineCollection baselinesX, BaselineCollection baselinesY)
        : base(control, baselinesX, baselinesY)
    {
    }

    /// <summary>
    /// Besides the base template setup, keeps the template's LayoutRoot part as a Grid; the as-cast
    /// leaves it null if the part is absent or is not a Grid.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        this.LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
    }

    public override void Update(ref double x, ref double y)
    {
        // When distance support is ignored the method returns before touching x or y, so the
        // caller's proposed position stays unchanged and no guide visuals are added or removed.
        if (IgnoreDistanceSupport())
            return;

        // All comparisons below run in scaled units: x and y arrive unscaled and are multiplied by
        // ContentScale. With scale 2, x 50 and width 100, Left is 100, ControlWidth 200, Right
        // 300, CenterX 200, and the snap range Distance is 40.
        var context = new Context();
        context.ContentScale = ContainingDesigner.ContentScale;
        context.ControlWidth = Control.ActualWidth * context.ContentScale;
        context.ControlHeight = Control.ActualHeight * context.ContentScale;
        context.ControlRect = Control.GetBoundsRelativeTo(ContainingSurface);
        // ControlBounds pairs the unscaled rectangle with its scaled copy; ScaledValue is used for
        // overlap tests against baseline items, and Value is used for the center offset.
        context.ControlBounds = new Bounds(context.ControlRect, context.ControlRect.Scale(context.ContentScale));
        context.SurfaceWidth = ContainingSurface.ActualWidth * context.ContentScale;
        context.SurfaceHeight = ContainingSurface.ActualHeight * context.ContentScale;
        context.Left = x * context.ContentScale;
        context.Top = y * context.ContentScale;
        context.Right = context.Left + context.ControlWidth;
        context.Bottom = context.Top + context.ControlHeight;
        context.CenterX = context.Left + (context.ControlWidth / 2);
        context.CenterY = context.Top + (context.ControlHeight / 2);
        context.Distance = 20 * context.ContentScale;
        context.MarginWidth = 20 * context.ContentScale;
        MatchTypes matchVertical = MatchTypes.None;
        MatchTypes matchHorizontal = MatchTypes.None;
        // The best match per axis starts at double.MaxValue, so the first baseline within range
        // wins. Later ones replace it only with a strictly smaller distance, so on a tie the
        // earlier baseline is kept, and within one baseline the earlier of top, bottom and center
        // is kept.
        var matchVerticalDistance = double.MaxValue;
        var matchHorizontalDistance = double.MaxValue;
        Baseline matchVerticalBaseline = null;
        Baseline matchHorizontalBaseline = null;

        foreach (var item in BaselinesY)
        {
            if (context.Top.IsCloseTo(item.ScaledValue, context.Distance, out var distance))
            {
                // A top match needs the baseline to hold at least one item other than a
                // ControlBottomMargin, or a bottom margin whose scaled bounds overlap the control
                // horizontally, so another control's margin only counts when the two share a
                // column. The control must also still fit above the surface's bottom edge when its
                // top rests on the baseline.
                if (item.Items.Any(i =>
                    i.Type != BaselineItemTypes.ControlBottomMargin || context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)) &&
                    item.ScaledValue + context.ControlHeight <= context.SurfaceHeight && distance < matchVerticalDistance)
                {
                    matchVertical = MatchTypes.Top;
                    matchVerticalBaseline = item;
                    matchVerticalDistance = distance;
                }
            }

            if (context.Bottom.IsCloseTo(item.ScaledValue, context.Distance, out distance))
            {
                // Mirror of the top case: another control's top margin only counts with horizontal
                // overlap, and the control's height must fit between the surface top and the
                // baseline.
                if (item.Items.Any(i =>
                    i.Type != BaselineItemTypes.ControlTopMargin || context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)) &&
                    item.ScaledValue - context.ControlHeight >= 0 && distance < matchVerticalDistance)
                {
                    matchVertical = MatchTypes.Bottom;
                    matchVerticalBaseline = item;
                    matchVerticalDistance = distance;
                }
            }

            if (context.CenterY.IsCloseTo(item.ScaledValue, context.Distance, out distance))
            {
                // Centers snap only to baselines carrying a ControlCenter item, with no
                // surface-size check.
                if (item.Items.Any(i => i.Type == BaselineItemTypes.ControlCenter) && distance < matchVerticalDistance)
                {
                    matchVertical = MatchTypes.Center;
                    matchVerticalBaseline = item;
                    matchVerticalDistance = distance;
                }
            }
        }

        // Same search on the horizontal axis; here margin items must overlap the control
        // vertically (IntersectY), and the width is checked against the surface width.
        foreach (var item in BaselinesX)
        {
            if (context.Left.IsCloseTo(item.ScaledValue, context.Distance, out var distance))
            {
                if (item.Items.Any(i =>
                    i.Type != BaselineItemTypes.ControlRightMargin || context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)) &&
                    item.ScaledValue + context.ControlWidth <= context.SurfaceWidth && distance < matchHorizontalDistance)
                {
                    matchHorizontal = MatchTypes.Left;
                    matchHorizontalBaseline = item;
                    matchHorizontalDistance = distance;
                }
            }

            if (context.Right.IsCloseTo(item.ScaledValue, context.Distance, out distance))
            {
                if (item.Items.Any(i =>
                    i.Type != BaselineItemTypes.ControlLeftMargin || context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)) &&
                    item.ScaledValue - context.ControlWidth >= 0 && distance < matchHorizontalDistance)
                {
                    matchHorizontal = MatchTypes.Right;
                    matchHorizontalBaseline = item;
                    matchHorizontalDistance = distance;
                }
            }

            if (context.CenterX.IsCloseTo(item.ScaledValue, context.Distance, out distance))
            {
                if (item.Items.Any(i => i.Type == BaselineItemTypes.ControlCenter) && distance < matchHorizontalDistance)
                {
                    matchHorizontal = MatchTypes.Center;
                    matchHorizontalBaseline = item;
                    matchHorizontalDistance = distance;
                }
            }
        }

        // The vertical and horizontal passes share the A and B removal flags (top/left and
        // bottom/right) in one Context, so the flags are reset before each pass. The AddVisuals
        // helpers clear the flags for the visuals they draw, and the RemoveVisual calls after the
        // pass use whatever flags remain.
        context.ResetRemovalFlags();

        if (matchVerticalBaseline != null)
        {
            if (matchVertical == MatchTypes.Top)
            {
                // The master call may move y, for example to the surface margin, and the secondary
                // edges are then looked up from the new y. The baseline indexer takes unscaled
                // values and can yield null, hence the checks. Secondary calls pass master false,
                // so they never jump to a surface margin but may still set y from their own
                // baseline.
                AddVisualsTop(matchVerticalBaseline, true, ref y, context);

                matchVerticalBaseline = BaselinesY[y + (Control.ActualHeight / 2)];

                if (matchVerticalBaseline != null)
                    AddVisualsCenterY(matchVerticalBaseline, false, ref y, context);

                matchVerticalBaseline = BaselinesY[y + Control.ActualHeight];

                if (matchVerticalBaseline != null)
                    AddVisualsBottom(matchVerticalBaseline, false, ref y, context);
            }
            else if (matchVertical == MatchTypes.Bottom)
            {
                // For a bottom match, the secondary lookups use the center and top derived from
                // the y that AddVisualsBottom set.
                AddVisualsBottom(matchVerticalBaseline, true, ref y, context);

                matchVerticalBaseline = BaselinesY[y + (Control.ActualHeight / 2)];

                if (matchVerticalBaseline != null)
                    AddVisualsCenterY(matchVerticalBaseline, false, ref y, context);

                matchVerticalBaseline = BaselinesY[y];

                if (matchVerticalBaseline != null)
                    AddVisualsTop(matchVerticalBaseline, false, ref y, context);
            }
            else if (matchVertical == MatchTypes.Center)
            {
                AddVisualsCenterY(matchVerticalBaseline, true, ref y, context);

                matchVerticalBaseline = BaselinesY[y];

                if (matchVerticalBaseline != null)
                    AddVisualsTop(matchVerticalBaseline, false, ref y, context);

                matchVerticalBaseline = BaselinesY[y + Control.ActualHeight];

                if (matchVerticalBaseline != null)
                    AddVisualsBottom(matchVerticalBaseline, false, ref y, context);
            }
        }

        // RemoveVisual receives each vertical flag; a visual whose flag the pass above left set is
        // the one targeted for removal.
        RemoveVisual<DistanceMoveChrome, Line>(this, c => c.ControlLineCenterY, context.RemoveControlLineCenterY);

        RemoveVisual<DistanceMoveChrome, Line>(this, c => c.ControlLineTop, context.RemoveControlLineA);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.ControlMarginTop, context.RemoveControlMarginA);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.SurfaceMarginTop, context.RemoveSurfaceMarginA);

        RemoveVisual<DistanceMoveChrome, Line>(this, c => c.ControlLineBottom, context.RemoveControlLineB);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.ControlMarginBottom, context.RemoveControlMarginB);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.SurfaceMarginBottom, context.RemoveSurfaceMarginB);

        context.ResetRemovalFlags();

        // Horizontal pass, with the same master-then-secondary order as the vertical one but using
        // x and control widths.
        if (matchHorizontalBaseline != null)
        {
            if (matchHorizontal == MatchTypes.Left)
            {
                AddVisualsLeft(matchHorizontalBaseline, true, ref x, context);

                matchHorizontalBaseline = BaselinesX[x + (Control.ActualWidth / 2)];

                if (matchHorizontalBaseline != null)
                    AddVisualsCenterX(matchHorizontalBaseline, false, ref x, context);

                matchHorizontalBaseline = BaselinesX[x + Control.ActualWidth];

                if (matchHorizontalBaseline != null)
                    AddVisualsRight(matchHorizontalBaseline, false, ref x, context);
            }
            else if (matchHorizontal == MatchTypes.Right)
            {
                AddVisualsRight(matchHorizontalBaseline, true, ref x, context);

                matchHorizontalBaseline = BaselinesX[x + (Control.ActualWidth / 2)];

                if (matchHorizontalBaseline != null)
                    AddVisualsCenterX(matchHorizontalBaseline, false, ref x, context);

                matchHorizontalBaseline = BaselinesX[x];

                if (matchHorizontalBaseline != null)
                    AddVisualsLeft(matchHorizontalBaseline, false, ref x, context);
            }
            else if (matchHorizontal == MatchTypes.Center)
            {
                AddVisualsCenterX(matchHorizontalBaseline, true, ref x, context);

                matchHorizontalBaseline = BaselinesX[x];

                if (matchHorizontalBaseline != null)
                    AddVisualsLeft(matchHorizontalBaseline, false, ref x, context);

                matchHorizontalBaseline = BaselinesX[x + Control.ActualWidth];

                if (matchHorizontalBaseline != null)
                    AddVisualsRight(matchHorizontalBaseline, false, ref x, context);
            }
        }

        // Horizontal visuals are checked against the same A and B flags that were reset just
        // before this pass.
        RemoveVisual<DistanceMoveChrome, Line>(this, c => c.ControlLineCenterX, context.RemoveControlLineCenterX);

        RemoveVisual<DistanceMoveChrome, Line>(this, c => c.ControlLineLeft, context.RemoveControlLineA);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.ControlMarginLeft, context.RemoveControlMarginA);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.SurfaceMarginLeft, context.RemoveSurfaceMarginA);

        RemoveVisual<DistanceMoveChrome, Line>(this, c => c.ControlLineRight, context.RemoveControlLineB);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.ControlMarginRight, context.RemoveControlMarginB);
        RemoveVisual<DistanceMoveChrome, Border>(this, c => c.SurfaceMarginRight, context.RemoveSurfaceMarginB);
    }

    /// <summary>
    /// Handles a match on the control's top edge and may write y in unscaled units. For a surface
    /// margin, only the master call jumps y to 20, the fixed gap from the surface top, and
    /// SetIfContains may swap baseline for the collection's entry at that y so the later checks use
    /// it.
    /// </summary>
    private void AddVisualsTop(Baseline baseline, bool master, ref double y, Context context)
    {
        if (baseline.Contains(BaselineItemTypes.SurfaceTopMargin))
        {
            if (master)
            {
                y = 20;

                BaselinesY.SetIfContains(y, ref baseline);
            }

            context.RemoveSurfaceMarginA = false;

            AddSurfaceMarginTop(context);
        }

        // For edges and centers of other controls on this baseline, the top is aligned to the
        // baseline directly.
        BaselineItem[] items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom, BaselineItemTypes.ControlCenter);

        if (items.Length != 0)
        {
            y = baseline.Value;
            context.RemoveControlLineA = false;

            AddControlLineTop(context, items, baseline.ScaledValue);
        }

        // For bottom margins of other controls, y snaps to the baseline whenever any exist, but
        // the margin marker is drawn only for those overlapping the control horizontally; if none
        // overlap, RemoveControlMarginA stays set.
        items = baseline.GetItems(BaselineItemTypes.ControlBottomMargin);

        if (items.Length != 0)
        {
            y = baseline.Value;
            BaselineItem[] items2 = items.Where(i => context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)).ToArray();

            if (items2.Length != 0)
            {
                context.RemoveControlMarginA = false;
                AddControlMarginTop(context, items2, baseline.ScaledValue);
            }
        }
    }

    /// <summary>
    /// Bottom-edge counterpart of AddVisualsTop, using flags B. Master snapping to the surface
    /// margin puts the bottom 20 above the surface's bottom edge: a surface height of 600 and a
    /// control height of 100 give y 480 and a bottom at 580, and that bottom value is what
    /// SetIfContains looks up.
    /// </summary>
    private void AddVisualsBottom(Baseline baseline, bool master, ref double y, Context context)
    {
        if (baseline.Contains(BaselineItemTypes.SurfaceBottomMargin))
        {
            if (master)
            {
                y = ContainingSurface.ActualHeight - Control.ActualHeight - 20;

                BaselinesY.SetIfContains(y + Control.ActualHeight, ref baseline);
            }

            context.RemoveSurfaceMarginB = false;

            AddSurfaceMarginBottom(context);
        }

        BaselineItem[] items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom, BaselineItemTypes.ControlCenter);

        if (items.Length != 0)
        {
            // y is the top, so the control height is subtracted: a baseline of 300 and a height of
            // 100 give y 200.
            y = baseline.Value - Control.ActualHeight;
            context.RemoveControlLineB = false;

            AddControlLineBottom(context, items, baseline.ScaledValue);
        }

        // Unlike the top case, y moves here only when at least one top margin overlaps the control
        // horizontally.
        items = baseline.GetItems(BaselineItemTypes.ControlTopMargin);

        if (items.Length != 0)
        {
            BaselineItem[] items2 = items.Where(i => context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)).ToArray();

            if (items2.Length != 0)
            {
                y = baseline.Value - Control.ActualHeight;
                context.RemoveControlMarginB = false;

                AddControlMarginBottom(context, items2, baseline.ScaledValue);
            }
        }
    }

    /// <summary>
    /// Aligns the control's vertical center; master is not read, since a center has no surface
    /// margin. The half height comes from the unscaled bounds rectangle: a baseline of 250 and a
    /// height of 100 give y 200.
    /// </summary>
    private void AddVisualsCenterY(Baseline baseline, bool master, ref double y, Context context)
    {
        BaselineItem[] items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom, BaselineItemTypes.ControlCenter);

        if (items.Length != 0)
        {
            y = baseline.Value - context.ControlBounds.Value.Height / 2;
            context.RemoveControlLineCenterY = false;
            AddControlLineCenterY(context, items, baseline.ScaledValue);
        }
    }

    /// <summary>
    /// Horizontal counterpart of AddVisualsCenterY, subtracting half the bounds width from the
    /// baseline.
    /// </summary>
    private void AddVisualsCenterX(Baseline baseline, bool master, ref double x, Context context)
    {
        BaselineItem[] items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight, BaselineItemTypes.ControlCenter);

        if (items.Length != 0)
        {
            x = baseline.Value - context.ControlBounds.Value.Width / 2;
            context.RemoveControlLineCenterX = false;

            AddControlLineCenterX(context, items, baseline.ScaledValue);
        }
    }

    /// <summary>
    /// Left-edge counterpart of AddVisualsTop, sharing flags A. The master surface-margin snap sets
    /// x to 20, and right margins of other controls must overlap vertically to be drawn.
    /// </summary>
    private void AddVisualsLeft(Baseline baseline, bool master, ref double x, Context context)
    {
        if (baseline.Contains(BaselineItemTypes.SurfaceLeftMargin))
        {
            if (master)
            {
                x = 20;

                BaselinesX.SetIfContains(x, ref baseline);
            }

            context.RemoveSurfaceMarginA = false;

            AddSurfaceMarginLeft(context);
        }

        BaselineItem[] items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight, BaselineItemTypes.ControlCenter);

        if (items.Length != 0)
        {
            x = baseline.Value;
            context.RemoveControlLineA = false;

            AddControlLineLeft(context, items, baseline.ScaledValue);
        }

        items = baseline.GetItems(BaselineItemTypes.ControlRightMargin);

        if (items.Length != 0)
        {
            x = baseline.Value;
            BaselineItem[] items2 = items.Where(i => context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)).ToArray();

            if (items2.Length != 0)
            {
                context.RemoveControlMarginA = false;
                AddControlMarginLeft(context, items2, baseline.ScaledValue);
            }
        }
    }

    /// <summary>
    /// Right-edge counterpart of AddVisualsBottom: the master snap leaves 20 units between the
    /// control's right edge and the surface's, and x is the baseline minus the control width.
    /// </summary>
    private void AddVisualsRight(Baseline baseline, bool master, ref double x, Context context)
    {
        if (baseline.Contains(BaselineItemTypes.SurfaceRightMargin))
        {
            if (master)
            {
                x = ContainingSurface.ActualWidth - Control.ActualWidth - 20;

                BaselinesX.SetIfContains(x + Control.ActualWidth, ref baseline);
            }

            context.RemoveSurfaceMarginB = false;

            AddSurfaceMarginRight(context);
        }

        BaselineItem[] items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight, BaselineItemTypes.ControlCenter);

        if (items.Length != 0)
        {
            x = baseline.Value - Control.ActualWidth;
            context.RemoveControlLineB = false;

            AddControlLineRight(context, items, baseline.ScaledValue);
        }

        items = baseline.GetItems(BaselineItemTypes.ControlLeftMargin);

        if (items.Length != 0)
        {
            BaselineItem[] items2 = items.Where(i => context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)).ToArray();

            if (items2.Length != 0)
            {
                // As on the bottom edge, x moves only when an overlapping left margin exists.
                x = baseline.Value - Control.ActualWidth;
                context.RemoveControlMarginB = false;

                AddControlMarginRight(context, items2, baseline.ScaledValue);
            }
        }
    }
}
