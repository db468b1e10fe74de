/*
 * Describes a script member that holds the runtime data model, exposed as RuntimeUserData; asking
 * for a read-only descriptor throws NotImplementedException during construction.
 */
using System;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Scripting;

namespace Obdenix.HUB.RuntimeWrapper.Scripting;

internal class RuntimeDescriptor : ComplexElementDescriptor<RuntimeApplicationDataModel, RuntimeUserData>
{
    public RuntimeDescriptor(string name) : this(name, false)
    {
    }

    public RuntimeDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
    {
        if (isReadOnly)
        {
            throw new NotImplementedException();
        }
    }
}
