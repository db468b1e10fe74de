/*
 * Previews HTML tables from a web page in two steps that share the Html property.
 * GetPreviewDataAsync validates the URI, downloads the page into Html and counts its tables.
 * GetSpecificTableFromHtml then parses one table from that stored HTML into LastPreviewData, and
 * it refuses to run until Html has been loaded.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class WebpageElementInfoHelper : ElementInfoHelper<WebpageListElementInfo>
	{
		internal UrlResourceConnectionInfo Connection { get; set; }
		internal string Html { get; set; }
		internal int NumberOfTables { get; set; }

		internal WebpageElementInfoHelper(WebpageListElementInfo elementInfo, UrlResourceConnectionInfo connection)
			: base(elementInfo)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			// An invalid URI ends the call and leaves Html and NumberOfTables as they were.
			if (!UriHelper.ValidateUri(MainWindow.Current, ElementInfo.Uri, out Uri uri))
			{
				return;
			}

			UrlResourceInfo resource = UrlResourceInfo.ForAbsoluteUri(uri.ToString(), Connection);
			using Stream stream = await resource.GetStream(cancellationToken, resource.Connection).ConfigureAwait(true);
			// The response charset is used when present. Otherwise StreamReader detects the
			// encoding from a byte order mark.
			using var reader = resource.LastResponseCharSet.IsNotNullOrEmpty()
				? new StreamReader(stream, Encoding.GetEncoding(resource.LastResponseCharSet!))
				: new StreamReader(stream, true);
			string html = await reader.ReadToEndAsync().ConfigureAwait(true);

			Html = html;
			if (Html == null)
			{
				MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("_General_CannotConnectTo_0_PleaseCheckTheURI_", uri));
				return;
			}

			NumberOfTables = WebpageDataHelper.GetNumberOfTablesFromHtmlString(Html);
		}

		public void GetSpecificTableFromHtml(int tableNum)
		{
			if (!UriHelper.ValidateUri(MainWindow.Current, ElementInfo.Uri, out Uri _))
			{
				return;
			}

			// Html is set only by GetPreviewDataAsync, so it must run first.
			if (Html == null)
			{
				MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("WebpageElementInfoHelper_LoadTablesListFirst_"));
				return;
			}

			int skipRowCount;
			// MaxItems is passed as the number of rows to skip, and non-numeric text means
			// skipping none. For the table choice, a negative tableNum selects table 0; otherwise
			// ElementInfo.TableNumber is used.
			if (!int.TryParse(ElementInfo.MaxItems, out skipRowCount))
			{
				skipRowCount = 0;
			}

			using DataTable dataTable = WebpageDataHelper.GetDataTableFromHtmlString(Html, (tableNum < 0) ? 0 : ElementInfo.TableNumber, ElementInfo.FirstRowAsHeader, skipRowCount);
			LastPreviewData = new ElementInfoPreviewData
			{
				DataTable = dataTable
			};

			UpdatePreviewData(true);
		}
	}
}
