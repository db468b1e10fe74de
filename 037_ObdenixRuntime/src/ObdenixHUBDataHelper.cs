/*
 * Merges the list data of a hub read response into one DataTable. Every column of every source
 * becomes a typed table column, and rows are built by position, with the first source deciding how
 * many there are. The remaining types carry the response data and supply equality for data sources
 * and columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
	public static class ObdenixHUBDataReadResponseExtension
	{
		/// <summary>
		/// Only String, Number and Boolean columns are accepted; any other type throws. The same
		/// column name in two sources makes Columns.Add throw.
		/// </summary>
		internal static DataTable ToDataTable(this ObdenixHUBDataReadResponse resp, int maxRows)
		{
			DataTable table = new DataTable();

			// add all columns from all datasourcess to the resulting table

			foreach (var listData in resp.ListData)
			{
				foreach (var column in listData.Columns)
				{
					DataColumn col = new DataColumn(column.Name);

					switch (column.Type)
					{
						case ListElementColumnDataType.String:
							{
								col.DataType = typeof(string);
								break;
							}
						case ListElementColumnDataType.Number:
							{
								col.DataType = typeof(double);
								break;
							}
						case ListElementColumnDataType.Boolean:
							{
								col.DataType = typeof(bool);
								break;
							}
						default:
							throw new ArgumentOutOfRangeException();
					}

					table.Columns.Add(col);
				}
			}

			WriteRows(resp, table, maxRows);

			return table;
		}

		private static void WriteRows(ObdenixHUBDataReadResponse resp, DataTable table, int maxRows)
		{
			if (resp.ListData == null || resp.ListData.Length == 0)
			{
				return;
			}
            // A limit of 0 means all rows of the first source. For example, 5 items with maxRows 3
            // yield 3 rows.
            maxRows = maxRows == 0 ? resp.ListData.First().Items.Length : maxRows;

            int index = 0;
			foreach (var row in resp.ListData.First().Items)
			{
				DataRow dataRow = table.NewRow();

				foreach (DataColumn column in table.Columns)
				{
					foreach (var listData in resp.ListData)
					{
						if (!listData.Columns.Any(c => c.Name == column.Caption)) continue;
						// A source with fewer items than the first gets an empty row here, so its
						// columns fall back to default values; items beyond the first source's
						// count are never read.
						var sourceRow = listData.Items != null && index < listData.Items.Length ? listData.Items[index] : new ObdenixHUBDataSourceRow();
						dataRow[column.Caption] = GetEntryFromRow(sourceRow, column);
					}
				}
				table.Rows.Add(dataRow);
				index++;

				if (index >= maxRows) break;
            }
		}

		/// <summary>
		/// Takes the first cell whose column matches the caption, ignoring case. It keeps the value
		/// only when both types pass IsNumericType or the types are equal, so the string "5" in a
		/// Number column becomes 0.
		/// </summary>
		private static object GetEntryFromRow(ObdenixHUBDataSourceRow row, DataColumn column)
		{
			object resultValue = null;

			foreach (var cell in row)
			{
				if (cell.Column.Equals(column.Caption, StringComparison.InvariantCultureIgnoreCase))
				{
					resultValue = cell.Value;
					break;
				}
			}

			if (resultValue != null)
			{
				bool isNumericResult = resultValue.GetType().IsNumericType() && column.DataType.IsNumericType();
				if (isNumericResult || resultValue.GetType() == column.DataType)
				{
					return resultValue;
				}
			}

			return GetDefaultValue(column.DataType);
		}

		private static object GetDefaultValue(Type type)
		{
			if (type == typeof(bool))
			{
				return false;
			}

			if (type == typeof(double))
			{
				return 0;
			}

			if (type == typeof(string))
			{
				return String.Empty;
			}

			throw new Exception();
		}
	}

	/// <summary>
	/// Equal when both Name and FlowListID match. The hash uses only Name, which still agrees with
	/// Equals, so sources that differ only in FlowListID share a hash.
	/// </summary>
	public class ObdenixHUBDataSource : IEquatable<ObdenixHUBDataSource>
	{
		public string Name { get; set; }
		public int? FlowListID { get; set; }

		public bool Equals(ObdenixHUBDataSource other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return Name == other.Name && FlowListID == other.FlowListID;
		}

		public override bool Equals(object? obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != this.GetType())
			{
				return false;
			}

			return Equals((ObdenixHUBDataSource)obj);
		}

		public override int GetHashCode()
		{
			return (Name != null ? Name.GetHashCode() : 0) * 397;
		}
	}

	public class ObdenixHUBListDataSource
	{
		public string Name { get; set; }

		public ObdenixHUBDataSourceColumn[]? Columns { get; set; }
		public ObdenixHUBDataSourceRow[]? Items { get; set; }
	}

	public class ObdenixHUBDataSourceColumn
	{
		public string Name { get; set; }

		public ListElementColumnDataType Type { get; set; }
	}

	/// <summary>
	/// Row of data
	/// </summary>
	public class ObdenixHUBDataSourceRow : List<ObdenixHUBDataSourceCell>
	{
	}

	/// <summary>
	/// Cell of a row
	/// </summary>
	public class ObdenixHUBDataSourceCell
	{
		/// <summary>
		/// Matched to table columns without regard to case.
		/// </summary>
		public string Column { get; set; }
		public object Value { get; set; }
	}

	/// <summary>
	/// Treats columns as equal when name and data type both match, and mixes both into the hash, so
	/// Distinct with it keeps one of each name and type pair.
	/// </summary>
	public class ObdenixHubDataSourceColumnEqualityComparer : IEqualityComparer<ObdenixHUBDataSourceColumn>
	{
		public bool Equals(ObdenixHUBDataSourceColumn? x, ObdenixHUBDataSourceColumn? y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}

			if (x == null || y == null)
			{
				return false;
			}

			return x.Name == y.Name && x.Type == y.Type;
		}

		public int GetHashCode(ObdenixHUBDataSourceColumn obj)
		{
			if (obj == null)
			{
				return 0;
			}

			return ((obj.Name != null ? obj.Name.GetHashCode() : 0) * 397) ^ obj.Type.GetHashCode();
		}
	}
}
