using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using ERPConnect.Queries;
using Range = ERPConnect.Queries.Range;

namespace ERPConnect.BW
{
	/// <summary>An attribute of a characteristic.</summary>
	public class Property
	{
		public string Name { get; set; }

		public string Caption { get; set; }

		/// <summary>Puts the property into the result of <see cref="BWCube.Execute"/>.</summary>
		public bool SelectForFlatMDX { get; set; }
	}

	public class PropertyCollection : List<Property>
	{
	}

	/// <summary>A characteristic or key figure of a cube.</summary>
	public class Dimension
	{
		public string Name { get; set; }

		/// <summary>The unique MDX name, such as [0MATERIAL].</summary>
		public string UniqueName { get; set; }

		public string Description { get; set; }

		public string Caption { get; set; }

		/// <summary>Puts the dimension into the result of <see cref="BWCube.Execute"/>.</summary>
		public bool SelectForFlatMDX { get; set; }

		public PropertyCollection Properties { get; } = new PropertyCollection();
	}

	public class DimensionCollection : List<Dimension>
	{
	}

	/// <summary>How a variable takes its values.</summary>
	public enum BWVariableSelectionType
	{
		SingleValue,
		IntervalValue,
		ComplexRange,
		Hierarchy,
	}

	/// <summary>A variable of a query cube and the values it is run with.</summary>
	public class BWVariable
	{
		public string Name { get; set; }

		public string Caption { get; set; }

		public BWVariableSelectionType SelectionType { get; set; }

		public Range SingleRange { get; } = new Range();

		public RangeCollection ComplexRanges { get; } = new RangeCollection();

		internal bool HasValue => !string.IsNullOrEmpty(SingleRange.LowValue) || ComplexRanges.Count > 0;
	}

	public class BWVariableCollection : List<BWVariable>
	{
	}

	/// <summary>
	/// A BW InfoCube or query cube, described through the OLAP BAPIs and read with a flat MDX statement.
	/// </summary>
	public class BWCube
	{
		private readonly R3Connection connection;

