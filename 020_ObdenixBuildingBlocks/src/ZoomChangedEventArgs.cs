/*
 * Routed event data that holds the zoom level before and after a change, set once in the
 * constructor.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class ZoomChangedEventArgs : RoutedEventArgs
    {
        public double OldZoom { get; }

        public double NewZoom { get; }

        public ZoomChangedEventArgs(RoutedEvent routedEvent, object source, double oldZoom, double newZoom) : base(routedEvent, source)
        {
            this.OldZoom = oldZoom;
            this.NewZoom = newZoom;
        }
    }
}
