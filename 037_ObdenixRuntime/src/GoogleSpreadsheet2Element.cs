/*
 * Reads a Google Sheet into Items. ReloadOverrideAsync takes the file id and OAuth token from the
 * element and its GoogleDriveConnection. When ResourceId names a GoogleDriveResource2 and resource
 * manager access is granted, it takes them from that resource instead. It then fetches the values
 * through GoogleHelper under a lock and converts each row to an ObjectElement matching Columns.
 * LoadDataFromXml fills in the sheet settings that Validate checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Google.Apis.Auth.OAuth2.Responses;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime;

public class GoogleSpreadsheet2Element : ReloadableListElement
{
	/// <summary>
	/// Static, so sheet fetches from all instances of this class run one at a time.
	/// GoogleSpreadsheetElement has its own separate lock and is not blocked by this one.
	/// </summary>
	private static readonly AsyncLock _locker = new AsyncLock();

	private GoogleHelper _helper;

	public string WorkSheetName { get; set; }

	public bool ColumnNamesInFirstRow { get; set; }

	public bool SwitchRowCol { get; set; }

	public string Range { get; set; }

	public string FileIdentifier { get; set; }

	public string SpreadsheetDisplayName { get; set; }

	public string ResourceId { get; set; }

	public GoogleDriveConnection GoogleConnection => base.Connection as GoogleDriveConnection;

	protected override void Validate()
	{
		if (string.IsNullOrEmpty(FileIdentifier))
		{
			throw new InvalidOperationException("FileIdentifier is empty");
		}
		if (WorkSheetName.IsNullOrWhiteSpace())
		{
			throw new InvalidOperationException("WorkSheetName is empty");
		}
	}

	protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
	{
		Stopwatch stopWatch = new Stopwatch();
		_helper = new GoogleHelper();
		string fileId = FileIdentifier;
		TokenResponse token = GoogleConnection?.Token;
		// The resource overrides only what it has: if its connection is not a
		// GoogleDriveConnection, the file id changes but the element's token is kept.
		if (!string.IsNullOrEmpty(ResourceId) && RuntimeApplication.Current.CheckAccess(false, new RA[] { RA.ResourceManager }))
		{
			if (RuntimeApplication.Current.ResourceManager.GetResourceByID(ResourceId) is GoogleDriveResource2 googleDriveResource2)
			{
				fileId = googleDriveResource2.Source;
				if (googleDriveResource2.Connection is GoogleDriveConnection googleDriveConnection)
				{
					token = googleDriveConnection.Token;
				}
			}
		}
		List<Dictionary<string, string>> list = null;
		using (await _locker.LockAsync())
		{
			stopWatch.Start();
			Tuple<List<Dictionary<string, string>>, List<string>> tuple = await _helper.GetSheetValuesAsync(token, fileId, WorkSheetName, Range, SwitchRowCol, ColumnNamesInFirstRow, Convert.ToInt32(MaxItems), CancellationToken.None, UseUnicodeColumNames);
			list = tuple.Item1;
			Log.Info($"Google Sheet file '{Name}' data get in {stopWatch.Elapsed.Hours}:{stopWatch.Elapsed.Minutes}:{stopWatch.Elapsed.Seconds}.{stopWatch.Elapsed.Milliseconds}");
			// Restarting here makes the second log report only the row conversion time, separate
			// from the fetch time logged above.
			stopWatch.Restart();
		}
		ObjectElementCollection objectElementCollection = new ObjectElementCollection();
		decimal numberValue = default(decimal);
		foreach (Dictionary<string, string> row in list)
		{
			// A row whose conversion throws is logged and left out, and the remaining rows still
			// load.
			try
			{
				ObjectElement objectElement = new ObjectElement();
				foreach (ListElementColumn column in Columns)
				{
					if (row.ContainsKey(column.ElementName))
					{
						// Number columns are parsed with decimal.TryParse in the current culture,
						// and unparsable text such as "n/a" becomes 0 instead of failing the row.
						if (column.DataType == ListElementColumnDataType.Number)
						{
							if (decimal.TryParse(row[column.ElementName], out numberValue))
							{
								objectElement.Add(column.CreateProperty(numberValue));
							}
							else
							{
								objectElement.Add(column.CreateProperty(0));
							}
						}
						else
						{
							objectElement.Add(column.CreateProperty(row[column.ElementName]));
						}
					}
					else
					{
						// A column missing from the row gets an empty string, whatever its data
						// type.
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
		Log.Info($"Google Sheet file '{Name}' processed in {stopWatch.Elapsed.Hours}:{stopWatch.Elapsed.Minutes}:{stopWatch.Elapsed.Seconds}.{stopWatch.Elapsed.Milliseconds}");
		stopWatch.Stop();
		// Items changes only after a successful fetch, so a failed request keeps the previous
		// rows.
		base.Items = objectElementCollection;
		return true;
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
				// Only the exact text "True" sets the flag; any other value, including "true",
				// clears it.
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
			else if (item.Name.LocalName.Equals("FileIdentifier", StringComparison.Ordinal))
			{
				FileIdentifier = item?.Value ?? string.Empty;
			}
			else if (item.Name.LocalName.Equals("SpreadsheetDisplayName", StringComparison.Ordinal))
			{
				SpreadsheetDisplayName = item?.Value ?? string.Empty;
			}
			else if (item.Name.LocalName.Equals("ResourceId", StringComparison.Ordinal))
			{
				ResourceId = item?.Value ?? string.Empty;
			}
		}
	}

	public static GoogleSpreadsheet2Element FromXml(XElement element)
	{
		return FromXml<GoogleSpreadsheet2Element>(new GoogleSpreadsheet2Element(), element, "GoogleSpreadsheet2");
	}
}
