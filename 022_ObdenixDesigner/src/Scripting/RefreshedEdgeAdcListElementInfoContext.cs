/*
 * Event argument passed to ADC edge refresh scripts under the argument name "e". It carries a
 * fixed Name, one connection-state object and four port objects. All of them are created once in
 * the constructor, so scripts get the same instances on every read.
 */
using Obdenix.Designer.Scripting.Descriptors.Edge;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class RefreshedEdgeAdcListElementInfoContext : IScriptEventArgs
{
    public RefreshedEdgeAdcListElementInfoContext()
    {
        Name = "MappingTitle";
        Connection = new RefreshedEdgeConnectionData();
        Port1 = new RefreshedEdgeAdcPortData();
        Port2 = new RefreshedEdgeAdcPortData();
        Port3 = new RefreshedEdgeAdcPortData();
        Port4 = new RefreshedEdgeAdcPortData();
    }

    public string ArgName => "e";

    [MoonSharpVisible(true)]
    public string Name { get; }

    [MoonSharpVisible(true)]
    public RefreshedEdgeConnectionData Connection { get; }

    [MoonSharpVisible(true)]
    public RefreshedEdgeAdcPortData Port1 { get; }

    [MoonSharpVisible(true)]
    public RefreshedEdgeAdcPortData Port2 { get; }

    [MoonSharpVisible(true)]
    public RefreshedEdgeAdcPortData Port3 { get; }

    [MoonSharpVisible(true)]
    public RefreshedEdgeAdcPortData Port4 { get; }
}
