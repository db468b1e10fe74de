/*
 * Stores the output argument list by reference, so later changes the caller makes to that list
 * show through.
 */
namespace Obdenix.Designer.Scripting
{
    using System.Collections.Generic;
    using MoonSharp.Interpreter.Interop;
    using MoonSharp.Interpreter.Loaders;

    internal class OpcUAResultCollectionUserData
    {
        private IList<object> outputArguments;

        public OpcUAResultCollectionUserData(IList<object> outputArguments)
        {
            this.outputArguments = outputArguments;
        }
    }
}
