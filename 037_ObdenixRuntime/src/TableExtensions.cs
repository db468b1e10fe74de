/*
 * Converts MoonSharp Lua tables to .NET shapes. One method builds a dictionary of string-keyed
 * values, recursing into nested tables when asked; the other builds a DataTable from a table of
 * row tables. ToDataTable makes two passes: one derives the schema from a single row, and one
 * fills a row for each numeric-keyed table entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MoonSharp.Interpreter;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime;

public static class TableExtensions
{
	public static Dictionary<string, object> ToDictionary(this Table table, bool ignoreNil = true, bool ignoreTableValues = true)
	{
		var dictionary = new Dictionary<string, object>();

		if (table != null)
		{
			foreach (var pair in table.Pairs)
			{
				// Only non-blank string keys are kept, so numeric keys, and with them the array
				// part of the table, are ignored.
				if (pair.Key.Type == DataType.String && StringExtensions.IsNotNullOrWhiteSpace(pair.Key.String))
				{
					if (pair.Value?.IsNilOrNan() == true)
					{
						if (!ignoreNil)
						{
							// With ignoreNil false, nil and NaN values are kept as null entries.
							dictionary.Add(pair.Key.String, null);
						}
					}
					else
					{
						if (pair.Value.TryConvertToPrimitiveValue(out var primitiveValue))
						{
							dictionary.Add(pair.Key.String, primitiveValue);
						}
						else if (pair.Value.Table is Table dynTable && !ignoreTableValues)
						{
							dictionary.Add(pair.Key.String, dynTable.ToDictionary(ignoreNil, ignoreTableValues));
						}
					}
				}
			}
		}

		return dictionary;
	}

	public static DataTable ToDataTable(this Table table, string name = null)
	{
		var dt = string.IsNullOrEmpty(name) ? new DataTable() : new DataTable(name);

		if (table != null)
		{
			foreach (var rowPair in table.Pairs)
			{
				// Only entries with numeric keys and table values count as rows; other entries are
				// ignored in both passes.
				if (rowPair.Key.Type == DataType.Number && rowPair.Value.Type == DataType.Table)
				{
					var rowTable = rowPair.Value.Table;
					if (rowTable != null)
					{
						foreach (var colPair in rowTable.Pairs)
						{
							if (colPair.Key.Type == DataType.String
							    && StringExtensions.IsNotNullOrWhiteSpace(colPair.Key.String)
							    && colPair.Value.TryConvertToPrimitiveValue(out var primitiveValue)
							    && !dt.Columns.Contains(colPair.Key.String))
							{
								// The column type comes from the first row's value, so a later row
								// with an incompatible value for that column leaves the cell
								// empty.
								dt.Columns.Add(new DataColumn(colPair.Key.String, primitiveValue.GetType()));
							}
						}

						// Only the first qualifying row in Pairs order defines the schema, so a
						// key absent from it never becomes a column.
						break;
					}
				}
			}

			// With no columns the table stays empty, even if rows exist.
			if (dt.Columns.Count > 0)
			{
				foreach (var rowPair in table.Pairs)
				{
					if (rowPair.Key.Type == DataType.Number && rowPair.Value.Type == DataType.Table)
					{
						var rowTable = rowPair.Value.Table;
						if (rowTable != null)
						{
							var row = dt.NewRow();

							row.BeginEdit();

							foreach (var colPair in rowTable.Pairs)
							{
								if (colPair.Key.Type == DataType.String
								    && StringExtensions.IsNotNullOrWhiteSpace(colPair.Key.String)
								    && dt.Columns.Contains(colPair.Key.String)
								    && colPair.Value.TryConvertToPrimitiveValue(out var primitiveValue))
								{
									// Keys missing from the schema are skipped; values not
									// convertible to the column type leave the cell empty.
									try
									{
										row[colPair.Key.String] = primitiveValue;
									}
									catch (ArgumentException)
									{
									}
								}
							}

							row.EndEdit();

							dt.Rows.Add(row);
						}
					}
				}

				// Marks every row Unchanged, so the table reports no pending additions.
				dt.AcceptChanges();
			}
		}

		return dt;
	}
}
