/*
 * Exposes a fixed analog port reading to Lua scripts through MoonSharp: zero voltage and value,
 * not changed, and always enabled.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting.Descriptors.Edge;

internal class RefreshedEdgeAdcPortData
{
    [MoonSharpVisible(true)]
    public double Voltage { get; }

    [MoonSharpVisible(true)]
    public double Value { get; }

    [MoonSharpVisible(true)]
    public bool Changed { get; }

    [MoonSharpVisible(true)]
    public bool IsEnabled => true;

    public RefreshedEdgeAdcPortData()
    {
        Voltage = 0;
        Value = 0;
        Changed = false;
    }
}
