using System;
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// An option list of name and value.
    /// </summary>
    public class OptionList : Dictionary<string, string>
    {
        /// <summary>Initializes a new instance of the <code>OptionList</code> class.</summary>
        public OptionList() { }

        /// <summary>Initializes a new instance of the <code>OptionList</code> class.</summary>
        /// <param name="dictionary">Initial contents of the dictionary.</param>
        public OptionList(IDictionary<string, string> dictionary) : base(dictionary) { }

        /// <summary>
        /// Creates a new OptionList from arrays.
        /// The arrays must have the same length.
        /// All strings must have a value (null is not allowed).
        /// </summary>
        /// <param name="names">A list of names.</param>
        /// <param name="values">A list of values.</param>
        /// <returns>A new <see cref="OptionList">OptionList</see>.</returns>
        public static OptionList CreateFrom(string[] names, string[] values)
        {
            // Arrays of different lengths throw InvalidOperationException.
            if (names.Length == values.Length)
            {
                OptionList o = new OptionList();

                for (int i = 0; i < names.Length; i++)
                {
                    var name = names[i];
                    // Null names are skipped and null values become empty strings. Repeated names
                    // throw, because Dictionary.Add does not allow duplicate keys.
                    if (name != null)
                        o.Add(name, values[i] ?? string.Empty);
                }

                return o;
            }

            throw new InvalidOperationException();
        }
    }
}
