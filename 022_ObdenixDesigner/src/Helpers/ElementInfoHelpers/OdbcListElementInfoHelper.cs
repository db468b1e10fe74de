/*
 * Fills the preview for an ODBC list element by letting the element query the supplied ODBC
 * connection and storing the returned table as LastPreviewData.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class OdbcListElementInfoHelper : ConnectionElementInfoHelper<OdbcListElementInfo>
    {
        internal OdbcListElementInfoHelper(OdbcListElementInfo elementInfo) : base(elementInfo)
        {
        }

        public override async Task GetPreviewDataAsync(ConnectionInfo connectionInfo, CancellationToken cancellationToken)
        {
            // Awaited, so the base call completes before the new preview data is set.
            await base.GetPreviewDataAsync(cancellationToken);

            // Any other connection type, and null, is rejected before a query runs.
            if (!(connectionInfo is OdbcConnectionInfo conn))
            {
                throw new ArgumentException("You must supply an odbc connection object.", nameof(connectionInfo));
            }

            LastPreviewData = new ElementInfoPreviewData { DataTable = ElementInfo.GetData(conn) };
            UpdatePreviewData(true);
        }
    }
}
