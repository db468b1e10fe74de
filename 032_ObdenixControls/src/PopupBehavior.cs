/*
 * Adds an attached AdjustOffset flag. When it is set on a Popup, each opening flips the sign of
 * the popup's VerticalOffset, pointing it toward the larger free space above or below its
 * placement target.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Obdenix.Controls
{
    public static class PopupBehavior
    {
        public static readonly DependencyProperty AdjustOffsetProperty =
            DependencyProperty.RegisterAttached("AdjustOffset", typeof(bool), typeof(PopupBehavior), 
            new PropertyMetadata(false, OnAdjustOffsetChanged));

        public static void SetAdjustOffset(UIElement element, bool value)
        {
            element.SetValue(AdjustOffsetProperty, value);
        }

        public static bool GetAdjustOffset(UIElement element)
        {
            return (bool)element.GetValue(AdjustOffsetProperty);
        }

        private static void OnAdjustOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Other element types accept the value but get no behavior.
            if (d is not Popup popup)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // The callback runs only when the value actually changes, so setting true twice
                // does not subscribe twice.
                popup.Opened += Popup_Opened;
            }
            else
            {
                popup.Opened -= Popup_Opened;
            }
        }

        private static void Popup_Opened(object sender, EventArgs e)
        {
            if (sender is not Popup popup) return;

            if (popup.PlacementTarget == null)
                return;

            var element = popup.PlacementTarget as FrameworkElement;
            if (element == null)
                return;

            Point pointOnScreen = element.PointToScreen(new Point(0, 0));

            double diffTop = pointOnScreen.Y;
            double diffBottom = SystemParameters.WorkArea.Height - (pointOnScreen.Y + element.ActualHeight);

            // Example: a target whose top is at 700, with height 30, in a work area 1040 high
            // leaves 700 above and 310 below, so an offset of 8 becomes -8.
            if (diffTop > diffBottom)
            {
                popup.VerticalOffset = -1.0 * Math.Abs(popup.VerticalOffset);
            }
            else
            {
                popup.VerticalOffset = Math.Abs(popup.VerticalOffset);
            }
        }
    }
}
