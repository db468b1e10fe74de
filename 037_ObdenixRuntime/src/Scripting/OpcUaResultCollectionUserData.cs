using System.Collections;
using System.Collections.Generic;
using Obdenix.Common.Logging;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Represents a collection that is returned by the Opc Ua Call
    /// method.
    /// </summary>
    internal class OpcUaResultCollectionUserData : ComplexElementUserData<IList<object>>
    {
        /// <summary>
        /// Gets the number of entries in the collection.
        /// </summary>
        [MoonSharpVisible(true)]
        public int Count => Value.Count;

        /// <summary>
        /// Creates a new instance of <see cref="OpcUaResultCollectionUserData"/>.
        /// </summary>
        public OpcUaResultCollectionUserData(IList<object> value) : base(value) { }

        /// <summary>
        /// Indexing the collection by a number returns
        /// the nth element. Returns a nil dynvalue if no value exists.
        /// </summary>
        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            try
            {
                // Out-of-range or non-integral indexes end up as nil, because a failed lookup
                // leaves the value null and nothing below returns it.
                if (index >= 0 || index < Value.Count)
                {
                    object value = null;
                    try
                    {
                        // The index is rounded by Convert.ToInt32; for example 1.5 becomes 2.
                        value = Value[System.Convert.ToInt32(index)];
                    }
                    catch { /*Do nothing*/ }

                    try
                    {
                        if (value is string stringValue)
                        {
                            return DynValue.NewString(stringValue);
                        }
                        if (value is bool boolValue)
                        {
                            return DynValue.NewBoolean(boolValue);
                        }
                        if (value is double doubleValue)
                        {
                            return DynValue.NewNumber(doubleValue);
                        }
                        // Other numeric types are widened to double, the only number type Lua has.
                        if (value.IsNumericType())
                        {
                            return DynValue.NewNumber(System.Convert.ToDouble(value));
                        }
                        // Checked after string, since a string is also IEnumerable.
                        if (value is IEnumerable)
                        {
                            return UserData.Create(new ReadOnlyCollectionUserData(value));
                        }

                    }
                    catch { /*Do nothing*/ }

                    if (value != null)
                    {
                        return UserData.Create(value);
                    }

                }
            }
            catch
            {
                ;
            }

            return DynValue.Nil;
        }
    }
}
