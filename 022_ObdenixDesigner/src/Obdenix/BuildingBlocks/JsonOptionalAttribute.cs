using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Marks a block constructor parameter that a saved workspace may leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class JsonOptionalAttribute : Attribute
    {
    }
}
