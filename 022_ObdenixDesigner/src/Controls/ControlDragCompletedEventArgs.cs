/*
 * Event data for the end of a control drag, carrying the total horizontal and vertical change,
 * whether the drag was canceled, and the mouse event data.
 */
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    public class ControlDragCompletedEventArgs : RoutedEventArgs
    {
        public double HorizontalChange { get; }

        public double VerticalChange { get; }

        public bool Canceled { get; }

        public MouseEventArgs MouseInfo { get; }

        public ControlDragCompletedEventArgs(RoutedEvent routedEvent, object source, double horizontalChange, double verticalChange, bool canceled, MouseEventArgs mouseInfo) : base(routedEvent, source)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
            Canceled = canceled;
            MouseInfo = mouseInfo;
        }

        /// <summary>
        /// WPF calls this for each handler on the route, and the cast means every handler must be
        /// an ElementDragCompletedEventHandler.
        /// </summary>
        protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
        {
            ((ElementDragCompletedEventHandler)genericHandler)(genericTarget, this);
        }
    }
}
