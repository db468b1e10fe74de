using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Windows;

namespace Obdenix.Designer.Helpers
{
    internal static class DistanceHelper
    {
        /// <summary>
        /// One distance serves both as the surface's inset and as the gap kept outside each
        /// control.
        /// </summary>
        private const double DesignerMargins = 20;

        /// <summary>
        /// The range check is inclusive; with width 800, a control at left 10 yields a left-margin
        /// line at -10, which is skipped, and a left line at 10, which is kept.
        /// </summary>
        private static void AddBaseline(double contentScale, double maximum, double value, Bounds bounds, BaselineItemTypes type, BaselineCollection collection)
        {
            if (value >= 0 && value <= maximum)
            {
                collection.GetOrAdd(value, contentScale).Add(bounds, type);
            }
        }

        public static void GetBaselines(DesignerSurface surface, DesignerControl[] controls, double contentScale, out BaselineCollection baselinesX, out BaselineCollection baselinesY)
        {
            // The capacity is set from the control count.
            baselinesX = new BaselineCollection(controls.Length);
            baselinesY = new BaselineCollection(controls.Length);

            // Surface margin lines belong to no control, so they carry Bounds.Empty.
            AddBaseline(contentScale, surface.ActualWidth, DesignerMargins, Bounds.Empty, BaselineItemTypes.SurfaceLeftMargin, baselinesX);
            AddBaseline(contentScale, surface.ActualWidth, surface.ActualWidth - DesignerMargins, Bounds.Empty, BaselineItemTypes.SurfaceRightMargin, baselinesX);

            AddBaseline(contentScale, surface.ActualHeight, DesignerMargins, Bounds.Empty, BaselineItemTypes.SurfaceTopMargin, baselinesY);
            AddBaseline(contentScale, surface.ActualHeight, surface.ActualHeight - DesignerMargins, Bounds.Empty, BaselineItemTypes.SurfaceBottomMargin, baselinesY);

            foreach (var control in controls)
            {
                // Fixed or hidden controls give no baselines for others to snap to.
                if (control.IsFixed() || !control.IsVisible())
                {
                    continue;
                }

                var bounds = control.GetBoundsRelativeTo(surface);
                // Each item keeps both the surface-relative bounds and the same bounds scaled by
                // contentScale.
                var p = new Bounds(bounds, bounds.Scale(contentScale));

                // For a control with left 100 and right 150 this adds x lines at 80, 100, the
                // center, 150 and 170.
                AddBaseline(contentScale, surface.ActualWidth, bounds.Left - DesignerMargins, p, BaselineItemTypes.ControlLeftMargin, baselinesX);
                AddBaseline(contentScale, surface.ActualWidth, bounds.Left, p, BaselineItemTypes.ControlLeft, baselinesX);
                AddBaseline(contentScale, surface.ActualWidth, bounds.CenterX(), p, BaselineItemTypes.ControlCenter, baselinesX);
                AddBaseline(contentScale, surface.ActualWidth, bounds.Right, p, BaselineItemTypes.ControlRight, baselinesX);
                AddBaseline(contentScale, surface.ActualWidth, bounds.Right + DesignerMargins, p, BaselineItemTypes.ControlRightMargin, baselinesX);

                AddBaseline(contentScale, surface.ActualHeight, bounds.Top - DesignerMargins, p, BaselineItemTypes.ControlTopMargin, baselinesY);
                AddBaseline(contentScale, surface.ActualHeight, bounds.Top, p, BaselineItemTypes.ControlTop, baselinesY);
                // ControlCenter is reused for the vertical axis; the separate Y collection keeps
                // the axes apart.
                AddBaseline(contentScale, surface.ActualHeight, bounds.CenterY(), p, BaselineItemTypes.ControlCenter, baselinesY);
                AddBaseline(contentScale, surface.ActualHeight, bounds.Bottom, p, BaselineItemTypes.ControlBottom, baselinesY);
                AddBaseline(contentScale, surface.ActualHeight, bounds.Bottom + DesignerMargins, p, BaselineItemTypes.ControlBottomMargin, baselinesY);
            }
        }
    }
}
