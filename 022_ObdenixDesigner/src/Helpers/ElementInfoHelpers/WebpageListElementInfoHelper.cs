/*
 * Turns column names and raw string rows, already extracted from a web page and passed in at
 * construction, into a preview table. The table is built inside OwnerWindow.TryRunAsync, and its
 * query text shows either the element's URI or a placeholder when the URI contains script code or
 * parameters.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class WebpageListElementInfoHelper : ElementInfoHelper<WebpageListElementInfo>
	{
		private readonly List<string> _columns;
		private readonly List<List<string>> _rawdata;

		internal WebpageListElementInfoHelper(WebpageListElementInfo elementInfo, List<string> columns, List<List<string>> rawdata, Window window = null)
			: base(elementInfo, window)
		{
			_columns = columns;
			_rawdata = rawdata;
		}

		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			var previewResult = new ElementInfoPreviewData();

			await OwnerWindow.TryRunAsync(async delegate
			{
				previewResult.QueryText = UriOrDefaultPlaceholderIfScriptCode(ElementInfo.Uri);

				previewResult.DataTable = WebpageDataHelper.GetDataTableFromRawData(_columns, _rawdata);
			});

			LastPreviewData = previewResult;
		}

		/// <summary>
		/// A URI containing code or parameters is shown as "Code defined" rather than as its raw
		/// script text.
		/// </summary>
		private string UriOrDefaultPlaceholderIfScriptCode(string value)
		{
			return ScriptHelper.ContainsCodeOrParameter(value) ? "Code defined" : value;
		}
	}
}
