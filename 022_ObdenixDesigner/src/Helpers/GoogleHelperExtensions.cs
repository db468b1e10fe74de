using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// The preview of a Google spreadsheet element: the sheet read as the runtime reads it (sheet,
    /// range, orientation, header row), limited to the preview row count, as a table of text
    /// columns.
    /// </summary>
    internal static class GoogleHelperExtensions
    {
        public static async Task<DataTable> GetDataAsync(this GoogleHelper helper, GoogleSpreadsheetElementInfo element, GoogleSpreadsheetConnectionInfo connection)
        {
            var accessToken = await helper.GetAccessTokenFromRefreshToken(connection.RefreshToken, CancellationToken.None).ConfigureAwait(false);
            var sheet = await helper.GetSheetValues(accessToken, connection.FileIdentifier, element.WorkSheetName, element.Range, element.SwitchRowCol,
                element.ColumnNamesInFirstRow, GetPreviewRowLimit(element), CancellationToken.None, element.UseUnicodeColumNames).ConfigureAwait(false);
            return ToDataTable(sheet);
        }

        public static async Task<DataTable> GetDataAsync(this GoogleHelper helper, GoogleSpreadsheet2ElementInfo element, GoogleDriveConnectionInfo connection)
        {
            var sheet = await helper.GetSheetValuesAsync(connection.Token, element.FileIdentifier, element.WorkSheetName, element.Range, element.SwitchRowCol,
                element.ColumnNamesInFirstRow, GetPreviewRowLimit(element), CancellationToken.None, element.UseUnicodeColumNames).ConfigureAwait(false);
            return ToDataTable(sheet);
        }

        private static int GetPreviewRowLimit(ReloadableListElementInfo element)
        {
            var previewCount = SettingsHelper.ReadPreviewDataCount();
            return int.TryParse(element.MaxItems, out var maxItems) && maxItems > 0 ? Math.Min(maxItems, previewCount) : previewCount;
        }

        private static DataTable ToDataTable(Tuple<List<Dictionary<string, string>>, List<string>> sheet)
        {
            var table = new DataTable();
            foreach (var columnName in sheet.Item2)
                table.Columns.Add(columnName, typeof(string));

            foreach (var row in sheet.Item1)
            {
                var dataRow = table.NewRow();
                foreach (var cell in row)
                {
                    if (table.Columns.Contains(cell.Key))
                        dataRow[cell.Key] = cell.Value;
                }
                table.Rows.Add(dataRow);
            }

            return table;
        }
    }
}
