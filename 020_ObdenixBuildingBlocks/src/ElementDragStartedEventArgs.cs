/*
 * Routed event data for the start of an element drag. It carries the horizontal and vertical
 * offset and the associated mouse event, and calls handlers through their typed delegate.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    public class ElementDragStartedEventArgs : RoutedEventArgs
    {
        public double HorizontalOffset { get; }

        public double VerticalOffset { get; }

        public MouseEventArgs MouseInfo { get; }

        public ElementDragStartedEventArgs(RoutedEvent routedEvent, object source, double horizontalOffset, double verticalOffset, MouseEventArgs mouseInfo)
            : base(routedEvent, source)
        {
            this.HorizontalOffset = horizontalOffset;
            this.VerticalOffset = verticalOffset;
            this.MouseInfo = mouseInfo;
        }

        /// <summary>
        /// The cast to ElementDragStartedEventHandler throws InvalidCastException if a handler of
        /// another delegate type is attached.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((ElementDragStartedEventHandler)genericHandler).Invoke(genericTarget, this);
        }
    }
}
