/*
 * Builds a DataTable from a list element: columns from its column definitions, then one row per
 * item.
 */
using System.Data;

namespace Obdenix.Runtime;

public static class ListElementExtensions
{
	public static DataTable ToDataTable(this ListElement value, string name = null)
	{
		DataTable result = string.IsNullOrEmpty(name) ? new DataTable() : new DataTable(name);

		// A null list yields an empty table, named if a name was given.
		if (value != null)
		{
			foreach (var column in value.Columns)
			{
				if (column.DataType == ListElementColumnDataType.String)
				{
					result.Columns.Add(new DataColumn(column.Name, typeof(string)));
				}
				else if (column.DataType == ListElementColumnDataType.Number)
				{
					result.Columns.Add(new DataColumn(column.Name, typeof(double)));
				}
				else if (column.DataType == ListElementColumnDataType.Boolean)
				{
					result.Columns.Add(new DataColumn(column.Name, typeof(bool)));
				}
			}

			foreach (var item in value.Items)
			{
				DataRow row = result.NewRow();

				row.BeginEdit();

				// Each item is read by column name, so only columns of the three supported types
				// are copied.
				foreach (DataColumn column in result.Columns)
				{
					row[column.ColumnName] = item[column.ColumnName].Value;
				}

				row.EndEdit();

				result.Rows.Add(row);
			}

			// Marks every row Unchanged, so the table reports no pending additions.
			result.AcceptChanges();
		}

		return result;
	}
}
