/*
 * Builds a Google spreadsheet preview that accepts only a Google spreadsheet connection.
 * GoogleHelper fetches the data table, its column types are aligned with the previous preview
 * table, and the result replaces LastPreviewData and is published. Unlike the Drive variant, the
 * query text comes from the connection's FileIdentifier.
 */
using System.Data;
using System;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers;

internal class GoogleSpreadsheetElementInfoHelper : ConnectionElementInfoHelper<GoogleSpreadsheetElementInfo>
{
    public GoogleSpreadsheetElementInfoHelper(GoogleSpreadsheetElementInfo elementInfo) : base(elementInfo) { }

    public override async Task GetPreviewDataAsync(ConnectionInfo connectionInfo, CancellationToken cancellationToken)
    {
        // A connection of any other type, or null, fails the pattern test and throws before any
        // request is made.
        if (connectionInfo is not GoogleSpreadsheetConnectionInfo googleConnection)
            throw new ArgumentException("You must supply a google sheet connection object.", nameof(connectionInfo));

        var previewData = new ElementInfoPreviewData();
        var googleHelper = new GoogleHelper();
        previewData.QueryText = googleConnection.FileIdentifier;
        var dataTable = await googleHelper.GetDataAsync(ElementInfo, googleConnection).ConfigureAwait(false);
        // Aligning against the previous table has to happen before LastPreviewData is overwritten
        // two lines below.
        await ChangeColumnTypes(LastPreviewData?.DataTable, dataTable).ConfigureAwait(false);
        previewData.DataTable = dataTable;
        LastPreviewData = previewData;
        UpdatePreviewData(true);
    }
}