		public BWCube(R3Connection connection)
		{
			this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public string Name { get; private set; }

		public DimensionCollection Dimensions { get; } = new DimensionCollection();

		public DimensionCollection Measures { get; } = new DimensionCollection();

		public BWVariableCollection Variables { get; } = new BWVariableCollection();

		private static string Text(object value) => (Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty).Trim();

		private RFCFunction NewFunction(string name)
		{
			var function = this.connection.CreateFunction(name);
			function.Exports["CUBE_NAM"].ParamValue = Name;
			return function;
		}

		/// <summary>
		/// Reads the cube's dimensions with their properties, its measures and its variables.
		/// </summary>
		public void CreateCube(string cubeName)
		{
			if (string.IsNullOrWhiteSpace(cubeName))
			{
				throw new ArgumentException("cannot be null or empty", nameof(cubeName));
			}

			Name = cubeName.Trim();

			Dimensions.Clear();
			var dimensions = NewFunction("BAPI_MDPROVIDER_GET_DIMENSIONS");
			dimensions.Execute();
			foreach (var row in dimensions.Tables["DIMENSIONS"].Rows)
			{
				var type = Text(row["DIM_TYPE"]);
				if (type == "2")
				{
					continue;
				}

				var dimension = new Dimension { Name = Text(row["DIM_NAM"]), UniqueName = Text(row["DIM_UNAM"]), Caption = Text(row["DIM_CAPTN"]), Description = Text(row["DESCRIPTION"]) };
				var properties = NewFunction("BAPI_MDPROVIDER_GET_PROPERTIES");
				properties.Exports["DIM_NAM"].ParamValue = dimension.Name;
				properties.Execute();
				foreach (var property in properties.Tables["PROPERTIES"].Rows)
				{
					dimension.Properties.Add(new Property { Name = Text(property["PROP_NAM"]), Caption = Text(property["PROP_CAPTN"]) });
				}

				Dimensions.Add(dimension);
			}

			Measures.Clear();
			var measures = NewFunction("BAPI_MDPROVIDER_GET_MEASURES");
			measures.Execute();
			foreach (var row in measures.Tables["MEASURES"].Rows)
			{
				Measures.Add(new Dimension { Name = Text(row["MEASURE_NAM"]), UniqueName = Text(row["MEASURE_UNAM"]), Caption = Text(row["MEASURE_CAPTN"]), Description = Text(row["DESCRIPTION"]) });
			}

			Variables.Clear();
			var variables = NewFunction("BAPI_MDPROVIDER_GET_VARIABLES");
			variables.Execute();
			foreach (var row in variables.Tables["VARIABLES"].Rows)
			{
				Variables.Add(new BWVariable
				{
					Name = Text(row["VAR_NAM"]),
					Caption = Text(row["VAR_CAPTN"]),
					SelectionType = Text(row["VAR_SELC_TYPE"]) switch
					{
						"0" => BWVariableSelectionType.SingleValue,
						"1" => BWVariableSelectionType.IntervalValue,
						"2" => BWVariableSelectionType.ComplexRange,
						_ => BWVariableSelectionType.Hierarchy,
					},
				});
			}
		}

		private static string Bracket(string name) => name.StartsWith("[", StringComparison.Ordinal) ? name : "[" + name + "]";

		/// <summary>
		/// The flat MDX statement of the selection: the selected measures on the columns, the cross join of
		/// the selected dimensions (with their selected properties) on the rows, and the variables that have
		/// values in SAP VARIABLES.
		/// </summary>
		public string BuildFlatMdx()
		{
			var measures = Measures.Where(m => m.SelectForFlatMDX).Select(m => string.IsNullOrEmpty(m.UniqueName) ? "[Measures]." + Bracket(m.Name) : m.UniqueName).ToList();
			var dimensions = Dimensions.Where(d => d.SelectForFlatMDX || d.Properties.Any(p => p.SelectForFlatMDX)).ToList();
			var builder = new StringBuilder("SELECT ");
			builder.Append(measures.Count == 0 ? "{}" : "{" + string.Join(", ", measures) + "}").Append(" ON COLUMNS");
			if (dimensions.Count > 0)
			{
				var sets = dimensions.Select(d => Bracket(d.Name) + ".LEVELS(1).MEMBERS").ToList();
				var rows = sets[0];
				for (int i = 1; i < sets.Count; i++)
				{
					rows = "CROSSJOIN(" + rows + ", " + sets[i] + ")";
				}

				builder.Append(", NON EMPTY ").Append(rows);
				var properties = dimensions.SelectMany(d => d.Properties.Where(p => p.SelectForFlatMDX).Select(p => Bracket(d.Name) + "." + Bracket(p.Name.Trim('[', ']')))).ToList();
				if (properties.Count > 0)
				{
					builder.Append(" DIMENSION PROPERTIES ").Append(string.Join(", ", properties));
				}

				builder.Append(" ON ROWS");
			}

			builder.Append(" FROM ").Append(Bracket(Name));
			var variables = Variables.Where(v => v.HasValue).ToList();
			if (variables.Count > 0)
			{
				builder.Append(" SAP VARIABLES ");
				foreach (var variable in variables)
				{
					builder.Append(Bracket(variable.Name));
					var ranges = variable.ComplexRanges.Count > 0 ? variable.ComplexRanges : new RangeCollection { variable.SingleRange };
					foreach (var range in ranges)
					{
						builder.Append(' ').Append(range.SignCode).Append(' ').Append(range.OptionCode).Append(" '").Append(range.LowValue.Replace("'", "''")).Append('\'');
						if (range.Option == RangeOption.BT || range.Option == RangeOption.NB || variable.SelectionType == BWVariableSelectionType.IntervalValue)
						{
							builder.Append(" '").Append((range.HighValue ?? string.Empty).Replace("'", "''")).Append('\'');
						}
					}

					builder.Append(' ');
				}
			}

			return builder.ToString().TrimEnd();
		}

		/// <summary>Runs <see cref="BuildFlatMdx"/> and returns the flat result.</summary>
		public DataTable Execute()
		{
			var executer = new MDXExecuter(this.connection) { MDX = BuildFlatMdx() };
			executer.Execute();
			return executer.Result;
		}
	}

	/// <summary>
	/// Runs an MDX statement through the BAPI_MDDATASET function modules and returns the result flat: one
	/// row for each row tuple, with the captions of the row members followed by the values of the column
	/// tuples.
	/// </summary>
	public class MDXExecuter
	{
		private readonly R3Connection connection;

