/*
 * Loads list items from an HTML table. The reload reads the resource body, using the server's
 * charset when it is usable, and hands it to WebpageDataHelper to pick the numbered table. Each
 * row then becomes an ObjectElement through the column definitions. LoadDataFromXml reads the
 * table settings and, for definitions without a FileSource attribute, builds a GET UrlResource
 * from a Uri child.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime;

public class WebpageListElement : ResourceBasedReloadableListElement
{
	public string TableNumber { get; set; }
	public bool FirstRowAsHeader { get; set; }

	protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
	{
		string body;
		try
		{
			using (var stream = await DataResource.GetStreamDirectlyAsync().ConfigureAwait(false))
			{
				Encoding encoding = null;
				// The charset comes only from a UrlResource, with surrounding quotes trimmed.
				var charset = (DataResource as UrlResource)?.LastResponseCharSet?.Trim('\"');
				if (!charset.IsNullOrEmpty())
				{
					try
					{
						encoding = Encoding.GetEncoding(charset);
					}
					catch (ArgumentException)
					{
						// Invalid encoding => ignore
					}
				}

				using (var streamReader = encoding == null ? new StreamReader(stream) : new StreamReader(stream, encoding))
				{
					body = streamReader.ReadToEnd();
				}
			}
		}
		catch (HttpRequestException ex) when (ex.StatusCode != null)
		{
			// Failures carrying an HTTP status are logged as a status message, and every other
			// failure is logged as is. Both return false and leave Items unchanged.
			Log.Error(new MessageException("Server returned status " + ex.Message));
			return false;
		}
		catch (Exception exc)
		{
			Log.Error(exc);
			return false;
		}

		// This runs outside the try. Convert.ToInt32 gives 0 for a null TableNumber and throws for
		// non-numeric text.
		WebpageDataHelper.GetTableFromHtmlString(body, Convert.ToInt32(TableNumber), FirstRowAsHeader, MaxItems, out var headers, out var rowsValues);

		var items = new ObjectElementCollection();

		foreach (var item in rowsValues)
		{
			try
			{
				var element = new ObjectElement();
				for (var columnIndex = 0; columnIndex < item.Count; columnIndex++)
				{
					// Cells map to columns by position. A row that fails, for example one with
					// more cells than columns, is logged and dropped while the other rows are
					// kept.
					element.Add(Columns[columnIndex].CreateProperty(item[columnIndex]));
				}

				items.Add(element);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		Items = items;

		return true;
	}

	public override void LoadDataFromXml(XElement element)
	{
		base.LoadDataFromXml(element);

		foreach (var dataElement in element.Elements())
		{
			if (dataElement.Name.LocalName.Equals("TableNumber", StringComparison.Ordinal))
			{
				TableNumber = dataElement?.Value ?? string.Empty;
			}
			else if (dataElement.Name.LocalName.Equals("FirstRowAsHeader", StringComparison.Ordinal))
			{
				// Only the exact text "True" enables it; "true" does not.
				FirstRowAsHeader = (dataElement?.Value ?? string.Empty).Equals("True");
			}
		}

		if (XElementExtensions.AttributeValueOrDefault(element, "FileSource").IsNullOrEmpty())
		{
			// old non-resource based version
			//
			var uriElement = element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("Uri", StringComparison.Ordinal));
			var uri = uriElement?.Value ?? string.Empty;

			// ConnectionId was set by the base load, so base.LoadDataFromXml must run before this.
			DataResource = new UrlResource(uri)
			{
				ConnectionId = ConnectionId,
				HttpMethod = System.Net.Http.HttpMethod.Get,
				SourceIsAbsolute = true,
				ThrowOnHttpError = true
			};
		}
	}

	public static WebpageListElement FromXml(XElement element)
	{
		return FromXml<WebpageListElement>(new WebpageListElement(), element, "WebpageList");
	}
}
