using System;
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

namespace Obdenix.Runtime
{
	/// <summary>
	/// Provides convenience methods for reading from and pushing data to the runtime API.
	/// </summary>
	internal static class DataUpdateHelper
	{
		/// <summary>
		/// Returns a dictionary that maps all data element names to their data type.
		/// </summary>
		/// <param name="data">The scalar value or list to browse.</param>
		public static Dictionary<string, string> Browse(Data data)
		{
			var result = new Dictionary<string, string>();

			if (data != null)
			{
				foreach (var element in data.Elements.Where(e => e.CanRead))
				{
					// The type name is given without the "Element" suffix, so a NumberElement is
					// reported as "Number". Dictionary.Add throws if two readable elements share a
					// name.
					result.Add(element.Name, element.GetType().Name.Replace("Element", string.Empty));
				}
			}

			return result;
		}

		/// <summary>
		/// Returns a dictionary that maps all data element names to their data type with a constraint.
		/// </summary>
		/// <param name="data">The scalar value or list to browse.</param>
		public static Dictionary<string, Tuple<string, ElementConstraint>> BrowseVariablesWithConstraints(Data data)
		{
			var result = new Dictionary<string, Tuple<string, ElementConstraint>>();

			if (data != null)
			{
				foreach (var element in data.Elements.Where(e => e.CanRead))
				{
					// Uses the same type-name rule as Browse; the constraint may be null.
					result.Add(element.Name, new Tuple<string, ElementConstraint>(element.GetType().Name.Replace("Element", string.Empty), element.Constraint));
				}
			}

			return result;
		}

