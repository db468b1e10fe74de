/*
 * Exposes row edits on a list element to scripts. Each edit blocks until the list's asynchronous
 * operation finishes, with no cancellation. Table arguments are matched against the list's
 * columns: keys that name no column are ignored, and a table with no matching key is refused.
 * Append and Insert build an object element of column properties, while Set builds a name-to-value
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixListElementUserData : ListElementBaseUserData<ObdenixListElement>
    {

        public ObdenixListElementUserData(ObdenixListElement value) : base(value)
        {
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void Append(object data)
        {
            var table = data as Table;
            if (table == null)
            {
                throw new ArgumentException("Argument must be of type table.");
            }
            var odata = FormToData(table);
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException.
            Value.AppendAsync(odata, CancellationToken.None).GetAwaiter().GetResult();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void Insert(UInt16 index, object data)
        {
            var table = data as Table;
            if (table == null)
            {
                throw new ArgumentException("Argument must be of type table.");
            }
            var odata = FormToData(table);
            Value.InsertAsync(index, odata, CancellationToken.None).GetAwaiter().GetResult();

        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void Remove(UInt16 index)
        {
            // No bounds check here; the index goes straight to RemoveAsync.
            Value.RemoveAsync(index, CancellationToken.None).GetAwaiter().GetResult();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void Set(UInt16 index, object data)
        {
            var table = data as Table;
            if (table == null)
            {
                throw new ArgumentException("Argument must be of type table.");
            }
            var values = FormToDictionary(table);
            Value.SetAsync(index, values, CancellationToken.None).GetAwaiter().GetResult();

        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void Clear(object data)
        {
            // The argument is ignored; the whole list is cleared.
            Value.ClearAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Columns form the outer loop, so properties follow column order. With columns A and B and
        /// the table {B=2, A=1}, A is added first, then B.
        /// </summary>
        private ObjectElement FormToData(Table table)
        {
            var e = new ObjectElement();
            foreach (var column in Value.Columns)
            {
                foreach (var kvp in table.Pairs)
                {
                    // The match is case-sensitive; keys naming no column never reach the
                    // conversion below.
                    if (kvp.Key.String.Equals(column.Name, StringComparison.InvariantCulture))
                    {
                        // A value under a known column that is not primitive fails the whole call.
                        if (kvp.Value.TryConvertToPrimitiveValue(out var val))
                        {
                            e.Add(column.CreateProperty(val));
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }
                    }
                }
            }
            // Zero matching columns means nothing to write, so the call is refused.
            if (e.Properties == null || e.Properties.Count == 0)
            {
                throw new InvalidOperationException();
            }
            return e;
        }

        /// <summary>
        /// Same matching and failure rules as FormToData, but the result is keyed by column name
        /// for SetAsync.
        /// </summary>
        private Dictionary<string, object> FormToDictionary(Table table)
        {
            var retval = new Dictionary<string, object>();
            foreach (var column in Value.Columns)
            {
                foreach (var kvp in table.Pairs)
                {
                    if (kvp.Key.String.Equals(column.Name, StringComparison.InvariantCulture))
                    {
                        if (kvp.Value.TryConvertToPrimitiveValue(out var val))
                        {
                            retval.Add(column.Name, val);
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }
                    }
                }
            }
            if (retval.Count == 0)
            {
                throw new InvalidOperationException();
            }
            return retval;
        }
    }
}
