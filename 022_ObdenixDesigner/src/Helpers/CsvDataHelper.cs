using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Csv;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Reads a CSV element's resource as the runtime's CSV list does (skipped rows first, then the
    /// header row when there is one) into a preview table of text columns.
    /// </summary>
    internal static class CsvDataHelper
    {
        public static async Task<DataTable> GetDataAsync(CsvListElementInfo element, ConnectionInfo connection, CancellationToken cancellationToken)
        {
            var stream = await element.Resource.GetStream(cancellationToken, connection).ConfigureAwait(false);
            try
            {
                // An empty answer of a web address is a valid, data-less response.
                if (stream.Length == 0 && element.Resource is UrlResourceInfo)
                {
                    stream.Dispose();
                    var now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    stream = new MemoryStream(Encoding.UTF8.GetBytes("Response,Timestamp\r\nOK," + now));
                }

                return ReadTable(stream, element.Delimiter, element.RowSkipCount, element.FirstRowContainsColumns, GetPreviewRowLimit(element));
            }
            finally
            {
                stream.Dispose();
            }
        }

        private static DataTable ReadTable(Stream stream, char delimiter, int rowSkipCount, bool firstRowContainsColumns, int maxRows)
        {
            var table = new DataTable("RESULT");
            using var reader = new CsvReader(stream, delimiter, EmptyLineBehavior.Ignore);
            var line = new List<string>();

            for (int i = 0; i < rowSkipCount; i++)
            {
                reader.ReadRow(line);
            }

            var titles = new List<string>();
            if (firstRowContainsColumns)
            {
                reader.ReadRow(titles);
            }

            foreach (var title in titles)
            {
                table.Columns.Add(UniqueColumnName(table, string.IsNullOrWhiteSpace(title) ? $"Column{table.Columns.Count}" : title), typeof(string));
            }

            while ((maxRows <= 0 || table.Rows.Count < maxRows) && reader.ReadRow(line))
            {
                if (line.Count == 0)
                    continue;

                // Without a header (or with more fields than titles) the columns are Column0, Column1, ...
                while (table.Columns.Count < line.Count)
                {
                    table.Columns.Add(UniqueColumnName(table, $"Column{table.Columns.Count}"), typeof(string));
                }

                var row = table.NewRow();
                for (int i = 0; i < line.Count; i++)
                {
                    row[i] = line[i];
                }
                table.Rows.Add(row);
            }

            return table;
        }

        private static string UniqueColumnName(DataTable table, string name)
        {
            var unique = name;
            while (table.Columns.Contains(unique))
            {
                unique += "_";
            }
            return unique;
        }

        private static int GetPreviewRowLimit(ReloadableListElementInfo element)
        {
            var previewCount = SettingsHelper.ReadPreviewDataCount();
            return int.TryParse(element.MaxItems, out var maxItems) && maxItems > 0 ? Math.Min(maxItems, previewCount) : previewCount;
        }
    }
}
