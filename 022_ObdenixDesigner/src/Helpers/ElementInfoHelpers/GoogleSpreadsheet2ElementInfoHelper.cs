/*
 * Builds a Google spreadsheet preview that accepts only a Google Drive connection. GoogleHelper
 * fetches the data table, its column types are aligned with the previous preview table, and the
 * result replaces LastPreviewData and is published. The query text shown is the element's own
 * FileIdentifier.
 */
using System.Data;
using System;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers;

internal class GoogleSpreadsheet2ElementInfoHelper : ConnectionElementInfoHelper<GoogleSpreadsheet2ElementInfo>
{
    public GoogleSpreadsheet2ElementInfoHelper(GoogleSpreadsheet2ElementInfo elementInfo) : base(elementInfo) { }

    public override async Task GetPreviewDataAsync(ConnectionInfo connectionInfo, CancellationToken cancellationToken)
    {
        // A connection of any other type, or null, fails the pattern test and throws before any
        // request is made.
        if (connectionInfo is not GoogleDriveConnectionInfo googleConnection)
            throw new ArgumentException("You must supply a Google Drive connection object.", nameof(connectionInfo));

        var previewData = new ElementInfoPreviewData();
        var googleHelper = new GoogleHelper();
        previewData.QueryText = ElementInfo.FileIdentifier;
        var dataTable = await googleHelper.GetDataAsync(ElementInfo, googleConnection).ConfigureAwait(false);
        // Aligning against the previous table has to happen before LastPreviewData is overwritten
        // two lines below.
        await ChangeColumnTypes(LastPreviewData?.DataTable, dataTable).ConfigureAwait(false);
        previewData.DataTable = dataTable;
        LastPreviewData = previewData;
        UpdatePreviewData(true);
    }
}
