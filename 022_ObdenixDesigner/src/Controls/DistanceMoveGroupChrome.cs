/*
 * Snaps a group of controls being moved to nearby horizontal and vertical baselines and shows the
 * matching guide lines and margin markers. Update works on the unscaled position x, y, scales it
 * by the designer's ContentScale, and on each axis picks the closest baseline within the snap
 * distance, checking the group's top, bottom and center (or left, right and center) edges. The
 * AddVisuals methods then rewrite x or y through ref, show their visuals and clear removal flags
 * in the shared Context. Each axis also looks up the baselines at the group's other edges after
 * the snap, and then clears its stale visuals before the other axis starts.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Linq;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Chrome for a moved group of controls: unlike single-control chrome, the group is measured
    /// through its combined bounding rectangle.
    /// </summary>
    internal class DistanceMoveGroupChrome : DistanceGroupChrome
    {
        public DistanceMoveGroupChrome(DesignerControl[] controls, BaselineCollection baselinesX,
            BaselineCollection baselinesY) : base(controls, baselinesX, baselinesY)
        {
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The as-cast leaves LayoutRoot null if the template has no Grid named LayoutRoot; the
            // base template is set up first.
            LayoutRoot = GetTemplateChild("LayoutRoot") as System.Windows.Controls.Grid;
        }

        /// <summary>
        /// x and y are the group's proposed unscaled top-left; on return they hold the snapped
        /// position, or stay unchanged when nothing matches.
        /// </summary>
        public override void Update(ref double x, ref double y)
        {
            // Returning here leaves x, y and every visual exactly as they were.
            if (IgnoreDistanceSupport())
                return;

            // The group is handled as the union rectangle of all its controls, so the snap checks
            // use its overall width and height.
            var controlRects = ControlHelper.GetControlRects(Controls);
            var controlsRect = ControlHelper.GetControlsRect(controlRects);

            // Context holds the scaled geometry and removal flags shared by Update and every
            // AddVisuals method.
            var context = new Context
            {
                ContentScale = ContainingDesigner.ContentScale,
            };

            context.GroupWidth = controlsRect.Width * context.ContentScale;
            context.GroupHeight = controlsRect.Height * context.ContentScale;
            context.GroupRect = controlsRect;
            // Bounds keeps the unscaled rectangle alongside its scaled copy; the intersection
            // tests use the scaled one and the center methods use the unscaled one.
            context.GroupBounds = new Bounds(context.GroupRect, context.GroupRect.Scale(context.ContentScale));
            context.SurfaceWidth = ContainingSurface.ActualWidth * context.ContentScale;
            context.SurfaceHeight = ContainingSurface.ActualHeight * context.ContentScale;
            // Edges are computed from the proposed x, y rather than from the controls' current
            // rects; e.g. x = 100 at ContentScale 1.5 gives Left = 150.
            context.Left = x * context.ContentScale;
            context.Top = y * context.ContentScale;
            context.Right = context.Left + context.GroupWidth;
            context.Bottom = context.Top + context.GroupHeight;
            context.CenterX = context.Left + context.GroupWidth / 2;
            context.CenterY = context.Top + context.GroupHeight / 2;
            // The snap distance is 20 units scaled, so at ContentScale 1.5 a baseline snaps when
            // an edge is within 30 scaled units of it.
            context.Distance = 20.0 * context.ContentScale;
            context.MarginWidth = 20.0 * context.ContentScale;

            var matchY = MatchTypes.None;
            var matchX = MatchTypes.None;
            // The minimums start at MaxValue so the first baseline in range always wins; later
            // ones must be strictly closer, so on a tie the earlier candidate (top before bottom
            // before center) is kept.
            var minDistanceY = double.MaxValue;
            var minDistanceX = double.MaxValue;
            Baseline resultBaselineY = null;
            Baseline resultBaselineX = null;

            foreach (var baselineY in BaselinesY)
            {
                // IsCloseTo reports through distance how far the edge is from the baseline; that
                // value is compared across all baselines.
                if (context.Top.IsCloseTo(baselineY.ScaledValue, context.Distance, out var distance))
                {
                    // A baseline qualifies if any of its items is something other than a
                    // bottom-margin item, or is a bottom-margin item whose control overlaps the
                    // group horizontally. The group must also still fit above the surface's bottom
                    // edge once its top sits on the baseline.
                    if (baselineY.Items.Any(i =>
                            i.Type != BaselineItemTypes.ControlBottomMargin ||
                            context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)) &&
                        baselineY.ScaledValue + context.GroupHeight <= context.SurfaceHeight &&
                        distance < minDistanceY)
                    {
                        matchY = MatchTypes.Top;
                        resultBaselineY = baselineY;
                        minDistanceY = distance;
                    }
                }

                if (context.Bottom.IsCloseTo(baselineY.ScaledValue, context.Distance, out distance))
                {
                    // Mirror of the top check: top-margin items count only when they overlap the
                    // group horizontally, and snapping the bottom here must not push the group's
                    // top above 0.
                    if (baselineY.Items.Any(i =>
                            i.Type != BaselineItemTypes.ControlTopMargin ||
                            context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)) &&
                        baselineY.ScaledValue - context.GroupHeight >= 0 &&
                        distance < minDistanceY)
                    {
                        matchY = MatchTypes.Bottom;
                        resultBaselineY = baselineY;
                        minDistanceY = distance;
                    }
                }

                if (context.CenterY.IsCloseTo(baselineY.ScaledValue, context.Distance, out distance))
                {
                    // Center snapping needs a control-center item on the baseline and has no
                    // surface-fit check.
                    if (baselineY.Items.Any(i => i.Type == BaselineItemTypes.ControlCenter) &&
                        distance < minDistanceY)
                    {
                        matchY = MatchTypes.Center;
                        resultBaselineY = baselineY;
                        minDistanceY = distance;
                    }
                }
            }

            foreach (var baselineX in BaselinesX)
            {
                // Same rules as the Y loop with the axes swapped: right-margin items need vertical
                // overlap, and the group must fit within the surface width.
                if (context.Left.IsCloseTo(baselineX.ScaledValue, context.Distance, out var distance))
                {
                    if (baselineX.Items.Any(i =>
                            i.Type != BaselineItemTypes.ControlRightMargin ||
                            context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)) &&
                        baselineX.ScaledValue + context.GroupWidth <= context.SurfaceWidth &&
                        distance < minDistanceX)
                    {
                        matchX = MatchTypes.Left;
                        resultBaselineX = baselineX;
                        minDistanceX = distance;
                    }
                }

                if (context.Right.IsCloseTo(baselineX.ScaledValue, context.Distance, out distance))
                {
                    if (baselineX.Items.Any(i =>
                            i.Type != BaselineItemTypes.ControlLeftMargin ||
                            context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)) &&
                        baselineX.ScaledValue - context.GroupWidth >= 0 &&
                        distance < minDistanceX)
                    {
                        matchX = MatchTypes.Right;
                        resultBaselineX = baselineX;
                        minDistanceX = distance;
                    }
                }

                if (context.CenterX.IsCloseTo(baselineX.ScaledValue, context.Distance, out distance))
                {
                    if (baselineX.Items.Any(i => i.Type == BaselineItemTypes.ControlCenter) &&
                        distance < minDistanceX)
                    {
                        matchX = MatchTypes.Center;
                        resultBaselineX = baselineX;
                        minDistanceX = distance;
                    }
                }
            }

            // Every AddVisuals method clears a removal flag when it shows that visual; the
            // RemoveVisual calls below then get, for each visual, whether it was re-added in this
            // pass.
            context.ResetRemovalFlags();

            if (resultBaselineY != null)
            {
                if (matchY == MatchTypes.Top)
                {
                    // The master call can move y onto the chosen baseline; the lookups after it
                    // use the new y. For example, with y = 100 and height 60, center and bottom
                    // are looked up at 130 and 160.
                    AddVisualsTop(resultBaselineY, true, ref y, context);

                    // The indexer is keyed by the unscaled coordinate and returns null where no
                    // baseline exists, so the secondary visuals are shown only for edges that land
                    // exactly on one.
                    resultBaselineY = BaselinesY[y + controlsRect.Height / 2];
                    if (resultBaselineY != null)
                        AddVisualsCenterY(resultBaselineY, false, ref y, context);

                    resultBaselineY = BaselinesY[y + controlsRect.Height];
                    if (resultBaselineY != null)
                        AddVisualsBottom(resultBaselineY, false, ref y, context);
                }
                else if (matchY == MatchTypes.Bottom)
                {
                    // After a bottom snap, y is the group's top, so the center lookup uses y +
                    // height / 2 and the top lookup uses y itself.
                    AddVisualsBottom(resultBaselineY, true, ref y, context);

                    resultBaselineY = BaselinesY[y + controlsRect.Height / 2];
                    if (resultBaselineY != null)
                        AddVisualsCenterY(resultBaselineY, false, ref y, context);

                    resultBaselineY = BaselinesY[y];
                    if (resultBaselineY != null)
                        AddVisualsTop(resultBaselineY, false, ref y, context);
                }
                else if (matchY == MatchTypes.Center)
                {
                    // After a center snap, the top and bottom edges are checked for coinciding
                    // baselines so their guides also show.
                    AddVisualsCenterY(resultBaselineY, true, ref y, context);

                    resultBaselineY = BaselinesY[y];
                    if (resultBaselineY != null)
                        AddVisualsTop(resultBaselineY, false, ref y, context);

                    resultBaselineY = BaselinesY[y + controlsRect.Height];
                    if (resultBaselineY != null)
                        AddVisualsBottom(resultBaselineY, false, ref y, context);
                }
            }

            // Each Y-axis visual is passed the flag its AddVisuals method would have cleared;
            // GroupLineTop and GroupMarginTop share the A flags, and the bottom visuals share the
            // B flags.
            RemoveVisual(this, c => c.GroupLineCenterY, context.RemoveGroupLineCenterY);
            RemoveVisual(this, c => c.GroupLineTop, context.RemoveGroupLineA);
            RemoveVisual(this, c => c.GroupMarginTop, context.RemoveGroupMarginA);
            RemoveVisual(this, c => c.SurfaceMarginTop, context.RemoveSurfaceMarginA);
            RemoveVisual(this, c => c.GroupLineBottom, context.RemoveGroupLineB);
            RemoveVisual(this, c => c.GroupMarginBottom, context.RemoveGroupMarginB);
            RemoveVisual(this, c => c.SurfaceMarginBottom, context.RemoveSurfaceMarginB);

            // The A/B flags are shared by both axes (top with left, bottom with right), so they
            // must be reset here or Y-axis results would keep X-axis visuals alive.
            context.ResetRemovalFlags();

            // The X axis repeats the Y-axis sequence with Left/Right in place of Top/Bottom and
            // the width in place of the height.
            if (resultBaselineX != null)
            {
                if (matchX == MatchTypes.Left)
                {
                    AddVisualsLeft(resultBaselineX, true, ref x, context);

                    resultBaselineX = BaselinesX[x + controlsRect.Width / 2];
                    if (resultBaselineX != null)
                        AddVisualsCenterX(resultBaselineX, false, ref x, context);

                    resultBaselineX = BaselinesX[x + controlsRect.Width];
                    if (resultBaselineX != null)
                        AddVisualsRight(resultBaselineX, false, ref x, context);
                }
                else if (matchX == MatchTypes.Right)
                {
                    AddVisualsRight(resultBaselineX, true, ref x, context);

                    resultBaselineX = BaselinesX[x + controlsRect.Width / 2];
                    if (resultBaselineX != null)
                        AddVisualsCenterX(resultBaselineX, false, ref x, context);

                    resultBaselineX = BaselinesX[x];
                    if (resultBaselineX != null)
                        AddVisualsLeft(resultBaselineX, false, ref x, context);
                }
                else if (matchX == MatchTypes.Center)
                {
                    AddVisualsCenterX(resultBaselineX, true, ref x, context);

                    resultBaselineX = BaselinesX[x];
                    if (resultBaselineX != null)
                        AddVisualsLeft(resultBaselineX, false, ref x, context);

                    resultBaselineX = BaselinesX[x + controlsRect.Width];
                    if (resultBaselineX != null)
                        AddVisualsRight(resultBaselineX, false, ref x, context);
                }
            }

            // Clears X-axis visuals through the same shared A/B flags, now holding only this
            // axis's results.
            RemoveVisual(this, c => c.GroupLineCenterX, context.RemoveGroupLineCenterX);
            RemoveVisual(this, c => c.GroupLineLeft, context.RemoveGroupLineA);
            RemoveVisual(this, c => c.GroupMarginLeft, context.RemoveGroupMarginA);
            RemoveVisual(this, c => c.SurfaceMarginLeft, context.RemoveSurfaceMarginA);
            RemoveVisual(this, c => c.GroupLineRight, context.RemoveGroupLineB);
            RemoveVisual(this, c => c.GroupMarginRight, context.RemoveGroupMarginB);
            RemoveVisual(this, c => c.SurfaceMarginRight, context.RemoveSurfaceMarginB);
        }

        /// <summary>
        /// Handles a baseline at the group's top edge. Later steps overwrite y, so when a baseline
        /// carries both the surface margin and control items, the control edge decides the final y.
        /// </summary>
        private void AddVisualsTop(Baseline baseline, bool master, ref double y, Context context)
        {
            // Surface-margin snapping moves y only for the master call; secondary calls just show
            // the marker.
            if (baseline.Contains(BaselineItemTypes.SurfaceTopMargin))
            {
                if (master)
                {
                    // The surface top margin is a fixed 20 unscaled units, so the group's top goes
                    // to y = 20.
                    y = 20.0;
                    // baseline is passed by ref, so the control and margin checks below can read a
                    // different baseline for the new y.
                    BaselinesY.SetIfContains(y, ref baseline);
                }

                context.RemoveSurfaceMarginA = false;
                AddSurfaceMarginTop(context);
            }

            // Any control edge or center on this baseline aligns the group's top directly to the
            // baseline value.
            var items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom,
                BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                y = baseline.Value;
                context.RemoveGroupLineA = false;
                AddGroupLineTop(context, items, baseline.ScaledValue);
            }

            // A bottom-margin item marks the space below another control; the marker is shown only
            // for those controls that overlap the group horizontally.
            items = baseline.GetItems(BaselineItemTypes.ControlBottomMargin);
            if (items.Length > 0)
            {
                y = baseline.Value;
                var items1 = items.Where(i => context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue))
                    .ToArray();
                if (items1.Length > 0)
                {
                    context.RemoveGroupMarginA = false;
                    AddGroupMarginTop(context, items1, baseline.ScaledValue);
                }
            }
        }

        /// <summary>
        /// Bottom counterpart of AddVisualsTop; since y is the group's top, every snap subtracts
        /// the group height from the baseline value.
        /// </summary>
        private void AddVisualsBottom(Baseline baseline, bool master, ref double y, Context context)
        {
            if (baseline.Contains(BaselineItemTypes.SurfaceBottomMargin))
            {
                if (master)
                {
                    // Keeps a 20-unit gap to the surface bottom; e.g. surface height 600 and group
                    // height 80 give y = 500, and the bottom baseline is looked up at 580.
                    y = ContainingSurface.ActualHeight - context.GroupRect.Height - 20.0;
                    BaselinesY.SetIfContains(y + context.GroupRect.Height, ref baseline);
                }

                context.RemoveSurfaceMarginB = false;
                AddSurfaceMarginBottom(context);
            }

            var items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom,
                BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                // Aligns the group's bottom to the baseline, e.g. baseline 300 with height 80
                // gives y = 220.
                y = baseline.Value - context.GroupRect.Height;
                context.RemoveGroupLineB = false;
                AddGroupLineBottom(context, items, baseline.ScaledValue);
            }

            items = baseline.GetItems(BaselineItemTypes.ControlTopMargin);
            if (items.Length > 0)
            {
                // Unlike the top case, y moves here only when at least one top-margin item
                // overlaps the group horizontally.
                var items1 = items.Where(i => context.GroupBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue))
                    .ToArray();
                if (items1.Length > 0)
                {
                    y = baseline.Value - context.GroupRect.Height;
                    context.RemoveGroupMarginB = false;
                    AddGroupMarginBottom(context, items1, baseline.ScaledValue);
                }
            }
        }

        /// <summary>
        /// Centers the group vertically on the baseline when the baseline holds any control edge or
        /// center; y becomes the baseline value minus half the unscaled height.
        /// </summary>
        private void AddVisualsCenterY(Baseline baseline, bool master, ref double y, Context context)
        {
            var items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom,
                BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                y = baseline.Value - context.GroupBounds.Value.Height / 2;
                context.RemoveGroupLineCenterY = false;
                AddGroupLineCenterY(context, items, baseline.ScaledValue);
            }
        }

        /// <summary>
        /// Horizontal counterpart of AddVisualsCenterY: x becomes the baseline value minus half the
        /// unscaled group width.
        /// </summary>
        private void AddVisualsCenterX(Baseline baseline, bool master, ref double x, Context context)
        {
            var items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight,
                BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                x = baseline.Value - context.GroupBounds.Value.Width / 2;
                context.RemoveGroupLineCenterX = false;
                AddGroupLineCenterX(context, items, baseline.ScaledValue);
            }
        }

        /// <summary>
        /// Left-edge counterpart of AddVisualsTop, setting x from the surface left margin, control
        /// edges, or right-margin items that overlap the group vertically.
        /// </summary>
        private void AddVisualsLeft(Baseline baseline, bool master, ref double x, Context context)
        {
            if (baseline.Contains(BaselineItemTypes.SurfaceLeftMargin))
            {
                if (master)
                {
                    x = 20.0;
                    BaselinesX.SetIfContains(x, ref baseline);
                }

                context.RemoveSurfaceMarginA = false;
                AddSurfaceMarginLeft(context);
            }

            var items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight,
                BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                x = baseline.Value;
                context.RemoveGroupLineA = false;
                AddGroupLineLeft(context, items, baseline.ScaledValue);
            }

            items = baseline.GetItems(BaselineItemTypes.ControlRightMargin);
            if (items.Length > 0)
            {
                x = baseline.Value;
                var items1 = items.Where(i => context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue))
                    .ToArray();
                if (items1.Length > 0)
                {
                    context.RemoveGroupMarginA = false;
                    AddGroupMarginLeft(context, items1, baseline.ScaledValue);
                }
            }
        }

        /// <summary>
        /// Right-edge counterpart of AddVisualsBottom; x is the group's left, so every snap
        /// subtracts the group width.
        /// </summary>
        private void AddVisualsRight(Baseline baseline, bool master, ref double x, Context context)
        {
            if (baseline.Contains(BaselineItemTypes.SurfaceRightMargin))
            {
                if (master)
                {
                    // E.g. surface width 800 and group width 120 give x = 660, leaving a 20-unit
                    // gap; the right-edge baseline is then looked up at 780.
                    x = ContainingSurface.ActualWidth - context.GroupRect.Width - 20.0;
                    BaselinesX.SetIfContains(x + context.GroupRect.Width, ref baseline);
                }

                context.RemoveSurfaceMarginB = false;
                AddSurfaceMarginRight(context);
            }

            var items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight,
                BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                x = baseline.Value - context.GroupRect.Width;
                context.RemoveGroupLineB = false;
                AddGroupLineRight(context, items, baseline.ScaledValue);
            }

            items = baseline.GetItems(BaselineItemTypes.ControlLeftMargin);
            if (items.Length > 0)
            {
                // x moves only when at least one left-margin item overlaps the group vertically.
                var items1 = items.Where(i => context.GroupBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue))
                    .ToArray();
                if (items1.Length > 0)
                {
                    x = baseline.Value - context.GroupRect.Width;
                    context.RemoveGroupMarginB = false;
                    AddGroupMarginRight(context, items1, baseline.ScaledValue);
                }
            }
        }
    }
}
