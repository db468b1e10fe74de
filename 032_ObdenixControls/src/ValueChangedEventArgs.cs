/*
 * Routed event arguments carrying the old and new values of a double; the constructor takes the
 * new value before the old one.
 */
using System.Windows;

namespace Obdenix.Controls
{
    public class ValueChangedEventArgs : RoutedEventArgs
    {
        public double NewValue { get; }
        public double OldValue { get; }

        public ValueChangedEventArgs(RoutedEvent routedEvent, object source, double newValue, double oldValue) : base(routedEvent, source)
        {
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }
}
