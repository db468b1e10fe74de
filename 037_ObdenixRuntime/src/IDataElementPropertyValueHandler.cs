/*
 * Exposes a property value as an untyped object together with its runtime Type.
 */
using System;

namespace Obdenix.Runtime
{
    public interface IDataElementPropertyValueHandler
    {
        Type Type { get; }

        object Value { get; set; }
    }
}
