/*
 * Snaps a control's edges to nearby baselines while it is being resized, and shows distance guides
 * for each match. Update scales the proposed rectangle by the designer's content scale. It then
 * scans the Y baselines for the top or bottom edge and the X baselines for the left or right edge,
 * depending on the resize direction, and keeps the closest acceptable baseline on each axis. The
 * matching AddVisuals method rewrites the ref position and size so the dragged edge lands on that
 * baseline while the opposite edge stays where the control currently is. It also clears the
 * removal flags of the guides it shows, and the remaining guides go to RemoveVisual one axis at a
 * time.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Obdenix.Designer.Core;
using Border = System.Windows.Controls.Border;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Update changes only the dragged edge's coordinate and the size, anchoring the opposite edge
    /// at the control's current bounds.
    /// </summary>
    class DistanceResizeChrome : DistanceChrome
    {
        public DistanceResizeChrome(DesignerControl control, BaselineCollection baselinesX, BaselineCollection baselinesY) : base(control, baselinesX, baselinesY)
        { }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // The as cast leaves LayoutRoot null when the template has no Grid named LayoutRoot.
            LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
        }

        /// <summary>
        /// x, y, width and height come in unscaled and are written back in place. When distance
        /// support is ignored or no baseline matches, they are left as passed.
        /// </summary>
        public override void Update(Direction direction, ref double x, ref double y, ref double width, ref double height)
        {
            if (IgnoreDistanceSupport())
                return;

            // Every comparison below is done in scaled units so it can be checked against
            // Baseline.ScaledValue. For example, with ContentScale 2, a 100-wide control at x 50
            // gives Left 100 and Right 300.
            Context context = new Context();

            context.ContentScale = ContainingDesigner.ContentScale;
            context.ControlWidth = width * context.ContentScale;
            context.ControlHeight = height * context.ContentScale;
            // ControlRect holds the control's current unscaled bounds on the surface, before this
            // resize is applied. The AddVisuals methods use it to keep the opposite edge fixed.
            context.ControlRect = Control.GetBoundsRelativeTo(ContainingSurface);
            context.ControlBounds = new Bounds(context.ControlRect, context.ControlRect.Scale(context.ContentScale));
            context.SurfaceWidth = ContainingSurface.ActualWidth * context.ContentScale;
            context.SurfaceHeight = ContainingSurface.ActualHeight * context.ContentScale;

            context.Left = x * context.ContentScale;
            context.Top = y * context.ContentScale;
            context.Right = context.Left + context.ControlWidth;
            context.Bottom = context.Top + context.ControlHeight;
            context.CenterX = context.Left + (context.ControlWidth / 2);
            context.CenterY = context.Top + (context.ControlHeight / 2);

            // Distance is the snap threshold in scaled units, equal to 20 unscaled units at any
            // ContentScale.
            context.Distance = 20 * context.ContentScale;
            context.MarginWidth = 20 * context.ContentScale;

            MatchTypes matchY = MatchTypes.None;
            MatchTypes matchX = MatchTypes.None;

            // Both results start at MaxValue so the first close baseline always wins. A later
            // baseline replaces it only with a strictly smaller result, so on ties the earlier
            // baseline in the collection is kept.
            double resultY = double.MaxValue;
            double resultX = double.MaxValue;

            Baseline baselineY = null;
            Baseline baselineX = null;

            foreach (var baseline in BaselinesY)
            {
                double tempResultY = 0;
                // None is handled with the top edge. Both north corners are handled here too, so
                // the vertical pass moves the top edge for them.
                if (direction == Direction.None || direction == Direction.NorthWest || direction == Direction.North || direction == Direction.NorthEast)
                {
                    if (context.Top.IsCloseTo(baseline.ScaledValue, context.Distance, out tempResultY))
                    {
                        // The baseline is accepted only if two things hold. At least one of its
                        // items must be something other than a bottom margin, or a bottom margin
                        // lying over the control horizontally. A control of this height with its
                        // top on the baseline must also still end inside the surface height.
                        if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlBottomMargin ||
                                                    context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)) &&
                            baseline.ScaledValue + context.ControlHeight <= context.SurfaceHeight &&
                            tempResultY < resultY)
                        {
                            matchY = MatchTypes.Top;
                            baselineY = baseline;
                            resultY = tempResultY;
                        }
                    }
                }
                else if (direction == Direction.SouthWest || direction == Direction.South || direction == Direction.SouthEast)
                {
                    // South-side directions test the bottom edge instead. The fit check requires
                    // room for the control's height above the baseline, so baseline minus height
                    // must not go below zero.
                    if (context.Bottom.IsCloseTo(baseline.ScaledValue, context.Distance, out tempResultY))
                    {
                        if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlTopMargin ||
                                                    context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)) &&
                            baseline.ScaledValue - context.ControlHeight >= 0 &&
                            tempResultY < resultY)
                        {
                            matchY = MatchTypes.Bottom;
                            baselineY = baseline;
                            resultY = tempResultY;
                        }
                    }
                }
            }

            // Direction.None matches neither branch here, so a None update snaps only vertically.
            // Pure North or South likewise skip this horizontal pass, and pure West or East skip
            // the vertical one.
            foreach (var baseline in BaselinesX)
            {
                double tempResultX = 0;
                if (direction == Direction.NorthWest || direction == Direction.West || direction == Direction.SouthWest)
                {
                    if (context.Left.IsCloseTo(baseline.ScaledValue, context.Distance, out tempResultX))
                    {
                        // This mirrors the vertical rule: right-margin items count only when they
                        // overlap the control vertically, and the control must fit to the right of
                        // the baseline.
                        if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlRightMargin ||
                                                    context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)) &&
                            baseline.ScaledValue + context.ControlWidth <= context.SurfaceWidth &&
                            tempResultX < resultX)
                        {
                            matchX = MatchTypes.Left;
                            baselineX = baseline;
                            resultX = tempResultX;
                        }
                    }
                }
                else if (direction == Direction.NorthEast || direction == Direction.East || direction == Direction.SouthEast)
                {
                    if (context.Right.IsCloseTo(baseline.ScaledValue, context.Distance, out tempResultX))
                    {
                        if (baseline.Items.Any(i => i.Type != BaselineItemTypes.ControlLeftMargin || context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)) &&
                            baseline.ScaledValue - context.ControlWidth >= 0 &&
                            tempResultX < resultX)
                        {
                            matchX = MatchTypes.Right;
                            baselineX = baseline;
                            resultX = tempResultX;
                        }
                    }
                }
            }

            // The A and B removal flags are shared by both axes, so they are reset before each
            // pass. Without the second reset, a guide kept by the vertical pass would also keep
            // the horizontal guide in the same slot.
            context.ResetRemovalFlags();

            if (baselineY != null)
            {
                if (matchY == MatchTypes.Top)
                    AddVisualsTop(baselineY, ref y, ref height, context);
                else if (matchY == MatchTypes.Bottom)
                    AddVisualsBottom(baselineY, ref y, ref height, context);
            }

            // Here A is the top side and B the bottom side. Any guide whose flag the AddVisuals
            // call did not clear is handed to RemoveVisual.
            RemoveVisual(this, c => c.ControlLineTop, context.RemoveControlLineA);
            RemoveVisual(this, c => c.ControlMarginTop, context.RemoveControlMarginA);
            RemoveVisual(this, c => c.SurfaceMarginTop, context.RemoveSurfaceMarginA);
            RemoveVisual(this, c => c.ControlLineBottom, context.RemoveControlLineB);
            RemoveVisual(this, c => c.ControlMarginBottom, context.RemoveControlMarginB);
            RemoveVisual(this, c => c.SurfaceMarginBottom, context.RemoveSurfaceMarginB);

            context.ResetRemovalFlags();

            if (baselineX != null)
            {
                if (matchX == MatchTypes.Left)
                    AddVisualsLeft(baselineX, ref x, ref width, context);
                else if (matchX == MatchTypes.Right)
                    AddVisualsRight(baselineX, ref x, ref width, context);
            }

            RemoveVisual(this, c => c.ControlLineLeft, context.RemoveControlLineA);
            RemoveVisual(this, c => c.ControlMarginLeft, context.RemoveControlMarginA);
            RemoveVisual(this, c => c.SurfaceMarginLeft, context.RemoveSurfaceMarginA);
            RemoveVisual(this, c => c.ControlLineRight, context.RemoveControlLineB);
            RemoveVisual(this, c => c.ControlMarginRight, context.RemoveControlMarginB);
            RemoveVisual(this, c => c.SurfaceMarginRight, context.RemoveSurfaceMarginB);
        }

        /// <summary>
        /// Later steps overwrite y and height from earlier ones, so when a baseline holds both
        /// surface-margin and control items, baseline.Value replaces the fixed 20 for y. Height
        /// keeps the current bottom edge: with ControlRect.Bottom 150 and baseline.Value 40, y
        /// becomes 40 and height 110.
        /// </summary>
        private void AddVisualsTop(Baseline baseline, ref double y, ref double height, Context context)
        {
            if (baseline.Contains(BaselineItemTypes.SurfaceTopMargin))
            {
                y = 20;
                height = context.ControlRect.Bottom - baseline.Value;
                // baseline is passed by ref, so the GetItems calls below read whatever baseline
                // SetIfContains leaves in it.
                BaselinesY.SetIfContains(y, ref baseline);
                context.RemoveSurfaceMarginA = false;
                AddSurfaceMarginTop(context);
            }
            var items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom, BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                y = baseline.Value;
                height = context.ControlRect.Bottom - baseline.Value;
                context.RemoveControlLineA = false;
                AddControlLineTop(context, items, baseline.ScaledValue);
            }
            items = baseline.GetItems(BaselineItemTypes.ControlBottomMargin);
            if (items.Length > 0)
            {
                // Only bottom margins that overlap the control horizontally are drawn. If none do,
                // y and height stay as the earlier steps set them.
                var filteredItems = items.Where(i => context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)).ToArray();
                if (filteredItems.Length > 0)
                {
                    y = baseline.Value;
                    height = context.ControlRect.Bottom - baseline.Value;
                    context.RemoveControlMarginA = false;
                    AddControlMarginTop(context, filteredItems, baseline.ScaledValue);
                }
            }
        }

        /// <summary>
        /// Only height changes, so y and the top edge stay put. Against the surface margin, with
        /// ActualHeight 600 and ControlRect.Top 100, height becomes 480, leaving 20 units below the
        /// control.
        /// </summary>
        private void AddVisualsBottom(Baseline baseline, ref double y, ref double height, Context context)
        {
            if (baseline.Contains(BaselineItemTypes.SurfaceBottomMargin))
            {
                height = ContainingSurface.ActualHeight - 20 - context.ControlRect.Top;
                // y + height is the new unscaled bottom edge, and the baseline may be replaced
                // here just as in AddVisualsTop.
                BaselinesY.SetIfContains(y + height, ref baseline);
                context.RemoveSurfaceMarginB = false;
                AddSurfaceMarginBottom(context);
            }
            var items = baseline.GetItems(BaselineItemTypes.ControlTop, BaselineItemTypes.ControlBottom, BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                height = baseline.Value - context.ControlRect.Top;
                context.RemoveControlLineB = false;
                AddControlLineBottom(context, items, baseline.ScaledValue);
            }
            items = baseline.GetItems(BaselineItemTypes.ControlTopMargin);
            if (items.Length > 0)
            {
                var filteredItems = items.Where(i => context.ControlBounds.ScaledValue.IntersectX(i.Bounds.ScaledValue)).ToArray();
                if (filteredItems.Length > 0)
                {
                    height = baseline.Value - context.ControlRect.Top;
                    context.RemoveControlMarginB = false;
                    AddControlMarginBottom(context, filteredItems, baseline.ScaledValue);
                }
            }
        }

        /// <summary>
        /// This is the horizontal counterpart of AddVisualsTop: x moves to the baseline and width
        /// keeps the current right edge. For example, Right 300 and baseline.Value 120 give x 120
        /// and width 180.
        /// </summary>
        private void AddVisualsLeft(Baseline baseline, ref double x, ref double width, Context context)
        {
            if (baseline.Contains(BaselineItemTypes.SurfaceLeftMargin))
            {
                x = 20;
                width = context.ControlRect.Right - baseline.Value;
                BaselinesX.SetIfContains(x, ref baseline);
                context.RemoveSurfaceMarginA = false;
                AddSurfaceMarginLeft(context);
            }
            var items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight, BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                x = baseline.Value;
                width = context.ControlRect.Right - baseline.Value;
                context.RemoveControlLineA = false;
                AddControlLineLeft(context, items, baseline.ScaledValue);
            }
            items = baseline.GetItems(BaselineItemTypes.ControlRightMargin);
            if (items.Length > 0)
            {
                var filteredItems = items.Where(i => context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)).ToArray();
                if (filteredItems.Length > 0)
                {
                    x = baseline.Value;
                    width = context.ControlRect.Right - baseline.Value;
                    context.RemoveControlMarginA = false;
                    AddControlMarginLeft(context, filteredItems, baseline.ScaledValue);
                }
            }
        }

        /// <summary>
        /// Only width changes, keeping the left edge in place. Against the surface margin, the
        /// right edge stops 20 units inside the surface width.
        /// </summary>
        private void AddVisualsRight(Baseline baseline, ref double x, ref double width, Context context)
        {
            if (baseline.Contains(BaselineItemTypes.SurfaceRightMargin))
            {
                width = ContainingSurface.ActualWidth - 20 - context.ControlRect.Left;
                BaselinesX.SetIfContains(x + width, ref baseline);
                context.RemoveSurfaceMarginB = false;
                AddSurfaceMarginRight(context);
            }
            var items = baseline.GetItems(BaselineItemTypes.ControlLeft, BaselineItemTypes.ControlRight, BaselineItemTypes.ControlCenter);
            if (items.Length > 0)
            {
                width = baseline.Value - context.ControlRect.Left;
                context.RemoveControlLineB = false;
                AddControlLineRight(context, items, baseline.ScaledValue);
            }
            items = baseline.GetItems(BaselineItemTypes.ControlLeftMargin);
            if (items.Length > 0)
            {
                // Left-margin items count only when they overlap the control vertically.
                var filteredItems = items.Where(i => context.ControlBounds.ScaledValue.IntersectY(i.Bounds.ScaledValue)).ToArray();
                if (filteredItems.Length > 0)
                {
                    width = baseline.Value - context.ControlRect.Left;
                    context.RemoveControlMarginB = false;
                    AddControlMarginRight(context, filteredItems, baseline.ScaledValue);
                }
            }
        }
    }
}
