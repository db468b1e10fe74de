/*
 * Carries the data of a refresh event to scripts; NodeId and Message are empty strings by default.
 * ArgName is set to "e" in the constructor and stays settable.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;
using System.ComponentModel;

namespace Obdenix.Designer.Scripting
{
    internal class RefreshedOpcUaListElementInfoContext : IScriptEventArgs
    {
        public string ArgName { get; set; }

        [MoonSharpVisible(true)]
        [Description("The NodeId of the refreshed node.")]
        public string NodeId { get; } = string.Empty;

        [MoonSharpVisible(true)]
        [Description("The complete message associated with this refreshed event.")]
        public string Message { get; } = string.Empty;

        public RefreshedOpcUaListElementInfoContext()
        {
            this.ArgName = "e";
        }
    }
}
