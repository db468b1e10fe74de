using System;
using System.Diagnostics;

namespace ERPConnect.XtractQL
{
    /// <summary>Provides a table with custom columns.</summary>
    [DebuggerDisplay("NTable (Columns={Columns.Count}, Rows={Rows.Count})")]
    public class NTable
    {
        /// <summary>Gets the columns defined in this custom table.</summary>
        public NTableColumnCollection Columns { get; }

        /// <summary>Gets the rows defined in this custom table.</summary>
        public NTableRowCollection Rows { get; }

        /// <summary>
        /// Gets the row at the specified index or null if no rows are defined or the specified index is
        /// out-of-range.
        /// </summary>
        /// <param name="index">Index of the row to return.</param>
        public NTableRow this[int index]
        {
            get
            {
                // Out-of-range indexes yield null instead of throwing, unlike Rows[index].
                int numRows = Rows.Count;
                if (numRows == 0 || index < 0 || index >= numRows)
                    return null;

                return Rows[index];
            }
        }

        /// <summary>
        /// Both collections keep a back-reference to this table, which their checks use to reject
        /// elements from other tables.
        /// </summary>
        public NTable()
        {
            Columns = new NTableColumnCollection(this);
            Rows = new NTableRowCollection(this);
        }

        /// <summary>Creates and returns a new empty table row.</summary>
        public NTableRow NewRow()
        {
            // The row is sized to the current column count and is not added; call Rows.Add or
            // Rows.AddNew to attach it.
            return new NTableRow(this);
        }
    }
}
