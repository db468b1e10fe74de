/*
 * Builds, fills and persists a one-row preview table for a list element whose columns come from
 * EtherNet/IP tags read through libplctag. CreatePreviewColumns derives the table schema from
 * ElementInfo.Tags. GetPreviewDataAsync and LoadEmptyPreviewColumns fill that schema, while
 * LoadDataFromInnerElement rebuilds a table from the stored Columns and Items. LastPreviewData is
 * the shared state between them: SaveDataToInnerElement writes back whatever table the most recent
 * load or preview stored there, using CreateItemsForRow for each row.
 */
using libplctag;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class RockwellListElementInfoHelper : ElementInfoHelper<RockwellListElementInfo>
	{
		/// <summary>
		/// Used for tag setup and reads in GetPreviewDataAsync; the constructor rejects a null
		/// connection.
		/// </summary>
		public RockwellConnectionInfo InnerConnection { get; set; }

		internal RockwellListElementInfoHelper(RockwellListElementInfo elementInfo, RockwellConnectionInfo connection) 
			: base (elementInfo)
		{
			InnerConnection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>
		/// The single blank row lets the grid show the tag columns with empty cells. If saved, that
		/// row becomes one item with defaults: false, 0 or an empty string.
		/// </summary>
		public void LoadEmptyPreviewColumns()
		{
			var previewData = CreatePreviewColumns();
			previewData.DataTable.Rows.Add(previewData.DataTable.NewRow());
			LastPreviewData = previewData;
		}

		/// <summary>
		/// Returns an empty table when ElementInfo is null. Each tag becomes one column named by
		/// ObdenixColumnName. DataTable.Columns.Add throws on duplicate names, so two tags with the
		/// same column name fail here.
		/// </summary>
		private ElementInfoPreviewData CreatePreviewColumns()
		{
			var queryResult = new ElementInfoPreviewData
			{
				DataTable = new DataTable()
			};

			if (ElementInfo == null)
			{
				return queryResult;
			}

			foreach (var column in ElementInfo.Tags)
			{
				Type type;
				// Only the first dimension decides whether a tag is a scalar. A Dint with
				// ArrayDimensions [10] becomes a string column, while a Dint with null or [0]
				// becomes a double column.
				if (column.ArrayDimensions == null || column.ArrayDimensions[0] == 0)
				{
					switch (column.DataType)
					{
						case EthernetIpDataType.Bool:
							type = typeof(bool);
							break;

						case EthernetIpDataType.Sint:
						case EthernetIpDataType.Int:
						case EthernetIpDataType.Dint:
						case EthernetIpDataType.Lint:
						case EthernetIpDataType.Real:
						case EthernetIpDataType.Lreal:
							type = typeof(double);
							break;

						default:
							type = typeof(string);
							break;
					}
				}
				else
				{
					type = typeof(string);
				}

				queryResult.DataTable.Columns.Add(column.ObdenixColumnName, type);
			}

			return queryResult;
		}


		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			var previewData = CreatePreviewColumns();
			var queryResult = previewData.DataTable;

			// With no tags, a blank single-row preview is still stored before throwing, so callers
			// reading LastPreviewData get the empty schema rather than an older table.
			if (queryResult.Columns.Count == 0)
			{
				queryResult.Rows.Add(queryResult.NewRow());
				LastPreviewData = previewData;
				throw new MessageException("Data could not be loaded.");
			}

			// Yields the native tag handles for every tag in ElementInfo.Tags, scoped by
			// ProgramName. These handles are what ReadTagsAsync fills and what the finally block
			// disposes.
			var tags = await InnerConnection
				.InitializeAsync(ElementInfo.Tags, ElementInfo.ProgramName)
				.ConfigureAwait(false);

			var row = queryResult.NewRow();
			// The tag handles are native; they are disposed once the row is read.
			try
			{
				await InnerConnection.ReadTagsAsync(tags).ConfigureAwait(false);

				foreach (DataColumn column in queryResult.Columns)
				{
					// Each column is mapped back to its tag by column name. A column without a
					// matching tag aborts the read, and the finally block still releases the
					// handles.
					string name = ElementInfo.Tags.GetByColumnName(column.ColumnName)?.Name;
					if (string.IsNullOrEmpty(name))
					{
						throw new MessageException($"For column {column.ColumnName} no matching tag could be found.");
					}

					var value = EthernetIpHelper.GetListValueFromTag(EthernetIpHelper.GetTagFromName(name, tags));
					var colName = column.ColumnName;

					// A null value leaves the cell DBNull, which CreateItemsForRow later turns
					// into a default value.
					if (!string.IsNullOrEmpty(colName) && value != null)
					{
						row[colName] = value;
					}
				}
			}
			finally
			{
				foreach (var tag in tags)
					tag.Dispose();
			}

			queryResult.Rows.Add(row);

			if (queryResult.Rows.Count == 0)
			{
				throw new MessageException(ResourcesHelper.GetValue("PreviewDialog_UnknownError_ResultsetEmpty_MakeYouHaveTheRightsToAccessData"));
			}

			// LastPreviewData is replaced only when every column was read without an exception.
			LastPreviewData = previewData;
		}

		/// <summary>
		/// This is the inverse of SaveDataToInnerElement: Number maps to double, Boolean to bool
		/// and anything else to string. Every item must hold a ValueOfType entry for each column
		/// name.
		/// </summary>
		public void LoadDataFromInnerElement()
		{
			var queryResult = new ElementInfoPreviewData();

			var dataTable = new DataTable();
			queryResult.DataTable = dataTable;

			if (ElementInfo?.Columns == null)
			{
				LastPreviewData = queryResult;
				return;
			}

			foreach (var column in ElementInfo.Columns)
			{
				dataTable.Columns.Add(column.Name, column.DataType switch
				{
					DataElementInfoTypes.Number => typeof(double),
					DataElementInfoTypes.Boolean => typeof(bool),
					_ => typeof(string),
				});
			}

			foreach (var item in ElementInfo.Items)
			{
				var row = dataTable.NewRow();
				foreach (DataColumn column in dataTable.Columns)
				{
					row[column] = item.ValueOfType[column.ColumnName].Value;
				}
				dataTable.Rows.Add(row);
			}

			LastPreviewData = queryResult;
		}


		/// <summary>
		/// Replaces the stored Columns and Items entirely with the schema and rows of
		/// LastPreviewData. A double column is saved as Number, bool as Boolean, and every other
		/// column type as String.
		/// </summary>
		public void SaveDataToInnerElement()
		{
			var dataTable = LastPreviewData?.DataTable;

			if (dataTable == null)
			{
				return;
			}

			ElementInfo.Columns.Clear();
			ElementInfo.Items.Clear();

			foreach (DataColumn column in dataTable.Columns)
			{
				var type = DataElementInfoTypes.String;
				if (column.DataType == typeof(double))
				{
					type = DataElementInfoTypes.Number;
				}
				else if (column.DataType == typeof(bool))
				{
					type = DataElementInfoTypes.Boolean;
				}

				ElementInfo.Columns.Add(new ListElementColumnInfo
				{
					Name = column.ColumnName,
					ElementName = column.ColumnName,
					DataType = type
				});
			}

			// An empty table still produces one item of default values, so the element keeps at
			// least one row.
			if (dataTable.Rows.Count == 0)
			{
				ElementInfo.Items.Add(CreateItemsForRow(null));
				return;
			}

			foreach (DataRow row in dataTable.Rows)
			{
				ElementInfo.Items.Add(CreateItemsForRow(row));
			}
		}


		/// <summary>
		/// A null row or a DBNull cell fails the `as` cast and falls back to a default. For
		/// example, a DBNull in a Number column is stored as 0, and in a String column as an empty
		/// string.
		/// </summary>
		private ObjectElementInfo CreateItemsForRow(DataRow dataRow)
		{
			var item = new ObjectElementInfo();

			foreach (var column in ElementInfo.Columns)
			{
				var value = dataRow?[column.Name];

				switch (column.DataType)
				{
					case DataElementInfoTypes.Boolean:
						item.Add(new BooleanElementInfo(column.Name, value as bool? ?? false));
						break;

					case DataElementInfoTypes.Number:
						item.Add(new NumberElementInfo(column.Name, value as double? ?? 0));
						break;

					case DataElementInfoTypes.String:
						item.Add(new StringElementInfo(column.Name, value as string ?? string.Empty));
						break;
				}
			}

			return item;
		}
	}
}
