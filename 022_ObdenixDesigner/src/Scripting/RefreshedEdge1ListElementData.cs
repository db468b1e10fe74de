/*
 * Data record for an Edge1 refresh: connection state, text, and four input and four output flags.
 * Nothing assigns these get-only properties, so they stay false and null.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class RefreshedEdge1ListElementData
{
    [MoonSharpVisible(true)]
    public bool Connected { get; }

    [MoonSharpVisible(true)]
    public string Text { get; }

    [MoonSharpVisible(true)]
    public bool IN0 { get; }

    [MoonSharpVisible(true)]
    public bool IN1 { get; }

    [MoonSharpVisible(true)]
    public bool IN2 { get; }

    [MoonSharpVisible(true)]
    public bool IN3 { get; }

    [MoonSharpVisible(true)]
    public bool OUT0 { get; }

    [MoonSharpVisible(true)]
    public bool OUT1 { get; }

    [MoonSharpVisible(true)]
    public bool OUT2 { get; }

    [MoonSharpVisible(true)]
    public bool OUT3 { get; }
}
