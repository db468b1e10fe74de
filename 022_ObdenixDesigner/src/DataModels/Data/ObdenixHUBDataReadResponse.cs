/*
 * Turns a read response holding one or more list data sources into a DataTable. ToDataTable first
 * builds one typed column for each column declared by each source. WriteRows then takes rows only
 * from the first source's items, and for every table column it looks up the cell whose column name
 * matches. A cell value is kept only when its type fits the column; otherwise the column type's
 * default is stored.
 */
using System;
using System.Data;
using System.Linq;

namespace Obdenix.Designer.DataModels.Data
{
    class ObdenixHUBDataReadResponse
    {
        public ObdenixHUBListDataSource[] ListData { get; set; }
    }

    public static class ObdenixHUBDataReadResponseExtension
    {
        internal static DataTable ToDataTable(this ObdenixHUBDataReadResponse resp, int maxRows)
        {
            DataTable table = new DataTable();

            // A null ListData yields a table with no columns and no rows. Columns from all sources
            // go into one table, so two sources declaring the same column name make Columns.Add
            // throw a DuplicateNameException.
            foreach (ObdenixHUBListDataSource source in resp.ListData ?? Enumerable.Empty<ObdenixHUBListDataSource>())
            {
                foreach (ObdenixHUBDataSourceColumn c in source.Columns)
                {
                    DataColumn col = new DataColumn(c.Name);

                    switch (c.Type)
                    {
                        case ListElementColumnInfoDataType.String: col.DataType = typeof(string); break;
                        case ListElementColumnInfoDataType.Number: col.DataType = typeof(double); break;
                        case ListElementColumnInfoDataType.Boolean: col.DataType = typeof(bool); break;
                        // Any other column type disposes the unused column and throws, so only
                        // String, Number and Boolean columns can be converted.
                        default: 
                            col.Dispose();
                            throw new ArgumentOutOfRangeException();
                    }

                    table.Columns.Add(col);
                }
            }

            WriteRows(resp, table, maxRows);

            return table;
        }

        private static void WriteRows(ObdenixHUBDataReadResponse resp, DataTable table, int maxRows)
        {
            // Without list data the columns built earlier remain and the table simply has no rows.
            if (resp.ListData == null || resp.ListData.Length == 0) { return; }

            // Zero means no limit. With 10 items in the first source and maxRows 0 the limit
            // becomes 10; with maxRows 3 the loop stops after 3 rows. The check runs after each
            // add, so a negative limit still yields one row.
            maxRows = maxRows == 0 ? resp.ListData.First().Items.Length : maxRows;
            int rowCount = 0;

            // Only the first source's Items drive the rows; columns from every source are filled
            // by name from that same row.
            foreach (ObdenixHUBDataSourceRow row in resp.ListData.First().Items)
            {
                DataRow dRow = table.NewRow();

                foreach (DataColumn column in table.Columns)
                {
                    foreach (ObdenixHUBListDataSource listDataSource in resp.ListData)
                    {
                        // A DataColumn's Caption defaults to the name given to its constructor, so
                        // it equals the source's column name.
                        dRow[column.Caption] = GetEntryFromRow(row, column);
                    }
                }

                table.Rows.Add(dRow);
                rowCount++;

                if (rowCount >= maxRows)
                {
                    break;
                }
            }
        }

        private static object GetEntryFromRow(ObdenixHUBDataSourceRow row, DataColumn column)
        {
            object value = null;

            foreach (ObdenixHUBDataSourceCell cell in row)
            {
                // Names match case-insensitively, and the first matching cell wins.
                if (cell.Column.Equals(column.Caption, StringComparison.InvariantCultureIgnoreCase))
                {
                    value = cell.Value;
                    break;
                }
            }

            // Because && binds tighter than ||, a value passes when both its type and the column
            // type are numeric (for example an int cell in a double column) or when the two types
            // are identical. Null and any other mismatch fall back to the default.
            if ( value != null  
                   && ( TypeExtensions.IsNumericType(value.GetType())
                          && TypeExtensions.IsNumericType(column.DataType)
                          || value.GetType() == column.DataType))
            {
                return value;
            }

            return GetDefaultValue(column.DataType);
        }

        /// <summary>
        /// Gives false, 0 or an empty string for the three column types ToDataTable creates; any
        /// other type throws.
        /// </summary>
        private static object GetDefaultValue(Type type)
        {
            if (type == typeof(bool)) { return false; }

            if (type == typeof(double)) { return 0; }

            if (type == typeof(string)) { return string.Empty; }

            throw new Exception();
        }
    }
}
