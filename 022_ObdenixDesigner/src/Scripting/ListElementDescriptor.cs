/*
 * Binds the plain list element model, ListElementInfo, to its script wrapper ListElementUserData
 * through the shared list descriptor base; the one-argument constructor builds a writable
 * descriptor.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class ListElementDescriptor : ListElementBaseDescriptor<ListElementInfo, ListElementUserData>
    {
        public ListElementDescriptor(string name)
            : this(name, false)
        { }

        public ListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
            if (isReadOnly) throw new NotImplementedException();
        }
    }
}
