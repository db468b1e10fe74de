/*
 * Converts DataTable rows into string dictionaries or MoonSharp Lua tables. ToTable creates a new
 * table and fills it through AppendToTable, and every cell comes out as a string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MoonSharp.Interpreter;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime;

public static class DataTableExtensions
{
	public static List<Dictionary<string, string>> ToDictionary(this DataTable dt)
	{
		var list = new List<Dictionary<string, string>>();

		foreach (DataRow row in dt.Rows)
		{
			// Each row maps a column name to Convert.ToString of its cell, so numbers and booleans
			// arrive as text.
			var dict = Enumerable.Range(0, dt.Columns.Count).ToDictionary(i => dt.Columns[i].ColumnName, i => Convert.ToString(row.ItemArray[i]));
			list.Add(dict);
		}

		return list;
	}

	public static Table ToTable(this DataTable dt, Script owner)
	{
		var table = new Table(owner);

		AppendToTable(dt, table);

		return table;
	}

	public static void AppendToTable(this DataTable dt, Table table)
	{
		// A null table is left alone and nothing is added.
		if (table != null)
		{
			var rowIndex = 0;

			foreach (DataRow row in dt.Rows)
			{
				var rowTable = new Table(table.OwnerScript);

				for (var columnIndex = 0; columnIndex < dt.Columns.Count; columnIndex++)
				{
					rowTable.Set(dt.Columns[columnIndex].ColumnName, DynValue.NewString(row.ItemArray[columnIndex]?.ToString() ?? string.Empty));
				}

				// Rows are keyed 0, 1, 2 and so on in row order, replacing any values the table
				// already holds at those keys.
				table.Set(rowIndex++, DynValue.NewTable(rowTable));
			}
		}
	}
}
