/*
 * Routed event data holding a double's new and old values; the base constructor used sets no
 * RoutedEvent or source.
 */
namespace Obdenix.Runtime;

using System.Windows;

public class ValueChangedRoutedEventArgs : RoutedEventArgs
{
    public double NewValue { get; }
    public double OldValue { get; }

    public ValueChangedRoutedEventArgs(double newValue, double oldValue) 
    {
        NewValue = newValue;
        OldValue = oldValue;
    }
}
