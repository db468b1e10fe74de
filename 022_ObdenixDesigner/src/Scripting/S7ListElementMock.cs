/*
 * Connects S7ListElementInfo list elements to scripts. S7ListElementDescriptor hands the generic
 * descriptor base the element info type and S7ListElementUserData as the user data type.
 * S7ListElementUserData wraps one element and offers the same four script-visible variable setters
 * (data block, memory, input and output) that the connection wrapper exposes.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class S7ListElementDescriptor : ListElementBaseDescriptor<S7ListElementInfo, S7ListElementUserData>
    {
        /// <summary>
        /// The one-argument form passes isReadOnly as false to the two-argument constructor.
        /// </summary>
        public S7ListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public S7ListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    internal class S7ListElementUserData : ListElementBaseUserData<S7ListElementInfo>
    {
        public S7ListElementUserData(S7ListElementInfo value) : base(value)
        {
        }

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
