using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// User data extending any readonly collection types.
    /// </summary>
    public class ReadOnlyCollectionUserData : ComplexElementUserData<object>
    {
        /// <summary>
        /// Gets the number of collection entries.
        /// </summary>
        /// <value>
        /// Number of collection entries.
        /// </value>
        [MoonSharpVisible(true)]
        public int Count => CollectionHelper.GetCount(Value);

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyCollectionUserData" /> class.
        /// </summary>
        /// <param name="value">
        /// The list which contains the elements.
        /// </param>
        public ReadOnlyCollectionUserData(object value) : base(value)
        {
            // Values that are not already a usable collection are replaced by a newly created
            // list, so the indexer and Count work on that list.
            if (CollectionHelper.CreateCollectionIfNeeded(value, out var newArrayList))
            {
                base.SetValue(newArrayList);
            }
        }

        /// <summary>
        /// Tries to read an unknown index.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="index">The index.</param>
        /// <returns>Returns the data value at the specified index.</returns>
        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            try
            {
                // Any failure in reading the item, including an index out of range, ends in nil
                // for the script instead of an error.
                var value = CollectionHelper.GetItem(this.Value, index);
                try
                {
                    // Strings, booleans and doubles map directly to Lua types; the checks must
                    // come before the numeric test so these types are not converted.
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

                    // Other numeric types such as int or decimal become Lua numbers through a
                    // double conversion; if the conversion fails, the value is wrapped as user
                    // data instead.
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

                // Non-null values without a primitive mapping are wrapped as user data, while null
                // becomes nil.
                if (value != null)
                {
                    return UserData.Create(value);
                }
            }
            catch
            {
                // do nothing, fallback below
            }

            return DynValue.Nil;
        }
    }
}
