/*
 * Event data for the start of a control drag, carrying the start position, the horizontal and
 * vertical offsets, and the mouse event data.
 */
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    public class ControlDragStartedEventArgs : RoutedEventArgs
    {
        public Point StartPosition { get; }

        public double HorizontalOffset { get; }

        public double VerticalOffset { get; }

        public MouseEventArgs MouseInfo { get; }

        public ControlDragStartedEventArgs(RoutedEvent routedEvent, object source, Point startPosition, double horizontalOffset, double verticalOffset, MouseEventArgs mouseInfo) : base(routedEvent, source)
        {
            StartPosition = startPosition;
            HorizontalOffset = horizontalOffset;
            VerticalOffset = verticalOffset;
            MouseInfo = mouseInfo;
        }

        /// <summary>
        /// The cast requires each handler on the route to be a ControlDragStartedEventHandler, and
        /// WPF calls it instead of a late-bound delegate invoke.
        /// </summary>
        protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
        {
            ((ControlDragStartedEventHandler)genericHandler)(genericTarget, this);
        }
    }
}
