/*
 * Exposes a property collection to Lua as a read-only lookup. Scripts index it by name or by
 * numeric position and get the property's value as a string. Missing keys, null values and lookup
 * errors all return an empty string rather than nil. Assignments throw, and pairs() iterates
 * name/value tuples.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System;
using System.Collections;

namespace Obdenix.Runtime.Scripting
{
    internal class PropertyCollectionPassThroughUserData : ComplexElementUserData<PropertyCollection>
    {
        [MoonSharpVisible(true)]
        public int Count { get => Value.Count; }


        public PropertyCollectionPassThroughUserData(PropertyCollection properties)
            : base(properties)
        {
        }

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            try
            {
                if (indexName != null)
                {
                    Property property = null;
                    // Indexer exceptions are swallowed, so an unknown name becomes an empty
                    // string.
                    try { property = Value[indexName]; }
                    catch { }

                    if (property != null && property.Value != null)
                        return DynValue.NewString(property.Value);
                }
            }
            catch { }

            return DynValue.NewString(string.Empty);
        }

        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            try
            {
                // Convert.ToInt32 rounds rather than truncates, so 1.5 becomes 2. When that goes
                // past the end, the caught exception again yields an empty string.
                if (index >= 0 && index < Value.Count)
                {
                    Property property = null;
                    try { property = Value[Convert.ToInt32(index)]; }
                    catch { }

                    if (property != null && property.Value != null)
                        return DynValue.NewString(property.Value);
                }
            }
            catch { }

            return DynValue.NewString(string.Empty);
        }

        protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            throw new NotSupportedException("Not allowed to set property value.");
        }

        /// <summary>
        /// Yields one name/value tuple per property, in collection order, for Lua iteration.
        /// </summary>
        public override IEnumerator Pairs()
        {
            foreach (var property in Value)
                yield return DynValue.NewTuple(DynValue.NewString(property.Name), DynValue.NewString(property.Value));
        }
    }
}
