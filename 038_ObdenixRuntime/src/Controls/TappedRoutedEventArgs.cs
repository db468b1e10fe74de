/*
 * Routed event data for a tap that carries the mouse device and an integer timestamp.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Obdenix.Runtime.Controls;

public class TappedRoutedEventArgs : RoutedEventArgs
{
    public MouseDevice Device { get; }
    public int Timestamp { get; }

    /// <summary>
    /// Defaults to the primary mouse device and Environment.TickCount, a millisecond count that
    /// wraps in an int.
    /// </summary>
    public TappedRoutedEventArgs(RoutedEvent routedEvent, object source) 
        : this(routedEvent, source, Mouse.PrimaryDevice, Environment.TickCount)
    {
    }

    public TappedRoutedEventArgs(RoutedEvent routedEvent, object source, MouseDevice mouse, int timestamp) :
        base(routedEvent, source)
    {
        Device = mouse;
        Timestamp = timestamp;
    }

    /// <summary>
    /// Asks the device for the pointer's position at the time of this call, relative to the given
    /// element.
    /// </summary>
    public Point GetPosition(UIElement relativeTo)
    {
        return Device.GetPosition(relativeTo);
    }
}
