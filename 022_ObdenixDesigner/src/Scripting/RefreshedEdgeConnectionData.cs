/*
 * Connection state shown to scripts. The constructor sets both Connected and Changed to false, and
 * they have no setters.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class RefreshedEdgeConnectionData
{
    public RefreshedEdgeConnectionData()
    {
        Connected = false;
        Changed = false;
    }

    [MoonSharpVisible(true)]
    public bool Connected { get; }

    [MoonSharpVisible(true)]
    public bool Changed { get; }
}
