/*
 * Routed event arguments that carry one extra object, Item, alongside the event and its source.
 */
using System.Windows;

namespace Obdenix.Designer.Controls;

internal class TabActionEventArgs : RoutedEventArgs
{
    public object Item { get; }

    public TabActionEventArgs(RoutedEvent routedEvent, object source, object item) : base(routedEvent, source)
    {
        Item = item;
    }
}
