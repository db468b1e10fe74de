/*
 * Describes one column of an NTable: a name that must not be blank and a data type that defaults
 * to String. The owning table comes from NTableElement, and NTableColumnCollection uses Name for
 * its case-insensitive lookups and duplicate checks.
 */
using System;
using System.Diagnostics;

namespace ERPConnect.XtractQL
{
    /// <summary>Represents a column of a custom table.</summary>
    [DebuggerDisplay("{Name} ({DataType})")]
    public class NTableColumn : NTableElement
    {
        public NTableColumn(NTable table) : base(table)
        {
        }

        /// <summary>Gets the column name.</summary>
        public string Name { get; }

        /// <summary>Gets the column data type.</summary>
        public NTableColumnDataType DataType { get; }

        public NTableColumn(NTable table, string name) : this(table, name, NTableColumnDataType.String)
        {
        }

        public NTableColumn(NTable table, string name, NTableColumnDataType dataType) : this(table)
        {
            // Null, empty or whitespace-only names are rejected before anything is stored.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Column name must be defined.");

            Name = name;
            DataType = dataType;
        }
    }
}
