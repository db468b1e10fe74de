/*
 * Binds object data to its script wrapper through the complex element descriptor; only writable
 * descriptors are supported, because asking for a read-only one throws NotImplementedException
 * after the base constructor has run.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class ObjectElementDescriptor : ComplexElementDescriptor<ObjectElementInfo, ObjectElementUserData>
    {
        public ObjectElementDescriptor(string name)
            : this(name, false) { }

        public ObjectElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
            if (isReadOnly)
            {
                throw new NotImplementedException();
            }
        }
    }
}
