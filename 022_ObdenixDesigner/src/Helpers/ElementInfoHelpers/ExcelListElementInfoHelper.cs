/*
 * Builds the preview table for an Excel-list element. It first derives the text shown as the
 * query, which is the resource location or a placeholder when that location holds script code. It
 * then opens the resource stream through the inner connection and has ExcelHelper read at most the
 * configured preview row count from the worksheet. A DataTable is filled whose columns come only
 * from the reader's column list. Column types are aligned with the previous preview before the
 * result replaces LastPreviewData and is published, and the stream is disposed on every path.
 */
using System.Data;
using System.IO;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System.Threading.Tasks;
using System.Threading;
using System;
using System.Text;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers;

internal class ExcelListElementInfoHelper : ElementInfoHelper<ExcelListElementInfo>
{
    /// <summary>
    /// Used both to open the stream and, for URL resources, as the source of the host; there it is
    /// cast to UrlResourceConnectionInfo outside the try, so another connection type ends in an
    /// InvalidCastException that is not converted.
    /// </summary>
    public ConnectionInfo InnerConnection { get; set; }

    internal ExcelListElementInfoHelper(ExcelListElementInfo elementInfo, ConnectionInfo connection)
        : base(elementInfo)
    {
        InnerConnection = connection;
    }

    public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
    {
        var previewData = new ElementInfoPreviewData();
        // Only the displayed query text depends on the resource type, and the first matching case
        // wins; an unlisted resource type leaves QueryText at whatever the new preview object
        // holds.
        switch (ElementInfo.Resource)
        {
            case UrlResourceInfo urlResourceInfo:
                previewData.QueryText = UriOrDefaultPlaceholderIfScriptCode(urlResourceInfo.UrlPath, ((UrlResourceConnectionInfo) InnerConnection).Host);
                break;
            case NetworkShareFileDirectResourceInfo networkShareFileDirectResourceInfo:
                previewData.QueryText = UriOrDefaultPlaceholderIfScriptCode(networkShareFileDirectResourceInfo.FilePath);
                break;
            case FileResourceInfo fileResourceInfo:
                previewData.QueryText = UriOrDefaultPlaceholderIfScriptCode(fileResourceInfo.Path);
                break;
            case HubResourceInfo hubResourceInfo:
                previewData.QueryText = UriOrDefaultPlaceholderIfScriptCode(hubResourceInfo.FullPath);
                break;
            default:
                previewData.QueryText = previewData.QueryText;
                break;
        }

        Stream stream = null;
        try
        {
            stream = await ElementInfo.Resource.GetStream(cancellationToken, InnerConnection).ConfigureAwait(false);
            // An empty response from a URL resource is replaced by a two-line text with a
            // Response,Timestamp header and one OK row stamped with the local time, so the
            // worksheet reader gets content instead of an empty stream.
            if (stream.Length == 0 && ElementInfo.Resource is UrlResourceInfo)
            {
                // The empty stream is disposed here because the finally block only disposes the
                // stream the variable holds last.
                stream.Dispose();
                var now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                stream = new MemoryStream(Encoding.UTF8.GetBytes($"Response,Timestamp\r\nOK,{now}"));
            }

            // Nothing is published if any step below throws, so LastPreviewData keeps the previous
            // preview.
            var destinationTable = new DataTable();
            //Get list of dictionary values from Excel Sheet
            var queryResult = ExcelHelper.GetRawDataFromWorkSheet(stream, ElementInfo.ColumnNamesInFirstRow, 
                SettingsHelper.ReadPreviewDataCount(), ElementInfo.SwitchRowCol, 
                ElementInfo.Range, ElementInfo.WorkSheetName, out var columns, ElementInfo.UseUnicodeColumNames);

            //Create Columns based on column list
            columns.ForEach(s => destinationTable.Columns.Add(new DataColumn(s)));

            // Check if the range or the worksheet is not valid
            if (columns.Count < 1)
            {
                // An empty column list means the range or worksheet produced no values, so the
                // preview stops before any rows are built.
                throw new MessageException(ResourcesHelper.GetValue("ExcelListElementInfoHelper_NoValuesInCurrentRangeTryToChangeTheRangeOrTheWorksheetName"));
            }

            //foreach line in XLS
            foreach (var row in queryResult)
            {
                var newRow = destinationTable.NewRow();
                // Adding the excel values to the table
                foreach (var cell in row)
                {
                    // Every cell key must name a column from the reader's list; one unknown key
                    // aborts the whole preview rather than dropping the cell.
                    if (destinationTable.Columns.Contains(cell.Key))
                    {
                        newRow[cell.Key] = cell.Value;
                    }
                    else
                    {
                        throw new MessageException(ResourcesHelper.GetValue("ExcelListElementInfoHelper_UnableToFindColumn_0_InDestinationTable_LooksLikeAMetadataMi", cell.Key));
                    }
                }
                destinationTable.Rows.Add(newRow);
            }

            // The previous table is read before LastPreviewData is replaced below; on the first
            // preview it is null.
            await ChangeColumnTypes(LastPreviewData?.DataTable, destinationTable).ConfigureAwait(false);
            previewData.DataTable = destinationTable;
            LastPreviewData = previewData;
            UpdatePreviewData(true);
        }
        catch (Exception e) when (e is not (MessageException or OperationCanceledException))
        {
            // A MessageException or a cancellation passes through as it is. An
            // InvalidOperationException is reported as invalid source data; any other failure is
            // rethrown with only its message, so the original type and stack are lost.
            if (e is InvalidOperationException)
            {
                throw new MessageException(ResourcesHelper.GetValue("ExcelListElementInfoHelper_InvalidDataFromSource", e.Message));
            }
            throw new Exception(e.Message);
        }
        finally
        {
            // Disposes the replacement stream when one was created, and does nothing when
            // GetStream threw before assigning.
            stream?.Dispose();
        }
    }

    /// <summary>
    /// Returns "Code defined" when the value, or the host if one is given, contains code or a
    /// parameter according to ScriptHelper; otherwise it returns the value, or host plus value.
    /// </summary>
    private static string UriOrDefaultPlaceholderIfScriptCode(string value, string host = null)
    {
        if (host == null)
        {
            if (ScriptHelper.ContainsCodeOrParameter(value))
            {
                return "Code defined";
            }

            return value;
        }

        if (ScriptHelper.ContainsCodeOrParameter(value) || ScriptHelper.ContainsCodeOrParameter(host))
        {
            return "Code defined";
        }
        return host + value;
    }
}