		public MDXExecuter(R3Connection connection)
		{
			this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public string MDX { get; set; } = string.Empty;

		public DataTable Result { get; private set; } = new DataTable();

		/// <summary>The statement in lines of at most 72 characters, as COMMAND_TEXT takes it.</summary>
		internal static IEnumerable<string> SplitCommand(string mdx)
		{
			for (int i = 0; i < mdx.Length; i += 72)
			{
				yield return mdx.Substring(i, Math.Min(72, mdx.Length - i));
			}
		}

		public void Execute()
		{
			if (string.IsNullOrWhiteSpace(MDX))
			{
				throw new InvalidOperationException("MDX is not set");
			}

			var create = this.connection.CreateFunction("BAPI_MDDATASET_CREATE_OBJECT");
			foreach (var line in SplitCommand(MDX))
			{
				create.Tables["COMMAND_TEXT"].AddRow()["LINE"] = line;
			}

			create.Execute();
			var datasetId = Convert.ToString(create.Imports["DATASETID"].ParamValue, CultureInfo.InvariantCulture);
			try
			{
				var select = this.connection.CreateFunction("BAPI_MDDATASET_SELECT_DATA");
				select.Exports["DATASETID"].ParamValue = datasetId;
				select.Execute();

				var columns = ReadAxis(datasetId, 0);
				var rows = ReadAxis(datasetId, 1);

				var cells = this.connection.CreateFunction("BAPI_MDDATASET_GET_CELL_DATA");
				cells.Exports["DATASETID"].ParamValue = datasetId;
				var range = cells.Tables["SELECT_CELL_DATA"].AddRow();
				range["CELL_ORDINAL_FROM"] = "0";
				range["CELL_ORDINAL_TO"] = (Math.Max(1, rows.Count) * columns.Count).ToString(CultureInfo.InvariantCulture);
				cells.Execute();
				var values = new Dictionary<int, string>();
				foreach (var cell in cells.Tables["CELL_DATA"].Rows)
				{
					values[Convert.ToInt32(cell["CELL_ORDINAL"], CultureInfo.InvariantCulture)] = Convert.ToString(cell["VALUE"], CultureInfo.InvariantCulture).Trim();
				}

				Result = BuildResult(rows, columns, values);
			}
			finally
			{
				var delete = this.connection.CreateFunction("BAPI_MDDATASET_DELETE_OBJECT");
				delete.Exports["DATASETID"].ParamValue = datasetId;
				delete.Execute();
			}
		}

		/// <summary>The tuples of an axis; each tuple is the list of its members as (dimension, caption).</summary>
		private List<List<KeyValuePair<string, string>>> ReadAxis(string datasetId, int axis)
		{
			var function = this.connection.CreateFunction("BAPI_MDDATASET_GET_AXIS_DATA");
			function.Exports["DATASETID"].ParamValue = datasetId;
			function.Tables["AXIS"].AddRow()["AXIS"] = axis.ToString("000", CultureInfo.InvariantCulture);
			function.Execute();
			var tuples = new List<List<KeyValuePair<string, string>>>();
			foreach (var row in function.Tables["AXIS_DATA"].Rows)
			{
				var ordinal = Convert.ToInt32(row["TUPLE_ORDINAL"], CultureInfo.InvariantCulture);
				while (tuples.Count <= ordinal)
				{
					tuples.Add(new List<KeyValuePair<string, string>>());
				}

				tuples[ordinal].Add(new KeyValuePair<string, string>(Convert.ToString(row["CHANM"], CultureInfo.InvariantCulture).Trim(), Convert.ToString(row["CAPTION"], CultureInfo.InvariantCulture).Trim()));
			}

			return tuples;
		}

		/// <summary>
		/// The flat table: one column for each member of the row tuples and one for each column tuple; the
		/// cell of row r and column c is the cell ordinal r * columns + c.
		/// </summary>
		internal static DataTable BuildResult(List<List<KeyValuePair<string, string>>> rows, List<List<KeyValuePair<string, string>>> columns, IDictionary<int, string> values)
		{
			var result = new DataTable("MDX");
			if (rows.Count > 0)
			{
				foreach (var member in rows[0])
				{
					result.Columns.Add(UniqueName(result, member.Key), typeof(string));
				}
			}

			foreach (var tuple in columns)
			{
				result.Columns.Add(UniqueName(result, string.Join(" ", tuple.Select(m => m.Value))), typeof(string));
			}

			var rowCount = Math.Max(1, rows.Count);
			for (int r = 0; r < rowCount; r++)
			{
				var line = new List<object>();
				if (rows.Count > 0)
				{
					line.AddRange(rows[r].Select(m => (object)m.Value));
				}

				for (int c = 0; c < columns.Count; c++)
				{
					line.Add(values.TryGetValue(r * columns.Count + c, out var value) ? value : string.Empty);
				}

				result.Rows.Add(line.ToArray());
			}

			return result;
		}

		private static string UniqueName(DataTable table, string name)
		{
			var unique = string.IsNullOrEmpty(name) ? "COLUMN" : name;
			for (int i = 1; table.Columns.Contains(unique); i++)
			{
				unique = name + "_" + i.ToString(CultureInfo.InvariantCulture);
			}

			return unique;
		}
	}
}
