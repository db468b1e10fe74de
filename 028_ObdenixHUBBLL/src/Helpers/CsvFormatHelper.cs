using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Obdenix.HUB.BLL.Helpers
{
    public static class CsvFormatHelper
    {
        /// <summary>
        /// Converts a DataTable to CSV format
        /// </summary>
        public static string ConvertDataTableToCsv(DataTable dataTable, bool includeHeaders = true)
        {
            // A null table yields an empty string, not an exception.
            if (dataTable == null)
                return string.Empty;

            var csv = new StringBuilder();

            // Add headers if requested
            if (includeHeaders && dataTable.Columns.Count > 0)
            {
                var headers = new List<string>();
                foreach (DataColumn column in dataTable.Columns)
                {
                    headers.Add(EscapeCsvValue(column.ColumnName));
                }
                csv.AppendLine(string.Join(",", headers));
            }

            // Add data rows
            foreach (DataRow row in dataTable.Rows)
            {
                var values = new List<string>();
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    // DBNull and null both become empty fields, so they cannot be told apart from
                    // an empty string in the output.
                    var value = row[i] is DBNull ? string.Empty : row[i]?.ToString() ?? string.Empty;
                    values.Add(EscapeCsvValue(value));
                }
                csv.AppendLine(string.Join(",", values));
            }

            return csv.ToString();
        }

        /// <summary>
        /// Escapes a CSV value by wrapping it in quotes if it contains comma, newline, or quote characters
        /// </summary>
        private static string EscapeCsvValue(string value)
        {
            // An empty value is written as an empty field, with no quotes.
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // If value contains comma, newline, or quote, wrap it in quotes and escape internal quotes
            if (value.Contains(",") || value.Contains("\n") || value.Contains("\r") || value.Contains("\""))
            {
                value = value.Replace("\"", "\"\""); // Escape internal quotes
                return $"\"{value}\"";
            }

            return value;
        }
    }
}
