using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace Obdenix.Runtime
{
    /// <summary>The reply of a hub data read: the lists read from one or more data sources.</summary>
    public class ObdenixHUBDataReadResponse
    {
        public ObdenixHUBListDataSource[] ListData { get; set; }
    }

    /// <summary>The reply of a device's data API (/api/data): list data or scalar values.</summary>
    public class ObdenixApiDataReadResponse
    {
        public ObdenixListDataSource[] ListData { get; set; }

        public ObdenixScalarDataSource[] ScalarData { get; set; }
    }

    /// <summary>A data source a device exposes, by name.</summary>
    public class ObdenixApiDataSource
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }

    public class ObdenixApiDataSourceCollection : Collection<ObdenixApiDataSource>
    {
    }

    public class ObdenixListDataSource
    {
        public string Name { get; set; }

        public ObdenixApiDataSourceColumn[] Columns { get; set; }

        public ObdenixApiDataSourceRow[] Items { get; set; }
    }

    public class ObdenixApiDataSourceColumn
    {
        public string Name { get; set; }

        public ListElementColumnDataType Type { get; set; }
    }

    public class ObdenixApiDataSourceRow : List<ObdenixApiDataSourceCell>
    {
    }

    public class ObdenixApiDataSourceCell
    {
        public string Column { get; set; }

        public object Value { get; set; }
    }

    public class ObdenixScalarDataSource
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    public static class ObdenixApiDataReadResponseExtension
    {
        /// <summary>
        /// A list source gives the first list's columns and at most <paramref name="maxRows"/> rows
        /// (0 for all); a variable source gives one row with a column per scalar value. A cell of
        /// another type than its column gets the column's default value.
        /// </summary>
        internal static DataTable ToDataTable(this ObdenixApiDataReadResponse response, int maxRows, ObdenixDataSourceType type)
        {
            var table = new DataTable();
            if (type == ObdenixDataSourceType.List)
            {
                var list = response.ListData.First();
                foreach (var column in list.Columns)
                {
                    table.Columns.Add(new DataColumn(column.Name, column.Type switch
                    {
                        ListElementColumnDataType.String => typeof(string),
                        ListElementColumnDataType.Number => typeof(double),
                        ListElementColumnDataType.Boolean => typeof(bool),
                        _ => throw new ArgumentOutOfRangeException(nameof(type))
                    }));
                }

                foreach (var item in list.Items.Take(maxRows == 0 ? list.Items.Length : maxRows))
                {
                    var row = table.NewRow();
                    foreach (DataColumn column in table.Columns)
                    {
                        var value = item.FirstOrDefault(c => c.Column.Equals(column.Caption, StringComparison.InvariantCultureIgnoreCase))?.Value;
                        row[column] = value != null && (value.GetType() == column.DataType || value.GetType().IsNumericType() && column.DataType.IsNumericType())
                            ? value
                            : DefaultValue(column.DataType);
                    }
                    table.Rows.Add(row);
                }
            }
            else
            {
                var row = table.NewRow();
                foreach (var scalar in response.ScalarData ?? Array.Empty<ObdenixScalarDataSource>())
                {
                    table.Columns.Add(new DataColumn(scalar.Name, scalar.Value?.GetType() ?? typeof(string)));
                }
                table.Rows.Add(row);
                foreach (var scalar in response.ScalarData ?? Array.Empty<ObdenixScalarDataSource>())
                {
                    row[scalar.Name] = scalar.Value ?? DefaultValue(table.Columns[scalar.Name].DataType);
                }
            }

            return table;
        }

        private static object DefaultValue(Type type) =>
            type == typeof(bool) ? false : type == typeof(double) ? 0d : type == typeof(string) ? string.Empty : throw new ArgumentOutOfRangeException(nameof(type));
    }
}
