using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// User data class encapsulating a read-only dictionary.
    /// </summary>
    public class ReadOnlyDictionaryUserData : ComplexElementUserData<IDictionary<string,object>>
    {
        /// <summary>
        /// Gets the number of dict entries.
        /// </summary>
        /// <value>
        /// Number of dict entries.
        /// </value>
        [MoonSharpVisible(true)]
        public int Count => Value.Count;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyDictionaryUserData" /> class.
        /// </summary>
        /// <param name="value">
        /// The <see cref="IDictionary{TKey,TValue}"/>.
        /// </param>
        public ReadOnlyDictionaryUserData(IDictionary<string,object> value) : base(value)
        {
        }

        /// <summary>
        /// Tries to return an unknown index name.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="obj">The indexing object (in case of reflection proxies the reflected instance).</param>
        /// <param name="indexName">Name of the index value.</param>
        /// <returns>
        /// Returns the index value.
        /// </returns>
        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            object value = null;
            // Name lookup ignores case, and the actual key found is used to read the value, so
            // "Name" and "name" reach the same entry.
            if (Value.ContainsKey(indexName, StringComparison.OrdinalIgnoreCase, out var foundKey))
            {
                value = Value[foundKey];
            }

            return CreateDynValue(value);
        }

        /// <summary>
        /// Tries to return an unknown index integer number.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="index">The index.</param>
        /// <returns>
        /// Returns the index value.
        /// </returns>
        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            // A numeric index selects the entry by position in enumeration order and is
            // zero-based; for example index 1 in a three-entry dictionary returns the second value
            // enumerated.
            if (index >= 0 && index < Value.Count)
            {
                var i = 0;
                foreach (var item in Value)
                {
                    // The comparison is with a double, so a fractional index such as 1.5 matches
                    // no entry and returns nil.
                    if (i++ == index)
                        return CreateDynValue(item.Value);
                }
            }

            return DynValue.Nil;
        }

        /// <summary>
        /// Creates the dynamic value of the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// Returns a <see cref="DynValue"/> for the specified value.
        /// </returns>
        private DynValue CreateDynValue(object value)
        {
            try
            {
                // Strings, booleans and doubles map directly to script values; other numeric types
                // are converted to double, and if that fails the value is wrapped as user data.
                if (value is string text)
                {
                    return DynValue.NewString(text);
                }

                if (value is bool boolValue)
                {
                    return DynValue.NewBoolean(boolValue);
                }

                if (value is double doubleValue)
                {
                    return DynValue.NewNumber(doubleValue);
                }

                if (value.IsNumericType())
                {
                    try
                    {
                        return DynValue.NewNumber(Convert.ToDouble(value));
                    }
                    catch
                    {
                        // do nothing, try fallback below
                    }
                }
            }
            catch
            {
                // do nothing, try fallback below
            }

            // A missing key or a null value both return nil.
            if (value != null)
            {
                return UserData.Create(value);
            }

            return DynValue.Nil;
        }
    }
}
