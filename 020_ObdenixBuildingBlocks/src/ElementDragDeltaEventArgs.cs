/*
 * Routed event data for one step of an element drag. It carries the horizontal and vertical change
 * and the associated mouse event, and calls handlers through their typed delegate.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.BuildingBlocks
{
    public class ElementDragDeltaEventArgs : RoutedEventArgs
    {
        public double HorizontalChange { get; }

        public double VerticalChange { get; }

        public MouseEventArgs MouseInfo { get; }

        public ElementDragDeltaEventArgs(RoutedEvent routedEvent, object source, double horizontalChange, double verticalChange, MouseEventArgs mouseInfo)
            : base(routedEvent, source)
        {
            this.HorizontalChange = horizontalChange;
            this.VerticalChange = verticalChange;
            this.MouseInfo = mouseInfo;
        }

        /// <summary>
        /// The cast to ElementDragDeltaEventHandler throws InvalidCastException if a handler of
        /// another delegate type is attached.
        /// </summary>
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((ElementDragDeltaEventHandler)genericHandler).Invoke(genericTarget, this);
        }
    }
}
