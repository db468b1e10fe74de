/*
 * Base for the column and row collections of an NTable. It holds the owning table, fixed at
 * construction, and offers CheckItem so subclasses can reject null items or items created for
 * another table.
 */
using System;
using System.Collections.ObjectModel;

namespace ERPConnect.XtractQL
{
    /// <summary>Collection of <see cref="NTableElement">NTableElement</see> elements.</summary>
    public class NTableElementCollection<T> : Collection<T> where T : NTableElement
    {
        public NTableElementCollection(NTable table)
        {
            Table = table ?? throw new ArgumentNullException(nameof(table));
        }

        /// <summary>Gets the table the columns belong to.</summary>
        public NTable Table { get; }

        protected void CheckItem(T item)
        {
            // Compares references, so an item made for a different table fails even if that table
            // looks identical.
            if (item == null || !ReferenceEquals(item.Table, Table))
                throw new ArgumentException("Item is not defined correctly.");
        }
    }
}
