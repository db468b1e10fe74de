using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obdenix.Designer
{
    /// <summary>
    /// Scrolling helpers for items controls whose template holds a <see cref="ScrollViewer"/>.
    /// </summary>
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// Scrolls <paramref name="itemsControl"/> to its end, so the item added last (the newest
        /// chat message) is in view. The scroll waits until the new item is laid out.
        /// </summary>
        public static void ScrollIntoView(this ItemsControl itemsControl)
        {
            if (itemsControl == null)
            {
                return;
            }

            itemsControl.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                FindScrollViewer(itemsControl)?.ScrollToEnd();
            }));
        }

        private static ScrollViewer FindScrollViewer(DependencyObject element)
        {
            if (element is ScrollViewer scrollViewer)
            {
                return scrollViewer;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var found = FindScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
