/*
 * Wraps a single property for Lua as read-only Name and Value strings. A null property reads as
 * empty strings.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    internal class PropertyUserData : ComplexElementUserData<Property>
    {
        [MoonSharpVisible(true)]
        public string Name { get => base.Value?.Name ?? string.Empty; }

        [MoonSharpVisible(true)]
        public string Value { get => base.Value?.Value ?? string.Empty; }

        public PropertyUserData(Property property)
            : base(property)
        {
            // Member metadata is built only on the first construction. Later instances find it
            // through the shared cache key.
            if (!CachedMembersUsed)
            {
                UpdateMemberCache();
            }
        }

        protected override string GetCacheKey()
        {
            // Uses only the type name, so every PropertyUserData shares one member cache.
            return GetType().Name ?? string.Empty;
        }
    }
}
