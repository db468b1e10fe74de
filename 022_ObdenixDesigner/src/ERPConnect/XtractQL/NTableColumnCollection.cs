using System;
using System.Diagnostics;
using System.Linq;

namespace ERPConnect.XtractQL
{
    /// <summary>Collection of <see cref="NTableColumn">NTableColumn</see> elements.</summary>
    [DebuggerDisplay("{Count}")]
    public class NTableColumnCollection : NTableElementCollection<NTableColumn>
    {
        /// <summary>
        /// Gets the column specified by the column name or null if no columns are defined or the specified
        /// name is not found.
        /// </summary>
        /// <param name="name">Column name to search for.</param>
        public NTableColumn this[string name]
        {
            get
            {
                if (string.IsNullOrWhiteSpace(name)) return null;

                // Lookups ignore case, so "Matnr" and "MATNR" refer to the same column.
                return this.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
        }

        public NTableColumnCollection(NTable table) : base(table)
        {
        }

        /// <summary>Adds a column with the specified name.</summary>
        /// <param name="name">Column name.</param>
        public void Add(string name)
        {
            Add(new NTableColumn(Table, name));
        }

        /// <summary>Adds a column with the specified name and data type.</summary>
        /// <param name="name">Column name.</param>
        /// <param name="dataType">Column data type.</param>
        public void Add(string name, NTableColumnDataType dataType)
        {
            Add(new NTableColumn(Table, name, dataType));
        }

        /// <summary>
        /// Searches for the specified column name and returns the column index if found.
        /// </summary>
        /// <param name="name">Column name to search for.</param>
        public int IndexOf(string name)
        {
            NTableColumn column = this.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (column != null)
                return IndexOf(column);

            return -1;
        }

        /// <summary>
        /// Determines whether an item with the specified column name is in the collection.
        /// </summary>
        /// <param name="name">Column name to search for.</param>
        public bool Contains(string name)
        {
            return this.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Replacing a column is checked against all names, including the one being replaced, so
        /// reusing the same name throws.
        /// </summary>
        protected override void SetItem(int index, NTableColumn item)
        {
            CheckItem(item);
            // Duplicate names are rejected case-insensitively, matching how the indexer and
            // IndexOf look columns up.
            CheckName(item);
            base.SetItem(index, item);
        }

        protected override void InsertItem(int index, NTableColumn item)
        {
            CheckItem(item);
            CheckName(item);
            base.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            // Rows hold value arrays sized by column count, so removing columns after rows exist
            // would misalign them.
            CheckMutability();
            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            CheckMutability();
            base.RemoveItem(index);
        }

        protected void CheckName(NTableColumn column)
        {
            bool columnNameExists = this.Any(c => c.Name.Equals(column.Name, StringComparison.OrdinalIgnoreCase));
            if (columnNameExists) throw new ArgumentException("Column name already defined.");
        }

         protected void CheckMutability()
         {
             if (Table.Rows.Count > 0)
                 throw new ArgumentException("Columns can no longer be changed after rows have been added.");
         }
    }
}
