/*
 * Keeps the rows of an NTable. It lets in only rows built for that same table, and only once the
 * table has at least one column. AddNew creates a row sized to the current columns and sends it
 * through Add, so the same checks apply. While any rows exist, the column collection refuses to
 * remove or clear columns.
 */
using System;
using System.Diagnostics;

namespace ERPConnect.XtractQL
{
    /// <summary>Collection of <see cref="NTableRow">NTableRow</see> elements.</summary>
    [DebuggerDisplay("{Count}")]
    public class NTableRowCollection : NTableElementCollection<NTableRow>
    {
        public NTableRowCollection(NTable table) : base(table)
        {
        }

        /// <summary>Adds a new empty row to this collection and returns the added row.</summary>
        public NTableRow AddNew()
        {
            NTableRow row = new NTableRow(Table);
            Add(row);
            return row;
        }

        protected override void SetItem(int index, NTableRow item)
        {
            CheckRow(item);
            CheckColumns();
            base.SetItem(index, item);
        }

        protected override void InsertItem(int index, NTableRow item)
        {
            CheckRow(item);
            CheckColumns();
            base.InsertItem(index, item);
        }

        protected void CheckRow(NTableRow row)
        {
            if (row == null || !ReferenceEquals(row.Table, Table))
                throw new ArgumentException("Row is not defined correctly.");
        }

        protected void CheckColumns()
        {
            if (Table.Columns.Count == 0)
                throw new ArgumentException("No columns are defined.");
        }
    }
}
