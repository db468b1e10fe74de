/*
 * Holds one row of an NTable as an object array that lines up by index with the table's columns,
 * and checks values against each column's data type. The name indexer finds a column's position
 * through Columns.IndexOf, so lookups ignore case. SetValues checks a whole array and then takes
 * it over. Only String and NTable column types are accepted; a column of any other type makes both
 * setters throw.
 */
using System;

namespace ERPConnect.XtractQL
{
    /// <summary>Represents a row of a custom table.</summary>
    public class NTableRow : NTableElement
    {
        /// <summary>Gets the row values.</summary>
        public object[] Values { get; private set; }

        /// <summary>
        /// Gets or sets row value for the specified column name or null if no columns are defined or the
        /// specified name is not found.
        /// </summary>
        /// <param name="name">Column name to search for.</param>
        public object this[string name]
        {
            get
            {
                // An unknown name gives -1, so the getter returns null instead of throwing.
                int columnIndex = Table.Columns.IndexOf(name);
                return columnIndex != -1 ? Values[columnIndex] : null;
            }
            set
            {
                int columnIndex = Table.Columns.IndexOf(name);
                if (columnIndex > -1)
                {
                    NTableColumn column = Table.Columns[columnIndex];
                    if (column.DataType == NTableColumnDataType.String)
                    {
                        // Null is rejected here, unlike SetValues, which turns a null string value
                        // into an empty string.
                        if (!(value is string)) throw new ArgumentException("Value is not a string type.");

                        Values[columnIndex] = value;
                        return;
                    }
                    else if (column.DataType == NTableColumnDataType.NTable)
                    {
                        NTable valueTable = value as NTable;
                        // A nested value must be an NTable with at least one column; an empty
                        // table is refused.
                        if (valueTable == null || valueTable.Columns.Count == 0)
                            throw new ArgumentException("Value is not a table type or has no columns.");

                        Values[columnIndex] = value;
                        return;
                    }
                }
                // Reached both for an unknown name and for a column whose type is neither String
                // nor NTable.
                throw new ArgumentException("Column does not exist.");
            }
        }

        public NTableRow(NTable table) : base(table)
        {
            // The array is sized from the column count at the moment the row is created.
            Values = new object[Table.Columns.Count];
        }

        /// <summary>Sets row values and ensures values match the table column types.</summary>
        /// <param name="values">Row values.</param>
        public void SetValues(object[] values)
        {
            int numCols = Table.Columns.Count;
            // A null array, or one whose length differs from the column count, goes straight to
            // the exception; for example, two values for three columns.
            if (values != null && values.Length == numCols)
            {
                var valuesChecked = true;

                for (var i = 0; i < numCols; i++)
                {
                    object value = values[i];

                    if (Table.Columns[i].DataType == NTableColumnDataType.String)
                    {
                        if (value == null)
                        {
                            // Writes into the caller's array, which is then kept as Values, so the
                            // caller sees the empty string too.
                            values[i] = string.Empty;
                            continue;
                        }
                        else if (value is string) continue;
                    }
                    else if (Table.Columns[i].DataType == NTableColumnDataType.NTable)
                    {
                        NTable valueTable = value as NTable;
                        if (valueTable != null && valueTable.Columns.Count > 0) continue;
                    }

                    // Any value that reached no continue fails the whole array, and Values stays
                    // as it was.
                    valuesChecked = false;
                    break;
                }

                if (valuesChecked)
                {
                    // Keeps a reference to the caller's array, so later changes to that array show
                    // up in the row.
                    Values = values;
                    return;
                }
            }

            throw new ArgumentException("Row values are not defined correctly.");
        }
    }
}
