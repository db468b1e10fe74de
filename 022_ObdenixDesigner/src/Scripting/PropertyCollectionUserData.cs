/*
 * Empty property collection. Count is 0, any unknown name reads as an empty string, and writing an
 * unknown name throws NotSupportedException. Numeric indexing is left to the base class.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class PropertyCollectionUserData : ComplexElementUserData<object>
{
    public PropertyCollectionUserData() : base(null)
    {
    }

    [MoonSharpVisible(true)]
    public int Count => 0;

    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        return DynValue.NewString(String.Empty);
    }

    protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
    {
        throw new NotSupportedException("Not allowed to set property value.");
    }

}