		/// <summary>
		/// Returns a dictionary that maps all data element names to their data type with value.
		/// </summary>
		/// <param name="data"> The scalar value or list to browse.</param>
		/// <param name="ignoreLists"> If true ignore all list objects </param>
		public static Dictionary<string, Tuple<string, DataElement>> BrowseVariablesWithValues(Data data, bool ignoreLists)
		{
			var result = new Dictionary<string, Tuple<string, DataElement>>();

			if (data != null)
			{
				foreach (var element in data.Elements.Where(e => e.CanRead))
				{
					// When ignoreLists is true, list elements are left out but every other
					// readable element is kept.
					if (ignoreLists && element is ListElement) continue;
					result.Add(element.Name, new Tuple<string, DataElement>(element.GetType().Name.Replace("Element", string.Empty), element));
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the element with the specified name from the specified data object and returns the value as a string formatted as JSON.
		/// </summary>
		/// <param name="data">The scalar value or list to read from.</param>
		/// <param name="name">The name of the data element to read; null or an empty string for the single value scalar element.</param>
		/// <returns>The value read from the data element object formatted as JSON.</returns>
		/// <exception cref="System.ArgumentException">Thrown when either <paramref name="data"/> or <paramref name="name"/> is null or an empty string.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown when a data element with the name <paramref name="name"/> does not exist in the specified <paramref name="data"/>.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown when reading from the data element with the name <paramref name="name"/> is not allowed.</exception>
		public static string ReadAsJson(Data data, string name)
		{
			// A null data object and one with no elements are both rejected, so the lookup below
			// always has something to search.
			if (data == null || data.Elements.Count == 0)
			{
				throw new ArgumentException("There are no data sources available.", nameof(data));
			}

			// Whitespace-only names are rejected along with null and empty ones.
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("The name of the data source to read must not be empty.", nameof(name));
			}

			var element = data[name];

			if (element == null)
			{
				throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
			}

			if (!element.CanRead)
			{
				throw new InvalidOperationException("Reading data from the element with name '" + name + "' is not allowed. You may allow data pushing for the element using the designer application.");
			}

			var sb = new StringBuilder();

			sb.Append("{\r\n");

			switch (element)
			{
				case StringElement:
					sb.Append("\t\"value\": ").Append(JsonConvert.ToString(Convert.ToString(element.Value)));
					break;

				case NumberElement:
					sb.Append("\t\"value\": ").Append(Convert.ToString(element.Value ?? 0, CultureInfo.InvariantCulture));
					break;

				case BooleanElement:
					// bool.ToString gives "True" or "False", and lowering it gives the JSON
					// literals true and false.
					sb.Append("\t\"value\": ").Append((element.Value ?? false).ToString().ToLower());
					break;

				case ListElement listElement:
					sb.Append("\t\"columns\": [\r\n");
					int n = 0;

					foreach (var column in listElement.Columns)
					{
						// A comma follows every column except the last, for example three columns
						// give ",", ",", and then a bare line break.
						sb.Append("\t\t{ \"name\": \"").Append(column.Name).Append("\", \"type\": \"").Append(column.DataType).Append("\" }").Append(n++ < listElement.Columns.Count - 1 ? ",\r\n" : "\r\n");
					}

					sb.Append("\t],\r\n");

					sb.Append("\t\"items\": [\r\n");
					n = 0;

					// Only ObjectElement items are written as rows, and each row is an array of
					// name and value pairs.
					foreach (var objectElement in listElement.Items.OfType<ObjectElement>())
					{
						sb.Append("\t\t[\r\n");
						int c = 0;

						foreach (var item in objectElement.Properties)
						{
							sb.Append("\t\t\t{ \"name\": \"").Append(item.Name).Append("\", \"value\": ");

							if (item is StringElement)
							{
								sb.Append(JsonConvert.ToString(Convert.ToString(item.Value)));
							}
							else if (item is NumberElement)
							{
								sb.Append(Convert.ToString(item.Value ?? 0, CultureInfo.InvariantCulture));
							}
							else if (item is BooleanElement)
							{
								sb.Append((item.Value ?? false).ToString().ToLower());
							}

							// A comma follows every property except the last one in the row.
							sb.Append(c++ < objectElement.Properties.Count - 1 ? " },\r\n" : " }\r\n");
						}

						sb.Append("\t\t]").Append(n++ < listElement.Items.Count - 1 ? ",\r\n" : "\r\n");
					}

					sb.Append("\t]\r\n");

					break;

				default:
					throw new InvalidOperationException("Data cannot be read from elements of type '" + element.GetType().Name);
			}

			sb.Append("}\r\n");

			return sb.ToString();
		}

		/// <summary>
		/// Reads the element with the specified name from the specified data object and returns the value as a string formatted as JSON.
		/// </summary>
		/// <param name="data">The scalar value or list to read from.</param>
		/// <param name="dataSourceNames">Names of the data sources to embed into the form.</param>
		/// <returns>The values read from the data element objects as JSON token.</returns>
		public static JToken FormToJson(Data data, string[] dataSourceNames)
		{
			// Lists and scalars are collected separately and returned under "ListData" and
			// "ScalarData".
			var listJson = new JArray();
			var scalarJson = new JArray();

			// The first missing or unreadable name throws, so either all requested sources are
			// returned or none are.
			foreach (var name in dataSourceNames)
			{
				var element = data[name];

				if (element == null)
				{
					throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
				}

				if (!element.CanRead)
				{
					throw new InvalidOperationException("Reading data" +
						" from the element with name '" + name +
						"' is not allowed. You may allow data pushing" +
						" for the element using the designer application.");
				}

				if (element is ObdenixListElement obdenixListElement)
				{
					var el = new JObject();
					el.Add("Name", element.Name);
					el.Add("CanWrite", element.CanWrite);

					var columns = new JArray();
					foreach (var column in obdenixListElement.Columns)
					{
						var columnData = new JObject();
						columnData.Add("Name", column.Name);
						columnData.Add("ElementName", column.ElementName);
						columnData.Add("Type", column.DataType.ToString());

						columns.Add(columnData);
					}
					el.Add("Columns", columns);

					var items = new JArray();
					foreach (var obdenixListElementItem in obdenixListElement.Items.OfType<ObjectElement>())
					{
						var rowCols = new JArray();
						foreach (var itemProperty in obdenixListElementItem.Properties)
						{
							// Filter the columns that should not be in the JSON
							if (!obdenixListElement.Columns.Any(c => c.Name
								.Equals(itemProperty.Name, StringComparison.InvariantCultureIgnoreCase)))
							{
								continue;
							}

							var rowCol = new JObject();
							rowCol.Add("Column", itemProperty.Name);

							if (itemProperty is StringElement)
							{
								rowCol.Add(new JProperty("Value", itemProperty.Value ?? string.Empty));
							}
							else if (itemProperty is NumberElement)
							{
								rowCol.Add(new JProperty("Value", itemProperty.Value ?? 0));
							}
							else if (itemProperty is BooleanElement)
							{
								rowCol.Add(new JProperty("Value", itemProperty.Value ?? false));
							}

							rowCols.Add(rowCol);
						}

						items.Add(rowCols);
					}
					el.Add("Items", items);

					listJson.Add(el);
				}
				else
				{
					var el = new JObject();
					el.Add("Name", element.Name);

					el.Add(new JProperty("Accessibility", new JObject
					{
						{"CanRead", element.CanRead },
						{"CanWrite", element.CanWrite },
					}));

					// This is false unless the element implements IUploadDefinedVariable and has
					// the flag set.
					el.Add("SetValueOnUpload", element is IUploadDefinedVariable uploadDefinedVariable &&
					                           uploadDefinedVariable.SetValueOnUpload);

					// Specific data types
					if (element is StringElement)
					{
						el.Add(new JProperty("Value", element.Value ?? string.Empty));
						el.Add(new JProperty("Type", "String"));

						// The constraint value is either a collection or a regex, so at most one
						// "Constraint" property is added for a string.
						if(element.Constraint?.Value is ElementConstraintCollection strConstraint)
						{
							el.Add(new JProperty("Constraint",
								new JObject
								{
									{ "Type", (int)element.Constraint.Type },
									{ "Values", new JArray(strConstraint.Select(x=> x.Value))}
								}
							));
						}

						if (element.Constraint?.Value is StringConstraintRegex regex)
						{
							el.Add(new JProperty("Constraint",
								new JObject
								{
									{"Type", (int) element.Constraint.Type},
									{"Regex", regex.Regex},
								}
							));
						}
					}
					else if (element is NumberElement)
					{
						el.Add(new JProperty("Value", element.Value ?? 0));
						el.Add(new JProperty("Type", "Number"));

						if (element.Constraint?.Value is NumberConstraint numberConstraint)
						{
							el.Add(new JProperty("Constraint",
								new JObject
								{
									{"Type", (int) element.Constraint.Type},
									{"Min", numberConstraint.Min},
									{"Max", numberConstraint.Max},
									{"TickSize", numberConstraint.TickSize},
								}
							));
						}
					}
					else if (element is BooleanElement)
					{
						el.Add(new JProperty("Value", element.Value ?? false));
						el.Add(new JProperty("Type", "Boolean"));
					}

					scalarJson.Add(el);
				}
			}

			return new JObject
			{
				{"ScalarData", scalarJson },
				{"ListData", listJson }
			};
		}

		/// <summary>
		/// Reads the element with the specified name from the specified data object and returns the value
		/// as a string formatted as JSON for 1 spezific list data row.
		/// </summary>
		/// <param name="data">The scalar value or list to read from.</param>
		/// <param name="dataSourceNames">Names of the data sources to embed into the form.</param>
		/// <param name="lineNumber">Name of the list line to return.</param>
		/// <param name="columnNames">Names of the list columns to return.</param>
		/// <returns>The values read from the data element objects as JSON token.</returns>
		public static JToken RowToJson(Data data, string[] dataSourceNames, int lineNumber, string[] columnNames)
		{
			var listJson = new JArray();
			var scalarJson = new JArray();

			foreach (var name in dataSourceNames)
			{
				var element = data[name];

				if (element == null)
				{
					throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
				}

				if (!element.CanRead)
				{
					throw new InvalidOperationException("Reading data" +
						" from the element with name '" + name +
						"' is not allowed. You may allow data pushing" +
						" for the element using the designer application.");
				}

				if (element is ObdenixListElement obdenixListElement)
				{
					var el = new JObject();
					el.Add("Name", element.Name);
					el.Add("CanWrite", element.CanWrite);

					var columns = new JArray();
					foreach (var column in obdenixListElement.Columns)
					{
						// Requested column names are matched by exact, case-sensitive comparison
						// here.
						if (!columnNames.Contains(column.Name))
						{
							continue;
						}

						var columnData = new JObject();
						columnData.Add("Name", column.Name);
						columnData.Add("ElementName", column.ElementName);
						columnData.Add("Type", column.DataType.ToString());

						columns.Add(columnData);
					}

					// Each requested name has to match a column, so a misspelled, differently
					// cased or duplicated name makes the counts differ and throws.
					if (columnNames.Length != columns.Count)
					{
						throw new InvalidOperationException("At least one column name is incorrect and doesn't exist");
					}

					el.Add("Columns", columns);

					var items = new JArray();
					var itemElements = obdenixListElement.Items.OfType<ObjectElement>();

					// lineNumber is a zero-based index into the ObjectElement items only. For
					// example, with 5 rows the valid values are 0 to 4.
					if (lineNumber < 0 || lineNumber > itemElements.Count() - 1)
					{
						throw new InvalidOperationException($"Couldn't read line at number {lineNumber}");
					}

					var index = 0;
					ObjectElement lineOfData = null;
					// The range check above guarantees that this loop finds the row, so lineOfData
					// is set before it is used.
					foreach (var item in itemElements)
					{
						if (index == lineNumber)
						{
							lineOfData = item;
							break;
						}

						index++;
					}

					var rowCols = new JArray();
					foreach (var rowCol in lineOfData.Properties)
					{
						// Filter the columns that should not be in the JSON
						if (!columnNames.Any(c => c.Equals(rowCol.Name, StringComparison.InvariantCultureIgnoreCase)))
						{
							continue;
						}

						var rowColJson = new JObject();
						rowColJson.Add("Column", rowCol.Name);

						if (rowCol is StringElement)
						{
							rowColJson.Add(new JProperty("Value", rowCol.Value ?? string.Empty));
						}
						else if (rowCol is NumberElement)
						{
							rowColJson.Add(new JProperty("Value", rowCol.Value ?? 0));
						}
						else if (rowCol is BooleanElement)
						{
							rowColJson.Add(new JProperty("Value", rowCol.Value ?? false));
						}

						rowCols.Add(rowColJson);
					}

					items.Add(rowCols);

					el.Add("Items", items);

					listJson.Add(el);
				}
				else
				{
					// Scalars in a row result carry only the name and value, without the access
					// flags and constraints that FormToJson includes.
					var el = new JObject();
					el.Add("Name", element.Name);

					if (element is StringElement)
					{
						el.Add(new JProperty("Value", element.Value ?? string.Empty));
					}
					else if (element is NumberElement)
					{
						el.Add(new JProperty("Value", element.Value ?? 0));
					}
					else if (element is BooleanElement)
					{
						el.Add(new JProperty("Value", element.Value ?? false));
					}

					scalarJson.Add(el);
				}
			}

			return new JObject
			{
				{"ScalarData", scalarJson },
				{"ListData", listJson }
			};
		}

		/// <summary>Returns the list element columns.</summary>
		/// <param name="data">The scalar value or list to read from.</param>
		/// <param name="name">The name of the data element to read; null or an empty string for the single value scalar element.</param>
		/// <returns></returns>
		public static ListElementColumnCollection GetColumnsForListElement(Data data, string name)
		{
			if (data == null)
			{
				return null;
			}

			// A null name is treated as an empty string, which the documentation describes as the
			// single-value scalar element.
			name = name ?? string.Empty;
			var element = data[name];

			if (element == null)
			{
				throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
			}

			if (element is not ListElement listElement)
			{
				throw new InvalidOperationException("Data element with name '" + name + "' is not of type list.");
			}

			return listElement.Columns;
		}

		/// <summary>
		/// Writes the data from the specified stream into the data element with the specified name.
		/// </summary>
		/// <param name="data">The scalar value or list to modify.</param>
		/// <param name="name">The name of the data element to modify; null or an empty string for the single value scalar element.</param>
		/// <param name="stream">A stream providing the data to push into the data element; the content of the stream depends on the data type of the element:
		/// for scalar values (all except list elements), the stream must provide the raw value that will be parsed using the invariant culture format provider;
		/// for list values, the stream must provide a csv file encoded as utf-8 where the first row contains the column names.</param>
		/// <exception cref="System.InvalidOperationException">Thrown when a data element with the name <paramref name="name"/> does not exist in the specified <paramref name="data"/>.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown when writing into the data element with the name <paramref name="name"/> is not allowed.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown when the type of the value currently available in the data element with the name <paramref name="name"/> does not allow modification using raw data.</exception>
		public static void Update(Data data, string name, Stream stream)
		{
			if (data == null)
			{
				return;
			}

			// A null name becomes the empty string, as in GetColumnsForListElement.
			name = name ?? string.Empty;
			var element = data[name];

			if (element == null)
			{
				throw new InvalidOperationException("Data element with name '" + name + "' is not available.");
			}

			// Write permission is checked before the stream is read, so a rejected push never
			// consumes the stream.
			if (!element.CanWrite)
			{
				throw new InvalidOperationException("Pushing data into the element with name '" + name + "' is not allowed. You may allow data pushing for the element using the designer application.");
			}

			switch (element)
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
					throw new InvalidOperationException("Data cannot be pushed to elements of type '" + element.GetType().Name);
			}

			// Force the UI to update, because the object model internally doesn't detect list changes.
			element.RaisePropertyChanged(element.Name, true);
		}

		/// <summary>
		/// Executes the specified instruction set on the specified data source.
		/// </summary>
		/// <param name="data">The scalar value or list to modify.</param>
		/// <param name="instructionSet">The instruction set that defines modifications to the data source.</param>
		/// <returns>An async task handle that can be used to wait for the processing to finish.</returns>
		public static async Task ExecuteInstructionSetAsync(Data data, ObdenixDataInstructionSet instructionSet, CancellationToken cancellationToken)
		{
			// Each data source name is taken once, so an element named by several instructions
			// gets one queued operation, and that operation receives the whole instruction set.
			var scalarDataSources = instructionSet.ScalarInstructions.Select(instruction => instruction.DataSourceName).Distinct();
			var operationQueue = new List<Func<Task>>();

			foreach (var dataSourceName in scalarDataSources)
			{
				var element = data[dataSourceName];

				if (element is IObdenixApiWriteableScalarElement writeableElement)
				{
					var dataElement = data[dataSourceName];

					if (dataElement.CanWrite)
					{
						// The operations are only queued here. Every source is checked for
						// existence and write permission before any of them is changed, so a
						// rejected source stops the whole batch before anything is written.
						operationQueue.Add(async () =>
						{
							await writeableElement.ExecuteInstructionSetAsync(instructionSet, cancellationToken).ConfigureAwait(false);
							return;
						});
					}
					else
					{
						throw new InvalidOperationException("Pushing data into the element with name '" + dataElement.Name +
															"' is not allowed. You may allow data pushing for the element using the designer application.");
					}
				}
				else
				{
					// Any scalar source that does not implement the writeable scalar interface
					// ends the batch here, including a name that does not resolve to an element.
					throw new InvalidOperationException();
				}
			}

			var listDataSources = instructionSet.ListInstructions.Select(instruction => instruction.DataSourceName).Distinct();

			foreach (var dataSourceName in listDataSources)
			{
				var element = data[dataSourceName];

				if (element is ObdenixListElement obdenixListElement)
				{
					var dataElement = data[dataSourceName];

					if (dataElement.CanWrite)
					{
						operationQueue.Add(async () =>
						{
							await obdenixListElement.ExecuteInstructionSetAsync(instructionSet, cancellationToken).ConfigureAwait(false);
							return;
						});
					}
					else
					{
						throw new InvalidOperationException("Pushing data into the list with name '" + dataElement.Name +
															"' is not allowed. You may allow data pushing for the list using the designer application.");
					}
				}
				else
				{
					// Any list source that is not a Obdenix list ends the batch here, including a
					// name that does not resolve to an element.
					throw new InvalidOperationException();
				}
			}
			// The queued operations start together on the thread pool, so different sources may be
			// processed concurrently and in no fixed order.
			await Task.WhenAll(operationQueue.Select(x => Task.Run(x)));
		}

		private static string ReadStringValueFromStream(Stream stream)
		{
			var value = string.Empty;

			// A null stream gives an empty string. That is stored as-is for strings, and fails to
			// parse for numbers and booleans.
			if (stream == null)
			{
				// nothing to do
				return value;
			}

			// Disposing the reader also closes the stream passed in by the caller.
			using (var sr = new StreamReader(stream))
			{
				return sr.ReadToEnd();
			}
		}

		private static void UpdateValue(StringElement element, string value)
		{
			element.Value = value ?? string.Empty;
		}

		private static void UpdateValue(NumberElement element, string value)
		{
			// NumberStyles.Any with the invariant culture accepts signs, exponents, thousands
			// separators and currency symbols. For example, "1,234.5" becomes 1234.5.
			if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double convertedValue))
			{
				throw new InvalidOperationException("Data value pushed cannot be converted into a double value.");
			}

