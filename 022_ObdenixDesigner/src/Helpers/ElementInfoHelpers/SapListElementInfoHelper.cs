/*
 * Runs the base preview step, then loads preview data for the list element by executing it through
 * XqlHelper over a SapDirectRfcConnectionInfo. The resulting table is stored in LastPreviewData
 * before UpdatePreviewData(true) runs. Any other connection type raises a MessageException.
 */
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class SapListElementInfoHelper : ConnectionElementInfoHelper<SapListElementInfo>
	{
		internal SapListElementInfoHelper(SapListElementInfo elementInfo) :
			base(elementInfo)
		{
		}

		public override async Task GetPreviewDataAsync(ConnectionInfo connectionInfo, CancellationToken cancellationToken)
		{
			await base.GetPreviewDataAsync(cancellationToken);
			var result = new ElementInfoPreviewData();
			if (connectionInfo is SapDirectRfcConnectionInfo dbConnectionInfo)
			{
				result.DataTable = await XqlHelper.ExecuteAsync(ElementInfo, dbConnectionInfo);
			}
			else
			{
				throw new MessageException(ResourcesHelper.GetValue("SapListElementInfoHelper_UnknownAccessType"));
			}

			LastPreviewData = result;
			UpdatePreviewData(true);
		}
	}
}
