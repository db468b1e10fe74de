/*
 * Reads a Google Sheet named by a GoogleSpreadsheetConnection into Items. Each reload exchanges
 * the connection's refresh token for an access token and fetches the worksheet values through
 * GoogleHelper under a class-wide lock. It then maps each row onto Columns, parsing numbers for
 * Number columns. LoadDataFromXml supplies the worksheet name, range, and header and transpose
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime;

public class GoogleSpreadsheetElement : ReloadableListElement
{
	private static readonly AsyncLock _locker = new AsyncLock();

	private GoogleHelper _helper;

	public string WorkSheetName { get; set; }

	public bool ColumnNamesInFirstRow { get; set; }

	public bool SwitchRowCol { get; set; }

	public string Range { get; set; }

	/// <summary>
	/// Hides the base Connection with a typed view that is null when the configured connection is
	/// of another type.
	/// </summary>
	public new GoogleSpreadsheetConnection Connection => base.Connection as GoogleSpreadsheetConnection;

	protected override void Validate()
	{
		// A missing connection, or one of the wrong type, also fails here as an empty
		// FileIdentifier, before ReloadOverrideAsync dereferences Connection.
		if (string.IsNullOrEmpty(Connection?.FileIdentifier))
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
		string accessToken = string.Empty;
		_helper = new GoogleHelper();
		// The token exchange runs outside the lock on every reload, so only the sheet read is
		// serialized.
		accessToken = await _helper.GetAccessTokenFromRefreshToken(Connection.RefreshToken, CancellationToken.None);
		List<Dictionary<string, string>> list = null;
		using (await _locker.LockAsync())
		{
			stopWatch.Start();
			Tuple<List<Dictionary<string, string>>, List<string>> tuple = await _helper.GetSheetValues(accessToken, Connection.FileIdentifier, WorkSheetName, Range, SwitchRowCol, ColumnNamesInFirstRow, Convert.ToInt32(MaxItems), CancellationToken.None, UseUnicodeColumNames);
			list = tuple.Item1;
			Log.Info($"Google Sheet file '{Name}' data get in {stopWatch.Elapsed.Hours}:{stopWatch.Elapsed.Minutes}:{stopWatch.Elapsed.Seconds}.{stopWatch.Elapsed.Milliseconds}");
			// Restart splits the timing so the next log covers only the row conversion.
			stopWatch.Restart();
		}
		ObjectElementCollection objectElementCollection = new ObjectElementCollection();
		decimal numberValue = default(decimal);
		foreach (Dictionary<string, string> row in list)
		{
			// A failure while converting a row is logged and that row is skipped.
			try
			{
				ObjectElement objectElement = new ObjectElement();
				foreach (ListElementColumn column in Columns)
				{
					if (row.ContainsKey(column.ElementName))
					{
						if (column.DataType == ListElementColumnDataType.Number)
						{
							// Text that decimal.TryParse rejects under the current culture, for
							// example "12 kg", becomes 0.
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
						// Absent columns get an empty string, so every row carries all configured
						// columns.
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
		// Reached only when the fetch succeeded; an exception before this leaves Items as it was.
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

	public static GoogleSpreadsheetElement FromXml(XElement element)
	{
		return FromXml<GoogleSpreadsheetElement>(new GoogleSpreadsheetElement(), element, "GoogleSpreadsheet");
	}
}
