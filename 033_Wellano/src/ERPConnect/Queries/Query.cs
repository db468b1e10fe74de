using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace ERPConnect.Queries
{
	/// <summary>Work area of an ABAP query: the client-specific standard area or the cross-client global one.</summary>
	public enum WorkSpace
	{
		Standard,
		Global,
	}

	/// <summary>An output field of an ABAP query.</summary>
	public class QueryField
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public int Length { get; set; }

		public int Decimals { get; set; }

		public string ABAPType { get; set; }
	}

	public class QueryFieldCollection : List<QueryField>
	{
	}

	/// <summary>A selection parameter (Kind P) or select-option (Kind S) of an ABAP query.</summary>
	public class QuerySelectionParameter
	{
		public string Name { get; set; }

		public string FieldName { get; set; }

		public string DescriptionText { get; set; }

		public int Length { get; set; }

		public string Kind { get; set; }

		public string ABAPType { get; set; }

		public bool NoDisplay { get; set; }

		public bool Obligatory { get; set; }

		/// <summary>The ranges the query is run with.</summary>
		public RangeCollection Ranges { get; } = new RangeCollection();

		public void AddRange(Sign sign, RangeOption option, string lowValue, string highValue)
			=> Ranges.Add(new Range(sign, option, lowValue, highValue));
	}

	public class QuerySelectionParameterCollection : List<QuerySelectionParameter>
	{
	}

	/// <summary>
	/// An ABAP query (SQ01) of a work area and user group: its fields and selections, run through the
	/// RSAQ_REMOTE_QUERY function modules.
	/// </summary>
	public class Query
	{
		private readonly R3Connection connection;

		public Query(R3Connection connection)
		{
			this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public string Name { get; set; }

		public WorkSpace WorkArea { get; set; }

		public string UserGroup { get; set; }

		public string Variant { get; set; } = string.Empty;

		/// <summary>Rows to read at most.</summary>
		public int MaxRows { get; set; } = int.MaxValue - 1;

		/// <summary>Values in their output form (as the list shows them) instead of their internal form.</summary>
		public bool ExternalRepresentation { get; set; }

		public QueryFieldCollection Fields { get; } = new QueryFieldCollection();

		public QuerySelectionParameterCollection SelectionParameters { get; } = new QuerySelectionParameterCollection();

		/// <summary>The rows of the last <see cref="Execute"/>, one string column for each field.</summary>
		public DataTable Result { get; private set; } = new DataTable();

		internal static string WorkSpaceCode(WorkSpace workSpace) => workSpace == WorkSpace.Global ? "X" : " ";

		private RFCFunction NewFunction(string name)
		{
			var function = this.connection.CreateFunction(name);
			function.Exports["WORKSPACE"].ParamValue = WorkSpaceCode(WorkArea);
			function.Exports["QUERY"].ParamValue = Name ?? string.Empty;
			function.Exports["USERGROUP"].ParamValue = UserGroup ?? string.Empty;
			return function;
		}

		private static int ToInt(object value) => int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;

		private static string ToText(object value) => (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty).Trim();

		/// <summary>
		/// Reads the query's output fields and selections through RSAQ_REMOTE_QUERY_FIELDLIST.
		/// </summary>
		public void RefreshFieldsAndSelections()
		{
			var function = NewFunction("RSAQ_REMOTE_QUERY_FIELDLIST");
			function.Execute();

			Fields.Clear();
			foreach (var row in function.Tables["FIELDS"].Rows)
			{
				Fields.Add(new QueryField
				{
					Name = ToText(row["FNAME"]),
					Description = ToText(row["FDESC"]),
					Length = ToInt(row["FOLEN"]),
					Decimals = ToInt(row["DECIMALS"]),
					ABAPType = ToText(row["FTYP"]),
				});
			}

			SelectionParameters.Clear();
			foreach (var row in function.Tables["SEL_FIELDS"].Rows)
			{
				SelectionParameters.Add(new QuerySelectionParameter
				{
					Name = ToText(row["SPNAME"]),
					FieldName = ToText(row["FNAME"]),
					DescriptionText = ToText(row["FTEXT"]),
					Length = ToInt(row["FOLEN"]),
					Kind = ToText(row["KIND"]),
					ABAPType = ToText(row["FTYP"]),
					NoDisplay = "X" == ToText(row["NODISPLAY"]),
					Obligatory = "X" == ToText(row["OBLIGATORY"]),
				});
			}
		}

		/// <summary>
		/// Runs the query through RSAQ_REMOTE_QUERY_CALL with the variant and ranges given. The list comes
		/// back as one stream of LDATA lines in which each value is written as its length, a colon, the value
		/// and a separator; LISTDESC names the fields in list order.
		/// </summary>
		public void Execute()
		{
			var function = NewFunction("RSAQ_REMOTE_QUERY_CALL");
			function.Exports["VARIANT"].ParamValue = Variant ?? string.Empty;
			function.Exports["DBACC"].ParamValue = MaxRows;
			function.Exports["EXTERNAL_PRESENTATION"].ParamValue = ExternalRepresentation ? "X" : " ";
			function.Exports["DATA_TO_MEMORY"].ParamValue = "X";
			var selection = function.Tables["SELECTION_TABLE"];
			foreach (var parameter in SelectionParameters)
			{
				foreach (var range in parameter.Ranges)
				{
					var row = selection.AddRow();
					row["SELNAME"] = parameter.Name;
					row["KIND"] = string.IsNullOrEmpty(parameter.Kind) ? "S" : parameter.Kind;
					row["SIGN"] = range.SignCode;
					row["OPTION"] = range.OptionCode;
					row["LOW"] = range.LowValue ?? string.Empty;
					row["HIGH"] = range.HighValue ?? string.Empty;
				}
			}

			function.Execute();

			var result = new DataTable(Name);
			foreach (var row in function.Tables["LISTDESC"].Rows)
			{
				var name = ToText(row["FNAME"]);
				var unique = name;
				for (int i = 1; result.Columns.Contains(unique); i++)
				{
					unique = name + "_" + i.ToString(CultureInfo.InvariantCulture);
				}

				result.Columns.Add(unique, typeof(string));
			}

			var stream = new System.Text.StringBuilder();
			foreach (var row in function.Tables["LDATA"].Rows)
			{
				stream.Append(Convert.ToString(row["LINE"], CultureInfo.InvariantCulture));
			}

			foreach (var values in ParseListData(stream.ToString(), result.Columns.Count))
			{
				result.Rows.Add(values);
			}

			Result = result;
		}

		/// <summary>
		/// Splits the LDATA stream into rows of <paramref name="columnCount"/> values. Each value is
		/// "length:value" followed by one separator character (',' between values, ';' at the end of a row).
		/// </summary>
		internal static IEnumerable<object[]> ParseListData(string data, int columnCount)
		{
			if (columnCount == 0)
			{
				yield break;
			}

			int position = 0;
			while (position < data.Length)
			{
				var values = new object[columnCount];
				for (int i = 0; i < columnCount; i++)
				{
					var colon = data.IndexOf(':', position);
					if (colon < 0)
					{
						throw new ERPException("Malformed query data at position " + position.ToString(CultureInfo.InvariantCulture));
					}

					var length = int.Parse(data.Substring(position, colon - position), NumberStyles.None, CultureInfo.InvariantCulture);
					values[i] = data.Substring(colon + 1, length);
					position = colon + 1 + length + 1;
				}

				yield return values;
			}
		}
	}
}
