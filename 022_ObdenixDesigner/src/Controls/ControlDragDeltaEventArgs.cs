/*
 * Event data raised while a control is dragged, carrying the horizontal and vertical change and
 * the mouse event data for that step.
 */
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    public class ControlDragDeltaEventArgs : RoutedEventArgs
    {
        public double HorizontalChange { get; }

        public double VerticalChange { get; }

        public MouseEventArgs MouseInfo { get; }

        public ControlDragDeltaEventArgs(RoutedEvent routedEvent, object source, double horizontalChange, double verticalChange, MouseEventArgs mouseInfo) : base(routedEvent, source)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
            MouseInfo = mouseInfo;
        }

        /// <summary>
        /// Invokes each routed handler through a direct ControlDragDeltaEventHandler cast rather
        /// than a late-bound delegate call.
        /// </summary>
        protected override void InvokeEventHandler(System.Delegate genericHandler, object genericTarget)
        {
            ((ControlDragDeltaEventHandler)genericHandler)(genericTarget, this);
        }
    }
}
