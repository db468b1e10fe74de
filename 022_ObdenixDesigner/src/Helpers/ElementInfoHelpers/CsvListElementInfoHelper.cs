/*
 * Builds the preview of a CSV list element. The query text shows where the file comes from, chosen
 * by the resource type, while CsvDataHelper reads the rows through the stored connection. The
 * fetched table's column types are aligned with the previous preview, and the result is stored and
 * turned into columns and items by the base class.
 */
using Obdenix.Designer.ConnectionManager;
using System;
using System.Data;
using Obdenix.Designer.DataModels;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class CsvListElementInfoHelper : ElementInfoHelper<CsvListElementInfo>
    {
        public ConnectionInfo InnerConnection { get; set; }

        internal CsvListElementInfoHelper(CsvListElementInfo elementInfo, ConnectionInfo connection) : base(elementInfo)
        {
            InnerConnection = connection;
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var elementInfoPreviewData = new ElementInfoPreviewData();
            // URL resources join the connection's host and the URL path, which requires
            // InnerConnection to be a UrlResourceConnectionInfo; an unknown resource type keeps
            // the query text unchanged.
            elementInfoPreviewData.QueryText = ElementInfo.Resource switch
            {
                UrlResourceInfo urlResourceInfo => UriOrDefaultPlaceholderIfScriptCode(urlResourceInfo.UrlPath, ((UrlResourceConnectionInfo)InnerConnection).Host),
                NetworkShareFileDirectResourceInfo networkDriveResourceInfo => UriOrDefaultPlaceholderIfScriptCode(networkDriveResourceInfo.FilePath),
                FileResourceInfo fileResourceInfo => UriOrDefaultPlaceholderIfScriptCode(fileResourceInfo.Path),
                HubResourceInfo hubResourceInfo => UriOrDefaultPlaceholderIfScriptCode(hubResourceInfo.FullPath),
                _ => elementInfoPreviewData.QueryText
            };

            // The read runs with CancellationToken.None, so it cannot be cancelled through this
            // method's token.
            DataTable dataTable = await CsvDataHelper.GetDataAsync(ElementInfo, InnerConnection, CancellationToken.None).ConfigureAwait(false);
            await ChangeColumnTypes(LastPreviewData?.DataTable, dataTable).ConfigureAwait(false);
            elementInfoPreviewData.DataTable = dataTable;

            LastPreviewData = elementInfoPreviewData;

            UpdatePreviewData();
        }

        /// <summary>
        /// Returns the placeholder Code defined when either part contains script code; otherwise
        /// the host is prefixed directly, so host H and path /p.csv give H/p.csv.
        /// </summary>
        private static string UriOrDefaultPlaceholderIfScriptCode(string value, string host = null)
        {
            if (host == null)
            {
                return !ScriptHelper.ContainsCode(value) ? value : "Code defined";
            }
            else
            {
                return !ScriptHelper.ContainsCode(value) && !ScriptHelper.ContainsCode(host) ? host + value : "Code defined";
            }
        }
    }
}
