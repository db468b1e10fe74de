using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace ERPConnect.Utils
{
	/// <summary>A field of the table read: name, text, length, decimals and ABAP type.</summary>
	public class ReadTableField
	{
		public string FieldName { get; set; }

		public string FieldText { get; set; }

		public int Length { get; set; }

		public int Decimals { get; set; }

		public string ABAPType { get; set; }
	}

	public class ReadTableFieldCollection : List<ReadTableField>
	{
	}

	/// <summary>
	/// Reads rows of an SAP table through RFC_READ_TABLE (or a function of the same interface): the fields
	/// asked for, filtered by a WHERE clause in ABAP syntax, skipping and limiting rows.
	/// </summary>
	public class ReadTable
	{
		private readonly IR3Connection connection;
		private string functionName;

		public ReadTable(IR3Connection connection)
		{
			this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public string TableName { get; set; } = string.Empty;

		public string WhereClause { get; set; } = string.Empty;

		/// <summary>Rows to skip; 0 skips none.</summary>
		public int RowSkip { get; set; }

		/// <summary>Rows to read at most; 0 reads all.</summary>
		public int RowCount { get; set; }

		/// <summary>The fields to read; none reads all fields.</summary>
		public ReadTableFieldCollection Fields { get; } = new ReadTableFieldCollection();

		/// <summary>The rows read by <see cref="Run"/>, one string column for each field.</summary>
		public DataTable Result { get; private set; } = new DataTable();

		public void AddField(string fieldName)
		{
			if (string.IsNullOrWhiteSpace(fieldName))
			{
				throw new ArgumentException("cannot be null or empty", nameof(fieldName));
			}

			Fields.Add(new ReadTableField { FieldName = fieldName.Trim().ToUpperInvariant() });
		}

		/// <summary>
		/// Replaces <see cref="Fields"/> with all fields of the table, as DDIF_FIELDINFO_GET describes them in
		/// the connection's language.
		/// </summary>
		public void RetrieveAllFieldsOfTable()
		{
			if (string.IsNullOrWhiteSpace(TableName))
			{
				throw new InvalidOperationException("TableName is not set");
			}

			var function = this.connection.CreateFunction("DDIF_FIELDINFO_GET");
			function.Exports["TABNAME"].ParamValue = TableName.Trim().ToUpperInvariant();
			function.Execute();
			Fields.Clear();
			foreach (var row in function.Tables["DFIES_TAB"].Rows)
			{
				Fields.Add(new ReadTableField
				{
					FieldName = Convert.ToString(row["FIELDNAME"], CultureInfo.InvariantCulture).Trim(),
					FieldText = Convert.ToString(row["FIELDTEXT"], CultureInfo.InvariantCulture).Trim(),
					Length = Convert.ToInt32(row["LENG"], CultureInfo.InvariantCulture),
					Decimals = Convert.ToInt32(row["DECIMALS"], CultureInfo.InvariantCulture),
					ABAPType = Convert.ToString(row["INTTYPE"], CultureInfo.InvariantCulture).Trim(),
				});
			}
		}

		/// <summary>Reads through another function module with the interface of RFC_READ_TABLE.</summary>
		public void SetCustomFunctionName(string name) => this.functionName = name;

		/// <summary>
		/// The WHERE clause goes in lines of at most 72 characters, split at blanks, as the OPTIONS table takes
		/// it.
		/// </summary>
		internal static IEnumerable<string> SplitWhereClause(string where)
		{
			var line = string.Empty;
			foreach (var word in (where ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.Length > 0 && line.Length + 1 + word.Length > 72)
				{
					yield return line;
					line = string.Empty;
				}

				line = line.Length == 0 ? word : line + " " + word;
			}

			if (line.Length > 0)
			{
				yield return line;
			}
		}

		public void Run()
		{
			if (string.IsNullOrWhiteSpace(TableName))
			{
				throw new InvalidOperationException("TableName is not set");
			}

			var name = string.IsNullOrEmpty(this.functionName) ? ((this.connection as R3Connection)?.ReadTableFunctionName ?? "RFC_READ_TABLE") : this.functionName;
			var function = this.connection.CreateFunction(name);
			function.Exports["QUERY_TABLE"].ParamValue = TableName.Trim().ToUpperInvariant();
			function.Exports["DELIMITER"].ParamValue = string.Empty;
			if (RowSkip > 0)
			{
				function.Exports["ROWSKIPS"].ParamValue = RowSkip;
			}

			if (RowCount > 0)
			{
				function.Exports["ROWCOUNT"].ParamValue = RowCount;
			}

			var options = function.Tables["OPTIONS"];
			foreach (var line in SplitWhereClause(WhereClause))
			{
				options.AddRow()["TEXT"] = line;
			}

			var fields = function.Tables["FIELDS"];
			foreach (var field in Fields)
			{
				fields.AddRow()["FIELDNAME"] = field.FieldName;
			}

			function.Execute();

			var result = new DataTable(TableName);
			var layout = new List<Tuple<int, int>>();
			foreach (var row in fields.Rows)
			{
				result.Columns.Add(((string)row["FIELDNAME"]).Trim(), typeof(string));
				layout.Add(Tuple.Create(int.Parse(((string)row["OFFSET"]).Trim(), CultureInfo.InvariantCulture), int.Parse(((string)row["LENGTH"]).Trim(), CultureInfo.InvariantCulture)));
			}

			foreach (var row in function.Tables["DATA"].Rows)
			{
				var wa = Convert.ToString(row["WA"], CultureInfo.InvariantCulture) ?? string.Empty;
				var values = new object[layout.Count];
				for (int i = 0; i < layout.Count; i++)
				{
					var (offset, length) = (layout[i].Item1, layout[i].Item2);
					values[i] = offset >= wa.Length ? string.Empty : wa.Substring(offset, Math.Min(length, wa.Length - offset)).TrimEnd();
				}

				result.Rows.Add(values);
			}

			Result = result;
		}
	}
}
