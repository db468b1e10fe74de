/*
 * Loads a worksheet from the element's data resource into Items as one ObjectElement per row.
 * ReloadOverrideAsync fetches the stream, hands it to ExcelHelper with the worksheet, range,
 * header and transpose options read by LoadDataFromXml, then maps each row onto the configured
 * Columns. Validate requires a worksheet name on top of the base checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

public class ExcelListElement : ResourceBasedReloadableListElement
{
	private static readonly AsyncLock _locker = new AsyncLock();

	private ICloudHelper _helper;

	public string WorkSheetName { get; set; }

	public bool ColumnNamesInFirstRow { get; set; }

	public bool SwitchRowCol { get; set; }

	public string Range { get; set; }

	protected override void Validate()
	{
		base.Validate();
		if (WorkSheetName.IsNullOrWhiteSpace())
		{
			throw new InvalidOperationException("WorkSheetName is empty");
		}
	}

	protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
	{
		Stream st = null;
		try
		{
			st = await DataResource.GetStreamDirectlyAsync().ConfigureAwait(continueOnCapturedContext: false);
			if (st == null)
			{
				Log.Info("No data returned from URI (CSV).");
				return false;
			}
			// An empty body from a URL is replaced by a one-row table with columns Response and
			// Timestamp, holding OK and the current local time, so an empty but successful
			// response still yields a row.
			if (st.Length == 0L && DataResource is UrlResource)
			{
				st.Dispose();
				string timestamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
				st = new MemoryStream(Encoding.UTF8.GetBytes("Response,Timestamp\r\nOK," + timestamp));
			}
			List<Dictionary<string, object>> rawDataFromWorkSheet = ExcelHelper.GetRawDataFromWorkSheet(st, ColumnNamesInFirstRow, -1, SwitchRowCol, Range, WorkSheetName, out var _, UseUnicodeColumNames);
			st.Dispose();
			ObjectElementCollection objectElementCollection = new ObjectElementCollection();
			foreach (Dictionary<string, object> row in rawDataFromWorkSheet)
			{
				// A row that fails to convert is logged and dropped, and the remaining rows are
				// still loaded.
				try
				{
					ObjectElement objectElement = new ObjectElement();
					// Every configured column gets a property, and a column absent from the row
					// gets an empty string, so each row has the same shape.
					foreach (ListElementColumn column in Columns)
					{
						if (row.ContainsKey(column.ElementName))
						{
							objectElement.Add(column.CreateProperty(row[column.ElementName]));
						}
						else
						{
							objectElement.Add(column.CreateProperty(string.Empty));
						}
					}
					objectElementCollection.Add(objectElement);
				}
				catch (Exception exception)
				{
					Log.Error(exception);
				}
			}
			// Items is replaced only after all rows are built, so an exception earlier in the
			// reload leaves the previous data in place.
			base.Items = objectElementCollection;
			return true;
		}
		finally
		{
			st?.Dispose();
		}
	}

	public override void LoadDataFromXml(XElement element)
	{
		base.LoadDataFromXml(element);
		foreach (XElement item in element.Elements())
		{
			if (item.Name.LocalName.Equals("WorkSheetName", StringComparison.Ordinal))
			{
				WorkSheetName = item?.Value ?? string.Empty;
			}
			else if (item.Name.LocalName.Equals("ColumnNamesInFirstRow", StringComparison.Ordinal))
			{
				// Only the exact text "True" sets the flag; "true" or "1" leave it false.
				ColumnNamesInFirstRow = (item?.Value ?? string.Empty).Equals("True");
			}
			else if (item.Name.LocalName.Equals("Range", StringComparison.Ordinal))
			{
				Range = item?.Value ?? string.Empty;
			}
			else if (item.Name.LocalName.Equals("SwitchRowCol", StringComparison.Ordinal))
			{
				SwitchRowCol = (item?.Value ?? string.Empty).Equals("True");
			}
		}
	}

	public static ExcelListElement FromXml(XElement element)
	{
		return FromXml<ExcelListElement>(new ExcelListElement(), element, "ExcelList");
	}
}
