/*
 * Makes column names usable by replacing each character of SpecialChars with an underscore, then
 * appending underscores until every name is unique without regard to case. The overloads do this
 * for plain string lists, for SQL result column information and for the columns of a DataTable.
 * The last two are renamed in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Obdenix.Common.SqlServerNative;

namespace Obdenix.Runtime
{
	public static class DataSourceHelper
	{
		public const string SpecialChars = "./\\[]%- '";

		#region Column Names

		/// <summary>
		/// Works like the string-list ReplaceColumnNames below, except that the names are first
		/// cleaned by RemoveSpecialCharacters.
		/// </summary>
		public static List<string> RemoveSpecialCharactersFromColumnNames(List<string> columnNames)
		{
			var listWithoutSpecialCharacters = columnNames.Select(a => a.RemoveSpecialCharacters()).ToList();
			var uppercase = listWithoutSpecialCharacters.Select(a => a.ToUpperInvariant()).ToList();

			Dictionary<string, string?> dictionaryDupCheck = new Dictionary<string, string?>();
			Dictionary<int, string> filledListIndices = new Dictionary<int, string>();
			int index = 0;
			foreach (var columnName in uppercase)
			{
				var newColumnName = columnName;
				string? append = null;

				while (dictionaryDupCheck.ContainsKey(newColumnName))
				{
					newColumnName += "_";
					append += "_";
				}

				dictionaryDupCheck.Add(newColumnName, null);

				if (append.IsNotNullOrEmpty())
				{
					filledListIndices.Add(index, append);
				}

				index++;
			}

			foreach (var kv in filledListIndices)
			{
				listWithoutSpecialCharacters[kv.Key] += kv.Value;
			}

			return listWithoutSpecialCharacters;
		}

		/// <summary>
		/// Compares each new name with every other column, earlier or later, ignoring case.
		/// Example: "a.b" followed by "a_b" gives "a_b_" and "a_b".
		/// </summary>
		public static void ReplaceColumnNames(List<SqlResultColumnInformation> columns)
		{
			foreach (var column in columns)
			{
				var currentName = column.Name;
				var replacedColumnName = ReplaceColumnName(currentName);

				// Check if the column already exists...
				while (columns.Any(a => !a.Equals(column) &&
															a.Name.ToLowerInvariant() == replacedColumnName.ToLowerInvariant()))
				{
					// and append a '_'-char until it not exists.
					replacedColumnName += "_";
				}

				column.Name = replacedColumnName;
			}
		}

		/// <summary>
		/// Columns are renamed one by one during the walk, so index tells ContainsColumnName which
		/// column is being renamed.
		/// </summary>
		public static void ReplaceColumnNames(DataColumnCollection? columns)
		{
			int index = 0;
			foreach (DataColumn column in columns)
			{
				var replacedColumnName = ReplaceColumnName(column.ColumnName);

				// Check if the column already exists...
				while (ContainsColumnName(columns, replacedColumnName, index))
				{
					// and append a '_'-char until it not exists.
					replacedColumnName += "_";
				}

				column.ColumnName = replacedColumnName;
				index++;
			}
		}

		private static bool ContainsColumnName(DataColumnCollection columns, string colName, int colIndex)
		{
			int i = 0;
			foreach (DataColumn column in columns)
			{
				// Earlier columns count without case; a later column counts only with its exact
				// name, the one clash that makes setting the name throw.
				if (i != colIndex && column.ColumnName.Equals(colName, i < colIndex ? StringComparison.InvariantCultureIgnoreCase : StringComparison.Ordinal))
					return true;

				i++;
			}

			return false;
		}

		/// <summary>
		/// Duplicates are detected on upper-case names against all names already taken, suffixes
		/// included. The underscores are then added to the cleaned names, so the original casing
		/// survives. Example: ["X","x","X_"] gives X, x_, X__.
		/// </summary>
		public static List<string> ReplaceColumnNames(List<string> columnNames)
		{
			var listWithoutSpecialCharacters = columnNames.Select(a => ReplaceColumnName(a)).ToList();
			var uppercase = listWithoutSpecialCharacters.Select(a => a.ToUpperInvariant()).ToList();

			Dictionary<string, string?> dictionaryDupCheck = new Dictionary<string, string?>();
			Dictionary<int, string> filledListIndices = new Dictionary<int, string>();
			int index = 0;
			foreach (var columnName in uppercase)
			{
				var newColumnName = columnName;
				string? append = null;

				while (dictionaryDupCheck.ContainsKey(newColumnName))
				{
					newColumnName += "_";
					append += "_";
				}

				dictionaryDupCheck.Add(newColumnName, null);

				if (append.IsNotNullOrEmpty())
				{
					filledListIndices.Add(index, append);
				}

				index++;
			}

			foreach (var kv in filledListIndices)
			{
				listWithoutSpecialCharacters[kv.Key] += kv.Value;
			}

			return listWithoutSpecialCharacters;
		}

		/// <summary>
		/// Example: "Net %/Day" becomes "Net___Day". An empty name becomes "_", and a name made
		/// only of tabs gets "_" appended.
		/// </summary>
		public static string ReplaceColumnName(string columnName)
		{
			StringBuilder newColumnName = new StringBuilder();
			foreach (char c in columnName)
			{
				if (SpecialChars.IndexOf(c) < 0)
				{
					newColumnName.Append(c);
				}
				else
				{
					newColumnName.Append('_');
				}
			}

			if (String.IsNullOrWhiteSpace(newColumnName.ToString()))
			{
				newColumnName.Append('_');
			}

			return newColumnName.ToString();
		}

		/// <summary>
		/// Empty names count as valid; only a character from SpecialChars fails the check.
		/// </summary>
		public static bool IsValidColumnName(string columnName)
		{
			foreach (char c in columnName)
			{
				if (SpecialChars.IndexOf(c) >= 0)
				{
					return false;
				}
			}

			return true;
		}

		#endregion

	}
}
