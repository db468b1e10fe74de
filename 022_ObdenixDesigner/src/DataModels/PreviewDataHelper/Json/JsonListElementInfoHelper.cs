/*
 * Builds preview data for a JSON list element. GetTokenAsync fetches the JSON for the element's
 * resource over the connection, narrows it with the element's JPath and can skip leading items,
 * storing the result in the JToken field. GetPreviewDataAsync calls it with skipping on and turns
 * the token into an all-string DataTable capped by the preview row setting. It then runs
 * ChangeColumnTypes against the previous preview, publishes the table as LastPreviewData and calls
 * UpdatePreviewData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Helpers.ElementInfoHelpers;

namespace Obdenix.Designer.DataModels.PreviewDataHelper.Json
{
    class JsonListElementInfoHelper : ElementInfoHelper<JSonListElementInfo>
    {
        /// <summary>
        /// Written by GetTokenAsync and read by GetPreviewDataAsync, so each preview uses the token
        /// from the latest fetch. Being internal, it is also reachable from elsewhere in the
        /// assembly.
        /// </summary>
        internal JToken JToken;

        public ConnectionInfo InnerConnection { get; set; }
        public JsonListElementInfoHelper(JSonListElementInfo elementInfo, ConnectionInfo connection) : base(elementInfo)
        {
            InnerConnection = connection;
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            await base.GetPreviewDataAsync(cancellationToken).ConfigureAwait(false);
            await GetTokenAsync(cancellationToken, true).ConfigureAwait(false);

            DataTable tbl = new DataTable("RESULT");

            try
            {
                IEnumerable<string> columnNames =
                    JsonDataHelper.GetColumnNames(JToken, ElementInfo.UseFullPathForColumnNaming);

                // Every column is created as string, so each raw value can be stored without
                // conversion.
                foreach (string columnName in columnNames) { tbl.Columns.Add(columnName, typeof(string)); }

                List<Dictionary<string, string>> allRows = JsonDataHelper.GetRawDataFromJToken(
                    JToken,
                    Convert.ToInt32(ElementInfo.MaxItems, System.Globalization.CultureInfo.InvariantCulture),
                    ElementInfo.UseFullPathForColumnNaming);

                var namesMapping = JsonDataHelper.NormalizedColumnNamesMapping(columnNames);

                // Takes the smaller of the row count and the preview setting: 500 rows with a
                // setting of 100 gives 100, and 40 rows gives 40.
                int countPreview = allRows.Count >= SettingsHelper.ReadPreviewDataCount() ? SettingsHelper.ReadPreviewDataCount() : allRows.Count;

                foreach (var rawRow in allRows.Take(countPreview))
                {
                    DataRow row = tbl.NewRow();

                    foreach (KeyValuePair<string, string> rawEntry in rawRow)
                    {
                        // Raw keys pass through RemoveSpecialCharacters before they are matched
                        // against the mapping or the columns.
                        string rawKey = JsonDataHelper.RemoveSpecialCharacters(rawEntry.Key);
                        var key = namesMapping == null ? rawKey : rawKey;

                        // Entries whose key has no target column are dropped instead of failing
                        // the row.
                        if (namesMapping != null && !namesMapping.ContainsKey(key)) { continue; }

                        if (namesMapping == null && !tbl.Columns.Contains(rawKey)) { continue; }

                        try
                        {
                            if (namesMapping != null) { row[namesMapping[key]] = rawEntry.Value; }
                            else { row[rawKey] = rawEntry.Value; }
                        }
                        catch (Exception exception)
                        {
                            // A failed assignment is rethrown as a MessageException naming the
                            // value and the column's data type, with the original exception kept
                            // as inner.
                            throw new MessageException(
                                ResourcesHelper.GetValue(
                                    "JsonListElementInfoHelper_UnableToCast_0_ToDataType_1_",
                                    rawEntry.Value,
                                    tbl.Columns[namesMapping[key]].DataType),
                                exception);
                        }
                    }

                    tbl.Rows.Add(row);
                }
            }
            catch
            {
                // Any failure disposes the partly filled table before rethrowing.
                tbl.Dispose();
                throw;
            }

            // Runs before LastPreviewData is replaced, so the previous table is still passed in;
            // on the first preview it is null.
            await ChangeColumnTypes(LastPreviewData?.DataTable, tbl).ConfigureAwait(false);

            LastPreviewData = new ElementInfoPreviewData
            {
                DataTable = tbl
            };

            UpdatePreviewData();
        }


        /// <summary>
        /// skip decides whether SkipRows is applied; with false no items are skipped. canResetPath
        /// decides what a JPath failure does: fall back to the whole token and clear
        /// ElementInfo.JPath, or throw a MessageException.
        /// </summary>
        public async Task GetTokenAsync(CancellationToken cancellationToken, bool skip = false, bool canResetPath = false)
        {
            // The fetch sits outside the try below, so fetch errors propagate as they are and are
            // not reported as an invalid JPath.
            JToken = await JsonDataHelper.GetJTokenAsync(ElementInfo.Resource, InnerConnection, cancellationToken).ConfigureAwait(false);

            try
            {
                string jpath = ElementInfo.JPath ?? string.Empty;

                if (ScriptHelper.ContainsCode(jpath))
                {
                    // A JPath containing script code is evaluated first, and the resulting text is
                    // used as the path.
                    jpath = ScriptHelper.EvalText(jpath);
                }

                JToken = JToken.SelectToken(jpath);
            }
            catch (Exception exception)
            {
                if (canResetPath)
                {
                    // An empty path selects the token itself. Clearing the stored JPath keeps
                    // later calls from failing the same way.
                    JToken = JToken.SelectToken(string.Empty);
                    ElementInfo.JPath = string.Empty;
                }
                else
                {
                    throw new MessageException("JPath invalid.", exception);
                }
            }

            JsonDataHelper.SkipJsonItems(ref JToken, skip ? ElementInfo.SkipRows : 0);
        }
    }
}
