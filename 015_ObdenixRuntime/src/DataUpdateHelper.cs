/*
 * Exposes the named elements of a Data container to callers as type maps, JSON text or JSON
 * tokens, and writes incoming values back into them. The Browse methods list readable elements
 * keyed by name. ReadAsJson, FormToJson and RowToJson serialize one or more readable elements, and
 * each rejects missing or unreadable names. Update parses a stream into one writable element and
 * then raises that element's change notification. ExecuteInstructionSetAsync checks every named
 * target before starting any work, then runs each target's own instruction handling in parallel,
 * while list updates pass through a CSV reader and a typed DataTable before the list's items are
 * replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Csv;
using Obdenix.Common.Data;
using Obdenix.Designer.DataModels;

namespace Obdenix.Runtime;

internal static class DataUpdateHelper
{
	/// <summary>
	/// Maps each readable element's name to its type name with every "Element" substring removed,
	/// so StringElement becomes "String" and ObdenixListElement becomes "ObdenixList". A null
	/// container gives an empty map, and two readable elements with the same name make
	/// Dictionary.Add throw.
	/// </summary>
	public static Dictionary<string, string> Browse(Data data)
	{
		Dictionary<string, string> typeNames = new Dictionary<string, string>();
		if (data != null)
		{
			foreach (DataElement item in data.Elements.Where((DataElement e) => e.CanRead))
			{
				typeNames.Add(item.Name, item.GetType().Name.Replace("Element", string.Empty));
			}
		}
		return typeNames;
	}

	/// <summary>
	/// Uses the same name and shortened type name as Browse, paired with the element's constraint
	/// object as it stands, which may be null.
	/// </summary>
	public static Dictionary<string, Tuple<string, ElementConstraint>> BrowseVariablesWithConstraints(Data data)
	{
		Dictionary<string, Tuple<string, ElementConstraint>> variables = new Dictionary<string, Tuple<string, ElementConstraint>>();
		if (data != null)
		{
			foreach (DataElement item in data.Elements.Where((DataElement e) => e.CanRead))
			{
				variables.Add(item.Name, new Tuple<string, ElementConstraint>(item.GetType().Name.Replace("Element", string.Empty), item.Constraint));
			}
		}
		return variables;
	}

	/// <summary>
	/// Pairs each readable element's shortened type name with the element object itself, keyed by
	/// name; duplicate names throw from Dictionary.Add.
	/// </summary>
	public static Dictionary<string, Tuple<string, DataElement>> BrowseVariablesWithValues(Data data, bool ignoreLists)
	{
		Dictionary<string, Tuple<string, DataElement>> variables = new Dictionary<string, Tuple<string, DataElement>>();
		if (data != null)
		{
			foreach (DataElement item in data.Elements.Where((DataElement e) => e.CanRead))
			{
				// With ignoreLists set, any ListElement, including derived list types, is left
				// out; otherwise every readable element is kept.
				if (!ignoreLists || !(item is ListElement))
				{
					variables.Add(item.Name, new Tuple<string, DataElement>(item.GetType().Name.Replace("Element", string.Empty), item));
				}
			}
		}
		return variables;
	}

	/// <summary>
	/// Builds the JSON by hand, so names are written without escaping; a quote or backslash in a
	/// name produces invalid JSON.
	/// </summary>
	public static string ReadAsJson(Data data, string name)
	{
		// The checks run in a fixed order, so an absent or empty container is reported before a
		// blank name, and a missing element before a non-readable one.
		if (data == null || data.Elements.Count == 0)
		{
			throw new ArgumentException("There are no data sources available.", "data");
		}
		if (string.IsNullOrWhiteSpace(name))
		{
			throw new ArgumentException("The name of the data source to read must not be empty.", "name");
		}
		DataElement dataElement = data[name];
		if (dataElement == null)
		{
			throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
		}
		if (!dataElement.CanRead)
		{
			throw new InvalidOperationException("Reading data from the element with name '" + name + "' is not allowed. You may allow data pushing for the element using the designer application.");
		}
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("{\r\n");
		switch (dataElement)
		{
		case StringElement stringElement:
			// Convert.ToString turns a null value into an empty string, and JsonConvert.ToString
			// then adds the quotes and escapes, so a null string is written as "".
			stringBuilder.Append("\t\"value\": ").Append(JsonConvert.ToString(Convert.ToString((object)stringElement.Value)));
			break;
		case NumberElement numberElement:
			// A null number is written as 0; a non-null double is appended with the invariant
			// culture, so the decimal separator is always a point.
			stringBuilder.Append("\t\"value\": ").Append(Convert.ToString((object)numberElement.Value ?? 0, CultureInfo.InvariantCulture));
			break;
		case BooleanElement booleanElement:
			// A null boolean is written as false; ToString yields "True" or "False", which ToLower
			// turns into the JSON literals true and false.
			stringBuilder.Append("\t\"value\": ").Append(((object)booleanElement.Value ?? ((object)false)).ToString().ToLower());
			break;
		case ListElement listElement:
		{
			stringBuilder.Append("\t\"columns\": [\r\n");
			int index = 0;
			foreach (ListElementColumn column in listElement.Columns)
			{
				// The comma test compares the index before its increment with Count - 1: with
				// three columns, indices 0 and 1 get a trailing comma and index 2 does not, which
				// keeps the array valid JSON.
				stringBuilder.Append("\t\t{ \"name\": \"").Append(column.Name).Append("\", \"type\": \"")
					.Append(column.DataType)
					.Append("\" }")
					.Append((index++ < listElement.Columns.Count - 1) ? ",\r\n" : "\r\n");
			}
			stringBuilder.Append("\t],\r\n");
			stringBuilder.Append("\t\"items\": [\r\n");
			index = 0;
			// Each ObjectElement row becomes an array of name/value objects in the row's own
			// property order; items that are not ObjectElement are skipped.
			foreach (ObjectElement row in listElement.Items.OfType<ObjectElement>())
			{
				stringBuilder.Append("\t\t[\r\n");
				int propertyIndex = 0;
				foreach (DataElement property in row.Properties)
				{
					stringBuilder.Append("\t\t\t{ \"name\": \"").Append(property.Name).Append("\", \"value\": ");
					if (property is StringElement)
					{
						stringBuilder.Append(JsonConvert.ToString(Convert.ToString((object)property.Value)));
					}
					else if (property is NumberElement)
					{
						stringBuilder.Append(Convert.ToString((object)property.Value ?? 0, CultureInfo.InvariantCulture));
					}
					else if (property is BooleanElement)
					{
						stringBuilder.Append(((object)property.Value ?? ((object)false)).ToString().ToLower());
					}
					// Properties use the same comma rule as the columns, so only the last object
					// in a row has no trailing comma.
					stringBuilder.Append((propertyIndex++ < row.Properties.Count - 1) ? " },\r\n" : " }\r\n");
				}
				stringBuilder.Append("\t\t]").Append((index++ < listElement.Items.Count - 1) ? ",\r\n" : "\r\n");
			}
			stringBuilder.Append("\t]\r\n");
			break;
		}
		default:
			throw new InvalidOperationException("Data cannot be read from elements of type '" + dataElement.GetType().Name);
		}
		stringBuilder.Append("}\r\n");
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Builds one JSON object with ScalarData and ListData arrays, keeping the order of
	/// dataSourceNames within each array. A missing or unreadable name throws before the result is
	/// returned, so callers never receive a partial object.
	/// </summary>
	public static JToken FormToJson(Data data, string[] dataSourceNames)
	{
		JArray listData = new JArray();
		JArray scalarData = new JArray();
		foreach (string name in dataSourceNames)
		{
			DataElement dataElement = data[name];
			if (dataElement == null)
			{
				throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
			}
			if (!dataElement.CanRead)
			{
				throw new InvalidOperationException("Reading data from the element with name '" + name + "' is not allowed. You may allow data pushing for the element using the designer application.");
			}
			// ObdenixListElement entries carry their columns and all of their rows; every other
			// element is written as a scalar with accessibility, type and constraint details.
			if (dataElement is ObdenixListElement obdenixListElement)
			{
				JObject list = new JObject
				{
					{ "Name", dataElement.Name },
					{ "CanWrite", dataElement.CanWrite }
				};
				JArray columns = new JArray();
				foreach (ListElementColumn column in obdenixListElement.Columns)
				{
					JObject item = new JObject
					{
						{ "Name", column.Name },
						{ "ElementName", column.ElementName },
						{
							"Type",
							column.DataType.ToString()
						}
					};
					columns.Add(item);
				}
				list.Add("Columns", columns);
				JArray items = new JArray();
				foreach (ObjectElement listRow in obdenixListElement.Items.OfType<ObjectElement>())
				{
					JArray cells = new JArray();
					foreach (DataElement itemProperty in listRow.Properties)
					{
						// Only properties whose name matches a list column, ignoring case in the
						// current culture, become cells; a property with no column is dropped.
						if (!obdenixListElement.Columns.Any((ListElementColumn c) => c.Name.Equals(itemProperty.Name, StringComparison.CurrentCultureIgnoreCase)))
						{
							continue;
						}
						JObject cell = new JObject
						{
							{ "Column", itemProperty.Name }
						};
						// A null value is replaced by "", 0 or false for its type; a property of
						// any other type yields a cell that holds only its Column name.
						switch (itemProperty)
						{
						case StringElement:
							cell.Add(new JProperty("Value", (object)itemProperty.Value ?? string.Empty));
							break;
						case NumberElement:
							cell.Add(new JProperty("Value", (object)itemProperty.Value ?? 0));
							break;
						case BooleanElement:
							cell.Add(new JProperty("Value", (object)itemProperty.Value ?? false));
							break;
						}
						cells.Add(cell);
					}
					items.Add(cells);
				}
				list.Add("Items", items);
				listData.Add(list);
			}
			else
			{
				JObject scalar = new JObject
				{
					{ "Name", dataElement.Name }
				};
				JObject content = new JObject
				{
					{ "CanRead", dataElement.CanRead },
					{ "CanWrite", dataElement.CanWrite }
				};
				scalar.Add(new JProperty("Accessibility", content));
				// True when the element implements IUploadDefinedVariable and its SetValueOnUpload
				// is anything other than false; elements without the interface get false.
				scalar.Add(new JProperty("SetValueOnUpload", dataElement is IUploadDefinedVariable { SetValueOnUpload: not false }));
				switch (dataElement)
				{
				case StringElement:
					scalar.Add(new JProperty("Value", (object)dataElement.Value ?? string.Empty));
					scalar.Add(new JProperty("Type", "String"));
					{
						// A string constraint is written either as a list of allowed values or as
						// a regex, and its constraint type is written as the enum's integer value.
						if (dataElement.Constraint?.Value is ElementConstraintCollection source)
						{
							JObject valuesConstraint = new JObject
							{
								{
									"Type",
									(int)dataElement.Constraint.Type
								},
								{
									"Values",
									new JArray(source.Select((StringConstraintValue x) => x.Value))
								}
							};
							scalar.Add(new JProperty("Constraint", valuesConstraint));
						}
						if (dataElement.Constraint?.Value is StringConstraintRegex stringConstraintRegex)
						{
							JObject regexConstraint = new JObject
							{
								{
									"Type",
									(int)dataElement.Constraint.Type
								},
								{ "Regex", stringConstraintRegex.Regex }
							};
							scalar.Add(new JProperty("Constraint", regexConstraint));
						}
						break;
					}
				case NumberElement:
				{
					scalar.Add(new JProperty("Value", (object)dataElement.Value ?? 0));
					scalar.Add(new JProperty("Type", "Number"));
					// The direct cast expects a number element's constraint value to be a
					// NumberConstraint or null; any other type throws InvalidCastException here.
					NumberConstraint numberConstraint = (NumberConstraint)dataElement.Constraint?.Value;
					if (numberConstraint == null)
					{
						// A number without a constraint gets no Constraint property at all.
						break;
					}
					JObject rangeConstraint = new JObject
					{
						{
							"Type",
							(int)dataElement.Constraint.Type
						},
						{ "Min", numberConstraint.Min },
						{ "Max", numberConstraint.Max },
						{ "TickSize", numberConstraint.TickSize }
					};
					scalar.Add(new JProperty("Constraint", rangeConstraint));
					break;
				}
				case BooleanElement:
					scalar.Add(new JProperty("Value", (object)dataElement.Value ?? false));
					scalar.Add(new JProperty("Type", "Boolean"));
					break;
				}
				scalarData.Add(scalar);
			}
		}
		return new JObject
		{
			{ "ScalarData", scalarData },
			{ "ListData", listData }
		};
	}

	/// <summary>
	/// Works like FormToJson, but each list contributes only the requested columns and the single
	/// row at lineNumber, and scalars are reduced to Name and Value.
	/// </summary>
	public static JToken RowToJson(Data data, string[] dataSourceNames, int lineNumber, string[] columnNames)
	{
		JArray listData = new JArray();
		JArray scalarData = new JArray();
		foreach (string name in dataSourceNames)
		{
			DataElement dataElement = data[name];
			if (dataElement == null)
			{
				throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
			}
			if (!dataElement.CanRead)
			{
				throw new InvalidOperationException("Reading data from the element with name '" + name + "' is not allowed. You may allow data pushing for the element using the designer application.");
			}
			if (dataElement is ObdenixListElement obdenixListElement)
			{
				JObject list = new JObject
				{
					{ "Name", dataElement.Name },
					{ "CanWrite", dataElement.CanWrite }
				};
				JArray columns = new JArray();
				foreach (ListElementColumn column in obdenixListElement.Columns)
				{
					// Array Contains matches column names exactly and with case, while the cell
					// filter further down ignores case.
					if (!columnNames.Contains(column.Name))
					{
						continue;
					}
					JObject item = new JObject
					{
						{ "Name", column.Name },
						{ "ElementName", column.ElementName },
						{
							"Type",
							column.DataType.ToString()
						}
					};
					columns.Add(item);
				}
				// The count check rejects unmatched names: with columnNames {"A","B"} and only
				// column A present, 1 differs from 2 and the call throws; a name repeated in
				// columnNames also makes the counts differ.
				if (columnNames.Length != columns.Count)
				{
					throw new InvalidOperationException("At least one column name is incorrect and doesn't exist");
				}
				list.Add("Columns", columns);
				JArray items = new JArray();
				IEnumerable<ObjectElement> rows = obdenixListElement.Items.OfType<ObjectElement>();
				// lineNumber is zero-based over ObjectElement rows only, so with three rows the
				// values 0 through 2 are accepted and -1 or 3 throws.
				if (lineNumber < 0 || lineNumber > rows.Count() - 1)
				{
					throw new InvalidOperationException($"Couldn't read line at number {lineNumber}");
				}
				int index = 0;
				ObjectElement selectedRow = null;
				// Walks the rows up to the requested index; the range check above guarantees that
				// selectedRow is set when the loop ends.
				foreach (ObjectElement candidate in rows)
				{
					if (index == lineNumber)
					{
						selectedRow = candidate;
						break;
					}
					index++;
				}
				JArray cells = new JArray();
				foreach (DataElement rowCol in selectedRow.Properties)
				{
					if (!columnNames.Any((string c) => c.Equals(rowCol.Name, StringComparison.CurrentCultureIgnoreCase)))
					{
						continue;
					}
					JObject cell = new JObject
					{
						{ "Column", rowCol.Name }
					};
					switch (rowCol)
					{
					case StringElement:
						cell.Add(new JProperty("Value", (object)rowCol.Value ?? string.Empty));
						break;
					case NumberElement:
						cell.Add(new JProperty("Value", (object)rowCol.Value ?? 0));
						break;
					case BooleanElement:
						cell.Add(new JProperty("Value", (object)rowCol.Value ?? false));
						break;
					}
					cells.Add(cell);
				}
				items.Add(cells);
				list.Add("Items", items);
				listData.Add(list);
			}
			else
			{
				// Scalars here carry only Name and Value, with no accessibility, type or
				// constraint details.
				JObject scalar = new JObject
				{
					{ "Name", dataElement.Name }
				};
				switch (dataElement)
				{
				case StringElement:
					scalar.Add(new JProperty("Value", (object)dataElement.Value ?? string.Empty));
					break;
				case NumberElement:
					scalar.Add(new JProperty("Value", (object)dataElement.Value ?? 0));
					break;
				case BooleanElement:
					scalar.Add(new JProperty("Value", (object)dataElement.Value ?? false));
					break;
				}
				scalarData.Add(scalar);
			}
		}
		return new JObject
		{
			{ "ScalarData", scalarData },
			{ "ListData", listData }
		};
	}

	/// <summary>
	/// Returns null for a null container; a null name is looked up as the empty string, and a
	/// missing or non-list element throws.
	/// </summary>
	public static ListElementColumnCollection GetColumnsForListElement(Data data, string name)
	{
		if (data == null)
		{
			return null;
		}
		name = name ?? string.Empty;
		DataElement dataElement = data[name];
		if (dataElement == null)
		{
			throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
		}
		return (dataElement as ListElement)?.Columns ?? throw new InvalidOperationException("Data element with name '" + name + "' is not of type list.");
	}

	/// <summary>
	/// Writes the stream's content into the named writable element, choosing how to parse it by the
	/// element's type. A null container returns without reading the stream.
	/// </summary>
	public static void Update(Data data, string name, Stream stream)
	{
		if (data == null)
		{
			return;
		}
		name = name ?? string.Empty;
		DataElement dataElement = data[name];
		if (dataElement == null)
		{
			throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
		}
		if (!dataElement.CanWrite)
		{
			throw new InvalidOperationException("Pushing data into the element with name '" + name + "' is not allowed. You may allow data pushing for the element using the designer application.");
		}
		// Scalars take the whole stream as one text value, while lists parse it as CSV.
		switch (dataElement)
		{
		case StringElement stringElement:
			UpdateValue(stringElement, ReadStringValueFromStream(stream));
			break;
		case NumberElement numberElement:
			UpdateValue(numberElement, ReadStringValueFromStream(stream));
			break;
		case BooleanElement booleanElement:
			UpdateValue(booleanElement, ReadStringValueFromStream(stream));
			break;
		case ListElement listElement:
			UpdateValue(listElement, stream);
			break;
		default:
			throw new InvalidOperationException("Data cannot be pushed to elements of type '" + dataElement.GetType().Name);
		}
		// The change notification is raised only after the value was assigned, because any parse
		// failure above throws before this line.
		dataElement.RaisePropertyChanged(dataElement.Name, true);
	}

	/// <summary>
	/// Validates every distinct scalar and list source named in the instruction set before starting
	/// any work, so an unknown or non-writable source throws while nothing has run yet.
	/// </summary>
	public static async Task ExecuteInstructionSetAsync(Data data, ObdenixDataInstructionSet instructionSet, CancellationToken cancellationToken)
	{
		IEnumerable<string> distinct = ((IEnumerable<ObdenixDataScalarInstruction>)instructionSet.ScalarInstructions).Select((ObdenixDataScalarInstruction instruction) => instruction.DataSourceName).Distinct();
		List<Func<Task>> tasks = new List<Func<Task>>();
		foreach (string scalarSourceName in distinct)
		{
			DataElement dataElement = data[scalarSourceName];
			// A scalar source must implement IObdenixApiWriteableScalarElement, or an exception
			// without a message is thrown.
			if (!(dataElement is IObdenixApiWriteableScalarElement scalarElement))
			{
				throw new InvalidOperationException();
			}
			DataElement writeTarget = data[scalarSourceName];
			if (!writeTarget.CanWrite)
			{
				throw new InvalidOperationException("Pushing data into the element with name '" + writeTarget.Name + "' is not allowed. You may allow data pushing for the element using the designer application.");
			}
			// Each distinct source gets one task, and each element receives the entire instruction
			// set rather than only the instructions that name it.
			tasks.Add(() => scalarElement.ExecuteInstructionSetAsync(instructionSet, cancellationToken));
		}
		distinct = ((IEnumerable<ObdenixDataListInstruction>)instructionSet.ListInstructions).Select((ObdenixDataListInstruction instruction) => instruction.DataSourceName).Distinct();
		foreach (string listSourceName in distinct)
		{
			DataElement listDataElement = data[listSourceName];
			if (!(listDataElement is ObdenixListElement obdenixListElement))
			{
				throw new InvalidOperationException();
			}
			DataElement listWriteTarget = data[listSourceName];
			if (!listWriteTarget.CanWrite)
			{
				throw new InvalidOperationException("Pushing data into the list with name '" + listWriteTarget.Name + "' is not allowed. You may allow data pushing for the list using the designer application.");
			}
			tasks.Add(() => obdenixListElement.ExecuteInstructionSetAsync(instructionSet, cancellationToken));
		}
		// The tasks are stored as delegates and started only here, each on the thread pool through
		// Task.Run, so the element handlers run concurrently and WhenAll completes after all of
		// them, surfacing any failures.
		await Task.WhenAll(tasks.Select((Func<Task> x) => Task.Run(x)));
	}

	/// <summary>
	/// A null stream yields an empty string, which a string element accepts but number and boolean
	/// parsing reject. Disposing the StreamReader also closes the stream that was passed in.
	/// </summary>
	private static string ReadStringValueFromStream(Stream stream)
	{
		string result = string.Empty;
		if (stream == null)
		{
			return result;
		}
		using StreamReader streamReader = new StreamReader(stream);
		return streamReader.ReadToEnd();
	}

	/// <summary>
	/// A null value is stored as an empty string.
	/// </summary>
	private static void UpdateValue(StringElement element, string value)
	{
		((DataElement)element).Value = value ?? string.Empty;
	}

	private static void UpdateValue(NumberElement element, string value)
	{
		// NumberStyles.Any with the invariant culture reads a comma as a group separator and a
		// point as the decimal separator, so "1,234.5" becomes 1234.5.
		if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
		{
			throw new InvalidOperationException("Data value pushed cannot be converted into a double value.");
		}
		((DataElement)element).Value = result;
	}

	private static void UpdateValue(BooleanElement element, string value)
	{
		// bool.TryParse accepts "true" or "false" in any letter case, with surrounding whitespace,
		// so "1" or "yes" throws.
		if (!bool.TryParse(value, out var result))
		{
			throw new InvalidOperationException("Data value pushed cannot be converted into a boolean value.");
		}
		((DataElement)element).Value = result;
	}

	/// <summary>
	/// Replaces a list's items from CSV text whose first row names the columns. Only columns that
	/// pass Validate can appear in the header, but every list column is filled in the new rows.
	/// </summary>
	private static void UpdateValue(ListElement element, Stream stream)
	{
		ListElementColumn[] validColumns = element.Columns?.Where((ListElementColumn c) => c.Validate()).ToArray();
		if (validColumns == null || validColumns.Length == 0)
		{
			throw new InvalidOperationException("No valid columns found in list element.");
		}
		try
		{
			using CsvReader csvReader = new CsvReader(stream, ',', EmptyLineBehavior.NoColumns);
			List<string> fields = new List<string>();
			List<string> headerRow = new List<string>();
			// An empty stream has no header row and fails here.
			if (!csvReader.ReadRow(headerRow))
			{
				throw new Exception("No rows to read.");
			}
			// The header is checked before any table is built, so an unknown column fails before
			// any data row is read.
			ValidateHeaderRow(headerRow, validColumns);
			using DataTable dataTable = new DataTable();
			foreach (string columnName in headerRow)
			{
				if (columnName == "_diff_row_" && dataTable.Columns.Count == 0)
				{
					dataTable.Columns.Add(new DataColumn("_diff_row_", typeof(uint)));
				}
				// The lookup ignores case, and the validated header guarantees a match.
				ListElementColumn listElementColumn = validColumns.First((ListElementColumn c) => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
				if (listElementColumn == null)
				{
					throw new Exception();
				}
				Type type;
				// The list column's data type picks the DataTable column type, so "3.5" in a
				// Number column becomes the double 3.5 when the rows are converted.
				switch (listElementColumn.DataType)
				{
				case ListElementColumnDataType.String:
					type = typeof(string);
					break;
				case ListElementColumnDataType.Number:
					type = typeof(double);
					break;
				case ListElementColumnDataType.Boolean:
					type = typeof(bool);
					break;
				default:
					throw new ArgumentOutOfRangeException("Invalid data type.");
				}
				Type dataType = type;
				dataTable.Columns.Add(new DataColumn(columnName, dataType));
			}
			while (csvReader.ReadRow(fields))
			{
				// Each data row must have exactly as many fields as the table has columns.
				if (fields.Count != dataTable.Columns.Count)
				{
					throw new Exception();
				}
				DataRow dataRow = dataTable.NewRow();
				foreach (string item in headerRow)
				{
					Type columnType = dataTable.Columns[headerRow.IndexOf(item)].DataType;
					// Convert.ChangeType with the invariant culture parses each field into its
					// column type; an empty field in a Number or Boolean column throws
					// FormatException.
					dataRow[item] = Convert.ChangeType(fields[headerRow.IndexOf(item)], columnType, CultureInfo.InvariantCulture);
				}
				dataTable.Rows.Add(dataRow);
				// The field list is cleared after each row, so the next ReadRow starts from an
				// empty list.
				fields.Clear();
			}
			// A header with no data rows throws, so a list is never replaced with zero items.
			if (dataTable.Rows.Count <= 0)
			{
				throw new Exception();
			}
			// The rows replace the list's items; a list column that the header leaves out gets its
			// default value.
			ObjectElementCollection items = new ObjectElementCollection();
			foreach (DataRow row in dataTable.Rows)
			{
				ObjectElement item = new ObjectElement();
				foreach (ListElementColumn column in element.Columns)
				{
					item.Add(dataTable.Columns.Contains(column.Name) ? column.CreateProperty(row[column.Name]) : column.CreateProperty());
				}
				items.Add(item);
			}
			// Items and Value both receive the same new collection.
			element.Items = items;
			element.Value = items;
		}
		catch (Exception ex)
		{
			// The exception is written to the console and rethrown with its stack trace kept. The
			// list keeps its old items because the assignment to Items comes last.
			Console.WriteLine(ex);
			throw;
		}
	}

	/// <summary>
	/// The header must not be empty, and each name in it must match a valid column, ignoring case.
	/// Valid columns that the header leaves out are allowed.
	/// </summary>
	private static void ValidateHeaderRow(IReadOnlyCollection<string> headerRow, ListElementColumn[] validColumns)
	{
		if (headerRow.Count == 0)
		{
			throw new ArgumentException("List of column names must not be empty.");
		}
		foreach (string colName in headerRow)
		{
			if (!validColumns.Any((ListElementColumn c) => c.Name.Equals(colName, StringComparison.OrdinalIgnoreCase)))
			{
				throw new Exception("Column not found; Invalid request.");
			}
		}
	}
}
