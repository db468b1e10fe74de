/*
 * Routed event data for a dropped element, giving the index it came from and the index it was
 * dropped at, both visible to MoonSharp scripts.
 */
namespace Obdenix.Runtime;

using System.Windows;
using MoonSharp.Interpreter.Interop;

public class ElementDroppedRoutedEventArgs : RoutedEventArgs
{
    [MoonSharpVisible(true)]
    public int SourceIndex { get; }
    [MoonSharpVisible(true)]
    public int TargetIndex { get; }

    public ElementDroppedRoutedEventArgs(int sourceIndex, int targetIndex, RoutedEvent routedEvent, object source)
        : base(routedEvent, source)
    {
        SourceIndex = sourceIndex;
        TargetIndex = targetIndex;
    }
}
