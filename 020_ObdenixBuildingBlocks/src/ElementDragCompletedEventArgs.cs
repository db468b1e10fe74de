/*
 * Routed event data for the end of an element drag. It carries the horizontal and vertical change,
 * whether the drag was canceled, and the associated mouse event.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    public class ElementDragCompletedEventArgs : RoutedEventArgs
    {
        public double HorizontalChange { get; }

        public double VerticalChange { get; }

        public bool Canceled { get; }

        public MouseEventArgs MouseInfo { get; }

        public ElementDragCompletedEventArgs(RoutedEvent routedEvent, object source, double horizontalChange, double verticalChange, bool canceled, MouseEventArgs mouseInfo)
            : base(routedEvent, source)
        {
            this.HorizontalChange = horizontalChange;
            this.VerticalChange = verticalChange;
            this.Canceled = canceled;
            this.MouseInfo = mouseInfo;
        }

        /// <summary>
        /// Calls the handler through its typed delegate instead of the base class's late-bound
        /// invocation. A handler attached with another delegate type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((ElementDragCompletedEventHandler)genericHandler).Invoke(genericTarget, this);
        }
    }
}
