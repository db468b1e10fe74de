/*
 * Produces preview data for a SQL list element by running its command text against the SQL Server
 * described by a SqlServerConnectionInfo. The resulting table is stored in LastPreviewData before
 * UpdatePreviewData(true) runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class SqlServerNativeListElementInfoHelper : ConnectionElementInfoHelper<SqlServerNativeListElementInfo>
	{
		internal SqlServerNativeListElementInfoHelper(SqlServerNativeListElementInfo elementInfo) :
			base(elementInfo)
		{
		}

		public override async Task GetPreviewDataAsync(ConnectionInfo connectionInfo, CancellationToken cancellationToken)
		{
			// Any other connection type, or null, is rejected before any query runs.
			var dbConnectionInfo = connectionInfo as SqlServerConnectionInfo;
			if (dbConnectionInfo == null)
			{
				throw new ArgumentException("You must supply a sql server connection object.", nameof(connectionInfo));
			}

			// The stored SQL is evaluated through ScriptHelper first, so the text that runs can
			// differ from ElementInfo.SQL.
			string effectiveCommandText = ScriptHelper.EvalText(ElementInfo.SQL, null, true, false, false);

			var dataTable = await SqlServerDataHelper.GetDataAsync(dbConnectionInfo.Server, dbConnectionInfo.Catalog,
				dbConnectionInfo.UserName, dbConnectionInfo.Password, effectiveCommandText, cancellationToken,
				ElementInfo.UseUnicodeColumNames).ConfigureAwait(false);

			LastPreviewData = new ElementInfoPreviewData
			{
				DataTable = dataTable
			};

			UpdatePreviewData(true);
		}
	}
}
