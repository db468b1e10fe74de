/*
 * Hosts a DistanceResizeGroupChrome for a set of controls as a visual of this adorner and passes
 * resize updates straight through to it.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls
{
    class DistanceResizeGroupAdorner : DesignerAdorner
    {
        private readonly DistanceResizeGroupChrome _distanceChrome;

        public DistanceResizeGroupAdorner(Designer designer, UIElement surface, DesignerControl[] controls, BaselineCollection baselinesX, BaselineCollection baselinesY)
            : base(surface, designer)
        {
            _distanceChrome = new DistanceResizeGroupChrome(controls, baselinesX, baselinesY);
            Visuals.Add(_distanceChrome);
        }

        /// <summary>
        /// The chrome changes the ref values in place, so callers read the snapped position and
        /// size back after this call.
        /// </summary>
        public void Update(Direction direction, ref double x, ref double y, ref double width, ref double height)
        {
            _distanceChrome.Update(direction, ref x, ref y, ref width, ref height);
        }
    }
}
