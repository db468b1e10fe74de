/*
 * Builds tap and right-tap routed events from WPF mouse input. A tap is a single-click press and
 * release of one button while the element holds mouse capture. Adding a handler hooks the
 * element's MouseDown and MouseUp and registers the routed handler. The down handler takes capture
 * and marks the press handled. The up handler releases capture and raises Tapped or RightTapped if
 * the pointer is still over the original source. Objects that are not UIElements are ignored.
 */
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Runtime.Controls
{
	internal static class UIElementExtension
	{
		/// <summary>
		/// Both events bubble, so an ancestor that registered a TappedEventHandler for them also
		/// receives taps raised on its descendants.
		/// </summary>
		public static readonly RoutedEvent TappedEvent = EventManager.RegisterRoutedEvent("Tapped", RoutingStrategy.Bubble, typeof(TappedEventHandler), typeof(UIElement));

		public static readonly RoutedEvent RightTappedEvent = EventManager.RegisterRoutedEvent("RightTapped", RoutingStrategy.Bubble, typeof(TappedEventHandler), typeof(UIElement));

		public static void AddTappedHandler(this DependencyObject d, TappedEventHandler handler)
		{
			UIElement element = d as UIElement;
			if (element != null)
			{
				element.MouseDown += OnTappedElementMouseDown;
				element.MouseUp += OnTappedElementMouseUp;
				element.AddHandler(TappedEvent, handler);
			}
		}

		public static void RemoveTappedHandler(DependencyObject d, TappedEventHandler handler)
		{
			UIElement element = d as UIElement;
			if (element != null)
			{
				element.MouseDown -= OnTappedElementMouseDown;
				element.MouseUp -= OnTappedElementMouseUp;
				element.RemoveHandler(TappedEvent, handler);
			}
		}

		public static void AddRightTappedHandler(DependencyObject d, TappedEventHandler handler)
		{
			UIElement element = d as UIElement;
			if (element != null)
			{
				element.MouseDown += OnRightTappedElementMouseDown;
				element.MouseUp += OnRightTappedElementMouseUp;
				element.AddHandler(RightTappedEvent, handler);
			}
		}

		public static void RemoveRightTappedHandler(DependencyObject d, TappedEventHandler handler)
		{
			UIElement element = d as UIElement;
			if (element != null)
			{
				element.MouseDown -= OnRightTappedElementMouseDown;
				element.MouseUp -= OnRightTappedElementMouseUp;
				element.RemoveHandler(RightTappedEvent, handler);
			}
		}

		private static void OnTappedElementMouseDown(object sender, MouseButtonEventArgs e)
		{
			UIElement element = sender as UIElement;
			// Only an unhandled first left click starts a tap. In a double click the second press
			// has ClickCount 2 and is skipped, so the pair yields one tap.
			if (element != null && !e.Handled && e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
			{
				element.CaptureMouse();
				if (element.IsMouseCaptured && (e.ChangedButton != MouseButton.Left || e.LeftButton != MouseButtonState.Pressed || e.ClickCount != 1))
				{
					element.ReleaseMouseCapture();
					return;
				}
				// Marking the press handled stops ancestors with their own tap hooks from also
				// capturing, so only the innermost hooked element tracks the tap.
				e.Handled = true;
			}
		}

		private static void OnTappedElementMouseUp(object sender, MouseButtonEventArgs e)
		{
			UIElement element = sender as UIElement;
			// Requiring capture ties this release to a press the element accepted. A release with
			// no matching press here does nothing.
			if (element != null && element.IsMouseCaptured && e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Released && e.ClickCount == 1)
			{
				e.Handled = true;
				element.ReleaseMouseCapture();
				UIElement originalSource = e.OriginalSource as UIElement;
				// The hit test at the pointer position checks that the release happened over the
				// source. If the pointer was dragged off before release, capture is still released
				// but no tap is raised.
				if (originalSource != null && originalSource.InputHitTest(e.GetPosition(originalSource)) != null)
				{
					// The element that holds the hook is the event source, and the event bubbles
					// up from there.
					element.RaiseEvent(new TappedRoutedEventArgs(TappedEvent, element));
				}
			}
		}

		private static void OnRightTappedElementMouseDown(object sender, MouseButtonEventArgs e)
		{
			UIElement element = sender as UIElement;
			// Same rules as the left-button path, applied to the right button and its pressed
			// state.
			if (element != null && !e.Handled && e.ChangedButton == MouseButton.Right && e.RightButton == MouseButtonState.Pressed && e.ClickCount == 1)
			{
				element.CaptureMouse();
				if (element.IsMouseCaptured && (e.ChangedButton != MouseButton.Right || e.RightButton != MouseButtonState.Pressed || e.ClickCount != 1))
				{
					element.ReleaseMouseCapture();
					return;
				}
				e.Handled = true;
			}
		}

		private static void OnRightTappedElementMouseUp(object sender, MouseButtonEventArgs e)
		{
			UIElement element = sender as UIElement;
			// Same release checks as the left path. A successful release raises RightTappedEvent
			// instead of TappedEvent.
			if (element != null && element.IsMouseCaptured && e.ChangedButton == MouseButton.Right && e.RightButton == MouseButtonState.Released && e.ClickCount == 1)
			{
				e.Handled = true;
				element.ReleaseMouseCapture();
				UIElement originalSource = e.OriginalSource as UIElement;
				if (originalSource != null && originalSource.InputHitTest(e.GetPosition(originalSource)) != null)
				{
					element.RaiseEvent(new TappedRoutedEventArgs(RightTappedEvent, element));
				}
			}
		}
	}
}
