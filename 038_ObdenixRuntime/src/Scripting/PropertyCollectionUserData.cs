/*
 * Turns each property of a collection into a fixed, read-only string member on the Lua userdata.
 * Unknown names read as an empty string, and writes throw. When a cache key is supplied, wrappers
 * with the same key reuse the cached member set instead of rebuilding it.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System;

namespace Obdenix.Runtime.Scripting
{
    internal class PropertyCollectionUserData : ComplexElementUserData<PropertyCollection>
    {
        [MoonSharpVisible(true)]
        public int Count { get => Value.Count; }


        public PropertyCollectionUserData(PropertyCollection properties)
            : this(properties, null)
        {
        }

        public PropertyCollectionUserData(PropertyCollection properties, string cacheKey)
            : base(properties, cacheKey)
        {
            // Members are built only when the cache did not already provide them. A null
            // collection produces no members.
            if (!CachedMembersUsed)
            {
                foreach (var property in properties ?? new PropertyCollection())
                    AddMember(property.Name, new PropertyDescriptor(property.Name, property.Value));

                UpdateMemberCache();
            }
        }

        protected override string GetCacheKey()
        {
            // Combines the type name with the caller's key, for example
            // PropertyCollectionUserData/abc. Without a key, it defers to the base key.
            if (!CacheKey.IsNullOrEmpty())
                return GetType().Name + "/" + CacheKey;
            else
                return base.GetCacheKey();
        }

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return DynValue.NewString(string.Empty);
        }

        protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            throw new NotSupportedException("Not allowed to set property value.");
        }
    }
}
