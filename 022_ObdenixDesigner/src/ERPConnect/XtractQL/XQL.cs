/*
 * Runs XtractQL command text against an SAP connection and stores every result in the shared Data
 * dictionary. Execute parses the text, or takes an already parsed result, then opens the
 * connection or checks that it is open. It then dispatches each command in order to a handler for
 * ABAP queries, BW queries, table reads, MDX, RFC function calls, reports or DESCRIBE metadata
 * lookups. Handlers write their output through TransmitIntoOutput under the command's INTO key, or
 * RETVAL when none is given. Values already in Data can feed later commands as "@" variables or
 * function parameters, and validation problems go through Abort, which always throws XQLException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;

using ERPConnect;
using ERPConnect.Queries;
using ERPConnect.Utils;
using ERPConnect.BW;
using ERPConnect.XtractQL.Helpers;


namespace ERPConnect.XtractQL {
    /// <summary>
    /// Holds the connection, the variable and result store, and the list of output keys. One
    /// instance can run several Execute calls: Data keeps its contents between them, while
    /// KeysOutput is reset at the start of each run.
    /// </summary>
    public sealed class XQL {
        /// <summary>
        /// Runs once per application domain, before the first XQL instance is created or any static
        /// member is used, so the library call inside happens before any command work.
        /// </summary>
        static XQL() {
            LIC.SetLic("YOUR-LICENSE-KEY");
        }

        /// <summary>
        /// Execute reads this once per run; a null value makes Execute abort before any command is
        /// sent.
        /// </summary>
        public R3Connection Connection { get; set; }

        /// <summary>
        /// Input variables and outputs, keyed by name. Handlers read "@" variables and function
        /// parameters from it and write their results into it. Execute never clears it, so values
        /// from an earlier run stay visible until a later command overwrites the same key.
        /// </summary>
        public XQLData Data { get; }

        /// <summary>
        /// Names written during the most recent Execute, excluding RETVAL. Each name appears once,
        /// in the order it was first written.
        /// </summary>
        public StringCollection KeysOutput { get; }
        public string DebugValueStringContainer { get; set; } = string.Empty;

        /// <summary>
        /// Leaves Connection null, so it must be assigned before Execute or the run aborts with "No
        /// connection data defined."
        /// </summary>
        public XQL() {
            this.Connection = null;
            this.Data = new XQLData();
            this.KeysOutput = new StringCollection();
        }

        public XQL(R3Connection connection) {
            this.Connection = connection;
            this.Data = new XQLData();
            this.KeysOutput = new StringCollection();
        }

        /// <summary>
        /// The given data object is stored by reference, so a caller can seed variables before
        /// Execute and read the results from the same object afterwards.
        /// </summary>
        public XQL(R3Connection connection, XQLData data) {
            this.Connection = connection;
            this.Data = data;
            this.KeysOutput = new StringCollection();
        }

        /// <summary>
        /// Public entry point: parses the text and lets this run open and close the connection
        /// itself.
        /// </summary>
        public void Execute(string query) {
            this.Execute(query, (ParserResult)null, true);
        }

        /// <summary>
        /// With handleConnection false the connection must already be open, and it is left open
        /// afterwards.
        /// </summary>
        internal void Execute(string query, bool handleConnection) {
            this.Execute(query, null, handleConnection);
        }

        /// <summary>
        /// Runs commands from an already parsed result; the query text is passed as null so that
        /// the parser is skipped.
        /// </summary>
        internal void Execute(ParserResult parserResult, bool handleConnection) {
            this.Execute(null, parserResult, handleConnection);
        }

        /// <summary>
        /// Shared path of all overloads. When both inputs are given the query text wins, and
        /// parserResult is only used when the text is null or empty. An ERPException from parsing,
        /// connection handling or any command is rethrown as XQLException with the original kept as
        /// the inner exception.
        /// </summary>
        private void Execute(string query, ParserResult parserResult, bool handleConnection) {
            try {
                // Reset first so that KeysOutput reflects only this run, even when the run fails
                // early.
                this.KeysOutput.Clear();
                // Both inputs empty is the only case rejected here; an empty command list is
                // caught after parsing.
                if (string.IsNullOrEmpty(query) && parserResult == null) {
                    throw new ArgumentNullException("query");
                }
                ParserResult result;
                if (string.IsNullOrEmpty(query)) {
                    result = parserResult;
                } else {
                    // Parse errors surface from here, before any connection is opened or pinged.
                    var parser = new Parser(new Tokenizer(query));
                    parser.Parse();
                    result = parser.Result;
                }
                R3Connection connection = this.Connection;

                // Abort always throws, so execution never reaches Open or Ping with a null
                // connection.
                if (connection == null) {
                    this.Abort("No connection data defined.");
                }
                if (result.Commands == null || result.Commands.Count == 0) {
                    this.Abort("No SELECT or EXECUTE commands are defined.");
                }
                // With handleConnection true this run owns the connection: it opens it here, and
                // the finally block below closes it. With false the caller owns it, and Ping must
                // succeed or the run stops with InvalidOperationException before any command is
                // sent.
                if (handleConnection) {
                    connection.Open();
                } else {
                    if (!connection.Ping()) {
                        throw new InvalidOperationException("The parameter 'handleConnection' is set to false and the given R3 connection is not in open status (XtractQL.Execute)");
                    }
                }
                // Commands run in order and share Data, so a later command can read an earlier
                // command's INTO key as an "@" variable. The first failure stops the run, and a
                // connection opened by this run is still closed.
                try {
                // The type tests run in a fixed order. Anything that is not MDX, Function, Report
                // or Describe is cast to Select, and that cast throws InvalidCastException for any
                // other type.
                foreach (object command in result.Commands) {
                    MDX mdx = command as MDX;
                    Function function = command as Function;
                    Report report = command as Report;
                    Describe describe = command as Describe;
                    if (mdx != null) {
                        this.ExecuteMDX(connection, mdx);
                    } else if (function != null) {
                        this.ExecuteFunction(connection, function);
                    } else if (report != null) {
                        this.ExecuteReport(connection, report);
                    } else if (describe != null) {
                        this.ExecuteDescribe(connection, describe);
                    } else {
                        // Select.Type chooses the backend: Query for ABAP queries, QueryBW for BW
                        // cubes, and every other type falls through to a direct table read.
                        Select select = (Select)command;
                        if (select.Type == Select.Types.Query) {
                            this.ExecuteQuery(connection, select);
                        } else if (select.Type == Select.Types.QueryBW) {
                            this.ExecuteQueryBW(connection, select);
                        } else {
                            this.ExecuteTable(connection, select);
                        }
                    }
                }
                } finally {
                    // Close is only called when this run opened the connection and Ping reports
                    // that it still answers. A connection owned by the caller is never closed
                    // here.
                    if (handleConnection && connection.Ping()) {
                        connection.Close();
                    }
                }
            } catch (ERPException x) {
                throw new XQLException(x.Message, x);
            }
        }

        #region Process "SELECT.."

        #region Query Handling

        /// <summary>
        /// Runs an ABAP query named as workspace|usergroup|name; for example 'G|GRP1|Q1' selects
        /// the global workspace, user group GRP1 and query Q1. It applies ranges, variant, row
        /// limit and options, executes the query, and stores the result table under the INTO key.
        /// It then renames, drops and reorders columns so that the stored table matches the
        /// requested field list.
        /// </summary>
        private void ExecuteQuery(R3Connection connection, Select select) {
            // Split gives exactly three parts only when the name holds two '|' characters, so
            // names like 'G|Q1' or 'G|A|B|C' abort.
            string[] nameElements = select.Name.Split('|');
            if (nameElements.Length != 3) {
                this.Abort("Name of SELECT-QUERY '{0}' is not defined correctly.", select.Name);
            }
            if (nameElements[0] != "G" && nameElements[0] != "S") {
                this.Abort("Work space of SELECT-QUERY '{0}' must be either 'G' for global workspace or 'S' for standard workspace.", select.Name);
            }
            // After the check above only 'G' and 'S' remain, so anything other than 'G' means the
            // standard workspace.
            WorkSpace workSpace = nameElements[0] == "G" ? WorkSpace.Global : WorkSpace.Standard;
            string userGroup = nameElements[1];
            string name = nameElements[2];

            Query query = connection.CreateQuery(workSpace, userGroup, name);

            // queryFieldIndex maps each requested field name to its position in query.Fields, and
            // that position is later used as the column index in the result table. allQueryFields
            // is only filled when no field list is given.
            Hashtable queryFieldIndex = new Hashtable();
            StringCollection allQueryFields = new StringCollection();

            // Matching is case-sensitive. A field listed twice aborts, and so does a field missing
            // from the query metadata, so every entry in select.Fields ends up with exactly one
            // index.
            if (select.Fields.Count > 0) {
                foreach (string queryField in select.Fields) {
                    bool hit = false;
                    int index = 0;
                    foreach (QueryField field in query.Fields) {
                        if (string.Compare(field.Name, queryField, false) == 0) {
                            if (queryFieldIndex.ContainsKey(queryField)) {
                                this.Abort("Output field '{0}' is defined multiple for SELECT-QUERY '{1}'.", queryField, select.Name);
                            }
                            queryFieldIndex.Add(queryField, index);
                            hit = true;
                            break;
                        }
                        index++;
                    }
                    if (!hit) {
                        this.Abort("Output field '{0}' does not exist for SELECT-QUERY '{1}'.", queryField, select.Name);
                    }
                }
            } else {
                foreach (QueryField field in query.Fields) {
                    allQueryFields.Add(field.Name);
                }
            }
            // Each range key is compared case-sensitively with both FieldName and Name of every
            // selection parameter, and the range is added to every parameter that matches. A key
            // that matches no parameter is ignored without error. Low and high values go through
            // PrepareRangeValue, so '@' values are replaced from Data.
            foreach (DictionaryEntry pair in select.Ranges) {
                string key = pair.Key.ToString();
                foreach (Range range in (ArrayList)pair.Value) {
                    foreach (QuerySelectionParameter parameter in query.SelectionParameters) {
                        if (string.Compare(parameter.FieldName, key, false) == 0 || string.Compare(parameter.Name, key, false) == 0) {
                            parameter.AddRange(this.ToSign(range.Sign), this.ToRangeOption(range.Option), this.PrepareRangeValue(select.Name, range.LowValue), this.PrepareRangeValue(select.Name, range.HighValue));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(select.Variant)) {
                query.Variant = select.Variant;
            }
            // Top 0 means no limit and becomes int.MaxValue - 1 (2147483646); any other Top is
            // passed unchanged.
            query.MaxRows = (select.Top == 0) ? int.MaxValue - 1 : select.Top;

            // ContainsKey looks up the option under the names in ExternalRepresentationKeyNames
            // and returns the key it found. The text 'TRUE' in any letter case turns the flag on,
            // and any other text explicitly turns it off.
            if (select.WithOptions.ContainsKey(ERPConnect.XtractQL.WithOptions.ExternalRepresentationKeyNames, out string withOptionsKey)) {
                var value = select.WithOptions[withOptionsKey];
                query.ExternalRepresentation = value.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
            }

            query.Execute();

            // The result table is stored first and then read back from Data and changed in place,
            // so the renames and drops below affect the object that Data holds.
            string into = string.IsNullOrEmpty(select.Into) ? "RETVAL" : select.Into;
            this.TransmitIntoOutput(into, query.Result);
            DataTable queryResult = (DataTable)this.Data[into];
            if (select.Fields.Count > 0) {
                var dropColumns = new ArrayList();
                var positions = new Hashtable();
                // Renames the result column at each field's metadata index to its alias. For
                // example, with metadata fields A, B, C and a request for C AS C2 and A, column 2
                // becomes C2 and column 0 stays A. This relies on the result columns following the
                // order of query.Fields.
                for (int index = 0; index < select.Fields.Count; index++) {
                    queryResult.Columns[(int)queryFieldIndex[select.Fields[index]]].ColumnName = select.FieldsAs[index];
                }
                // Columns to drop are collected first and removed afterwards, because removing
                // inside the index loop would shift the later indexes. In the example, column 1
                // (B) is dropped.
                for (int index = 0; index < queryResult.Columns.Count; index++) {
                    if (!queryFieldIndex.ContainsValue(index)) {
                        dropColumns.Add(queryResult.Columns[index]);
                    }
                }
                foreach (DataColumn dc in dropColumns) {
                    if (queryResult.Columns.CanRemove(dc)) {
                        queryResult.Columns.Remove(dc);
                    }
                }
                // Each remaining column is moved to the position its name has in FieldsAs. In the
                // example, C2 goes to 0 and A to 1, which reverses the metadata order as
                // requested.
                foreach (DataColumn dc in queryResult.Columns) {
                    positions.Add(dc.ColumnName, select.FieldsAs.IndexOf(dc.ColumnName));
                }
                foreach (DictionaryEntry de in positions) {
                    queryResult.Columns[de.Key.ToString()].SetOrdinal((int)de.Value);
                }
            } else {
                // Without a field list every metadata field is expected as a column, in the same
                // order. A count mismatch aborts rather than mislabel columns. Each column gets
                // the metadata name as both ColumnName and Caption.
                if (allQueryFields.Count != queryResult.Columns.Count) {
                    this.Abort("The number of fields in the meta data is not matching the number of columns in the result data table for SELECT-QUERY '{0}'.", select.Name);
                }
                int index = 0;
                foreach (string newName in allQueryFields) {
                    queryResult.Columns[index].Caption = queryResult.Columns[index].ColumnName = newName;
                    index++;
                }
            }
        }

        private string PrepareRangeValue(string query, string value) {
            if (value == null) {
                return string.Empty;
            }
            if (!value.StartsWith("@")) {
                return value;
            }
            string variableName = value.Substring(1);
            if (this.Data.ContainsKey(variableName)) {
                return (this.Data[variableName] ?? string.Empty).ToString();
            } else {
                this.Abort("Defined variable '{0}' not found in passed parameter collection for SELECT-QUERY '{1}'.", value, query);
                return string.Empty;
            }
        }

        #endregion

        #region QueryBW Handling

        /// <summary>
        /// Runs a BW query cube. With no field list, every dimension and measure is selected.
        /// Otherwise each requested element is matched to a dimension, a dimension property or a
        /// measure, and remembered together with its alias. Variables are then filled from the
        /// ranges, the cube is executed, the result is stored under the INTO key, and columns are
        /// renamed and reordered to match the field list.
        /// </summary>
        private void ExecuteQueryBW(R3Connection connection, Select select) {
            BWCube cube = connection.CreateBWCube(select.Name);
            // OrderedDictionary keeps insertion order, which the renaming step relies on. Aliases
            // are assigned to dimensions first, then properties, then measures, each group in the
            // order its fields were listed.
            OrderedDictionary dimensionFields = new OrderedDictionary();
            OrderedDictionary propertyFields = new OrderedDictionary();
            OrderedDictionary measureFields = new OrderedDictionary();

            if (select.Fields.Count == 0) {
                foreach (Dimension dimension in cube.Dimensions) {
                    dimension.SelectForFlatMDX = true;
                }
                foreach (Dimension measure in cube.Measures) {
                    measure.SelectForFlatMDX = true;
                }
            } else {
                int index1 = 0;
                // index1 follows the position in select.Fields, so FieldsAs[index1] is the alias
                // for the element being matched.
                foreach (string splitElement in select.Fields) {
                    bool hit = false;
                    foreach (Dimension dimension in cube.Dimensions) {
                        // An element is split on '-' or '.'. 'DIM' selects the whole dimension,
                        // and 'DIM.PROP' or 'DIM-PROP' selects property PROP of dimension DIM.
                        // Dimension and property names compare case-sensitively, and property
                        // names are compared with surrounding '[' and ']' removed.
                        string[] items = splitElement.Split(new char[] { '-', '.' });
                        if (string.Compare(dimension.Name, items[0], false) == 0) {
                            if (items.Length == 1) {
                                if (dimensionFields.Contains(splitElement)) {
                                    this.Abort("Output field '{0}' is defined multiple for SELECT-BWQUERY '{1}'.", splitElement, select.Name);
                                }
                                dimensionFields.Add(splitElement, select.FieldsAs[index1]);
                                dimension.SelectForFlatMDX = true;
                                hit = true;
                                break;
                            }
                            foreach (Property property in dimension.Properties) {
                                if (string.Compare(property.Name.Trim("[]".ToCharArray()), items[1], false) == 0) {
                                    if (propertyFields.Contains(splitElement)) {
                                        this.Abort("Output field '{0}' is defined multiple for SELECT-BWQUERY '{1}'.", splitElement, select.Name);
                                    }
                                    propertyFields.Add(splitElement, select.FieldsAs[index1]);
                                    property.SelectForFlatMDX = true;
                                    hit = true;
                                    break;
                                }
                            }
                            // Once the dimension name has matched, the dimension loop stops even
                            // when no property matched. In that case hit stays false and the whole
                            // element is tried as a measure name next.
                            break;
                        }
                    }
                    // Measures are matched on the full element text, so a measure name that
                    // contains '-' or '.' still matches here.
                    if (!hit) {
                        foreach (Dimension measure in cube.Measures) {
                            if (string.Compare(measure.Name, splitElement, false) == 0) {
                                if (measureFields.Contains(splitElement)) {
                                    this.Abort("Output field '{0}' is defined multiple for SELECT-BWQUERY '{1}'.", splitElement, select.Name);
                                }
                                measureFields.Add(splitElement, select.FieldsAs[index1]);
                                measure.SelectForFlatMDX = true;
                                hit = true;
                                break;
                            }
                        }
                    }
                    // An element that is neither a dimension, a property nor a measure aborts the
                    // whole command.
                    if (!hit) {
                        this.Abort("Dimension, property or measure '{0}' does not exist for SELECT-BWQUERY '{1}'.", splitElement, select.Name);
                    }
                    index1++;
                }
            }

            // Each range key must name a cube variable, compared case-sensitively. The variable's
            // selection type decides which ranges are accepted, and values are used as written,
            // with no '@' substitution. An unknown variable, a selection type other than the three
            // handled, or rejected ranges all abort. For an unknown variable, the type text in the
            // message is empty.
            foreach (DictionaryEntry pair in select.Ranges) {
                bool hit = false;
                string info = string.Empty;
                string key = pair.Key.ToString();
                foreach (BWVariable queryVariable in cube.Variables) {
                    if (string.Compare(key, queryVariable.Name, false) == 0) {
                        info = queryVariable.SelectionType.ToString();
                        switch (queryVariable.SelectionType) {
                            case BWVariableSelectionType.SingleValue:
                                hit = this.PrepareForSelectionTypeSingle(queryVariable, (ArrayList)pair.Value);
                                break;
                            case BWVariableSelectionType.IntervalValue:
                                hit = this.PrepareForSelectionTypeInterval(queryVariable, (ArrayList)pair.Value);
                                break;
                            case BWVariableSelectionType.ComplexRange:
                                hit = this.PrepareForSelectionTypeComplex(queryVariable, (ArrayList)pair.Value);
                                break;
                        }
                        break;
                    }
                }
                if (!hit) {
                    this.Abort("Variable definition '{0}' for SELECT-BWQUERY '{1}' is not valid because of selection type '{2}'.", pair.Key.ToString(), select.Name, info);
                }
            }

            // The returned table is stored before the renaming below, so the stored object is the
            // one that gets renamed.
            DataTable queryResult = cube.Execute();

            string into = string.IsNullOrEmpty(select.Into) ? "RETVAL" : select.Into;
            this.TransmitIntoOutput(into, queryResult);
            // For example, take fields P.X AS PX, M1 and D1, where P and D1 are dimensions and M1
            // is a measure. Columns are named D1, PX, M1 in group order and then moved to
            // positions 2, 0 and 1, following FieldsAs. This relies on the cube result listing
            // dimension, property and measure columns in that order.
            if (select.Fields.Count > 0) {
                DataTable result = (DataTable)this.Data[into];
                int index = 0;
                Hashtable positions = new Hashtable();
                foreach (DictionaryEntry pair in dimensionFields) {
                    result.Columns[index++].ColumnName = pair.Value.ToString();
                }
                foreach (DictionaryEntry pair in propertyFields) {
                    result.Columns[index++].ColumnName = pair.Value.ToString();
                }
                foreach (DictionaryEntry pair in measureFields) {
                    result.Columns[index++].ColumnName = pair.Value.ToString();
                }
                foreach (DataColumn dc in result.Columns) {
                    positions.Add(dc.ColumnName, select.FieldsAs.IndexOf(dc.ColumnName));
                }
                foreach (DictionaryEntry de in positions) {
                    result.Columns[de.Key.ToString()].SetOrdinal((int)de.Value);
                }
            }
        }

        /// <summary>
        /// Single-value variables accept exactly one range whose option is EQ, NE, GE, GT, LE or
        /// LT. Zero or several ranges, or a BT or MP range, return false, and the caller aborts.
        /// </summary>
        private bool PrepareForSelectionTypeSingle(BWVariable var, ArrayList ranges) {
            if (ranges.Count == 1) {
                Range range = (Range)ranges[0];
                if (range.Option == Range.Options.EQ || range.Option == Range.Options.NE || range.Option == Range.Options.GE || range.Option == Range.Options.GT || range.Option == Range.Options.LE || range.Option == Range.Options.LT) {
                    var.SingleRange.Sign = this.ToSign(range.Sign);
                    var.SingleRange.Option = this.ToRangeOption(range.Option);
                    var.SingleRange.LowValue = range.LowValue;
                    var.SingleRange.HighValue = range.HighValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Interval variables accept exactly one range with any option and copy it into
        /// SingleRange, just as in the single-value case.
        /// </summary>
        private bool PrepareForSelectionTypeInterval(BWVariable var, ArrayList ranges) {
            if (ranges.Count == 1) {
                Range range = (Range)ranges[0];
                var.SingleRange.Sign = this.ToSign(range.Sign);
                var.SingleRange.Option = this.ToRangeOption(range.Option);
                var.SingleRange.LowValue = range.LowValue;
                var.SingleRange.HighValue = range.HighValue;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Complex ranges accept any number of ranges, including none, and each one is appended to
        /// ComplexRanges. This case never rejects its input.
        /// </summary>
        private bool PrepareForSelectionTypeComplex(BWVariable var, ArrayList ranges) {
            foreach (Range range in ranges) {
                var.ComplexRanges.Add(new ERPConnect.Queries.Range(this.ToSign(range.Sign), this.ToRangeOption(range.Option), range.LowValue, range.HighValue));
            }
            return true;
        }
        #endregion

        #region Table Handling
        /// <summary>
        /// Reads a table directly. Top and Skip set the row count and the rows to skip, '@'
        /// variables in the WHERE text are substituted, requested fields are added in list order,
        /// and an optional custom read function can be set. The result is stored under INTO, and
        /// columns whose names appear in the field list are renamed to their aliases.
        /// </summary>
        private void ExecuteTable(R3Connection connection, Select select) {
            ReadTable reader = new ReadTable(connection);
            reader.TableName = select.Name;
            reader.RowCount = select.Top;
            reader.RowSkip = select.Skip;

            if (!string.IsNullOrEmpty(select.WhereClause)) {
                string whereClause = select.WhereClause;
                // Every listed variable must exist in Data; the first missing one aborts before
                // the reader runs.
                if (select.WhereClauseVariables.Count > 0) {
                    foreach (string variableName in select.WhereClauseVariables) {
                        if (!this.Data.ContainsKey(variableName)) {
                            this.Abort("Defined variable '{0}' not found in passed parameter collection for SELECT-TABLE '{1}'.", variableName, select.Name);
                        }
                        // Each "@name" in the WHERE text is replaced with the variable's text,
                        // with single quotes doubled for the literal. The substitution works on a
                        // local copy, so the parsed command keeps its placeholders for later runs.
                        // Replace is a plain text replace, so "@A" also
                        // changes the start of "@AB".
                        whereClause = whereClause.Replace("@" + variableName, (this.Data[variableName] ?? string.Empty).ToString().Replace("'", "''"));
                    }
                }



                reader.WhereClause = whereClause;
            }
            if (select.Fields.Count > 0) {
                foreach (string column in select.Fields) {
                    reader.AddField(column);
                }
            }
            // Count is checked first, so the key lookup only runs when options were given. The
            // value under the matched key is passed to SetCustomFunctionName.
            if (select.WithOptions.Count > 0 && select.WithOptions.ContainsKey(ERPConnect.XtractQL.WithOptions.CustomFunctionKeyNames, out string withOptionsKey)) {
                reader.SetCustomFunctionName(select.WithOptions[withOptionsKey]);
            }

            reader.Run();

            string into = string.IsNullOrEmpty(select.Into) ? "RETVAL" : select.Into;
            this.TransmitIntoOutput(into, reader.Result);
            if (select.Fields.Count > 0) {
                DataTable result = (DataTable)this.Data[into];
                foreach (DataColumn column in result.Columns) {
                    // IndexOf on the StringCollection is case-sensitive, so a returned column
                    // whose name differs in case from the requested field keeps its original name.
                    int index = select.Fields.IndexOf(column.ColumnName);
                    if (index > -1) {
                        column.ColumnName = select.FieldsAs[index];
                    }
                }
            }
        }

        #endregion

        #region MDX Handling
        /// <summary>
        /// Sends the MDX text unchanged, with no '@' substitution, and stores the result under
        /// INTO.
        /// </summary>
        private void ExecuteMDX(R3Connection connection, MDX mdx) {
            MDXExecuter executer = new MDXExecuter(connection);
            executer.MDX = mdx.Query;
            executer.Execute();
            string into = string.IsNullOrEmpty(mdx.Into) ? "RETVAL" : mdx.Into;
            this.TransmitIntoOutput(into, executer.Result);
        }
        #endregion

        #region Function Handling

        /// <summary>
        /// Calls an RFC function in three phases. The Prepare methods check the mapped parameters
        /// and copy values from literals or Data into the function, Execute runs it, and the
        /// Process methods copy returned values into Data under each parameter's INTO name. Exports
        /// are what the call sends and Imports what it receives. Imports are prepared only to check
        /// them before the call.
        /// </summary>
        private void ExecuteFunction(R3Connection connection, Function function) {
            RFCFunction function2 = connection.CreateFunction(function.Name);

            this.PrepareImports(function2.Imports, function);
            this.PrepareExports(function2.Exports, function);
            this.PrepareChangings(function2.Changings, function);
            this.PrepareTables(function2.Tables, function);

            function2.Execute();
            this.ProcessImports(function2.Imports, function);
            this.ProcessChangings(function2.Changings, function);
            this.ProcessTables(function2.Tables, function);
        }

        #region ImportParameter Handling
        /// <summary>
        /// Only checks, and writes nothing to the function. Each mapped import must name a function
        /// import, compared without case. Without an element, any such parameter is accepted. With
        /// an element, the parameter must be a structure that contains it: a non-structure aborts,
        /// and a missing element or name throws the 'not defined correctly' error.
        /// </summary>
        private void PrepareImports(RFCParameterCollection imports, Function function) {
            if (function.Imports == null) {
                return;
            }
            foreach (DictionaryEntry pair in function.Imports) {
                bool found = false;
                FunctionParameter parameter = (FunctionParameter)pair.Value;
                foreach (RFCParameter realParameter in imports) {
                    if (parameter.Name.Equals(realParameter.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        if (parameter.Element == null) {
                            found = true;
                            break;
                        }
                        if (realParameter.IsStructure()) {
                            found = this.IsElementPartOfStructure(realParameter.ToStructure().Columns, parameter.Element);
                            break;
                        }
                        this.Abort("Could not match '{0}' with parameter '{1}' for EXECUTE command '{2}'.", parameter.Key, realParameter.Name, function.Name);
                        break;
                    }
                }
                if (!found) {
                    throw new XQLException(string.Format("Import parameter '{0}' for EXECUTE command '{1}' is not defined correctly or does not exist for the function.", parameter.Key, function.Name));
                }
            }
        }
        #endregion

        #region ExportParameter Handling

        /// <summary>
        /// Fills each mapped export from a literal scalar, a literal table or a Data variable.
        /// Names match without case, and a mapping that names no export throws after the inner
        /// loop.
        /// </summary>
        private void PrepareExports(RFCParameterCollection exports, Function function) {
            if (function.Exports == null) {
                return;
            }
            foreach (DictionaryEntry pair in function.Exports) {
                bool found = false;
                FunctionParameter parameter = (FunctionParameter)pair.Value;
                foreach (RFCParameter realParameter in exports) {
                    if (parameter.Name.Equals(realParameter.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        if (parameter.Element == null) {
                            // A whole structure cannot take a literal scalar. From a variable, a
                            // Hashtable fills fields by key and a DataTable fills them from its
                            // first row. A missing variable, or one of any other type, throws.
                            if (realParameter.IsStructure()) {
                                if (parameter.Scalar != null) {
                                    throw new XQLException("Could not assign scalar value to structural parameter '{0}' for EXECUTE command '{1}'.", realParameter.Name, function.Name);
                                }
                                object value = this.Data.ContainsKey(parameter.Variable) ? this.Data[parameter.Variable] : null;
                                if (value is Hashtable) {
                                    this.PrepareParameterFromHashtable(realParameter, (Hashtable)value);
                                } else if (value is DataTable) {
                                    this.PrepareParameterFromDataTable(realParameter, (DataTable)value);
                                } else {
                                    throw new XQLException("Could not assign scalar variable to structural parameter '{0}' for EXECUTE command '{1}'.", realParameter.Name, function.Name);
                                }
                            } else if (parameter.Table != null) {
                                RFCTable currentTable = realParameter.ParamValue as RFCTable;
                                if (parameter.Table is NTable) {
                                    this.PrepareParameterFromNTable(currentTable, (NTable)parameter.Table);
                                } else if (parameter.Table is DataTable) {
                                    this.PrepareParameterFromDataTable(currentTable, (DataTable)parameter.Table);
                                }
                            } else if (parameter.Scalar != null) {
                                realParameter.ParamValue = parameter.Scalar;
                            } else if (parameter.Variable != null) {
                                object variable = this.Data.ContainsKey(parameter.Variable) ? this.Data[parameter.Variable] : null;
                                if (realParameter.IsTable()) {
                                    RFCTable currentTable = realParameter.ParamValue as RFCTable;
                                    if (parameter.Table is NTable) {
                                        this.PrepareParameterFromNTable(currentTable, (NTable)parameter.Table);
                                    } else if (variable is DataTable) {
                                        this.PrepareParameterFromDataTable(currentTable, (DataTable)variable);
                                    }
                                } else {
                                    realParameter.ParamValue = this.PrepareParameterFromScalar(variable, realParameter.Name);
                                }
                            } else {
                                throw new XQLException();
                            }
                        } else if (realParameter.IsStructure()) {
                            if (!this.IsElementPartOfStructure(realParameter.ToStructure().Columns, parameter.Element)) {
                                throw new XQLException("Defined structual element '{0}' is not valid for parameter '{1}' and EXECUTE command '{2}'.", parameter.Element, realParameter.Name, function.Name);
                            }
                            RFCStructure assignTo = realParameter.ToStructure();
                            if (parameter.Scalar != null) {
                                assignTo[parameter.Element] = parameter.Scalar;
                            } else if (parameter.Variable != null) {
                                assignTo[parameter.Element] = this.PrepareParameterFromScalar(this.Data.ContainsKey(parameter.Variable) ? this.Data[parameter.Variable] : null, realParameter.Name);
                            } else if (parameter.Table != null) {
                                RFCTable currentTable = assignTo[parameter.Element] as RFCTable;
                                if (parameter.Table is NTable) {
                                    this.PrepareParameterFromNTable(currentTable, (NTable)parameter.Table);
                                } else if (parameter.Table is DataTable) {
                                    this.PrepareParameterFromDataTable(currentTable, (DataTable)parameter.Table);
                                }
                            } else {
                                throw new XQLException();
                            }
                        } else {
                            throw new XQLException("Could not assign structural element to scalar parameter '{0}' for EXECUTE command '{1}'.", realParameter.Name, function.Name);
                        }
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    throw new XQLException(string.Format("Export parameter '{0}' for EXECUTE command '{1}' is not defined correctly or does not exist for the function.", parameter.Key, function.Name));
                }
            }
        }
        #endregion
        #region ChangingParameter Handling
        /// <summary>
        /// Uses the same matching as PrepareExports, for changing parameters, but handles some
        /// cases more loosely. A structure variable that is neither a Hashtable nor a DataTable, a
        /// mapping with no value, and an element on a non-structure parameter all pass without
        /// error. In each of these cases the parameter is left as it was.
        /// </summary>
        private void PrepareChangings(RFCParameterCollection changings, Function function) {
            if (function.Changings == null) {
                return;
            }
            foreach (DictionaryEntry pair in function.Changings) {
                bool found = false;
                FunctionParameter parameter = (FunctionParameter)pair.Value;
                foreach (RFCParameter realParameter in changings) {
                    if (parameter.Name.Equals(realParameter.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        if (parameter.Element == null) {
                            if (realParameter.IsStructure()) {
                                if (parameter.Scalar != null) {
                                    throw new XQLException("Could not assign scalar value to structural parameter '{0}' for EXECUTE command '{1}'.", realParameter.Name, function.Name);
                                }
                                object value = this.Data.ContainsKey(parameter.Variable) ? this.Data[parameter.Variable] : null;
                                if (value is Hashtable) {
                                    this.PrepareParameterFromHashtable(realParameter, (Hashtable)value);
                                } else if (value is DataTable) {
                                    this.PrepareParameterFromDataTable(realParameter, (DataTable)value);
                                }
                            } else if (parameter.Table != null) {
                                RFCTable currentTable = realParameter.ParamValue as RFCTable;
                                if (parameter.Table is NTable) {
                                    this.PrepareParameterFromNTable(currentTable, (NTable)parameter.Table);
                                } else if (parameter.Table is DataTable) {
                                    this.PrepareParameterFromDataTable(currentTable, (DataTable)parameter.Table);
                                }
                            } else if (parameter.Scalar != null) {
                                realParameter.ParamValue = parameter.Scalar;
                            } else if (parameter.Variable != null) {
                                object variable = this.Data.ContainsKey(parameter.Variable) ? this.Data[parameter.Variable] : null;
                                if (realParameter.IsTable()) {
                                    RFCTable currentTable = realParameter.ParamValue as RFCTable;
                                    if (parameter.Table is NTable) {
                                        this.PrepareParameterFromNTable(currentTable, (NTable)parameter.Table);
                                    } else if (variable is DataTable) {
                                        this.PrepareParameterFromDataTable(currentTable, (DataTable)variable);
                                    }
                                } else {
                                    realParameter.ParamValue = this.PrepareParameterFromScalar(variable, realParameter.Name);
                                }
                            }
                        } else if (realParameter.IsStructure()) {
                            if (!this.IsElementPartOfStructure(realParameter.ToStructure().Columns, parameter.Element)) {
                                throw new XQLException("Defined structual element '{0}' is not valid for parameter '{1}' and EXECUTE command '{2}'.", parameter.Element, realParameter.Name, function.Name);
                            }
                            RFCStructure assignTo = realParameter.ToStructure();
                            if (parameter.Scalar != null) {
                                assignTo[parameter.Element] = parameter.Scalar;
                            } else if (parameter.Variable != null) {
                                assignTo[parameter.Element] = this.PrepareParameterFromScalar(this.Data.ContainsKey(parameter.Variable) ? this.Data[parameter.Variable] : null, realParameter.Name);
                            } else if (parameter.Table != null) {
                                RFCTable currentTable = assignTo[parameter.Element] as RFCTable;
                                if (parameter.Table is NTable) {
                                    this.PrepareParameterFromNTable(currentTable, (NTable)parameter.Table);
                                } else if (parameter.Table is DataTable) {
                                    this.PrepareParameterFromDataTable(currentTable, (DataTable)parameter.Table);
                                }
                            } else {
                                throw new XQLException();
                            }
                        }
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    throw new XQLException(string.Format("Changing parameter '{0}' for EXECUTE command '{1}' is not defined correctly or does not exist for the function.", parameter.Key, function.Name));
                }
            }
        }
        #endregion

        #region TableParameter Handling

        /// <summary>
        /// Fills table parameters by appending rows, either from a DataTable variable or from a
        /// literal NTable or DataTable. Elements are not allowed, and a variable holding anything
        /// other than a DataTable throws. A mapping with neither a variable nor a table leaves the
        /// table unchanged.
        /// </summary>
        private void PrepareTables(RFCTableCollection tables, Function function) {
            if (function.Tables == null) {
                return;
            }
            foreach (DictionaryEntry pair in function.Tables) {
                bool found = false;
                FunctionParameter parameter = (FunctionParameter)pair.Value;
                foreach (RFCTable realTable in tables) {
                    if (parameter.Name.Equals(realTable.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        if (parameter.Element != null) {
                            throw new XQLException("No structual element allowed in TABLES section for EXECUTE command '{0}'.", function.Name);
                        }
                        if (parameter.Variable != null) {
                            object value = this.Data.ContainsKey(parameter.Variable) ? this.Data[parameter.Variable] : null;
                            if (value is DataTable) {
                                this.PrepareParameterFromDataTable(realTable, (DataTable)value);
                            } else {
                                throw new XQLException("Could not assign scalar variable to structural parameter '{0}' for EXECUTE command '{1}'.", realTable.Name, function.Name);
                            }
                        } else if (parameter.Table != null) {
                            if (parameter.Table is NTable) {
                                this.PrepareParameterFromNTable(realTable, (NTable)parameter.Table);
                            } else if (parameter.Table is DataTable) {
                                this.PrepareParameterFromDataTable(realTable, (DataTable)parameter.Table);
                            }
                        }
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    throw new XQLException(string.Format("Table parameter '{0}' for EXECUTE command '{1}' is not defined correctly or does not exist for the function.", parameter.Key, function.Name));
                }
            }
        }
        #endregion


        #region PostProcess ImportParameter
        /// <summary>
        /// After the call, copies each mapped import into Data under its INTO name. A structure
        /// becomes a Hashtable of field name to value, a table becomes an ADO DataTable, and
        /// anything else is stored as its ParamValue. With an element, only that field's value is
        /// stored, and an element that is not found stores nothing. An empty INTO stores nothing,
        /// because TransmitIntoOutput ignores it.
        /// </summary>
        private void ProcessImports(RFCParameterCollection imports, Function function) {
            if (function.Imports == null) {
                return;
            }
            foreach (DictionaryEntry pair in function.Imports) {
                FunctionParameter parameter = (FunctionParameter)pair.Value;
                foreach (RFCParameter realParameter in imports) {
                    if (parameter.Name.Equals(realParameter.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        if (parameter.Element == null) {
                            if (realParameter.IsStructure()) {
                                this.TransmitIntoOutput(parameter.Into, this.ToHashtable(realParameter.ToStructure()));
                            } else if (realParameter.IsTable()) {
                                this.TransmitIntoOutput(parameter.Into, realParameter.ToTable().ToADOTable(true));
                            } else {
                                this.TransmitIntoOutput(parameter.Into, realParameter.ParamValue);
                            }
                        } else {
                            if (realParameter.IsStructure()) {
                                RFCStructure realStructure = realParameter.ToStructure();
                                for (int index = 0; index < realStructure.Columns.Count; index++) {
                                    if (parameter.Element.Equals(realStructure.Columns[index].Name, StringComparison.CurrentCultureIgnoreCase)) {
                                        this.TransmitIntoOutput(parameter.Into, realStructure[index]);
                                        break;
                                    }
                                }
                            } else {
                                throw new XQLException(string.Format("Import parameter '{0}' for EXECUTE command '{1}' is not defined correctly or does not exist for the function.", parameter.Key, function.Name));
                            }
                        }
                        break;
                    }
                }
            }
        }
        #endregion

        #region PostProcess ChangingParameter
        /// <summary>
        /// Applies the same conversion as ProcessImports to changing parameters after the call, so
        /// the stored values are the ones the function returned.
        /// </summary>
        private void ProcessChangings(RFCParameterCollection changings, Function function) {
            if (function.Changings == null) {
                return;
            }
            foreach (DictionaryEntry pair in function.Changings) {
                FunctionParameter parameter = (FunctionParameter)pair.Value;
                foreach (RFCParameter realParameter in changings) {
                    if (parameter.Name.Equals(realParameter.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        if (parameter.Element == null) {
                            if (realParameter.IsStructure()) {
                                this.TransmitIntoOutput(parameter.Into, this.ToHashtable(realParameter.ToStructure()));
                            } else if (realParameter.IsTable()) {
                                this.TransmitIntoOutput(parameter.Into, realParameter.ToTable().ToADOTable(true));
                            } else {
                                this.TransmitIntoOutput(parameter.Into, realParameter.ParamValue);
                            }
                        } else {
                            if (realParameter.IsStructure()) {
                                RFCStructure realStructure = realParameter.ToStructure();
                                for (int index = 0; index < realStructure.Columns.Count; index++) {
                                    if (parameter.Element.Equals(realStructure.Columns[index].Name, StringComparison.CurrentCultureIgnoreCase)) {
                                        this.TransmitIntoOutput(parameter.Into, realStructure[index]);
                                        break;
                                    }
                                }
                            } else {
                                throw new XQLException(string.Format("Changing parameter '{0}' for EXECUTE command '{1}' is not defined correctly or does not exist for the function.", parameter.Key, function.Name));
                            }
                        }
                        break;
                    }
                }
            }
        }
        #endregion

        #region PostProcess TableParameter
        /// <summary>
        /// Stores each mapped table only when it has an INTO name. The table is looked up by
        /// parameter.Key and converted with ToADOTable(true) before storing.
        /// </summary>
        private void ProcessTables(RFCTableCollection tables, Function function) {
            if (function.Tables == null) {
                return;
            }
            foreach (DictionaryEntry pair in function.Tables) {
                FunctionParameter parameter = (FunctionParameter)pair.Value;
                if (!string.IsNullOrEmpty(parameter.Into) && tables[parameter.Key] != null) {
                    this.TransmitIntoOutput(parameter.Into, tables[parameter.Key].ToADOTable(true));
                }
            }
        }
        #endregion

        #region Prepare helpers
        /// <summary>
        /// Copies only the fields whose column name is a key in the Hashtable. Hashtable keys
        /// compare case-sensitively by default, extra keys are ignored, and unmatched fields keep
        /// their values.
        /// </summary>
        private void PrepareParameterFromHashtable(RFCParameter parameter, Hashtable value) {
            RFCStructure realStructure = parameter.ToStructure();
            foreach (RFCTableColumn column in realStructure.Columns) {
                if (value.ContainsKey(column.Name)) {
                    realStructure[column.Name] = value[column.Name];
                }
            }
        }

        /// <summary>
        /// Fills a structure from the first row only. An empty table leaves it unchanged, further
        /// rows are ignored, and only columns present in both are copied.
        /// </summary>
        private void PrepareParameterFromDataTable(RFCParameter parameter, DataTable value) {
            if (value.Rows.Count == 0) {
                return;
            }
            RFCStructure realStructure = parameter.ToStructure();
            foreach (RFCTableColumn column in realStructure.Columns) {
                if (value.Columns.Contains(column.Name)) {
                    realStructure[column.Name] = value.Rows[0][column.Name];
                }
            }
        }

        /// <summary>
        /// Appends one function-table row per DataTable row and copies values for the columns that
        /// exist in both. Other fields of the new row keep the values AddRow gave them.
        /// </summary>
        private void PrepareParameterFromDataTable(RFCTable table, DataTable value) {
            foreach (DataRow valueRow in value.Rows) {
                RFCStructure realRow = table.AddRow();
                foreach (RFCTableColumn column in realRow.Columns) {
                    if (valueRow.Table.Columns.Contains(column.Name)) {
                        realRow[column.Name] = valueRow[column.Name];
                    }
                }
            }
        }

        /// <summary>
        /// Appends rows like the DataTable overload, but recurses when a field is itself a table. A
        /// nested NTable value fills the nested RFCTable, and any other value for that field is
        /// skipped.
        /// </summary>
        private void PrepareParameterFromNTable(RFCTable table, NTable value) {
            foreach (NTableRow valueRow in value.Rows) {
                RFCStructure realRow = table.AddRow();
                foreach (RFCTableColumn column in realRow.Columns) {
                    if (valueRow.Table.Columns.Contains(column.Name)) {
                        RFCTable subTable = realRow[column.Name] as RFCTable;
                        if (subTable != null) {
                            NTable valueSubTable = valueRow[column.Name] as NTable;
                            if (valueSubTable != null) {
                                this.PrepareParameterFromNTable(subTable, valueSubTable);
                            }
                        } else {
                            realRow[column.Name] = valueRow[column.Name];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a Data value for an RFC scalar. null stays null, and numbers, strings and chars
        /// pass through unchanged. A bool becomes "X" for true and an empty string for false, and a
        /// DateTime keeps only its date, as AbapDate text. Any other type, such as an enum or a
        /// DataTable, throws. The switch uses the runtime type's full name, so a boxed nullable
        /// arrives as its underlying type.
        /// </summary>
        private object PrepareParameterFromScalar(object value, string parameterName) {
            if (value == null) {
                return null;
            }
            switch (value.GetType().FullName) {
                case "System.Decimal":
                case "System.Double":
                case "System.Single":
                case "System.UInt16":
                case "System.UInt32":
                case "System.UInt64":
                case "System.String":
                case "System.Int16":
                case "System.Int32":
                case "System.Int64":
                case "System.Char":
                    return value;
                case "System.Boolean":
                    return (bool)value ? "X" : string.Empty;
                case "System.DateTime":
                    DateTime date = (DateTime)value;
                    ushort year = (ushort)date.Year;
                    byte month = (byte)date.Month;
                    byte day = (byte)date.Day;
                    return new AbapDate(ref year, ref month, ref day).ToString();
                default:
                    throw new XQLException("Could not convert passed parameter value '{0}' to required scalar value", parameterName);
            }
        }
        #endregion

        #endregion

        #endregion

        #region Report Handling

        /// <summary>
        /// Runs an ABAP report through an RFC wrapper function, either directly or as a background
        /// job that is polled until it finishes. The list output is then turned into a DataTable
        /// and stored under INTO.
        /// </summary>
        private void ExecuteReport(R3Connection connection, Report report) {
            // Options can override CustomFunction, UseBatch and SkipTopRows. A value that does not
            // parse as bool or int leaves the property as it was.
            if (report.WithOptions.Count > 0) {
                if (report.WithOptions.ContainsKey(ERPConnect.XtractQL.WithOptions.CustomFunctionKeyNames, out string key)) {
                    report.CustomFunction = report.WithOptions[key];
                }
                if (report.WithOptions.ContainsKey(ERPConnect.XtractQL.WithOptions.UseBatchKeyNames, out key) && bool.TryParse(report.WithOptions[key], out bool batch)) {
                    report.UseBatch = batch;
                }
                if (report.WithOptions.ContainsKey(ERPConnect.XtractQL.WithOptions.SkipTopRowsKeyNames, out key) && int.TryParse(report.WithOptions[key], out int topRows)) {
                    report.SkipTopRows = topRows;
                }
            }

            RFCFunction function;
            // Without a custom function, the default wrapper name is used; in both cases the same
            // parameter names are set on the function below.
            if (string.IsNullOrEmpty(report.CustomFunction)) {
                function = this.Connection.CreateFunction("Z_XTRACT_IS_REMOTE_REPORT");
            } else {
                function = this.Connection.CreateFunction(report.CustomFunction);
            }

            ReportHelper.GetFunctionParameter(function, "PROGRAM_NAME").ParamValue = report.Name;
            ReportHelper.GetFunctionParameter(function, "VARIANT").ParamValue = report.Variant;
            ReportHelper.GetFunctionParameter(function, "JOBNAME").ParamValue = report.BatchJobName;

            // Batch mode sends ACTIONID 'B' with a spool destination, set directly through
            // Exports; otherwise ACTIONID is 'X'.
            if (report.UseBatch) {
                function.Exports["ACTIONID"].ParamValue = "B";
                function.Exports["SPOOLDESTINATION"].ParamValue = report.BatchJobDestination;
            } else {
                ReportHelper.GetFunctionParameter(function, "ACTIONID").ParamValue = "X";
            }

            // Each range becomes one SELECTION_TABLE row, with SIGN 'I' for Include and 'E'
            // otherwise, and OPTION set to the enum name. An EQ range whose low value contains '*'
            // and no '#' is switched to CP, so LOW 'AB*' with EQ is sent as CP. Range values are
            // sent as written.
            RFCTable selectionTable = ReportHelper.GetFunctionTable(function, "SELECTION_TABLE");
            foreach (DictionaryEntry pair in report.Ranges) {
                string field = pair.Key.ToString();
                foreach (Range range in (ArrayList)pair.Value) {
                    RFCStructure row = selectionTable.AddRow();
                    row["SELNAME"] = field;
                    row["KIND"] = string.Empty;
                    row["SIGN"] = range.Sign == Range.Signs.Include ? "I" : "E";
                    row["OPTION"] = range.Option.ToString();
                    row["LOW"] = range.LowValue;
                    row["HIGH"] = range.HighValue;
                    if (range.LowValue.Contains("*") && !range.LowValue.Contains("#") && range.Option == Range.Options.EQ) {
                        row["OPTION"] = "CP";
                    }
                }
            }

            // In direct mode this call yields the list output. In batch mode its JOBNUMBER import
            // is read right afterwards.
            function.Execute();


            DataTable table = null;
            DataTable tableMeta = null;
            try {
                // Batch flow: the three tables are cleared so that the later calls send no rows,
                // and then the job is polled by its number.
                if (report.UseBatch) {
                    string jobNumber = function.Imports["JOBNUMBER"].ToString();
                    function.Tables["SELECTION_TABLE"].Clear();
                    function.Tables["LIST_OUTPUT"].Clear();
                    function.Tables["TEXTELEMENTS"].Clear();
                    DateTime startDateTime = DateTime.Now;
                    string status = "R";
                    string spoolId = string.Empty;
                    // Polls every 5 seconds with ACTIONID 'J' until JOBSTATUS is 'F'; status 'A'
                    // throws. The timeout is checked before each sleep, so with BatchJobTimeout 20
                    // the loop makes about four polls before throwing.
                    while (status != "F") {
                        if (startDateTime.AddSeconds(report.BatchJobTimeout) < DateTime.Now) {
                            throw new XQLException("Job timed out...");
                        }
                        Thread.Sleep(5000);
                        function.Exports["JOBCOUNT"].ParamValue = jobNumber;
                        function.Exports["ACTIONID"].ParamValue = "J";
                        function.Execute();
                        status = function.Imports["JOBSTATUS"].ParamValue.ToString();
                        spoolId = function.Imports["JOBSPOOLID"].ParamValue.ToString();
                        if (status.Equals("A")) {
                            throw new XQLException("Job aborted...");
                        }
                    }
                    // The spool id from the last poll is sent with ACTIONID 'S' to fetch the
                    // output. The output is then read the same way as in the direct case.
                    function.Exports["SPOOLID"].ParamValue = spoolId;
                    function.Exports["ACTIONID"].ParamValue = "S";
                    function.Execute();
                    if (report.AutomaticColumnDetection) {
                        ReportHelper.ProcessWithAutomaticColumns(report, function, out table, out tableMeta);
                    } else {
                        ReportHelper.FillTable(report, function, out table, out tableMeta);
                    }
                } else {
                    // AutomaticColumnDetection chooses how the list output is split into columns.
                    // Both helpers also return a metadata table.
                    if (report.AutomaticColumnDetection) {
                        ReportHelper.ProcessWithAutomaticColumns(report, function, out table, out tableMeta);
                    } else {
                        ReportHelper.FillTable(report, function, out table, out tableMeta);
                    }
                }
                table.TableName = report.Name;
            } finally {
                // The metadata table is disposed even when building the result fails; only the
                // result table is kept.
                if (tableMeta != null) {
                    tableMeta.Dispose();
                    tableMeta = null;
                }
            }

            // Column names taken from the report text pass through ConvertToValidName before the
            // table is stored.
            foreach (DataColumn column in table.Columns) {
                column.ColumnName = ReportHelper.ConvertToValidName(column.ColumnName);
            }

            string into = string.IsNullOrEmpty(report.Into) ? "RETVAL" : report.Into;
            this.TransmitIntoOutput(into, table);
        }

        #endregion

        #region Describe Handling

        /// <summary>
        /// Routes a DESCRIBE command by its type; a type with no case here stores nothing.
        /// </summary>
        private void ExecuteDescribe(R3Connection connection, Describe describe) {
            switch (describe.Type) {
                case Describe.Types.Table:
                    this.ExecuteDescribeTable(connection, describe);
                    break;
                case Describe.Types.TableCatalog:
                    this.ExecuteDescribeTableCatalog(connection, describe);
                    break;
                case Describe.Types.Query:
                    this.ExecuteDescribeQuery(connection, describe);
                    break;
                case Describe.Types.QueryCatalog:
                    this.ExecuteDescribeQueryCatalog(connection, describe);
                    break;
                case Describe.Types.QueryUserGroup:
                    this.ExecuteDescribeQueryUserGroup(connection, describe);
                    break;
                case Describe.Types.QueryBW:
                    this.ExecuteDescribeQueryBW(connection, describe);
                    break;
                case Describe.Types.QueryBWCatalog:
                    this.ExecuteDescribeQueryBWCatalog(connection, describe);
                    break;
                case Describe.Types.Function:
                    this.ExecuteDescribeFunction(connection, describe);
                    break;
                case Describe.Types.FunctionCatalog:
                    this.ExecuteDescribeFunctionCatalog(connection, describe);
                    break;
                case Describe.Types.Structure:
                    this.ExecuteDescribeStructure(connection, describe);
                    break;
                case Describe.Types.Report:
                    this.ExecuteDescribeReport(connection, describe);
                    break;
                case Describe.Types.ReportCatalog:
                    this.ExecuteDescribeReportCatalog(connection, describe);
                    break;
            }
        }

        //Describe Table
        private void ExecuteDescribeTable(R3Connection connection, Describe describe) {
            // Loads every field of the named table and stores one row per field, with name, text,
            // length, decimals and ABAP type.
            ReadTable reader = new ReadTable(connection);
            reader.TableName = describe.Table;
            reader.RetrieveAllFieldsOfTable();
            DataTable fields = this.CreateTableForFieldsMetaData(reader.Fields);
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, fields);
        }

        //Describe Tables
        private void ExecuteDescribeTableCatalog(R3Connection connection, Describe describe) {
            ReadTable reader = new ReadTable(connection);
            reader.TableName = "DD02V";       //SAP table holding ABAP Dictionary metadata
            reader.AddField("TABNAME");
            reader.AddField("DDTEXT");
            // In the name pattern, '*' is turned into '%' and single quotes are removed before it
            // is quoted; for example, 'MA*' with LIKE gives TABNAME LIKE 'MA%'. Only views and
            // transparent, pool and cluster tables in the connection's language are listed.
            reader.WhereClause = string.Format("TABNAME {0} '{1}' AND ( TABCLASS = 'VIEW' OR TABCLASS = 'TRANSP' OR TABCLASS = 'POOL' OR TABCLASS = 'CLUSTER') AND DDLANGUAGE = '{2}'", describe.TableWhereOp, describe.TableWhereName.Replace("*", "%").Replace("'", string.Empty), connection.Language);
            reader.Run();
            reader.Result.TableName = "CATALOG";
            // Renaming by index relies on the result columns following the AddField order: TABNAME
            // first, then DDTEXT.
            reader.Result.Columns[0].ColumnName = "Name";
            reader.Result.Columns[1].ColumnName = "Description";
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, reader.Result);
        }

        //Describe Query
        private void ExecuteDescribeQuery(R3Connection connection, Describe describe) {
            // Uses the same workspace|usergroup|name format and the same checks as SELECT-QUERY.
            string[] nameElements = describe.Query.Split('|');
            if (nameElements.Length != 3) {
                this.Abort("Name of DESCRIBE-QUERY '{0}' is not defined correctly.", describe.Query);
            }
            if (nameElements[0] != "G" && nameElements[0] != "S") {
                this.Abort("Work space of DESCRIBE-QUERY '{0}' must be either 'G' for global workspace or 'S' for standard workspace.", describe.Query);
            }
            WorkSpace workSpace = nameElements[0] == "G" ? WorkSpace.Global : WorkSpace.Standard;
            string userGroup = nameElements[1];
            string name = nameElements[2];
            Query query;
            DataTable result = null;
            // The GET part is upper-cased, so it matches in any letter case. Fields and selection
            // parameters need the query object, while variants come from a search that does not
            // create it.
            switch (describe.QueryGet.ToUpper()) {
                case "FIELDS":
                    query = connection.CreateQuery(workSpace, userGroup, name);
                    result = this.CreateTableForFieldsMetaData(query.Fields);
                    break;
                case "SELECTIONPARAMETERS":
                    query = connection.CreateQuery(workSpace, userGroup, name);
                    result = this.CreateTableForSelectionParametersMetaData(query.SelectionParameters);
                    break;
                case "VARIANTS":
                    result = this.CreateTableForVariantsMetaData(connection, workSpace, userGroup, name);
                    break;
                default:
                    this.Abort("GET declaration part is not defined correctly.");
                    break;
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }
        /// <summary>
        /// Both overloads build the same five-column layout, so DESCRIBE TABLE and DESCRIBE QUERY
        /// FIELDS results look alike. The columns are created without a type and therefore hold
        /// strings, so numbers are stored as text.
        /// </summary>
        private DataTable CreateTableForFieldsMetaData(ReadTableFieldCollection fields) {
            DataTable result = new DataTable("FIELDS");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            result.Columns.Add(new DataColumn("Length"));
            result.Columns.Add(new DataColumn("Decimals"));
            result.Columns.Add(new DataColumn("ABAPType"));
            foreach (ReadTableField field in fields) {
                DataRow row = result.NewRow();
                row["Name"] = field.FieldName;
                row["Description"] = field.FieldText;
                row["Length"] = field.Length;
                row["Decimals"] = field.Decimals;
                row["ABAPType"] = field.ABAPType;
                result.Rows.Add(row);
            }
            return result;
        }
        /// <summary>
        /// Query-field counterpart of the overload above; it reads Name and Description where the
        /// other reads FieldName and FieldText.
        /// </summary>
        private DataTable CreateTableForFieldsMetaData(QueryFieldCollection fields) {
            DataTable result = new DataTable("FIELDS");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            result.Columns.Add(new DataColumn("Length"));
            result.Columns.Add(new DataColumn("Decimals"));
            result.Columns.Add(new DataColumn("ABAPType"));
            foreach (QueryField field in fields) {
                DataRow row = result.NewRow();
                row["Name"] = field.Name;
                row["Description"] = field.Description;
                row["Length"] = field.Length;
                row["Decimals"] = field.Decimals;
                row["ABAPType"] = field.ABAPType;
                result.Rows.Add(row);
            }
            return result;
        }
        /// <summary>
        /// One row per selection parameter, including whether it is hidden and whether it is
        /// obligatory; all values are stored as text.
        /// </summary>
        private DataTable CreateTableForSelectionParametersMetaData(QuerySelectionParameterCollection selectionParameters) {
            DataTable result = new DataTable("SELECTIONPARAMETERS");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            result.Columns.Add(new DataColumn("FieldName"));
            result.Columns.Add(new DataColumn("Length"));
            result.Columns.Add(new DataColumn("Kind"));
            result.Columns.Add(new DataColumn("ABAPType"));
            result.Columns.Add(new DataColumn("NoDisplay"));
            result.Columns.Add(new DataColumn("Obligatory"));
            foreach (QuerySelectionParameter param in selectionParameters) {
                DataRow row = result.NewRow();
                row["Name"] = param.Name;
                row["Description"] = param.DescriptionText;
                row["FieldName"] = param.FieldName;
                row["Length"] = param.Length;
                row["Kind"] = param.Kind;
                row["ABAPType"] = param.ABAPType;
                row["NoDisplay"] = param.NoDisplay;
                row["Obligatory"] = param.Obligatory;
                result.Rows.Add(row);
            }
            return result;
        }
        /// <summary>
        /// Maps each row of the variant search to a Name and a Description.
        /// </summary>
        private DataTable CreateTableForVariantsMetaData(R3Connection connection, WorkSpace workSpace, string userGroup, string name) {
            ERPConnect.Queries.QueryHelper.QueryHelper helper = new ERPConnect.Queries.QueryHelper.QueryHelper(connection);
            ERPConnect.Queries.QueryHelper.SearchResultVariantsDataTable data = helper.SearchForVariants(workSpace, userGroup, name);
            DataTable result = new DataTable("VARIANTS");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            foreach (DataRow dataRow in data.Rows) {
                DataRow row = result.NewRow();
                row["Name"] = dataRow["VariantName"];
                row["Description"] = dataRow["DescriptionText"];
                result.Rows.Add(row);
            }
            return result;
        }

        //Describe Query Catalog
        private void ExecuteDescribeQueryCatalog(R3Connection connection, Describe describe) {
            // A missing user group or name defaults to '*', which is passed to the search as
            // written.
            string queryUserGroup = "*";
            string queryName = "*";
            if (!string.IsNullOrEmpty(describe.QueryUserGroup)) {
                queryUserGroup = describe.QueryUserGroup;
            }
            if (!string.IsNullOrEmpty(describe.QueryName)) {
                queryName = describe.QueryName;
            }
            ERPConnect.Queries.QueryHelper.QueryHelper helper = new ERPConnect.Queries.QueryHelper.QueryHelper(connection);
            // Only the exact text 'GLOBAL' selects the global workspace; any other value,
            // including null, searches the standard one.
            ERPConnect.Queries.QueryHelper.SearchResultQueryDataTable data = helper.SearchForQueries(describe.QueryWorkSpace == "GLOBAL" ? WorkSpace.Global : WorkSpace.Standard, queryUserGroup, queryName, "*");
            DataTable result = new DataTable("QUERIES");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            result.Columns.Add(new DataColumn("UserGroup"));
            foreach (DataRow dataRow in data.Rows) {
                DataRow row = result.NewRow();
                row["Name"] = dataRow["QueryName"];
                row["Description"] = dataRow["DescriptionText"];
                row["UserGroup"] = dataRow["UserGroup"];
                result.Rows.Add(row);
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }

        //Describe Query User Groups
        private void ExecuteDescribeQueryUserGroup(R3Connection connection, Describe describe) {
            ERPConnect.Queries.QueryHelper.QueryHelper helper = new ERPConnect.Queries.QueryHelper.QueryHelper(connection);
            // Lists every user group of the chosen workspace, using '*' as the pattern and the
            // same 'GLOBAL' rule for the workspace.
            ERPConnect.Queries.QueryHelper.SearchResultUserGroupsDataTable data = helper.SearchForUserGroups(describe.QueryWorkSpace == "GLOBAL" ? WorkSpace.Global : WorkSpace.Standard, "*");
            DataTable result = new DataTable("USERGROUPS");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            foreach (DataRow dataRow in data.Rows) {
                DataRow row = result.NewRow();
                row["Name"] = dataRow["UserGroup"];
                row["Description"] = dataRow["DescriptionText"];
                result.Rows.Add(row);
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }

        //Describe QueryBW
        private void ExecuteDescribeQueryBW(R3Connection connection, Describe describe) {
            BWCube cube = connection.CreateBWCube(describe.Query);
            DataTable result = null;
            // Unlike the other DESCRIBE handlers, an unrecognized GET part does not abort here.
            // result stays null, and null is stored under the key.
            switch (describe.QueryGet.ToUpper()) {
                case "MEASURES":
                    result = this.CreateTableForBWDimensionsMetaData("MEASURES", cube.Measures, null);
                    break;
                case "VARIABLES":
                    result = this.CreateTableForBWVariablesMetaData(cube.Variables);
                    break;
                case "DIMENSIONS":
                    result = this.CreateTableForBWDimensionsMetaData("DIMENSIONS", cube.Dimensions, null);
                    break;
                case "DIMENSIONSPROPERTIES":
                    result = this.CreateTableForBWDimensionsMetaData("DIMENSIONS-PROPERTIES", cube.Dimensions, describe.QueryBWDimensionProperty);
                    break;
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }
        /// <summary>
        /// With no dimension name, lists the items with their Caption, falling back to Description
        /// when Caption is null. With a name, lists that dimension's properties with brackets
        /// trimmed. The name compares case-sensitively, and an unknown name gives an empty table.
        /// </summary>
        private DataTable CreateTableForBWDimensionsMetaData(string typeName, DimensionCollection items, string dimension) {
            DataTable result = new DataTable(typeName);
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            if (string.IsNullOrEmpty(dimension)) {
                foreach (ERPConnect.BW.Dimension item in items) {

                    DataRow row = result.NewRow();
                    row["Name"] = item.Name;
                    row["Description"] = item.Caption ?? item.Description;
                    result.Rows.Add(row);
                }
            } else {
                foreach (Dimension item in items) {
                    if (string.Compare(item.Name, dimension, false) == 0) {
                        foreach (ERPConnect.BW.Property property in item.Properties) {
                            DataRow row = result.NewRow();
                            row["Name"] = property.Name.Trim("[]".ToCharArray());
                            row["Description"] = property.Caption;
                            result.Rows.Add(row);
                        }
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// One row per cube variable, with its name and caption.
        /// </summary>
        private DataTable CreateTableForBWVariablesMetaData(BWVariableCollection items) {
            DataTable result = new DataTable("VARIABLES");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            foreach (BWVariable item in items) {
                DataRow row = result.NewRow();
                row["Name"] = item.Name;
                row["Description"] = item.Caption;
                result.Rows.Add(row);
            }
            return result;
        }

        //Describe QueryBW Catalog
        private void ExecuteDescribeQueryBWCatalog(R3Connection connection, Describe describe) {
            // Fetches every query cube and filters the list here rather than on the server.
            RFCFunction function = connection.CreateFunction("BAPI_MDPROVIDER_GET_CUBES");
            function.Exports["CUBE_TYPE"].ParamValue = "QUERY CUBE";
            function.Execute();
            DataTable cubes = function.Tables["CUBES"].ToADOTable();
            // Every '*' and '%' is removed, so LIKE becomes a substring test that ignores case:
            // '*ABC*' matches any cube name containing ABC, and an empty remainder matches every
            // cube. Any other operator requires the whole name to equal the remainder, again
            // ignoring case.
            string nameToSearchFor = describe.QueryBWName.Replace("*", string.Empty).Replace("%", string.Empty);
            DataTable result = new DataTable("BWQUERY-LIST");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            foreach (DataRow dataRow in cubes.Rows) {
                string currentName = dataRow["CUBE_NAM"].ToString();
                if (describe.QueryBWNameOp == "LIKE") {
                    if (currentName.IndexOf(nameToSearchFor, StringComparison.OrdinalIgnoreCase) == -1) {
                        continue;
                    }
                } else if (!currentName.Equals(nameToSearchFor, StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }

                DataRow row = result.NewRow();
                row["Name"] = dataRow["CUBE_NAM"];
                row["Description"] = dataRow["DSCRPTN"];
                result.Rows.Add(row);
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }

        //Describe Function
        private void ExecuteDescribeFunction(R3Connection connection, Describe describe) {
            RFCFunction function = connection.CreateFunction(describe.Function);
            DataTable result = null;
            // The GET part is compared as written, without upper-casing, so only the exact words
            // listed match; anything else aborts.
            switch (describe.FunctionGet) {
                case "IMPORTING":
                    result = this.CreateTableForFunctionParameter("IMPORTS", function.Imports);
                    break;
                case "EXPORTING":
                    result = this.CreateTableForFunctionParameter("EXPORTS", function.Exports);
                    break;
                case "TABLES":
                    result = this.CreateTableForFunctionParameterTables(function.Tables);
                    break;
                case "TABLESSTRUCTURE":
                    result = this.CreateTableForFunctionParameterTablesStructure(function.Tables, describe.FunctionTable);
                    break;
                case "TABLESDATATABLE":
                    result = this.CreateTableForFunctionParameterTablesDataTable(function.Tables, describe.FunctionTable);
                    break;
                default:
                    this.Abort("GET declaration part is not defined correctly.");
                    break;
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }
        /// <summary>
        /// One row per parameter, with name, type, length and decimals, all stored as text.
        /// </summary>
        private DataTable CreateTableForFunctionParameter(string type, RFCParameterCollection parameters) {
            DataTable result = new DataTable(type);
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Type"));
            result.Columns.Add(new DataColumn("Length"));
            result.Columns.Add(new DataColumn("Decimals"));
            foreach (RFCParameter parameter in parameters) {
                DataRow row = result.NewRow();
                row["Name"] = parameter.Name;
                row["Type"] = parameter.Type;
                row["Length"] = parameter.Length;
                row["Decimals"] = parameter.Decimals;
                result.Rows.Add(row);
            }
            return result;
        }
        private DataTable CreateTableForFunctionParameterTables(RFCTableCollection tables) {
            DataTable result = new DataTable("TABLES");
            result.Columns.Add(new DataColumn("Name"));
            foreach (RFCTable table in tables) {
                DataRow row = result.NewRow();
                row["Name"] = table.Name;
                result.Rows.Add(row);
            }
            return result;
        }
        /// <summary>
        /// Finds the named table parameter, ignoring case, and lists its columns. The columns are
        /// only created once it is found, and an unknown name throws.
        /// </summary>
        private DataTable CreateTableForFunctionParameterTablesStructure(RFCTableCollection tables, string name) {
            DataTable result = new DataTable("TABLES-STRUCTURE");
            bool found = false;
            foreach (RFCTable table in tables) {
                if (table.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)) {
                    found = true;
                    result.Columns.Add(new DataColumn("Name"));
                    result.Columns.Add(new DataColumn("Type"));
                    result.Columns.Add(new DataColumn("Length"));
                    result.Columns.Add(new DataColumn("Decimals"));
                    foreach (RFCTableColumn tableColumn in table.Columns) {
                        DataRow row = result.NewRow();
                        row["Name"] = tableColumn.Name;
                        row["Type"] = tableColumn.Type;
                        row["Length"] = tableColumn.Length;
                        row["Decimals"] = tableColumn.Decimals;
                        result.Rows.Add(row);
                    }
                    break;
                }
            }
            if (!found) {
                throw new XQLException(string.Format("Table name '{0}' for DESCRIBE FUNCTION command is not defined correctly or does not exist for the function.", name));
            }
            return result;
        }
        /// <summary>
        /// Returns the named table parameter's contents as a DataTable named after it; an unknown
        /// name throws.
        /// </summary>
        private DataTable CreateTableForFunctionParameterTablesDataTable(RFCTableCollection tables, string name) {
            DataTable result = null;
            bool found = false;
            foreach (RFCTable table in tables) {
                if (table.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)) {
                    found = true;
                    result = table.ToADOTable();
                    result.TableName = table.Name;
                    break;
                }
            }
            if (!found) {
                throw new XQLException(string.Format("Table name '{0}' for DESCRIBE FUNCTION command is not defined correctly or does not exist for the function.", name));
            }
            return result;
        }


        //Describe Function Catalog
        private void ExecuteDescribeFunctionCatalog(R3Connection connection, Describe describe) {
            // FUNCNAME is passed unchanged as the search pattern, and each returned function
            // becomes one Name and Description row.
            RFCFunction function = connection.CreateFunction("RFC_FUNCTION_SEARCH");
            function.Exports["FUNCNAME"].ParamValue = describe.FunctionName;
            function.Execute();
            DataTable functions = function.Tables["FUNCTIONS"].ToADOTable();
            DataTable result = new DataTable("FUNCTION-LIST");
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Description"));
            foreach (DataRow dataRow in functions.Rows) {
                DataRow row = result.NewRow();
                row["Name"] = dataRow["FUNCNAME"];
                row["Description"] = dataRow["STEXT"];
                result.Rows.Add(row);
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }

        //Describe Structure
        private void ExecuteDescribeStructure(R3Connection connection, Describe describe) {
            // Reads the structure definition by name and maps each field's EXID code through
            // GetRFCTYPE. Lengths and decimals are converted to int and then stored as text.
            RFCFunction function = connection.CreateFunction("RFC_GET_STRUCTURE_DEFINITION");
            function.Exports["TABNAME"].ParamValue = describe.Structure;
            function.Execute();
            DataTable fields = function.Tables["FIELDS"].ToADOTable();
            DataTable result = new DataTable(describe.Structure);
            result.Columns.Add(new DataColumn("Name"));
            result.Columns.Add(new DataColumn("Type"));
            result.Columns.Add(new DataColumn("Length"));
            result.Columns.Add(new DataColumn("Decimals"));
            foreach (DataRow dataRow in fields.Rows) {
                DataRow row = result.NewRow();
                row["Name"] = dataRow["FIELDNAME"];
                row["Type"] = this.GetRFCTYPE(dataRow["EXID"].ToString());
                row["Length"] = Convert.ToInt32(dataRow["INTLENGTH"]).ToString();
                row["Decimals"] = Convert.ToInt32(dataRow["DECIMALS"]).ToString();
                result.Rows.Add(row);
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }

        //Describe Report
        private void ExecuteDescribeReport(R3Connection connection, Describe describe) {
            // The result table is named after the report. Its columns depend on the GET part,
            // which is compared as written; an unknown part aborts.
            DataTable result = new DataTable(describe.Report);
            switch (describe.ReportGet) {
                case "VARIANTS":
                    ReadTable reader = new ReadTable(connection);
                    reader.TableName = "VARID";       //SAP table holding report variants
                    // The report name is upper-cased and its quotes doubled before it is quoted,
                    // so 'zrep' gives REPORT LIKE 'ZREP'. A null name becomes an empty pattern.
                    reader.WhereClause = "REPORT LIKE '" + (describe.Report ?? string.Empty).ToUpperInvariant().Replace("'", "''") + "'";
                    reader.AddField("REPORT");
                    reader.AddField("VARIANT");
                    reader.Run();

                    result.Columns.Add(new DataColumn("Report"));
                    result.Columns.Add(new DataColumn("Variant"));
                    foreach (DataRow variantRow in reader.Result.Rows) {
                        DataRow row = result.NewRow();
                        row["Report"] = variantRow["REPORT"];
                        row["Variant"] = variantRow["VARIANT"];
                        result.Rows.Add(row);
                    }
                    break;
                case "SELECTION-PARAMETERS":
                    // Always calls the default report wrapper with ACTIONID 'M', ignoring any
                    // custom function, and reads its SELECTION_TABLE and TEXTELEMENTS tables.
                    RFCFunction function = connection.CreateFunction("Z_XTRACT_IS_REMOTE_REPORT");
                    function.Exports["PROGRAM_NAME"].ParamValue = describe.Report;
                    function.Exports["ACTIONID"].ParamValue = "M";
                    function.Execute();
                    result.Columns.Add(new DataColumn("Name"));
                    result.Columns.Add(new DataColumn("Description"));
                    foreach (RFCStructure parameterRow in function.Tables["SELECTION_TABLE"].Rows) {
                        string description = "N/A";
                        // Scans every text element for each selection row. When several keys match
                        // after trimming, the last one wins, and 'N/A' stays when none matches.
                        for (int textmarker = 0; textmarker < function.Tables["TEXTELEMENTS"].Rows.Count; textmarker++) {
                            if (function.Tables["TEXTELEMENTS"].Rows[textmarker, "KEY"].ToString().Trim() == parameterRow["SELNAME"].ToString().Trim()) {
                                description = function.Tables["TEXTELEMENTS"].Rows[textmarker, "ENTRY"].ToString();
                            }
                        }
                        // Text that starts with 'D' followed by five spaces loses its first
                        // character and is then trimmed, so 'D     Plant' becomes 'Plant'.
                        if (description.StartsWith("D     ", StringComparison.OrdinalIgnoreCase) || description.StartsWith("D     ", StringComparison.OrdinalIgnoreCase)) {
                            description = description.Substring(1);
                        }
                        description = description.Trim();
                        DataRow row = result.NewRow();
                        row["Name"] = parameterRow["SELNAME"].ToString();
                        row["Description"] = description;
                        result.Rows.Add(row);
                    }
                    break;
                default:
                    this.Abort("GET declaration part is not defined correctly.");
                    break;
            }

            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }

        //Describe Report Catalog
        private void ExecuteDescribeReportCatalog(R3Connection connection, Describe describe) {
            // An empty name lists all programs through '%'. The pattern is upper-cased with quotes
            // doubled, and at most 200 names are read.
            string reportName = "%";
            if (describe.ReportName != null && !string.IsNullOrEmpty(describe.ReportName)) {
                reportName = describe.ReportName;
            }
            ReadTable reader = new ReadTable(connection);
            reader.RowCount = 200;
            reader.TableName = "TRDIR";
            reader.AddField("NAME");
            reader.WhereClause = "NAME LIKE '" + reportName.ToUpperInvariant().Replace("'", "''") + "'";
            reader.Run();

            DataTable result = new DataTable("REPORT-LIST");
            result.Columns.Add(new DataColumn("Name"));
            foreach (DataRow dataRow in reader.Result.Rows) {
                DataRow row = result.NewRow();
                row["Name"] = dataRow["NAME"];
                result.Rows.Add(row);
            }
            string into = string.IsNullOrEmpty(describe.Into) ? "RETVAL" : describe.Into;
            this.TransmitIntoOutput(into, result);
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Maps a one-letter type code to RFCTYPE; any code not listed, including an empty one,
        /// becomes CHAR.
        /// </summary>
        private RFCTYPE GetRFCTYPE(string type) {
            switch (type) {
                case "C":
                    return RFCTYPE.CHAR;
                case "N":
                    return RFCTYPE.NUM;
                case "I":
                    return RFCTYPE.INT;
                case "F":
                    return RFCTYPE.FLOAT;
                case "D":
                    return RFCTYPE.DATE;
                case "T":
                    return RFCTYPE.TIME;
                case "P":
                    return RFCTYPE.BCD;
                default:
                    return RFCTYPE.CHAR;
            }
        }
        #endregion

        #region Help Subroutines

        /// <summary>
        /// Central write path for all results. A null or empty key stores nothing, and an existing
        /// key is overwritten. Every key except RETVAL is added once to KeysOutput, so KeysOutput
        /// lists named outputs but not default results.
        /// </summary>
        private void TransmitIntoOutput(string key, object value) {
            if (!string.IsNullOrEmpty(key)) {
                if (key != "RETVAL" && !this.KeysOutput.Contains(key)) {
                    this.KeysOutput.Add(key);
                }
                if (this.Data.ContainsKey(key)) {
                    this.Data[key] = value;
                } else {
                    this.Data.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Compares without case under the current culture, matching how parameter names are
        /// compared in the Prepare methods.
        /// </summary>
        private bool IsElementPartOfStructure(RFCTableColumnCollection columns, string element) {
            foreach (RFCTableColumn column in columns) {
                if (element.Equals(column.Name, StringComparison.CurrentCultureIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps column name to value. Hashtable.Add throws ArgumentException if two columns share a
        /// name.
        /// </summary>
        private Hashtable ToHashtable(RFCStructure structure) {
            Hashtable converted = new Hashtable();
            for (int index = 0; index < structure.Columns.Count; index++) {
                converted.Add(structure.Columns[index].Name, structure[index]);
            }
            return converted;
        }

        /// <summary>
        /// Converts by member name through Enum.Parse, so every Range.Signs name must also exist in
        /// Sign; otherwise ArgumentException is thrown.
        /// </summary>
        private ERPConnect.Queries.Sign ToSign(Range.Signs sign) {
            return (ERPConnect.Queries.Sign)Enum.Parse(typeof(ERPConnect.Queries.Sign), sign.ToString());
        }

        /// <summary>
        /// Explicit mapping of the eight supported options; any other value throws XQLException.
        /// The report path does not use it and sends the enum name instead.
        /// </summary>
        private ERPConnect.Queries.RangeOption ToRangeOption(Range.Options option) {
            switch (option) {
                case Range.Options.BT:
                    return ERPConnect.Queries.RangeOption.BT;
                case Range.Options.EQ:
                    return ERPConnect.Queries.RangeOption.EQ;
                case Range.Options.GT:
                    return ERPConnect.Queries.RangeOption.GT;
                case Range.Options.GE:
                    return ERPConnect.Queries.RangeOption.GE;
                case Range.Options.LT:
                    return ERPConnect.Queries.RangeOption.LT;
                case Range.Options.LE:
                    return ERPConnect.Queries.RangeOption.LE;
                case Range.Options.MP:
                    return ERPConnect.Queries.RangeOption.MP;
                case Range.Options.NE:
                    return ERPConnect.Queries.RangeOption.NE;
            }
            throw new XQLException("Unsupported range option found.");
        }

        /// <summary>
        /// Always throws XQLException with the message and its arguments, so every check that calls
        /// it ends the current command and the rest of the run.
        /// </summary>
        private void Abort(string message, params string[] arg) {
            throw new XQLException(message, arg);
        }

        #endregion
    }
}
