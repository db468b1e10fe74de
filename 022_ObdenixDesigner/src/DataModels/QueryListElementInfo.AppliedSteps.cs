/*
 * Holds a dataflow definition and the operations that run its steps. The definition is a list of
 * applied steps, parameters and extra sources, and it is written to XML as a generated script plus
 * its variables and parameters. Each step operation takes a QueryListElementExecutionContext and
 * first calls CheckEditMode, so BeginEdit must be called first. The operations then reshape the
 * context's Columns and Items, and EndEdit copies the final rows back onto the element.
 * CreateScriptsUntilAppliedStep fills _jsonVariables, which the JSON and XML table parsers read
 * later. AddParameters fills _parametersList, which the time-based aggregate reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core;
using Obdenix.Common.DataReload;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.Designer.DataModels
{
	/// <summary>
	/// A reloadable list element whose columns and rows come from running its applied steps over
	/// other data elements. It also keeps the step definitions, serializes them, and tracks which
	/// sources they reference.
	/// </summary>
	[DisplayIcon("pb_icon_dataflow")]
	internal class QueryListElementInfo : ReloadableListElementInfo
	{
		#region Constants

		public const string BaseName = "Dataflow1";

		/// <summary>
		/// Refilled by AddParameters from the applied steps. AggregateTimeBased searches it for the
		/// time-aggregation definition, so AddParameters has to run before a time-based Aggregate
		/// step executes.
		/// </summary>
		private QueryListElementVariableInfoCollection _parametersList = new();

		#endregion

		#region Fields

		private QueryListElementParameterInfoCollection _parameters;
		private QueryListElementAppliedStepInfoCollection _appliedSteps;
		private QueryListElementExtraSourceInfoCollection _extraSources;

		/// <summary>
		/// When true, WriteXmlElements writes a fixed ReloadInterval value in place of the
		/// configured interval.
		/// </summary>
		private bool _reloadWhenSourceRefreshed;

		// This dictionary will hold JSON variables to be used in json parse script.
		private Dictionary<string, string> _jsonVariables;

		#endregion

		#region Properties

		public QueryListElementParameterInfoCollection Parameters
		{
			get => _parameters;

			set => SetProperty(value, ref _parameters, nameof(Parameters), true);
		}

		public QueryListElementAppliedStepInfoCollection AppliedSteps
		{
			get => _appliedSteps;

			set => SetProperty(value, ref _appliedSteps, nameof(AppliedSteps), true);
		}

		public QueryListElementExtraSourceInfoCollection ExtraSources
		{
			get => _extraSources;

			set => SetProperty(value, ref _extraSources, nameof(ExtraSources), true);
		}

		public bool ReloadWhenSourceRefreshed
		{
			get => _reloadWhenSourceRefreshed;
			set => SetProperty(value, ref _reloadWhenSourceRefreshed, nameof(ReloadWhenSourceRefreshed));
		}

		#endregion

		#region Constructors

		public QueryListElementInfo()
			: this(null)
		{
		}

		/// <summary>
		/// Sets the defaults for a new dataflow: empty collections, an interval of one minute
		/// thirty seconds in hh:mm:ss form, reload on source refresh, and waiting for the first
		/// trigger. SetUnchanged is called only after all of these assignments, so the state it
		/// resets covers them.
		/// </summary>
		public QueryListElementInfo(string name)
			: base(name)
		{
			Parameters = new QueryListElementParameterInfoCollection();
			AppliedSteps = new QueryListElementAppliedStepInfoCollection();
			ExtraSources = new QueryListElementExtraSourceInfoCollection();
			ReloadInterval = "00:01:30";
			ReloadWhenSourceRefreshed = true;
			ReloadState = ReloadState.AwaitFirstTrigger;
			// Starts empty. CreateScriptsUntilAppliedStep fills it, and ParseTableFromJson and
			// ParseTableFromXml look up entries in it by variable name.
			_jsonVariables = new Dictionary<string, string>();

			SetUnchanged();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the query's current rows as a table (the editor's preview), every column as text.
		/// </summary>
		public System.Data.DataTable ToDataTable()
		{
			return QueryHelper.ToDataTable(Columns, Items);
		}

		/// <summary>
		/// Returns a bare instance. CloneProperties then fills in the dataflow-specific members and
		/// hands the clone on to the base class.
		/// </summary>
		protected override object CloneOverride()
		{
			return new QueryListElementInfo();
		}

		/// <summary>
		/// The clone gets the results of each collection's Clone call plus the reload flag. The
		/// configured object is then passed to base.CloneProperties for the inherited members.
		/// </summary>
		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<QueryListElementInfo>(c =>
			{
				c.Parameters = Parameters.Clone() as QueryListElementParameterInfoCollection;
				c.AppliedSteps = AppliedSteps.Clone() as QueryListElementAppliedStepInfoCollection;
				c.ExtraSources = ExtraSources.Clone() as QueryListElementExtraSourceInfoCollection;
				c.ReloadWhenSourceRefreshed = ReloadWhenSourceRefreshed;
			}));
		}

		/// <summary>
		/// Runs the base validation first. For enabled dataflows in a Data package, it adds a
		/// warning when the first AddSource step points at a reloadable list that no enabled flow
		/// loads. It then sets this element as ObjectContext before the parameter, step and
		/// extra-source collections validate themselves.
		/// </summary>
		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);

			if (IsEnabled)
			{
				if (ObdenixProject.Package?.Type == PackageInfoTypes.Data)
				{
					string baseName = GetBaseSourceName();

					DataElementInfo baseElement = ObdenixProject.Package?.Data?.Elements.FirstOrDefault(x => x.Name == baseName);
					// The warning is raised whenever the Any result is not true. That includes a
					// package with no Flows, where the null-conditional chain yields null.
					if (baseElement is ReloadableListElementInfo && ObdenixProject.Package?.Flows?.Any(f => f.IsEnabled && f.Steps.OfType<LoadListFlowStepInfo>().Any(s => s.Name == baseName)) != true)
					{
						messages.AddWarning(ResourcesHelper.GetValue("_General_TheDataflow_0_IsBasedOnAnUnloadedDatasource_1_", Name, baseElement.Name));
					}
				}
			}

			ObjectContext.Set(this);

			Parameters.Validate(messages);
			AppliedSteps.Validate(messages);
			ExtraSources.Validate(messages);
		}

		/// <summary>
		/// Returns true if any parameter reports that it uses the element. It also returns true if
		/// any source name from GetSources matches the element's name ignoring case. With
		/// checkScriptFilter, sources found inside step scripts are included as well.
		/// </summary>
		public bool IsDataElementUsed(DataElementInfo element, bool checkScriptFilter = false)
		{
			foreach (QueryListElementParameterInfo param in Parameters)
			{
				if (param.IsDataElementUsed(element))
				{
					return true;
				}
			}

			foreach (string src in GetSources(checkScriptFilter))
			{
				if (src.Equals(element.Name, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		protected override void WriteXmlElements(XmlTextWriter writer)
		{
			// The configured interval is saved here so it can be put back after the base writer
			// has run.
			string currentInterval = ReloadInterval;

			if (ReloadWhenSourceRefreshed)
			{
				// While ReloadWhenSourceRefreshed is set, the property is emptied so
				// base.WriteXmlElements sees an empty interval. The fixed element written just
				// below takes its place in the output.
				ReloadInterval = string.Empty;

				writer.WriteElementString("ReloadInterval", "-188.72");
			}

			base.WriteXmlElements(writer);

			if (ReloadWhenSourceRefreshed)
			{
				// Puts the user's interval back so the in-memory element keeps its setting after
				// serialization.
				ReloadInterval = currentInterval;
			}

			Parameters.ToXml(writer, "Parameters");

			// The Source and Script attributes must be written before the Variables and Parameters
			// child elements. An XmlWriter cannot add attributes to an element once it has
			// content.
			writer.WriteStartElement("Definition");

			// Holds the comma-joined result of GetSources: step-referenced sources first, then
			// extra sources, without repeats.
			writer.WriteAttributeString("Source", string.Join(",", GetSources()));

			QueryListElementVariableInfoCollection variables = new();
			QueryListElementVariableInfoCollection queryParameters = new();

			// Step parameters go into their own collection, separate from the variables that
			// ToScriptCode collects while generating the script text.
			AppliedSteps.AddParameters(queryParameters);

			string code = AppliedSteps.ToScriptCode(variables);
			writer.WriteAttributeString("Script", code);

			variables.ToXml(writer, "Variables");
			queryParameters.ToXml(writer, "Parameters");

			writer.WriteEndElement();
		}

		public void AddParameters()
		{
			// Cleared first so repeated calls do not pile up entries from earlier runs.
			_parametersList.Clear();
			AppliedSteps.AddParameters(_parametersList);
		}

		/// <summary>
		/// Builds the Lua text for the steps up to untilAppliedStep, leaving that step out when
		/// excludeUntilAppliedStep is set. It returns the main function name, the main function
		/// text, and one extra function per script variable. The main function is named
		/// ___createQuery_ plus the converted element name and takes (query,context). Script
		/// variables become separate functions whose names replace the variable placeholders in the
		/// main text.
		/// </summary>
		public Tuple<string, string, List<string>> CreateScriptsUntilAppliedStep(QueryListElementAppliedStepInfo untilAppliedStep, bool excludeUntilAppliedStep = false)
		{
			QueryListElementVariableInfoCollection variables = new();
			string name = "___createQuery_" + ConvertHelper.ConvertToValidName(Name);
			string query = $"function {name}(query,context)\n{AppliedSteps.ToScriptCode(variables, untilAppliedStep, excludeUntilAppliedStep)}end";

			List<string> additionalScripts = new();

			// The dataflow parameter names, in collection order. They are appended after item and
			// index in each generated helper function's signature.
			string[] parameterNames = Parameters?.Select(p => p.Name)?.ToArray();

			foreach (QueryListElementVariableInfo sv in variables.Where(v => v.Type == QueryListElementVariableInfoTypes.Script))
			{
				// Trim('#') strips leading and trailing '#' characters only. For example, if the
				// main name is ___createQuery_Sales and the variable is #f1#, the helper is named
				// ___createQuery_Sales_f1.
				string functionName = name + "_" + sv.Name.Trim('#');
				// With parameters p1 and p2, the header becomes "function
				// ___createQuery_Sales_f1(item,index,p1,p2)". With no parameters it is just
				// (item,index).
				string additionalScript = $"function {functionName}(item,index" + ((parameterNames.Length == 0) ? string.Empty : ("," + string.Join(",", parameterNames))) + ")\n" + sv.Value + "\nend";

				additionalScripts.Add(additionalScript);
				// string.Replace swaps every occurrence of the placeholder in the main text, so a
				// placeholder used in several steps is redirected everywhere to the same helper.
				query = query.Replace(sv.Name, functionName);
			}

			// Cleared on every call, so only the JSON variables of the most recently generated
			// script are available. Dictionary.Add throws if two JSON variables share a name.
			_jsonVariables.Clear();
			foreach (QueryListElementVariableInfo sv in variables.Where(v => v.Type == QueryListElementVariableInfoTypes.Json))
			{
				_jsonVariables.Add(sv.Name, sv.Value);
			}

			return new Tuple<string, string, List<string>>(name, query, additionalScripts);
		}

		public static QueryListElementInfo Create(string name)
		{
			QueryListElementInfo element = new QueryListElementInfo(name);

			return element;
		}

		/// <summary>
		/// Must be called before any step operation, because each of them starts with
		/// context.CheckEditMode.
		/// </summary>
		public void BeginEdit(QueryListElementExecutionContext context)
		{
			context.EditMode = true;
		}

		/// <summary>
		/// Copies the context's final columns and rows onto the element unless the context only
		/// gathers items. Change events are suppressed during each Clear and AddRange. EditMode is
		/// reset in finally, so it is cleared even when the copy throws.
		/// </summary>
		public void EndEdit(QueryListElementExecutionContext context)
		{
			context.CheckEditMode();

			try
			{
				if (!context.GetOnlyItems)
				{
					Columns.SuppressChangeEvents();
					Columns.Clear();
					Columns.AddRange(context.Columns);
					Columns.ActivateChangeEvents();

					Items.SuppressChangeEvents();
					Items.Clear();
					Items.AddRange(context.Items);
					Items.ActivateChangeEvents();
				}
			}
			finally
			{
				context.EditMode = false;
			}
		}

		/// <summary>
		/// Appends cloned columns and at most the configured preview count of cloned rows from the
		/// source list. For example, a preview count of 100 with a 250-row source adds the first
		/// 100 rows.
		/// </summary>
		public void AddSource(QueryListElementExecutionContext context, IListElement list)
		{
			context.CheckEditMode();

			context.Columns.AddRange(list.Columns.Select(c => c.Clone() as ListElementColumnInfo));
			context.Items.AddRange(list.Items.Take(SettingsHelper.ReadPreviewDataCount()).Select(i => i.Clone() as ObjectElementInfo));
		}

		/// <summary>
		/// Walks the exception and its InnerException chain and returns the first
		/// QueryListElementInvalidIndexException found, or null if there is none.
		/// </summary>
		private static QueryListElementInvalidIndexException GetInvalidIndexException(Exception exception)
		{
			for (Exception e = exception; e != null; e = e.InnerException)
			{
				if (e is QueryListElementInvalidIndexException oexc)
				{
					return (oexc);
				}
			}

			return null;
		}

		/// <summary>
		/// Adds a typed column whose value for each row comes from the script closure. It throws
		/// ArgumentException if a column with that name already exists.
		/// </summary>
		public void AddColumn(QueryListElementExecutionContext context, string columnName, ListElementColumnInfoDataType columnType, MoonSharp.Interpreter.Closure closure)
		{
			context.CheckEditMode();

			if (context.Columns[columnName] != null)
			{
				throw new ArgumentException("Column name '" + columnName + "' already defined.", nameof(columnName));
			}

			ListElementColumnInfo column = new()
			{
				Name = columnName,
				ElementName = columnName,
				DataType = columnType.ToDataElementInfoType()
			};

			context.Columns.Add(column);

			// The rows are snapshotted into a list so SetNeighborContext can give the script
			// access to the neighbours of the current row by position.
			List<ObjectElementInfo> items = context.Items.OfType<ObjectElementInfo>().ToList();

			int index = 0;
			ObjectElementUserData objectUserData = null;
			object[] parameters = context.Parameters.Values.ToArray();

			foreach (ObjectElementInfo item in items)
			{
				// A single ObjectElementUserData instance is created for the first row and
				// re-pointed with SetValue for each following row, instead of allocating one per
				// row.
				if (objectUserData == null)
				{
					objectUserData = new ObjectElementUserData(item);
				}
				else
				{
					objectUserData.SetValue(item);
				}

				objectUserData.SetNeighborContext(items, index);

				object value = null;

				try
				{
					// The closure receives the row wrapper, the zero-based row index, then the
					// context parameter values in dictionary order. index++ is evaluated while
					// building the arguments, so it advances even when the call throws.
					value = closure.Call([objectUserData, index++, .. parameters]).ToObjectValue();
				}
				catch (Exception exc) when (context.GetOnlyItems == false && (GetInvalidIndexException(exc) is QueryListElementInvalidIndexException e))
				{
					// An invalid-index error is rethrown unwrapped, but only when the context is
					// not limited to getting items. Every other script error, and this one when
					// GetOnlyItems is true, is swallowed, so value stays null and the row gets the
					// type default below.
					throw GetInvalidIndexException(exc);
				}
				catch
				{
				}

				DataElementInfo dataElement = null;

				// Text cells get "" for null, otherwise ToString().
				if (columnType == ListElementColumnInfoDataType.Text)
				{
					value = (value is null) ? (string.Empty) : (value);
					dataElement = DataElementInfo.Create(column.Name, value.ToString());
				}
				else if (columnType == ListElementColumnInfoDataType.Number)
				{
					// Number cells accept a double as is, parse strings with invariant culture and
					// NumberStyles.Any (so "1,234.5" becomes 1234.5), and map booleans to 1.0 or
					// 0.0. Anything else becomes 0.0.
					value = (value is null) ? (0.0) : (value);
					if (value is double)
					{
						dataElement = DataElementInfo.Create(column.Name, value);
					}
					else if ((value is string strValue) && double.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double res))
					{
						dataElement = DataElementInfo.Create(column.Name, res);
					}
					else if (value is bool bval)
					{
						dataElement = DataElementInfo.Create(column.Name, (bval) ? 1.0 : 0.0);
					}
					else
					{
						dataElement = DataElementInfo.Create(column.Name, 0.0);
					}
				}
				else if (columnType == ListElementColumnInfoDataType.Boolean)
				{
					// Boolean cells keep only genuine bool results; null and every other type
					// become false.
					value = (value is null) ? (false) : (value);
					dataElement = DataElementInfo.Create(column.Name, (value is bool) ? value : false);
				}

				item.Properties.AddOrIgnore(dataElement);
			}
		}

		/// <summary>
		/// Resolves the names to existing columns, silently ignoring unknown names. It removes
		/// those columns and each row's cell of the same name. Nothing happens when none of the
		/// names match.
		/// </summary>
		public void RemoveColumn(QueryListElementExecutionContext context, List<string> columnNames)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columnsToDelete))
			{
				foreach (ListElementColumnInfo column in columnsToDelete)
				{
					context.Columns.Remove(column);
				}

				foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
				{
					foreach (ListElementColumnInfo column in columnsToDelete)
					{
						DataElementInfo property = item.Properties[column.Name];

						if (property != null)
						{
							item.Properties.Remove(property);
						}
					}
				}
			}
		}

		/// <summary>
		/// Transposes the table. The old first column keeps its name as the new first column, and
		/// each row's first cell becomes a new column header. Each old column after the first
		/// becomes a row whose first cell is the old column's name. For example, columns Name,Q1,Q2
		/// with rows (A,1,2),(B,3,4) become columns Name,A,B with rows (Q1,"1","3"),(Q2,"2","4").
		/// All new cells are text.
		/// </summary>
		public void SwitchRowsColumns(QueryListElementExecutionContext context, bool isLegacy)
		{
			context.CheckEditMode();

			ListElementColumnInfoCollection newColumns = new ListElementColumnInfoCollection();
			ObjectElementInfoCollection newItems = new ObjectElementInfoCollection();

			// Throws when the context has no columns, since the first column is needed for both
			// the header and the new first row.
			if (context.Columns is not null && context.Columns.Count <= 0)
			{
				throw new IndexOutOfRangeException(ResourcesHelper.GetValue("QueryListElementInfo_TheTableToSwitchRowsAndColumnsIsEmpty_"));
			}

			newColumns.Add(new ListElementColumnInfo()
			{
				DataType = DataElementInfoTypes.String,
				ElementName = context.Columns[0].Name,
				Name = context.Columns[0].Name
			});

			// Legacy mode keeps headers as they are and makes repeats unique with a numeric
			// suffix. If the first column is Name and the row headers are x, x and Name, the new
			// columns are Name, x, x_1, Name_1.
			if (isLegacy)
			{
				List<string> generatedColumn = new() { context.Columns[0].Name };
				foreach (var item in context.Items)
				{
					if (item.Value is DataElementInfoCollection rows)
					{
						string columnTitle = string.Empty;
						columnTitle = rows[0].Value.ToString();

						int i = 0;
						string column = columnTitle;
						while (generatedColumn.Contains(columnTitle))
						{
							i++;
							columnTitle = column + "_" + i.ToString();

							if (i == int.MaxValue)
							{
								throw new OverflowException(ResourcesHelper.GetValue("QueryListElementInfo_NoUniqueColumnNameCanBeFoundOrGenerated_TheTableContainsTooM"));
							}
						}

						generatedColumn.Add(columnTitle);
						newColumns.Add(new ListElementColumnInfo()
						{
							DataType = DataElementInfoTypes.String,
							ElementName = columnTitle,
							Name = columnTitle
						});
					}
				}
			}
			else
			{
				// Non-legacy mode converts each header with ConvertToValidName, uses "_" when the
				// result is empty, and lets CreateUniqueName avoid names already generated,
				// including the first column's name.
				List<string> generatedColumn = new() { context.Columns[0].Name };
				foreach (var item in context.Items)
				{
					if (item.Value is DataElementInfoCollection rows)
					{
						string columnTitle = string.Empty;
						columnTitle = rows[0].Value.ToString();
						string newColumnName = ConvertHelper.ConvertToValidName(columnTitle);
						if (newColumnName.IsNullOrEmpty())
						{
							newColumnName = "_";
						}
						columnTitle = NameHelper.CreateUniqueName(newColumnName, generatedColumn.ToArray());
						generatedColumn.Add(columnTitle);
						newColumns.Add(new ListElementColumnInfo()
						{
							DataType = DataElementInfoTypes.String,
							ElementName = columnTitle,
							Name = columnTitle
						});
					}
				}
			}

			// Starts at 1 because the first column's values have already become headers. Cells are
			// read by position, so each row's property order must match the column order.
			for (int columnIndex = 1; columnIndex < context.Columns.Count; columnIndex++)
			{
				DataElementInfoCollection newRows = new DataElementInfoCollection();
				newRows.Add(new StringElementInfo(newColumns[0].Name, context.Columns[columnIndex].Name));
				for (int rowIndex = 0; rowIndex < context.Items.Count; rowIndex++)
				{
					string stringValue = string.Empty;
					var objElementInfo = ((DataElementInfoCollection)context.Items[rowIndex].Value)[columnIndex];
					// String cells are copied as is, and double and bool cells use ToString with
					// the current culture. Any other cell type becomes an empty string.
					if (objElementInfo is DataElementInfo<string> stringElementInfo)
					{
						stringValue = stringElementInfo.ValueOfType;
					}
					else if (objElementInfo is DataElementInfo<double> doubleElementInfo)
					{
						stringValue = doubleElementInfo.ValueOfType.ToString();
					}
					else if (objElementInfo is DataElementInfo<bool> boolElementInfo)
					{
						stringValue = boolElementInfo.ValueOfType.ToString();
					}

					// Row i is paired with the column generated from item i, which lines up when
					// every item contributed a header above.
					newRows.Add(DataElementInfo.Create(newColumns[rowIndex + 1].Name, stringValue));
				}
				newItems.Add(new ObjectElementInfo() { Value = newRows });
			}

			context.Columns = newColumns;
			context.Items = newItems;
		}

		/// <summary>
		/// Sets the new data type on the chosen columns, then converts every existing cell in them
		/// that is not already of that type. Cells a row lacks are left alone. Converted cells
		/// replace the old ones through UpdateOrIgnore.
		/// </summary>
		public void ChangeType(QueryListElementExecutionContext context, List<string> columnNames, ListElementColumnInfoDataType newColumnType, MoonSharp.Interpreter.DynValue defaultValue)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columns))
			{
				DataElementInfoTypes newColumnDataType = newColumnType.ToDataElementInfoType();

				foreach (ListElementColumnInfo column in columns.Where(c => c.DataType != newColumnDataType))
				{
					column.DataType = newColumnDataType;
				}

				foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
				{
					foreach (ListElementColumnInfo column in columns)
					{
						DataElementInfo currentElement = item.Properties[column.Name];
						DataElementInfo updatedElement = null;

						if (currentElement != null)
						{
							if (newColumnType == ListElementColumnInfoDataType.Text)
							{
								// A non-text cell becomes its value's ToString(). The script
								// default is used only when the value is null.
								if (!(currentElement is DataElementInfo<string>))
								{
									string text = currentElement.Value?.ToString();
									text ??= defaultValue?.CastToString();

									updatedElement = DataElementInfo.Create(currentElement.Name, text);
								}
							}
							else if (newColumnType == ListElementColumnInfoDataType.Number)
							{
								if (!(currentElement is DataElementInfo<double>))
								{
									// Booleans map to 1.0 or 0.0, and strings are parsed with
									// invariant culture. Anything else falls back to the script
									// default as a number, or 0.0. For example, "abc" with a
									// default of 5 becomes 5.
									double number = 0.0;
									if (currentElement is DataElementInfo<bool> boolElement)
									{
										number = ((bool)boolElement.Value) ? 1.0 : 0.0;
									}
									else if (!(currentElement is DataElementInfo<string> stringElement && double.TryParse((string)stringElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out number)))
									{
										number = defaultValue?.CastToNumber() ?? 0.0;
									}

									updatedElement = DataElementInfo.Create(currentElement.Name, number);
								}
							}
							else if (newColumnType == ListElementColumnInfoDataType.Boolean)
							{
								if (!(currentElement is DataElementInfo<bool>))
								{
									// A double cell becomes true unless it is 0.0. A string cell
									// is read with bool.TryParse, which accepts "true" or "false"
									// in any case. Anything else takes the default as a boolean,
									// or false.
									bool state = false;
									if (currentElement is DataElementInfo<double> doubleElement)
									{
										state = (double)doubleElement.Value != 0.0;
									}
									else if (!(currentElement is DataElementInfo<string> stringElement && bool.TryParse((string)stringElement.Value, out state)))
									{
										state = defaultValue?.CastToBool() ?? false;
									}

									updatedElement = DataElementInfo.Create(currentElement.Name, state);
								}
							}
						}

						if (updatedElement != null)
						{
							item.Properties.UpdateOrIgnore(currentElement, updatedElement);
						}
					}
				}
			}
		}

		/// <summary>
		/// Works only on text cells in the chosen columns. An empty or null oldText switches to
		/// filling empty cells: with newText "n/a", only empty cells become "n/a". Otherwise every
		/// ordinal, case-sensitive occurrence is replaced. A null newText counts as "".
		/// </summary>
		public void ReplaceText(QueryListElementExecutionContext context, List<string> columnNames, string oldText, string newText)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columns))
			{
				bool onlyEmptyCells = oldText.IsNullOrEmpty();
				newText = newText ?? string.Empty;

				foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
				{
					foreach (ListElementColumnInfo column in columns)
					{
						DataElementInfo element = item.Properties[column.Name];

						if (element is DataElementInfo<string> textElement)
						{
							if (textElement.Value is string currentText)
							{
								if (onlyEmptyCells)
								{
									if (string.IsNullOrEmpty(currentText))
									{
										textElement.Value = newText;
									}
								}
								else
								{
									textElement.Value = currentText?.Replace(oldText, newText) ?? string.Empty;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Recomputes one existing column from the script closure for each row, using the same
		/// arguments and error handling as AddColumn. Unknown column names do nothing.
		/// </summary>
		public void Update(QueryListElementExecutionContext context, string columnName, MoonSharp.Interpreter.Closure closure)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnName, out ListElementColumnInfo column))
			{
				List<ObjectElementInfo> items = context.Items.OfType<ObjectElementInfo>().ToList();

				int index = 0;
				ObjectElementUserData objectUserData = null;
				object[] parameters = context.Parameters.Values.ToArray();

				foreach (ObjectElementInfo item in items)
				{
					if (objectUserData == null)
					{
						objectUserData = new ObjectElementUserData(item);
					}
					else
					{
						objectUserData.SetValue(item);
					}

					objectUserData.SetNeighborContext(items, index);

					object value = null;

					try
					{
						value = closure.Call([objectUserData, index++, .. parameters]).ToObjectValue();
					}
					catch (Exception exc) when (context.GetOnlyItems == false && (GetInvalidIndexException(exc) is QueryListElementInvalidIndexException e))
					{
						throw GetInvalidIndexException(exc);
					}
					catch
					{
					}

					// Null is turned into the column default. For a Number column that default is
					// 0.0.
					if (value is null)
					{
						if (column.DataType == DataElementInfoTypes.String)
						{
							value = string.Empty;
						}
						else if (column.DataType == DataElementInfoTypes.Number)
						{
							value = 0.0;
						}
						else if (column.DataType == DataElementInfoTypes.Boolean)
						{
							value = false;
						}
					}

					DataElementInfo element = item.Properties[column.Name];

					// The conversion follows the type of the stored cell, while the null default
					// above follows the column's declared type.
					if (element is DataElementInfo<string>)
					{
						element.Value = value.ToString();
					}
					else if (element is DataElementInfo<double>)
					{
						// For number cells, a string that does not parse under invariant culture
						// leaves the old value untouched.
						if (value is double)
						{
							element.Value = value;
						}
						else if (value is bool bval)
						{
							element.Value = (bval) ? 1.0 : 0.0;
						}
						else if (value is string text && double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double res))
						{
							element.Value = res;
						}
					}
					else if (element is DataElementInfo<bool>)
					{
						// For boolean cells, a number is true unless it is 0.0. A string that
						// bool.TryParse rejects keeps the current value.
						element.Value = value switch
						{
							bool bval => bval,
							double dval => dval != 0.0,
							string sval when bool.TryParse(sval, out bool bval) => bval,
							_ => element.Value,
						};
					}
				}
			}
		}

		/// <summary>
		/// Lowercases text cells in the chosen columns with the current culture's rules. Non-text
		/// cells are skipped.
		/// </summary>
		public void Lowercase(QueryListElementExecutionContext context, List<string> columnNames)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columns))
			{
				foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
				{
					foreach (ListElementColumnInfo column in columns)
					{
						DataElementInfo element = item.Properties[column.Name];

						if (element is DataElementInfo<string> textElement)
						{
							if (textElement.Value is string text)
							{
								textElement.Value = text?.ToLower();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uppercases text cells in the chosen columns with the current culture's rules. Non-text
		/// cells are skipped.
		/// </summary>
		public void Uppercase(QueryListElementExecutionContext context, List<string> columnNames)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columns))
			{
				foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
				{
					foreach (ListElementColumnInfo column in columns)
					{
						DataElementInfo element = item.Properties[column.Name];

						if (element is DataElementInfo<string> textElement)
						{
							if (textElement.Value is string text)
							{
								textElement.Value = text?.ToUpper();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the format only if FormatConverter parses it as a number format; otherwise the
		/// step does nothing.
		/// </summary>
		public void FormatNumber(QueryListElementExecutionContext context, List<string> columnNames, string format)
		{
			Format(context, columnNames, format, FormatConverterTypes.Number);
		}

		/// <summary>
		/// Accepts a format that parses as either a number or a time-span converter.
		/// </summary>
		public void FormatNumberAndTimeSpan(QueryListElementExecutionContext context, List<string> columnNames, string format)
		{
			Format(context, columnNames, format, FormatConverterTypes.Number, FormatConverterTypes.TimeSpan);
		}

		/// <summary>
		/// Accepts only a format that parses as a date-time converter.
		/// </summary>
		public void FormatDateTime(QueryListElementExecutionContext context, List<string> columnNames, string format)
		{
			Format(context, columnNames, format, FormatConverterTypes.DateTime);
		}

		/// <summary>
		/// Renames columns pairwise by position. Unknown old names and invalid new names are
		/// dropped first, and if the remaining counts differ nothing is renamed. For example, old
		/// [a, missing] with new [b, c] leaves one column against two names, so the step does
		/// nothing. Row cells are renamed before the column definitions because the cell lookup
		/// uses the old column names.
		/// </summary>
		public void RenameColumn(QueryListElementExecutionContext context, List<string> columnNames, List<string> newColumnNames)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columns) && TryGetValidColumnNames(newColumnNames, out newColumnNames) && columns.Count == newColumnNames.Count)
			{
				foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
				{
					for (int i = 0; i < columns.Count; i++)
					{
						DataElementInfo element = item.Properties[columns[i].Name];
						if (element != null)
						{
							element.Name = newColumnNames[i];
						}
					}
				}

				for (int i = 0; i < columns.Count; i++)
				{
					columns[i].Name = newColumnNames[i];
					columns[i].ElementName = newColumnNames[i];
				}
			}
		}

		/// <summary>
		/// Requires that at least one name resolves to a column and that the count of valid names
		/// equals the current column count. Column lookup runs on the original list before
		/// TryGetValidColumnNames replaces it with the filtered one.
		/// </summary>
		public void ReorderColumns(QueryListElementExecutionContext context, List<string> reorderedColumnNames)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, reorderedColumnNames, out List<ListElementColumnInfo> existingColumns) && TryGetValidColumnNames(reorderedColumnNames, out reorderedColumnNames) && reorderedColumnNames.Count == context.Columns.Count)
			{
				ListElementColumnInfoCollection newColumns = new();

				foreach (string columnName in reorderedColumnNames)
				{
					var col = context.Columns[columnName];
					if (col != null)
						newColumns.Add(col);
				}

				// Resolved columns whose exact Name is not in the validated list are appended
				// after the listed ones.
				var additionalColumns = existingColumns.Where(x => !reorderedColumnNames.Contains(x.Name)).ToList();
				newColumns.AddRange(additionalColumns);
				if (newColumns.Count > 0)
				{
					context.Columns = newColumns;

					foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
					{
						// Each row's cells are rebuilt in the new column order. A cell with no
						// matching column is dropped from the row.
						DataElementInfoCollection newProperties = new();

						foreach (ListElementColumnInfo column in newColumns)
						{
							var property = item.Properties[column.Name];

							if (property != null)
							{
								newProperties.Add(property);
							}
						}

						item.Properties = newProperties;
					}
				}
			}
		}

		/// <summary>
		/// Keeps the first count rows, and only when there are more rows than that. For example, 10
		/// rows and count 3 keep rows 1 to 3, and count 0 empties the table. A negative count, or a
		/// count not below the row count, leaves the rows unchanged.
		/// </summary>
		public void TakeTop(QueryListElementExecutionContext context, int count)
		{
			context.CheckEditMode();

			if (count >= 0 && context.Items.Count > count)
			{
				ObjectElementInfoCollection items = new();

				if (count > 0)
				{
					context.Items.Take(count).ForEach(i => items.Add(i));
				}

				context.Items = items;
			}
		}

		/// <summary>
		/// Keeps the last count rows under the same conditions as TakeTop. For example, 10 rows and
		/// count 3 skip 7 and keep rows 8 to 10.
		/// </summary>
		public void TakeLast(QueryListElementExecutionContext context, int count)
		{
			context.CheckEditMode();

			if (count >= 0 && context.Items.Count > count)
			{
				ObjectElementInfoCollection items = new();

				if (count > 0)
				{
					context.Items.Skip(Math.Max(0, context.Items.Count - count)).ForEach(i => items.Add(i));
				}

				context.Items = items;
			}
		}

		/// <summary>
		/// A negative index is treated as 0, and an index at or past the end empties the table.
		/// Otherwise up to count rows are taken from index, and a count of zero or less empties the
		/// table. For example, 10 rows with index 8 and count 5 keep the last 2.
		/// </summary>
		public void TakeRange(QueryListElementExecutionContext context, int index, int count)
		{
			context.CheckEditMode();

			if (index <= 0)
			{
				index = 0;
			}
			else
			{
				if (index >= context.Items.Count)
				{
					context.Items = new ObjectElementInfoCollection();
					return;
				}
				else if ((index == 0) && (count >= context.Items.Count))
				{
					return;
				}
			}

			ObjectElementInfoCollection items = new();

			if (count > 0)
			{
				context.Items.Skip(index).Take(count).ForEach(i => items.Add(i));
			}

			context.Items = items;
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException unless a column has exactly this name, compared
		/// case-sensitively. The comparer keys each row on the value of its first cell with that
		/// name, and Distinct keeps one row per key.
		/// </summary>
		public void RemoveDuplicates(QueryListElementExecutionContext context, string columnName)
		{
			context.CheckEditMode();

			if (!context.Columns.Any(c => c.Name.Equals(columnName)))
			{
				throw new ArgumentOutOfRangeException(nameof(columnName));
			}

			GenericEqualityComparer<ObjectElementInfo> comparer = new((x) => (x.Value as DataElementInfoCollection).FirstOrDefault(e => e.Name.Equals(columnName))?.Value);

			ObjectElementInfoCollection items = new();
			items.AddRange(context.Items.OfType<ObjectElementInfo>().Distinct(comparer));

			context.Items = items;
		}

		/// <summary>
		/// Keeps only the rows for which the closure returns the boolean true, using the same
		/// arguments as AddColumn. Non-boolean results drop the row, and a null closure drops every
		/// row.
		/// </summary>
		public void Filter(QueryListElementExecutionContext context, MoonSharp.Interpreter.Closure closure)
		{
			context.CheckEditMode();

			ObjectElementInfoCollection items = new ObjectElementInfoCollection();

			List<ObjectElementInfo> list = context.Items.OfType<ObjectElementInfo>().ToList();

			int index = 0;
			ObjectElementUserData objectUserData = null;
			object[] parameters = context.Parameters.Values.ToArray();

			foreach (ObjectElementInfo item in list)
			{
				if (objectUserData == null)
				{
					objectUserData = new ObjectElementUserData(item);
				}
				else
				{
					objectUserData.SetValue(item);
				}

				objectUserData.SetNeighborContext(list, index);

				object value = false;
				try
				{
					value = closure?.Call([objectUserData, index++, .. parameters]).ToObjectValue();
					if (value is null) value = false; // Evaluates to false if function returns null value.
				}
				catch (Exception exc) when (context.GetOnlyItems == false && (GetInvalidIndexException(exc) is QueryListElementInvalidIndexException e))
				{
					throw GetInvalidIndexException(exc);
				}
				catch
				{
					// Script error leads to removed item.
				}

				if ((value is bool bval) && bval)
				{
					items.Add(item);
				}
			}

			context.Items = items;
		}

		/// <summary>
		/// Keeps a row only if every parsed date rule holds for it. An empty or null filter list
		/// leaves the rows unchanged. The filters are joined with "|" before parsing.
		/// </summary>
		public void FilterColumnsByDateTime(QueryListElementExecutionContext context, List<string> filters, bool ignoreTime)
		{
			context.CheckEditMode();

			if ((filters != null) && (filters.Count > 0))
			{
				QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection rules = QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection.Parse(string.Join("|", filters), ignoreTime);

				// Caches each resolved "data." operand by name plus IgnoreTime flag, so each data
				// element is looked up once per step.
				Dictionary<string, DateTime> sourceDates = new Dictionary<string, DateTime>();

				ObjectElementInfoCollection items = new();

				// Captured once, so every rule and row compares against the same instant.
				DateTime now = DateTime.Now;

				string[] stringFormats = new string[] { "yyyyMMdd", "yyyyMMddHHmm", "yyyyMMddHHmmss", "HHmm", "HHmmss" };

				foreach (var item in context.Items.OfType<ObjectElementInfo>())
				{
					bool valid = true;

					foreach (QueryListElementAppliedStepFilterByDateTimeColumnsInfoRule rule in rules)
					{
						DateTime left = default(DateTime);
						DateTime right = default(DateTime);

						// A "data." operand is the named time element's TimeDelta added to now.
						// TimeDelta holds six ';'-separated integers: years, months, days, hours,
						// minutes, seconds. With "0;0;-1;0;0;0" and IgnoreTime, the operand is
						// midnight of the previous day. If no such time element exists, the
						// operand is now.
						if (rule.Left.StartsWith("data."))
						{
							string path = rule.Left.Substring(5);

							string fullName = path + "|" + rule.IgnoreTime.ToString();

							if (!sourceDates.ContainsKey(fullName))
							{
								TimeElementInfo element = ObdenixProject.Package.Data.Elements.Where(i => i is TimeElementInfo).Where(i => i.Name == path).FirstOrDefault() as TimeElementInfo;
								if (element != null)
								{
									string[] timeDelta = element.TimeDelta.Split(';');
									int elementYears = Convert.ToInt32(timeDelta[0]);
									int elementMonths = Convert.ToInt32(timeDelta[1]);
									int elementDays = Convert.ToInt32(timeDelta[2]);
									int elementHours = Convert.ToInt32(timeDelta[3]);
									int elementMinutes = Convert.ToInt32(timeDelta[4]);
									int elementSeconds = Convert.ToInt32(timeDelta[5]);
									var deltaDate = now.AddYears(elementYears).AddMonths(elementMonths).AddDays(elementDays).AddHours(elementHours).AddMinutes(elementMinutes).AddSeconds(elementSeconds);

									sourceDates.Add(fullName, rule.IgnoreTime ? deltaDate.Date : deltaDate);
								}
								else
								{
									sourceDates.Add(fullName, rule.IgnoreTime ? now.Date : now);
								}
							}

							left = sourceDates[fullName];
						}
						else
						{
							// Otherwise the operand names a row cell, which must be a string. It
							// is parsed exactly with the rule's format, or with the default list
							// when the rule has none; for example, a value in yyyyMMdd form is
							// read with its time at midnight. A non-string or unparseable value
							// drops the row.
							object rawValue = item.Properties[rule.Left].Value;
							string[] detectedFormatsLeft = stringFormats;
							if (StringExtensions.IsNotNullOrEmpty(rule.LeftFormat))
							{
								detectedFormatsLeft = new string[] { rule.LeftFormat };
							}

							if (rawValue is string tmpString && tmpString != null && DateTime.TryParseExact(tmpString, detectedFormatsLeft, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime tmpDate))
							{
								left = rule.IgnoreTime ? tmpDate.Date : tmpDate;
							}
							else
							{
								valid = false;
								break;
							}
						}

						// Resolved with the same rules as the left operand.
						if (rule.Right.StartsWith("data."))
						{
							string path = rule.Right.Substring(5);

							string fullName = path + "|" + rule.IgnoreTime.ToString();

							if (!sourceDates.ContainsKey(fullName))
							{
								TimeElementInfo element = ObdenixProject.Package.Data.Elements.Where(i => i is TimeElementInfo).Where(i => i.Name == path).FirstOrDefault() as TimeElementInfo;
								if (element != null)
								{
									string[] timeDelta = element.TimeDelta.Split(';');
									int elementYears = Convert.ToInt32(timeDelta[0]);
									int elementMonths = Convert.ToInt32(timeDelta[1]);
									int elementDays = Convert.ToInt32(timeDelta[2]);
									int elementHours = Convert.ToInt32(timeDelta[3]);
									int elementMinutes = Convert.ToInt32(timeDelta[4]);
									int elementSeconds = Convert.ToInt32(timeDelta[5]);
									var deltaDate = now.AddYears(elementYears).AddMonths(elementMonths).AddDays(elementDays).AddHours(elementHours).AddMinutes(elementMinutes).AddSeconds(elementSeconds);

									sourceDates.Add(fullName, rule.IgnoreTime ? deltaDate.Date : deltaDate);
								}
								else
								{
									sourceDates.Add(fullName, rule.IgnoreTime ? now.Date : now);
								}
							}

							right = sourceDates[fullName];
						}
						else
						{
							object rawValue = item.Properties[rule.Right].Value;
							string[] detectedFormatsRight = stringFormats;
							if (StringExtensions.IsNotNullOrEmpty(rule.RightFormat))
							{
								detectedFormatsRight = new string[] { rule.RightFormat };
							}

							if (rawValue is string tmpString && tmpString != null && DateTime.TryParseExact(tmpString, detectedFormatsRight, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime tmpDate))
							{
								right = rule.IgnoreTime ? tmpDate.Date : tmpDate;
							}
							else
							{
								valid = false;
								break;
							}
						}

						// The first failing comparison drops the row and skips the remaining
						// rules. An operator matched by none of these branches lets the rule pass.
						if ((rule.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.LT) && !(left < right))
						{
							valid = false;
							break;
						}
						else if ((rule.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.LE) && !(left <= right))
						{
							valid = false;
							break;
						}
						else if ((rule.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.EQ) && !(left == right))
						{
							valid = false;
							break;
						}
						else if ((rule.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.GE) && !(left >= right))
						{
							valid = false;
							break;
						}
						else if ((rule.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.GT) && !(left > right))
						{
							valid = false;
							break;
						}
						else if ((rule.Operator == QueryListElementAppliedStepFilterByDateTimeColumnsInfoOperators.NE) && !(left != right))
						{
							valid = false;
							break;
						}
					}

					if (valid)
					{
						items.Add(item);
					}
				}

				context.Items = items;
			}
		}

		/// <summary>
		/// If the first group entry holds a ';', as in "Timestamp;Interval", the step becomes a
		/// time-based aggregation of the Timestamp column using the parameter named Interval.
		/// Otherwise the rows are loaded into instances of a runtime-built type with one property
		/// per column. They are grouped and projected through the Dynamic LINQ strings from
		/// CreateGroupSelectors, and the result replaces the table.
		/// </summary>
		public void Aggregate(QueryListElementExecutionContext context, List<string> groups, List<string> functions)
		{
			context.CheckEditMode();

			if (groups?.Count > 0)
			{
				string[] aggregateParams = groups[0].Split(';');

				if (aggregateParams.Length > 1)
				{
					AggregateTimeBased(context, aggregateParams, functions);
					return;
				}
			}

			var groupSelector = CreateGroupSelectors(context, groups, functions);

			var properties = DynamicLinqHelper.CreateDynamicPropertyListForColumns(context.Columns);
			Type objectType = properties.CreateType();
			IList objectList = typeof(List<>).CreateGenericInstance<IList>(new[] { objectType });

			// Add items to list
			context.Items.OfType<ObjectElementInfo>().ForEach(item => objectList.Add(DynamicLinqHelper.CreateInstanceWithValues(objectType, item.Properties))).ToArray();

			// ToDynamicList runs the grouping and projection immediately, so CreateAggregateResult
			// gets materialized result rows.
			var result = objectList.AsQueryable().GroupBy(groupSelector.Item1).Select(groupSelector.Item2);
			CreateAggregateResult(context, groupSelector.Item3, result.ToDynamicList());
		}

		/// <summary>
		/// Buckets rows by time before grouping. Each row's timestamp is replaced by the start of
		/// its interval, and empty intervals get placeholder result rows so the output has no gaps.
		/// </summary>
		private void AggregateTimeBased(QueryListElementExecutionContext context, string[] aggregateParams, List<string> functions)
		{
			string groupColumn = aggregateParams[0];
			string timeBasedParamName = aggregateParams[1];
			// Matches the first parameter whose name contains the given text as a substring, so
			// "Interval" also matches "MyInterval". First throws if AddParameters has not filled
			// the list with a match.
			var timeAggregationParameter = _parametersList.First(param => param.Name.Contains(timeBasedParamName));
			// The parameter value is JSON holding the interval in seconds, the start time, and the
			// input and output date formats.
			var timebasedAggregation = JsonConvert.DeserializeObject<QueryListElementTimeAggregationDefinition>(timeAggregationParameter.Value);
			//Replace? parameters with ScriptEvaluation value
			var currentIntervalParameter = !timebasedAggregation.IntervalInSeconds.IsNullOrEmpty() && ScriptHelper.ContainsCode(timebasedAggregation.IntervalInSeconds)
				? ScriptHelper.EvalText(timebasedAggregation.IntervalInSeconds)
				: timebasedAggregation.IntervalInSeconds;
			var startTimeParameter = !timebasedAggregation.StartTime.IsNullOrEmpty() && ScriptHelper.ContainsCode(timebasedAggregation.StartTime)
				? ScriptHelper.EvalText(timebasedAggregation.StartTime)
				: timebasedAggregation.StartTime;
			// int.Parse throws if the interval text, after script evaluation, is not a whole
			// number.
			int timeIntervalInSeconds = int.Parse(currentIntervalParameter);
			string inputDateFormat = timebasedAggregation.InputDateFormat;
			string outputDateFormat = timebasedAggregation.OutputDateFormat;
			DateTime startTime = ParseDateTime(startTimeParameter, inputDateFormat);
			var targetColumn = new List<string> { groupColumn };
			var groupSelector = CreateGroupSelectors(context, targetColumn, functions);

			var properties = DynamicLinqHelper.CreateDynamicPropertyListForColumns(context.Columns);
			Type objectType = properties.CreateType();
			IList objectList = typeof(List<>).CreateGenericInstance<IList>(new[] { objectType });

			List<(DateTime timestamp, ObjectElementInfo element)> sortedTimestampList = new();

			foreach (var item in context.Items)
			{
				// Each row's group cell must hold a string that ParseDateTime can read with the
				// input format.
				DateTime timestamp = ParseDateTime((string)item.Properties[groupColumn].Value, inputDateFormat);
				sortedTimestampList.Add((timestamp, item));
			}

			//Order dates and remove too early items
			sortedTimestampList = sortedTimestampList.Where(a => a.timestamp >= startTime).OrderBy(a => a.timestamp).ToList();

			// Reached when every row lies before the start time, since those rows were filtered
			// out just above.
			if (sortedTimestampList.Count == 0)
			{
				throw new ArgumentException($"Start time ({startTimeParameter}) is greater than the highest '{groupColumn}' value.");
			}

			// The boundaries run from the start time to one step past the latest timestamp, so
			// consecutive pairs cover every kept row.
			var dateList = GenerateAllIntervals(timeIntervalInSeconds, startTime, sortedTimestampList.Last().timestamp);
			int currentindex = 0;

			List<DateTime> missedItems = new List<DateTime>();

			for (var y = 0; y < dateList.Count; y++)
			{
				// The final boundary has no successor and closes the last interval only.
				if ((y + 1) == dateList.Count)
					break;
				var start = dateList[y];
				var end = dateList[y + 1];
				var foundOne = false;
				// Because the rows are sorted, the scan resumes at currentindex and stops at the
				// first row outside the current interval. Each row is visited once across all
				// intervals.
				for (var i = currentindex; i < sortedTimestampList.Count; i++)
				{
					var current = sortedTimestampList[i];
					// The start bound is inclusive and the end bound exclusive, so an item lying
					// exactly on a boundary goes to the bucket that starts there. With start 10:00,
					// a 60 s interval and items at 10:00:30 and 10:01:00, they are relabelled 10:00
					// and 10:01.
					if (current.timestamp >= start && current.timestamp < end)
					{
						sortedTimestampList[i].element.Properties[groupColumn].Value = dateList[y].ToString(outputDateFormat);
						currentindex = i + 1;
						foundOne = true;
					}
					else
					{
						break;
					}
				}

				// An interval with no rows is remembered so a placeholder result row can be added
				// after grouping.
				if (!foundOne)
					missedItems.Add(start);
			}

			var dateItemList = sortedTimestampList.Select(a => a.element).OfType<ObjectElementInfo>();
			//Add items to list
			dateItemList.ForEach(item => objectList.Add(DynamicLinqHelper.CreateInstanceWithValues(objectType, item.Properties))).ToArray();

			List<object> results = objectList.AsQueryable().GroupBy(groupSelector.Item1).Select(groupSelector.Item2).ToDynamicList();

			object firstResult = results.First(); //Get the first item to produce the anonymous type definition later on
			dynamic tmp = firstResult.GetType(); //due to dynamic type Activator.CreateInstance won't work so use reflection to invoke methods
			System.Reflection.PropertyInfo groupByPropertyInfo = tmp.GetProperty(groupColumn);
			// Each placeholder is a new instance of the projected row type with only the group
			// column set to the interval start. Its aggregate properties keep their default
			// values.
			foreach (var missedItem in missedItems)
			{
				var asd = Activator.CreateInstance(tmp);
				groupByPropertyInfo.SetValue(asd, missedItem.ToString(outputDateFormat));
				results.Add(asd);
			}

			// Placeholders were appended at the end, so the results are re-sorted by parsing the
			// group column back with the output format. That format must therefore round-trip
			// through ParseExact with the invariant culture.
			results = results.OrderBy(a => DateTime.ParseExact(((string)a.GetType().GetProperty(groupColumn).GetValue(a)), outputDateFormat, CultureInfo.InvariantCulture)).ToList();

			CreateAggregateResult(context, groupSelector.Item3, results);
		}

		/// <summary>
		/// Replaces the table with the aggregation result. Columns follow the map's insertion
		/// order: group columns first, then function results. An empty result still yields one row
		/// of defaults.
		/// </summary>
		private void CreateAggregateResult(QueryListElementExecutionContext context, Dictionary<string, DataElementInfoTypes> columnMap, List<object> resultList)
		{
			ListElementColumnInfoCollection columns = new();

			foreach (KeyValuePair<string, DataElementInfoTypes> kvp in columnMap)
			{
				columns.Add(new ListElementColumnInfo()
				{
					Name = kvp.Key,
					ElementName = kvp.Key,
					DataType = kvp.Value
				});
			}

			// Property lookups are taken from the first result row only, since all rows of one
			// projection share the same type.
			System.Reflection.PropertyInfo[] props = new System.Reflection.PropertyInfo[columnMap.Keys.Count];
			foreach (object item in resultList)
			{
				dynamic rowType = item.GetType();

				int i = 0;
				foreach (string colName in columnMap.Keys)
				{
					props[i++] = rowType.GetProperty(colName);
				}
				break;
			}

			ObjectElementInfoCollection elements = new();

			if (props.Length != 0)
			{
				foreach (object item in resultList)
				{
					ObjectElementInfo element = new();
					int i = 0;
					foreach (string colName in columnMap.Keys)
					{
						// The value is dynamic, so the Create overload is chosen at run time from
						// the value's actual type.
						dynamic value = props[i++].GetValue(item);

						element.Properties.Add(Create(colName, value));
					}

					elements.Add(element);
				}
			}

			// With no result rows, one row is added: null for text, 0 for numbers, false for
			// booleans.
			if (elements.Count == 0)
			{
				ObjectElementInfo element = new();

				foreach (string colName in columnMap.Keys)
				{
					object value = columnMap[colName] switch
					{
						DataElementInfoTypes.String => null,
						DataElementInfoTypes.Number => 0,
						DataElementInfoTypes.Boolean => false,
						_ => null,
					};

					element.Properties.Add(DataElementInfo.Create(colName, value));
				}

				elements.Add(element);
			}

			context.Columns = columns;
			context.Items = elements;
		}

		private Tuple<string, string, Dictionary<string, DataElementInfoTypes>> CreateGroupSelectors(QueryListElementExecutionContext context, List<string> groups, List<string> functions)
		{
			Dictionary<string, DataElementInfoTypes> resultTypeMap = new Dictionary<string, DataElementInfoTypes>();
			List<string> statMap = new List<string>();

			foreach (string group in groups ?? new List<string>())
			{
				ListElementColumnInfo column = context.Columns[group];
				if (column != null)
				{
					if (!resultTypeMap.ContainsKey(column.Name))
					{
						resultTypeMap.Add(column.Name, column.DataType);
					}
				}
			}

			foreach (string stat in functions ?? new List<string>())
			{
				string[] stats = stat.Split('|', StringSplitOptions.RemoveEmptyEntries);
				if (stats.Length == 2)
				{
					string resultColName = stats[1];

					statMap.Add(stats[0] + "() as @" + resultColName);
					// A result name already used by a group column keeps that column's type.
					if (!resultTypeMap.ContainsKey(resultColName))
					{
						//Currently, only number functions are supported
						resultTypeMap.Add(resultColName, DataElementInfoTypes.Number);
					}
				}
				else if (stats.Length == 3)
				{
					string resultColName = stats[1];

					// DistCount counts the distinct values of the source column:
					// "Select(@Source).Distinct().Count()".
					if (stats[0] == "DistCount")
					{
						statMap.Add("Select(@" + stats[2] + ").Distinct().Count() as @" + resultColName);
					}
					else
					{
						statMap.Add(stats[0] + "(@" + stats[2] + ") as @" + resultColName);
					}

					if (!resultTypeMap.ContainsKey(resultColName))
					{
						//Currently, only number functions are supported
						resultTypeMap.Add(resultColName, DataElementInfoTypes.Number);
					}
				}
			}

			string dynamicLinqGroup = null;
			string dynamicLinqSelector = null;

			// With functions but no groups, every row gets the same constant key, so the result is
			// a single summary row.
			if ((groups.Count == 0) && (statMap.Count > 0))
			{
				dynamicLinqGroup = "new (1 as ___Grp_1__)";
				dynamicLinqSelector = "new (" + string.Join(", ", statMap) + ")";
			}
			else if ((groups.Count > 0) && (statMap.Count == 0))
			{
				dynamicLinqGroup = "new (@" + string.Join(", @", groups) + ")";
				dynamicLinqSelector = "new (Key.@" + string.Join(", Key.@", groups) + ")";
			}
			else if ((groups.Count > 0) && (statMap.Count > 0))
			{
				dynamicLinqGroup = "new (@" + string.Join(", @", groups) + ")";
				dynamicLinqSelector = $"new (Key.@{string.Join(", Key.@", groups)}, {string.Join(", ", statMap)})";
			}

			// Throws when there are neither group columns nor functions.
			if ((dynamicLinqGroup == null) || (dynamicLinqSelector == null))
			{
				throw new InvalidOperationException("Aggregate step for dataflow '" + Name + "' is not correctly defined.");
			}

			return new Tuple<string, string, Dictionary<string, DataElementInfoTypes>>(dynamicLinqGroup, dynamicLinqSelector, resultTypeMap);
		}

		/// <summary>
		/// Adds timestamps from the start time while they are not past the end time, then adds one
		/// more. For example, a start of 10:00, an interval of 60 and an end of 10:02:30 give
		/// 10:00, 10:01, 10:02, 10:03.
		/// </summary>
		private static List<DateTime> GenerateAllIntervals(int intervalInSeconds, DateTime startTime, DateTime endTime)
		{
			List<DateTime> intervalTimestamps = new();
			DateTime current = startTime;

			while (current <= endTime)
			{
				intervalTimestamps.Add(current);
				current = current.AddSeconds(intervalInSeconds);
			}

			intervalTimestamps.Add(current);

			return intervalTimestamps;
		}

		/// <summary>
		/// First tries an exact parse with the current culture. Failing that, it parses freely,
		/// formats the result with the given format and parses that text back, which drops any
		/// precision the format lacks; seconds are lost when the format has none. The fallback
		/// throws if the text cannot be parsed at all.
		/// </summary>
		private static DateTime ParseDateTime(string stringTime, string format)
		{
			if (DateTime.TryParseExact(stringTime, format, null, DateTimeStyles.None, out DateTime dateTimeValue))
			{
				return dateTimeValue;
			}
			else
			{
				return DateTime.Parse(DateTime.Parse(stringTime).ToString(format));
			}
		}

		/// <summary>
		/// Adds a Number column holding a running total of the target column in row order, kept
		/// separately for each reference value (its string form, with null as ""). For example,
		/// values 5, 3, 2 with references A, B, A give 5, 3, 7. The cast requires each target cell
		/// to hold a double.
		/// </summary>
		public void Accumulate(QueryListElementExecutionContext context, string targetColumnName, string accumulatedColumnName, string referenceColumnName = null)
		{
			context.CheckEditMode();

			ListElementColumnInfo column = new()
			{
				Name = accumulatedColumnName,
				ElementName = accumulatedColumnName,
				DataType = DataElementInfoTypes.Number
			};

			context.Columns.Add(column);

			bool sumByReferenceColumn = !string.IsNullOrEmpty(referenceColumnName);
			Dictionary<string, double> sums = new();

			foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
			{
				string groupBy = sumByReferenceColumn ? (item.Properties[referenceColumnName]?.Value?.ToString() ?? string.Empty) : string.Empty;
				double currentSum = (sums.TryGetValue(groupBy, out double sum) ? sum : 0.0) + (double)item.Properties[targetColumnName].Value;
				sums[groupBy] = currentSum;
				item.Properties.AddOrIgnore(DataElementInfo.Create(column.Name, currentSum));
			}
		}

		/// <summary>
		/// Returns null for null or blank input and passes DateTime values through. Otherwise it
		/// tries an exact parse with the format, then the current culture, then the invariant
		/// culture, and returns null if all fail.
		/// </summary>
		internal static DateTime? ParseTimestamp(object value, string format)
		{
			if (value == null) return null;

			if (value is DateTime dt)
				return dt;

			string stringValue = value.ToString();

			if (string.IsNullOrWhiteSpace(stringValue))
				return null;

			if (!string.IsNullOrEmpty(format) &&
				DateTime.TryParseExact(stringValue, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedExact))
			{
				return parsedExact;
			}

			if (DateTime.TryParse(stringValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed))
				return parsed;

			if (DateTime.TryParse(stringValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedInvariant))
				return parsedInvariant;

			return null;
		}

		/// <summary>
		/// Adds a Number column giving, for each row, the rounded seconds until the next row with a
		/// readable timestamp in the same reference group. Rows are taken in their current order,
		/// so an earlier timestamp after a later one gives a negative value. Rows with no readable
		/// timestamp keep 0 and do not interrupt the chain. For example, 10:00:00, 10:00:45,
		/// 10:02:00 in one group give 45, 75, 0.
		/// </summary>
		public void Duration(QueryListElementExecutionContext context, string timestampColumnName, string inputFormat, string newColumnName, string referenceColumnName = null, string endTimeSourceName = null)
		{
			context.CheckEditMode();

			ListElementColumnInfo column = new()
			{
				Name = newColumnName,
				ElementName = newColumnName,
				DataType = DataElementInfoTypes.Number
			};

			context.Columns.Add(column);

			bool durationByReferenceColumn = !string.IsNullOrEmpty(referenceColumnName);
			Dictionary<string, (DateTime Timestamp, NumberElementInfo DurationElement)> lastEntries = new();

			foreach (ObjectElementInfo item in context.Items.OfType<ObjectElementInfo>())
			{
				NumberElementInfo durationElement = new(column.Name, 0.0);
				// The element object is kept in lastEntries so its value can be set later, when
				// the next timestamp in the group appears.
				item.Properties.AddOrIgnore(durationElement);

				DateTime? eventTime = ParseTimestamp(item.Properties[timestampColumnName]?.Value, inputFormat);

				if (eventTime.HasValue)
				{
					string groupBy = durationByReferenceColumn ? (item.Properties[referenceColumnName]?.Value?.ToString() ?? string.Empty) : string.Empty;

					if (lastEntries.TryGetValue(groupBy, out var previous))
					{
						previous.DurationElement.Value = Math.Round((eventTime.Value - previous.Timestamp).TotalSeconds);
					}

					lastEntries[groupBy] = (eventTime.Value, durationElement);
				}
			}

			// With an end-time source, the last row of each group measures up to that end time
			// instead of staying 0.
			if (!string.IsNullOrEmpty(endTimeSourceName))
			{
				string sourcePath = endTimeSourceName.StartsWith("data.")
					? endTimeSourceName.Substring(5)
					: endTimeSourceName;

				// The end time is now, or now plus the TimeDelta of a time element with that name
				// when its delta is set.
				DateTime endTime = DateTime.Now;

				// Try to resolve end time from a TimeElementInfo DataElement if time delta is configured
				if (ObdenixProject.Package.Data.Elements
						.Where(i => i is TimeElementInfo)
						.FirstOrDefault(i => i.Name == sourcePath) is TimeElementInfo staticTimeElement && !staticTimeElement.TimeDelta.IsNullOrEmpty())
				{
					string[] timeDelta = staticTimeElement.TimeDelta.Split(';');

					int yearsAdded = Convert.ToInt32(timeDelta[0]);
					int monthsAdded = Convert.ToInt32(timeDelta[1]);
					int daysAdded = Convert.ToInt32(timeDelta[2]);
					int hoursAdded = Convert.ToInt32(timeDelta[3]);
					int minutesAdded = Convert.ToInt32(timeDelta[4]);
					int secondsAdded = Convert.ToInt32(timeDelta[5]);

					endTime = DateTime.Now
						.AddYears(yearsAdded)
						.AddMonths(monthsAdded)
						.AddDays(daysAdded)
						.AddHours(hoursAdded)
						.AddMinutes(minutesAdded)
						.AddSeconds(secondsAdded);
				}

				foreach ((DateTime timestamp, NumberElementInfo durationElement) in lastEntries.Values)
				{
					durationElement.Value = Math.Round((endTime - timestamp).TotalSeconds);
				}
			}
		}

		/// <summary>
		/// Needs at least one left key column to exist. JoinHelper produces the combined table,
		/// which replaces the context's columns and rows. When a list of shown columns is given,
		/// every other column is removed through RemoveColumn, which runs its own edit-mode check
		/// while edit mode is still on.
		/// </summary>
		public void Join(QueryListElementExecutionContext context, QueryListElementAppliedStepJoinInfoJoinTypes joinType, IListElement list, List<string> leftKeyColumnNames, List<string> rightKeyColumnNames, List<string> shownJoinedColumnsList = null)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, leftKeyColumnNames, out _))
			{
				ListElementInfo result = null;

				if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.InnerJoin)
				{
					result = JoinHelper.InnerJoin(context.Columns, context.Items, list as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
				}
				else if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.FullJoin)
				{
					result = JoinHelper.FullJoin(context.Columns, context.Items, list as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
				}
				else if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.LeftJoin)
				{
					result = JoinHelper.LeftJoin(context.Columns, context.Items, list as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
				}
				else if (joinType == QueryListElementAppliedStepJoinInfoJoinTypes.RightJoin)
				{
					result = JoinHelper.RightJoin(context.Columns, context.Items, list as ListElementInfo, leftKeyColumnNames.ToArray(), rightKeyColumnNames.ToArray());
				}
				else
				{
					throw new InvalidOperationException($"The join type '{joinType}' is currently not supported.");
				}

				if (result != null)
				{
					context.Columns = result.Columns;
					context.Items = result.Items;

					if ((shownJoinedColumnsList != null) && (shownJoinedColumnsList.Count > 0))
					{
						List<string> columnsToRemove = new();

						foreach (ListElementColumnInfo column in result.Columns)
						{
							if (!shownJoinedColumnsList.Contains(column.Name))
							{
								columnsToRemove.Add(column.Name);
							}
						}

						RemoveColumn(context, columnsToRemove);
					}
				}
			}
		}

		/// <summary>
		/// Appends each row of the other list as a new row built from this table's columns. Only
		/// values of columns that match by exact name and data type are copied, and the rest keep
		/// what CreateObjectElement gives them. A null list or null column collection adds nothing.
		/// </summary>
		public void Union(QueryListElementExecutionContext context, IListElement list)
		{
			context.CheckEditMode();

			if (list?.Columns?.Where(c => context.Columns.Any(i => i.Name.Equals(c.Name) && i.DataType == c.DataType)).ToArray() is ListElementColumnInfo[] unionColumns)
			{
				foreach (ObjectElementInfo item in list.Items)
				{
					ObjectElementInfo newItem = context.Columns.CreateObjectElement();
					foreach (ListElementColumnInfo c in unionColumns)
					{
						newItem.Properties[c.Name].Value = item.Properties[c.Name].Value;
					}

					context.Items.Add(newItem);
				}
			}
		}

		/// <summary>
		/// Sorts by the resolved columns in the given order, the first as the main key and the rest
		/// as tie-breakers. A missing or non-Descending entry in sortOrders means ascending, and a
		/// row lacking the cell sorts on null.
		/// </summary>
		public void Sort(QueryListElementExecutionContext context, List<string> columnNames, List<ListElementColumnInfoSortOrders> sortOrders)
		{
			context.CheckEditMode();

			if (TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columns))
			{
				if (sortOrders == null)
				{
					sortOrders = new List<ListElementColumnInfoSortOrders>();
				}

				IEnumerable<ObjectElementInfo> orderedList = context.Items.OfType<ObjectElementInfo>();

				for (int i = 0; i < columns.Count; i++)
				{
					// The column variable is declared inside the loop, so each deferred key
					// selector captures its own column. The sort only runs when the result is
					// enumerated below.
					ListElementColumnInfo column = columns[i];
					ListElementColumnInfoSortOrders currentSortOrder = (i >= sortOrders.Count || sortOrders[i] != ListElementColumnInfoSortOrders.Descending) ? (ListElementColumnInfoSortOrders.Ascending) : (ListElementColumnInfoSortOrders.Descending);

					// The starting sequence is not ordered, so the first column uses OrderBy and
					// every later one chains with ThenBy.
					if (orderedList is IOrderedEnumerable<ObjectElementInfo> orderedListEnumerable)
					{
						if (currentSortOrder == ListElementColumnInfoSortOrders.Ascending)
						{
							orderedList = orderedListEnumerable.ThenBy(e => e.Properties[column.Name]?.Value);
						}
						else
						{
							orderedList = orderedListEnumerable.ThenByDescending(e => e.Properties[column.Name]?.Value);
						}
					}
					else
					{
						if (currentSortOrder == ListElementColumnInfoSortOrders.Ascending)
						{
							orderedList = orderedList.OrderBy(e => e.Properties[column.Name]?.Value);
						}
						else
						{
							orderedList = orderedList.OrderByDescending(e => e.Properties[column.Name]?.Value);
						}
					}
				}

				ObjectElementInfoCollection items = new();

				orderedList.ForEach(item => items.Add(item));

				context.Items = items;
			}
		}

		/// <summary>
		/// The new columns are deserialized from the JSON variable named newColumnsVarName, which
		/// CreateScriptsUntilAppliedStep must have stored. A missing or unreadable variable is
		/// logged and leaves an empty column set. The rows are replaced only when row rowIndex has
		/// a non-empty string in columnName; otherwise the old rows remain under the new columns.
		/// jpath is evaluated as script first if it contains code.
		/// </summary>
		public void ParseTableFromJson(QueryListElementExecutionContext context, string columnName, int rowIndex, string jpath, int skipRows, string newColumnsVarName, int maxItems = 50, bool useFullPath = false)
		{
			context.CheckEditMode();

			ListElementColumnInfoCollection newColumns = new();
			// Retrieve columns variable from dictionary.
			try
			{
				newColumns = JsonHelper.DeserializeObject<ListElementColumnInfoCollection>(_jsonVariables[newColumnsVarName]);
			}
			catch (Exception exc)
			{
				LogHelper.Error($"Could not parse Columns JSON " + exc.Message);
			}

			context.Columns = newColumns; // Do not use context.AddColumns because a new empty collection should overwrite existing.

			if (!string.IsNullOrEmpty(columnName) && rowIndex >= 0)
			{
				if (rowIndex < context.Items.Count && context.Items[rowIndex].Properties.Any(r => r.Name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase)))
				{
					string data = context.Items[rowIndex].Properties[columnName].Value as string;

					if (!string.IsNullOrEmpty(data))
					{
						if (ScriptHelper.ContainsCode(jpath))
						{
							jpath = ScriptHelper.EvalText(jpath);
						}

						context.Items = JsonDataHelper.ParseTableFromJson(newColumns, data, jpath, skipRows, maxItems, useFullPath);
					}
				}
			}
		}

		/// <summary>
		/// Works like ParseTableFromJson, but parses the cell as XML, taking rows from elements
		/// with the given name. It has no path-evaluation or skip options.
		/// </summary>
		public void ParseTableFromXml(QueryListElementExecutionContext context, string columnName, int rowIndex, string elementName, string newColumnsVarName, int maxItems = 50)
		{
			context.CheckEditMode();

			ListElementColumnInfoCollection newColumns = new();
			try
			{
				newColumns = JsonHelper.DeserializeObject<ListElementColumnInfoCollection>(_jsonVariables[newColumnsVarName]);
			}
			catch (Exception exc)
			{
				LogHelper.Error("Could not parse XML columns " + exc.Message);
			}

			context.Columns = newColumns; // Do not use context.AddColumns because a new empty collection should overwrite existing.

			if (!string.IsNullOrEmpty(columnName) && rowIndex >= 0)
			{
				if (rowIndex < context.Items.Count && context.Items[rowIndex].Properties.Any(r => r.Name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase)))
				{
					string data = context.Items[rowIndex].Properties[columnName].Value as string;

					if (!string.IsNullOrEmpty(data))
					{
						context.Items = XmlDataHelper.ParseTableFromXml(newColumns, data, elementName, maxItems);
					}
				}
			}
		}

		/// <summary>
		/// Returns the Source of the first AddSource step, or null when there is none.
		/// </summary>
		public string GetBaseSourceName()
		{
			var step = AppliedSteps?.OfType<QueryListElementAppliedStepAddSourceInfo>();
			return step?.Select(s => s.Source)?.FirstOrDefault();
		}

		/// <summary>
		/// Returns the step-referenced sources followed by the extra sources, skipping repeats by
		/// exact, case-sensitive comparison.
		/// </summary>
		public string[] GetSources(bool checkStringFilter = false)
		{
			List<string> sources = new();

			sources.AddRange(GetReferencedSources(checkStringFilter));

			foreach (QueryListElementExtraSourceInfo src in ExtraSources)
			{
				if (!sources.Contains(src.Source))
				{
					sources.Add(src.Source);
				}
			}

			return sources.ToArray();
		}

		/// <summary>
		/// Collects the source names each step type refers to. A null lookup, join or union source
		/// is recorded as "". Date-filter operands with the "data." prefix contribute the name
		/// after it. Script references are scanned only with checkStringFilter, and only for steps
		/// not matched by an earlier branch of this chain.
		/// </summary>
		public string[] GetReferencedSources(bool checkStringFilter = false)
		{
			List<string> sources = new();

			foreach (QueryListElementAppliedStepInfo step in AppliedSteps)
			{
				if (step is QueryListElementAppliedStepAddSourceInfo addStep)
				{
					string src = addStep.Source;

					if (!sources.Contains(src))
					{
						sources.Add(src);
					}
				}
				else if (step is QueryListElementAppliedStepAddLookupColumnInfo addLookupStep)
				{
					string src = addLookupStep.LookupDataSourceName ?? string.Empty;

					if (!sources.Contains(src))
					{
						sources.Add(src);
					}
				}
				else if (step is QueryListElementAppliedStepJoinInfo joinStep)
				{
					string src = joinStep.RightSource ?? string.Empty;

					if (!sources.Contains(src))
					{
						sources.Add(src);
					}
				}
				else if (step is QueryListElementAppliedStepUnionInfo unionStep)
				{
					string src = unionStep.UnionSource ?? string.Empty;

					if (!sources.Contains(src))
					{
						sources.Add(src);
					}
				}
				else if (step is QueryListElementAppliedStepFilterByDateTimeColumnsInfo filterStep)
				{
					QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection rules = QueryListElementAppliedStepFilterByDateTimeColumnsInfoRuleCollection.Parse(filterStep.FilterList, false);

					foreach (QueryListElementAppliedStepFilterByDateTimeColumnsInfoRule rule in rules)
					{
						if (rule.Left.StartsWith("data."))
						{
							string src = rule.Left.Substring(5);

							if (!sources.Contains(src))
							{
								sources.Add(src);
							}
						}

						if (rule.Right.StartsWith("data."))
						{
							string src = rule.Right.Substring(5);

							if (!sources.Contains(src))
							{
								sources.Add(src);
							}
						}
					}
				}
				else if (step is IQueryListElementAppliedStepScriptDefined stepScript && checkStringFilter)
				{
					foreach (string script in stepScript.DefinedScripts.ToArray())
					{
						if (!string.IsNullOrWhiteSpace(script))
						{
							foreach (string src in ScriptHelper.TryExtractReferencedSources(script))
							{
								if (!string.IsNullOrWhiteSpace(src) && !sources.Contains(src))
								{
									sources.Add(src);
								}
							}
						}
					}
				}
			}

			return sources.ToArray();
		}

		/// <summary>
		/// Collects the sources named in every step's defined scripts. Each name is reported as the
		/// Name of the data element it resolves to, or unchanged if nothing resolves.
		/// </summary>
		public string[] GetReferencedScriptSources()
		{
			List<string> referencedSources = new();
			DataElementInfoCollection allDataElements = ObdenixProject.Package.Data.Elements;

			foreach (IQueryListElementAppliedStepScriptDefined definition in AppliedSteps.OfType<IQueryListElementAppliedStepScriptDefined>())
			{
				foreach (string script in definition.DefinedScripts.Where(s => !s.IsNullOrWhiteSpace()))
				{
					foreach (string source in ScriptHelper.GetReferencedSources(script, Name) ?? Array.Empty<string>())
					{
						if (!referencedSources.Contains(source))
						{
							DataElementInfo element = allDataElements[source];
							referencedSources.Add(element?.Name ?? source);
						}
					}
				}
			}

			return referencedSources.ToArray();
		}

		/// <summary>
		/// Narrows the direct and script references to those that resolve to other dataflows; Union
		/// also removes repeats.
		/// </summary>
		public string[] GetReferencedQuerySources()
		{
			DataElementInfoCollection allDataElements = ObdenixProject.Package.Data.Elements;

			IEnumerable<string> sources = GetReferencedSources()
				.Union(GetReferencedScriptSources()) // Some applied step classes are derived from IQueryListElementAppliedStepScriptDefined therefore reference element names can be undefined.
				.Where(s => allDataElements[s] is QueryListElementInfo);

			return sources.ToArray();
		}

		/// <summary>
		/// Renames a source throughout the definition, matching oldSource ignoring case. This
		/// covers step source fields, scripts, extra sources and Path. Both names must be non-blank
		/// and differ.
		/// </summary>
		public void ReplaceSource(string oldSource, string newSource)
		{
			if (StringExtensions.IsNotNullOrWhiteSpace(oldSource) && StringExtensions.IsNotNullOrWhiteSpace(newSource) && oldSource != newSource)
			{
				foreach (QueryListElementAppliedStepInfo step in AppliedSteps)
				{
					if (step is QueryListElementAppliedStepAddSourceInfo addStep)
					{
						if (string.Equals(addStep.Source, oldSource, StringComparison.OrdinalIgnoreCase))
						{
							addStep.Source = newSource;
						}
					}
					else if (step is QueryListElementAppliedStepAddLookupColumnInfo addLookupStep)
					{
						if (string.Equals(addLookupStep.LookupDataSourceName, oldSource, StringComparison.OrdinalIgnoreCase))
						{
							addLookupStep.LookupDataSourceName = newSource;
						}
					}
					else if (step is QueryListElementAppliedStepJoinInfo joinStep)
					{
						if (string.Equals(joinStep.RightSource, oldSource, StringComparison.OrdinalIgnoreCase))
						{
							joinStep.RightSource = newSource;
						}
					}
					else if (step is QueryListElementAppliedStepUnionInfo unionStep)
					{
						if (string.Equals(unionStep.UnionSource, oldSource, StringComparison.OrdinalIgnoreCase))
						{
							unionStep.UnionSource = newSource;
						}
					}

					// Checked separately from the chain above, so a typed step that also defines
					// scripts gets its scripts rewritten too.
					if (step is IQueryListElementAppliedStepScriptDefined stepScript)
					{
						string[] definedScripts = stepScript.DefinedScripts.ToArray();

						for (int i = 0; i < definedScripts.Length; i++)
						{
							string script = definedScripts[i];

							if (StringExtensions.IsNotNullOrWhiteSpace(script))
							{
								if (ScriptHelper.TryReplaceReferencedSource(script, null, oldSource, newSource, out string replacedScript))
								{
									stepScript.SetDefinedScript(i, replacedScript, oldSource, newSource);
								}
							}
						}
					}
				}

				foreach (QueryListElementExtraSourceInfo src in ExtraSources)
				{
					if (src.Source.Equals(oldSource, StringComparison.OrdinalIgnoreCase))
					{
						src.Source = newSource;
					}
				}

				if (Path.Equals(oldSource, StringComparison.OrdinalIgnoreCase))
				{
					Path = newSource;
				}
			}
		}

		/// <summary>
		/// The single-name form resolves one column and returns false when the name is blank or
		/// unknown.
		/// </summary>
		private bool TryGetRelevantColumns(QueryListElementExecutionContext context, string columnName, out ListElementColumnInfo column)
		{
			return (column = (TryGetRelevantColumns(context, [columnName], out var res) ? res[0] : null)) != null;
		}

		/// <summary>
		/// Resolves names to the context's columns in the given order, skipping blank names,
		/// unknown names and repeats. It returns false when nothing resolves, and callers then
		/// leave the table unchanged.
		/// </summary>
		private bool TryGetRelevantColumns(QueryListElementExecutionContext context, List<string> columnNames, out List<ListElementColumnInfo> columns)
		{
			columns = new();

			if (columnNames?.Count > 0)
			{
				foreach (string n in columnNames.Where(n => !n.IsNullOrWhiteSpace()))
				{
					ListElementColumnInfo c = context.Columns[n];

					if (c != null && !columns.Contains(c))
					{
						columns.Add(c);
					}
				}
			}

			return columns.Count > 0;
		}

		/// <summary>
		/// Keeps only the names DataSourceHelper accepts. The result can be shorter than the input,
		/// which is why callers compare counts afterwards.
		/// </summary>
		private bool TryGetValidColumnNames(List<string> columnNames, out List<string> validColumnNames)
		{
			if (columnNames?.Count > 0)
			{
				validColumnNames = columnNames.Where(n => DataSourceHelper.IsValidColumnName(n)).ToList();
			}
			else
			{
				validColumnNames = new();
			}

			return validColumnNames.Count > 0;
		}

		/// <summary>
		/// Does nothing if the format is empty, does not parse, parses to a type not listed, or no
		/// column resolves. Otherwise it converts every text cell in the chosen columns and skips
		/// other cell types and null rows.
		/// </summary>
		private void Format(QueryListElementExecutionContext context, List<string> columnNames, string format, params FormatConverterTypes[] types)
		{
			context.CheckEditMode();

			if (format.IsNullOrEmpty())
			{
				return;
			}

			FormatConverter converter = FormatConverter.Parse(format);
			if (converter == null || !types.Contains(converter.Type))
			{
				return;
			}

			if (!TryGetRelevantColumns(context, columnNames, out List<ListElementColumnInfo> columns))
			{
				return;
			}

			foreach (ObjectElementInfo item in context.Items)
			{
				if (item is not null)
				{
					foreach (DataElementInfo element in columns.Select(column => item.Properties[column.Name]))
					{
						if (element is DataElementInfo<string> textElement)
						{
							if (textElement.Value is string text)
							{
								textElement.Value = converter.Convert(text);
							}
						}
					}
				}
			}
		}

		#endregion
	}
}
