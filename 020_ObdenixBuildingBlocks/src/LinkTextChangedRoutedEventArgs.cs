/*
 * Routed event arguments that carry the link text before and after a change, so handlers can
 * compare the old and new values.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class LinkTextChangedRoutedEventArgs : RoutedEventArgs
    {
        public string OldLinkText { get; }
        public string NewLinkText { get; }

        public LinkTextChangedRoutedEventArgs(RoutedEvent routedEvent, object source, string oldLinkText, string newLinkText) :
            base(routedEvent, source)
        {
            OldLinkText = oldLinkText;
            NewLinkText = newLinkText;
        }
    }
}