			element.Value = convertedValue;
		}

		private static void UpdateValue(BooleanElement element, string value)
		{
			// bool.TryParse accepts only "true" or "false" in any case, with surrounding
			// whitespace. Values such as "1" or "yes" throw.
			if (!(bool.TryParse(value, out bool convertedValue)))
			{
				throw new InvalidOperationException("Data value pushed cannot be converted into a boolean value.");
			}

			element.Value = convertedValue;
		}

		private static void UpdateValue(ListElement element, Stream stream)
		{
			// Only columns that pass Validate can be named in the CSV header.
			var columns = element.Columns?.Where(c => c.Validate()).ToArray();

			if (columns == null || columns.Length == 0)
			{
				throw new InvalidOperationException("No valid columns found in list element.");
			}

			try
			{
				using (var csv = new CsvReader(stream, ',', EmptyLineBehavior.Ignore))
				{
					var row = new List<string>();
					var validColumnsFromCsv = new List<string>();

					// The first CSV row is the header, and it must exist and name only known
					// columns before any data row is read.
					if (!csv.ReadRow(validColumnsFromCsv))
					{
						throw new Exception("No rows to read.");
					}

					ValidateHeaderRow(validColumnsFromCsv, columns);

					using (var dt = new DataTable())
					{
						// Create columns
						foreach (var columnName in validColumnsFromCsv)
						{
							// Add "_diff_row_" column to allow diff uploading
							if (columnName == "_diff_row_" && dt.Columns.Count == 0)
							{
								dt.Columns.Add(new DataColumn("_diff_row_", typeof(uint)));
							}

							var column = columns.First(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
							if (column is null)
							{
								throw new Exception();
							}

							// Convert to .net data type
							Type dataSourceElementType = column.DataType switch
							{
								ListElementColumnDataType.String  => typeof(string),
								ListElementColumnDataType.Number  => typeof(double),
								ListElementColumnDataType.Boolean => typeof(bool),
								_                                 => throw new ArgumentOutOfRangeException("Invalid data type."),
							};

							// Add column
							dt.Columns.Add(new DataColumn(columnName, dataSourceElementType));
						}

						while (csv.ReadRow(row))
						{
							// Every data row must have exactly as many fields as the table has
							// columns.
							if (row.Count != dt.Columns.Count)
							{
								throw new Exception();
							}

							var dataRow = dt.NewRow();
							foreach (var columnName in validColumnsFromCsv)
							{
								// Get type
								var columnDataType = dt.Columns[validColumnsFromCsv.IndexOf(columnName)].DataType;
								// Set the proper type for this column in this loop
								// because it could be that some values are containing different string values
								// and not empty strings and if we're using strings where we should have a boolean
								// Convert.ChangeType will throw an Exception
								dataRow[columnName] = Convert.ChangeType(row[validColumnsFromCsv.IndexOf(columnName)], columnDataType, CultureInfo.InvariantCulture);
							}
							dt.Rows.Add(dataRow);

							// The same list is reused for every row, so it is cleared after each
							// one.
							row.Clear();
						}

						// A CSV that contains only a header row is rejected.
						if (dt.Rows.Count <= 0)
						{
							throw new Exception();
						}

						// The rows replace the list's items; a list column that the header leaves
						// out gets its default value.
						var items = new ObjectElementCollection();
						foreach (DataRow dataRow in dt.Rows)
						{
							var item = new ObjectElement();
							foreach (var column in element.Columns)
							{
								item.Add(dt.Columns.Contains(column.Name) ? column.CreateProperty(dataRow[column.Name]) : column.CreateProperty());
							}

							items.Add(item);
						}

						element.Items = items;
						element.Value = items;
					}
				}
			}
			catch (Exception e)
			{
				// The exception is written to the console and then rethrown with its original
				// stack trace.
				Console.WriteLine(e);
				throw;
			}
		}

		private static void ValidateHeaderRow(IReadOnlyCollection<string> headerRow, ListElementColumn[] validColumns)
		{
			// An empty header row is rejected before any column is matched.
			if (headerRow.Count == 0)
			{
				throw new ArgumentException("List of column names must not be empty.");
			}

			foreach (var colName in headerRow)
			{
				// Header names are matched case-insensitively against the valid columns, and the
				// first unknown name throws.
				if (!validColumns.Any(c => c.Name.Equals(colName, StringComparison.OrdinalIgnoreCase)))
				{
					throw new Exception("Column not found; Invalid request.");
				}
			}
		}
	}
}
