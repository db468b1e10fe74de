/*
 * Routed event arguments that carry the previous and the new date, both as strings, so handlers
 * can compare the two values.
 */
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public class DateChangedRoutedEventArgs : RoutedEventArgs
    {
        public string OldDate { get; }
        public string NewDate { get; }

        public DateChangedRoutedEventArgs(RoutedEvent routedEvent, object source, string oldDate, string newDate) :
            base(routedEvent, source)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }
    }
}
