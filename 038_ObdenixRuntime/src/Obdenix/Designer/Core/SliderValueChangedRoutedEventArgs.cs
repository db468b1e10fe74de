/*
 * Routed event arguments that carry a slider's previous and new value alongside the routed event
 * and its source.
 */
using System.Windows;

namespace Obdenix.Designer.Core
{
	public class SliderValueChangedRoutedEventArgs : RoutedEventArgs
	{
		public double OldValue { get; }
		public double NewValue { get; }

		public SliderValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, double oldValue, double newValue) : base(routedEvent, source)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}
	}
}
