/*
 * Converts between list column definitions and other shapes. It builds a blank ObjectElement with
 * one default-valued property per column, and it rebuilds a column set from a DataTable's schema.
 */
using System;
using System.Data;
using System.Linq.Dynamic.Core;

namespace Obdenix.Runtime;

public static class ListElementColumnCollectionExtensions
{
	public static ObjectElement CreateObjectElement(this ListElementColumnCollection value)
	{
		ObjectElement result = new ObjectElement() { Name = string.Empty };

		// A null collection yields an object with no properties, and columns of any other data
		// type are skipped.
		if (value != null)
		{
			foreach (var column in value)
			{
				if (column.DataType == ListElementColumnDataType.String)
				{
					result.AddOrIgnore(new StringElement() { Name = column.Name, Value = string.Empty });
				}
				else if (column.DataType == ListElementColumnDataType.Number)
				{
					result.AddOrIgnore(new NumberElement() { Name = column.Name, Value = 0.0D });
				}
				else if (column.DataType == ListElementColumnDataType.Boolean)
				{
					result.AddOrIgnore(new BooleanElement() { Name = column.Name, Value = false });
				}
			}
		}

		return result;
	}
	public static void FromDataTable(this ListElementColumnCollection value, DataTable table)
	{
		// For a null collection the table is not read at all.
		if (value != null)
		{
			// Existing columns are discarded, so the result mirrors the table's columns exactly.
			value.Clear();

			foreach (DataColumn column  in table.Columns)
			{
				// Name and ElementName both take the DataTable column name.
				ListElementColumn listElementColumn = new ListElementColumn() { Name = column.ColumnName, ElementName = column.ColumnName };

				switch (column.DataType.ToString())
				{
					case "System.Decimal":
					case "System.Double":
					case "System.Int16":
					case "System.Int32":
						listElementColumn.DataType = ListElementColumnDataType.Number;
						break;
					case "System.Boolean":
						listElementColumn.DataType = ListElementColumnDataType.Boolean;
						break;
					// Int64, Single, DateTime and every other type fall back to String; a long
					// column, for example, becomes a String column.
					default:
						listElementColumn.DataType = ListElementColumnDataType.String;
						break;
				}

				value.Add(listElementColumn);
			}
		}
	}
}
