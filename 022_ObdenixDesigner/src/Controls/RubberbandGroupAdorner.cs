/*
 * Adorner that hosts a RubberbandGroupChrome in its visuals and forwards each drag delta to it;
 * the chrome does the drawing and the group-aware selection.
 */
using Obdenix.Designer.Core;
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal class RubberbandGroupAdorner : RubberbandAdornerBase
    {
        private readonly RubberbandGroupChrome _rubberbandGroupChrome;

        public RubberbandGroupAdorner(Designer designer, DesignerSurface surface, Point dragStartPosition)
            : base(designer, surface)
        {
            _rubberbandGroupChrome = new RubberbandGroupChrome(surface, dragStartPosition);
            Visuals.Add(_rubberbandGroupChrome);
        }

        /// <summary>
        /// The changes are passed through unchanged; the chrome treats them as offsets from the
        /// start position given here.
        /// </summary>
        public override void Update(double horizontalChange, double verticalChange)
        {
            _rubberbandGroupChrome.Update(horizontalChange, verticalChange);
        }
    }
}
