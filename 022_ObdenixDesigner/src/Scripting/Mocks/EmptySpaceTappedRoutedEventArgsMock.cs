using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// The start time reaches scripts as a string.
/// </summary>
internal class EmptySpaceTappedRoutedEventArgsMock : RoutedEventArgsMock
{
    [MockDisplay("Loc SchedulerInfo_StartTime")]
    [MoonSharpVisible(true)]
    public string StartTime { get; set; }
}
