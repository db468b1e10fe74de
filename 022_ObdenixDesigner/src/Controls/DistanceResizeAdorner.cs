/*
 * Wraps a single DistanceResizeChrome in an adorner and forwards resize updates to it, so the
 * chrome can adjust the ref position and size in place.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal class DistanceResizeAdorner : DesignerAdorner
    {
        private readonly DistanceResizeChrome _distanceChrome;

        public DistanceResizeAdorner(Designer designer, UIElement surface, DesignerControl control,
            BaselineCollection baselinesX, BaselineCollection baselinesY) : base(surface, designer)
        {
            // The chrome is created once and added to Visuals so it renders as part of this
            // adorner.
            _distanceChrome = new DistanceResizeChrome(control, baselinesX, baselinesY);
            Visuals.Add(_distanceChrome);
        }

        public void Update(Direction direction, ref double x, ref double y, ref double width, ref double height)
        {
            _distanceChrome.Update(direction, ref x, ref y, ref width, ref height);
        }
    }
}
