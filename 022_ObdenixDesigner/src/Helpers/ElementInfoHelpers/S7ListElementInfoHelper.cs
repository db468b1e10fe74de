/*
 * Builds, fills and persists a one-row preview table for a list element whose columns are the PLC
 * variables in ElementInfo.Primitives. GetPreviewDataAsync reads the variables through
 * InnerConnection into the schema from CreatePreviewColumns and stores the result in
 * LastPreviewData. LoadDataFromInnerElement rebuilds that table from the stored Columns and Items,
 * and SaveDataToInnerElement writes it back.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.S7;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
	internal class S7ListElementInfoHelper : ElementInfoHelper<S7ListElementInfo>
	{
		/// <summary>
		/// Used only by GetPreviewDataAsync to read the primitives; the constructor rejects a null
		/// connection.
		/// </summary>
		public S7ConnectionInfo InnerConnection { get; set; }

		internal S7ListElementInfoHelper(S7ListElementInfo elementInfo, S7ConnectionInfo connection) 
			: base (elementInfo)
		{
			InnerConnection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>
		/// Adds one blank row under the primitive columns; saving that row yields a single item of
		/// default values.
		/// </summary>
		public void LoadEmptyPreviewColumns()
		{
			var previewData = CreatePreviewColumns();
			previewData.DataTable.Rows.Add(previewData.DataTable.NewRow());
			LastPreviewData = previewData;
		}

		/// <summary>
		/// Column names are the primitive names, so duplicates make DataTable.Columns.Add throw.
		/// Bit maps to bool, the listed numeric and Time types map to double, and every other
		/// VarType maps to a string column.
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
			foreach (var column in ElementInfo.Primitives)
			{
				Type type;
				switch (column.Vartype)
				{
					case VarType.Bit:
						type = typeof(bool);
						break;

					case VarType.Byte:
					case VarType.Word:
					case VarType.DWord:
					case VarType.UInt:
					case VarType.Int:
					case VarType.UdInt:
					case VarType.DInt:
					case VarType.Real:
					case VarType.Time:
						type = typeof(double);
						break;

					default:
						type = typeof(string);
						break;
				}

				queryResult.DataTable.Columns.Add(column.Name, type);
			}

			return queryResult;
		}

		public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
		{
			var previewData = CreatePreviewColumns();
			var queryResult = previewData.DataTable;

			// Unlike a failed read, an element without primitives is not an error: it stores a
			// blank row and returns.
			if (queryResult.Columns.Count == 0)
			{
				queryResult.Rows.Add(queryResult.NewRow());
				LastPreviewData = previewData;
				return;
			}

			var row = queryResult.NewRow();
			// ReadVariables returns pairs keyed by primitive, and each key's Name matches a column
			// created above. A null value leaves the cell DBNull.
			foreach (var item in await InnerConnection.ReadVariables(ElementInfo.Primitives))
			{
				if (item.Value != null)
				{
					row[item.Key.Name] = item.Value;
				}
			}

			queryResult.Rows.Add(row);

			if (queryResult.Rows.Count == 0)
			{
				throw new MessageException(ResourcesHelper.GetValue("PreviewDialog_UnknownError_ResultsetEmpty_MakeYouHaveTheRightsToAccessData"));
			}

			LastPreviewData = previewData;
		}

		/// <summary>
		/// Number columns become double, Boolean columns bool, and the rest string. Each item needs
		/// a ValueOfType entry for every column name.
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
		/// Clears and rebuilds Columns and Items from LastPreviewData; column types other than
		/// double or bool are stored as String.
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

			// A table without rows still leaves one default item in the element.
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
		/// A missing row or DBNull cell fails the cast and falls back to false, 0 or an empty
		/// string, depending on the column type.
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
