/*
 * Property collection with no content. Count is 0, and reading any unknown name or number returns
 * an empty string rather than nil. Writing an unknown name throws NotSupportedException.
 * Enumerating the object yields exactly one pair, the strings "Name" and "Value".
 */
using MoonSharp.Interpreter.Interop;
using System;
using System.Collections;
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting;

internal class PropertyCollectionPassThroughUserData : ComplexElementUserData<object>
{
    public PropertyCollectionPassThroughUserData() : base(null)
    {
    }

    [MoonSharpVisible(true)]
    public int Count => 0;

    /// <summary>
    /// An empty string rather than nil lets scripts concatenate or compare any property without a
    /// nil check.
    /// </summary>
    protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
    {
        return DynValue.NewString(string.Empty);
    }

    protected override DynValue TryIndexUnknown(Script script, double index)
    {
        return DynValue.NewString(string.Empty);
    }

    protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
    {
        throw new NotSupportedException("Not allowed to set property value.");
    }

    public override IEnumerator Pairs()
    {
        // The single tuple gives a pairs loop exactly one iteration, with key "Name" and value
        // "Value".
        yield return DynValue.NewTuple(DynValue.NewString("Name"), DynValue.NewString("Value"));
    }

}
