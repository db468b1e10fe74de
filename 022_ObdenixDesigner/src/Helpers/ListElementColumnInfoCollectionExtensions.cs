using System.Data;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    internal static class ListElementColumnInfoCollectionExtensions
    {
        /// <summary>
        /// Replaces the columns with one per column of the table, named after it, typed Boolean,
        /// Number or String by the table column's type.
        /// </summary>
        public static void FromDataTable(this ListElementColumnInfoCollection columns, DataTable table)
        {
            if (columns == null || table == null)
                return;

            columns.Clear();

            foreach (DataColumn column in table.Columns)
            {
                columns.Add(new ListElementColumnInfo
                {
                    Name = column.ColumnName,
                    ElementName = column.ColumnName,
                    DataType = column.DataType.ToObdenixType()
                });
            }
        }
    }
}
