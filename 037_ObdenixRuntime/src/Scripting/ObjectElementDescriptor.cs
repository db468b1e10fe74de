/*
 * Registers ObjectElement for scripting through ObjectElementUserData. Only writable descriptors
 * can be built; asking for a read-only one throws NotImplementedException.
 */
using System;
using Obdenix.Common;

namespace Obdenix.Runtime.Scripting;

public class ObjectElementDescriptor : ComplexElementDescriptor<ObjectElement, ObjectElementUserData>
{
    public ObjectElementDescriptor(string name)
        : this(name, false)
    {
    }

    public ObjectElementDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
        // The check runs after the base constructor, so the base has already run by the time the
        // exception is thrown.
        if (isReadOnly)
        {
            throw new NotImplementedException();
        }
    }
}
