/*
 * Routed event arguments for a link-text click; they carry only the routed event and its source.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class LinkTextClickedRoutedEventArgs : RoutedEventArgs
    {
        public LinkTextClickedRoutedEventArgs(RoutedEvent routedEvent, object source) :
            base(routedEvent, source)
        {
        }
    }
}
