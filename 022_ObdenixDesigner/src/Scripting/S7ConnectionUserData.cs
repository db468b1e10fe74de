/*
 * Exposes an S7ConnectionInfo to scripts through the ConnectionUserData base. It adds four
 * script-visible setters that address a variable by area (a numbered data block, memory, inputs or
 * outputs), together with a string offset, a type name and a value given as a string.
 */
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class S7ConnectionUserData : ConnectionUserData<S7ConnectionInfo>
    {
        public S7ConnectionUserData(S7ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }

        /// <summary>
        /// Only the data block variant takes a block number. The other three areas are addressed by
        /// offset alone.
        /// </summary>
        [MoonSharpVisible(true)]
        public void SetDataBlockVar(ushort dbNr, string offset, string varType, string value)
        {
        }

        [MoonSharpVisible(true)]
        public void SetMemoryVar(string offset, string varType, string value)
        {
        }

        [MoonSharpVisible(true)]
        public void SetInputVar(string offset, string varType, string value)
        {
        }

        [MoonSharpVisible(true)]
        public void SetOutputVar(string offset, string varType, string value)
        {
        }
    }
}
