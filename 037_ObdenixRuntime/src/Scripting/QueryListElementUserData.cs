using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System;
using System.Collections.Generic;
using Obdenix.Common.Logging;
using System.Linq;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// User data for query list elements.
    /// </summary>
    public class QueryListElementUserData : ReloadableListElementUserData<QueryListElement>
    {
        /// <summary>
        /// Query list element execution context.
        /// </summary>
        private QueryListElementExecutionContext _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryListElementUserData"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public QueryListElementUserData(QueryListElement value) : base(value)
        {
            // Members are built only when no cached set exists, because every instance with the
            // same cache key shares one descriptor set.
            if (!CachedMembersUsed)
            {
                // ReloadWithParams is added only for queries that define parameters, so its
                // presence depends on the query.
                if (value.ParameterDefinitions != null && value.ParameterDefinitions.Count > 0)
                {
                    var functionItems = QueryListElementParametersFunctionDescriptor.CreateMembers(GetType(), value);
                    foreach (var functionItem in functionItems)
                        AddMember(functionItem.Key, functionItem.Value);
                }
                // The cache is updated only after the extra members are added, so the cached set
                // includes them.
                UpdateMemberCache();
            }
        }

        /// <summary>
        /// Returns a key for caching the member descriptors of this type (which is always equal for all
        /// instances since the type descriptor is always equal).
        /// </summary>
        /// <returns>
        /// Returns a key for caching the member descriptors of this type.
        /// </returns>
        protected override string GetCacheKey()
        {
            // The key includes the query name because the added ReloadWithParams members depend on
            // each query's own parameters; a shared key would mix signatures across queries.
            if (CacheKey.IsNotNullOrEmpty())
                return $"{GetType().Name}/{Value.Name}/{CacheKey}";
            return base.GetCacheKey();
        }

        /// <summary>
        /// Reloads the query list element with given parameter values.
        /// </summary>
        /// <param name="parameters">The parameter values (optional).</param>
        /// <returns>
        /// Returns a value indicating whether the reload was successful.
        /// </returns>
        /// <remarks>
        /// If <paramref name="parameters"/> is null, then the last parameter values are reused.
        /// </remarks>
        [MoonSharpVisible(true)]
        public bool Reload(Table parameters)
        {
            // A query without parameter definitions cannot be reloaded through this method and
            // returns false without reloading.
            if (Value.ParameterDefinitions == null || Value.ParameterDefinitions.Count == 0)
                return false;

            var parameterValues = new Dictionary<string,object>();
            if (parameters != null)
            {
                // Only string keys that are not blank are kept; numeric or blank keys in the
                // script table are ignored.
                foreach (var pair in parameters.Pairs)
                {
                    string key = pair.Key.Type == DataType.String ? pair.Key.String : null;
                    if (key.IsNotNullOrWhiteSpace())
                        parameterValues[key] = pair.Value.ToObject();
                }
            }
            // Final values are computed without defaults, so parameters not supplied by the script
            // are left to GetFinalValues to fill from the current state.
            parameterValues = Value.ParameterDefinitions.GetFinalValues(parameterValues, ignoreBindingAndUseDefaultValue: false) ;

            // The reload goes through the dispatcher, and the script waits for its result.
            var reloadResult = DispatcherHelper.Run(() => {
                return RuntimeApplication.Current.QueryListElementParametersItemsCacheManager.Reload(Value, parameterValues);
            });
            // A failed reload is logged and returned as false so that scripts can branch on it
            // without error handling.
            if (!reloadResult.Success)
            {
                Log.Warning($"A reload of the parameterized data flow is not possible since there are no available items (key: {reloadResult.Key ?? "n/a"}).");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a data editing session.
        /// </summary>
        /// <param name="context">The context.</param>
        [MoonSharpVisible(true)]
        public void BeginEdit(QueryListElementExecutionContext context)
        {
            // A missing context is replaced by a new one named after this query, so BeginEdit
            // always leaves a context for later edit calls.
            _context = context ?? new QueryListElementExecutionContext(Value.Name, null);
            Value.BeginEdit(_context);
        }

        /// <summary>
        /// Ends a data editing session.
        /// </summary>
        [MoonSharpVisible(true)]
        public void EndEdit()
        {
            // Every edit operation requires BeginEdit first; without a context it throws a script
            // runtime error.
            EnsureExecutionContext();
            Value.EndEdit(_context);
        }

        /// <summary>
        /// Adds another data source to this data source.
        /// </summary>
        /// <param name="data">The data source to be added.</param>
        [MoonSharpVisible(true)]
        public void AddSource(IListElementUserData data)
        {
            EnsureExecutionContext();
            Value.AddSource(_context, data.ListElement);
        }

        /// <summary>
        /// Adds a new column.
        /// </summary>
        /// <param name="columnName">Name of the new column.</param>
        /// <param name="columnType">Type of the new column.</param>
        /// <param name="closure">The function getting executed for each row and returning the
        /// value for the new column.</param>
        [MoonSharpVisible(true)]
        public void AddColumn(string columnName, ListElementColumnDataType columnType, Closure closure)
        {
            EnsureExecutionContext();
            Value.AddColumn(_context, columnName, columnType, closure);
        }

        /// <summary>
        /// Removes the specified column.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        [MoonSharpVisible(true)]
        public void RemoveColumn(string columnName)
        {
            // The single-name overloads wrap the name in a one-element list and delegate to the
            // list overload, so both share the same behavior.
            RemoveColumn(new List<string>{ columnName });
        }

        /// <summary>
        /// Removes the specified columns.
        /// </summary>
        /// <param name="columnNames">The column names.</param>
        [MoonSharpVisible(true)]
        public void RemoveColumn(List<string> columnNames)
        {
            EnsureExecutionContext();
            Value.RemoveColumn(_context, columnNames);
        }

        /// <summary>
        /// Switches rows with columns (so columns become rows, rows become columns).
        /// </summary>
        /// <param name="legacy">Indicates whether a legacy transformation shall be applied.</param>
        [MoonSharpVisible(true)]
        public void SwitchRowsColumns(bool legacy = true)
        {
            EnsureExecutionContext();
            Value.SwitchRowsColumns(_context, legacy);
        }

        /// <summary>
        /// Changes type of the specified columns.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="newColumnType">The new column type.</param>
        /// <param name="defaultValue">The default value to be used (in case that current values are out
        /// of range for the new type or values cannot be parsed).</param>
        [MoonSharpVisible(true)]
        public void ChangeType(string columnName, ListElementColumnDataType newColumnType, DynValue defaultValue)
        {
            ChangeType(new List<string>{ columnName }, newColumnType, defaultValue);
        }

        /// <summary>
        /// Changes type of the specified columns.
        /// </summary>
        /// <param name="columnNames">Name of the column.</param>
        /// <param name="newColumnType">The new column type.</param>
        /// <param name="defaultValue">The default value to be used (in case that current values are out
        /// of range for the new type or values cannot be parsed).</param>
        [MoonSharpVisible(true)]
        public void ChangeType(List<string> columnNames, ListElementColumnDataType newColumnType, DynValue defaultValue)
        {
            EnsureExecutionContext();
            Value.ChangeType(_context, columnNames, newColumnType, defaultValue);
        }

        /// <summary>
        /// Replaces (some) text with other text in the specified text columns.
        /// </summary>
        /// <param name="columnName">The column name of the column.</param>
        /// <param name="oldText">The text to be replaced (if null, then is all fields is replaced with value of
        /// parameter <paramref name="newText"/>).</param>
        /// <param name="newText">The new text for replacement (if null then only text specified in parameter
        /// <paramref name="oldText"/> is erased).</param>
        [MoonSharpVisible(true)]
        public void ReplaceText(string columnName, string oldText, string newText)
        {
            ReplaceText(new List<string>{columnName}, oldText, newText);
        }

        /// <summary>
        /// Replaces (some) text with other text in the specified text columns.
        /// </summary>
        /// <param name="columnNames">The column names of the columns.</param>
        /// <param name="oldText">The text to be replaced (if null, then is all fields is replaced with value of
        /// parameter <paramref name="newText"/>).</param>
        /// <param name="newText">The new text for replacement (if null then only text specified in parameter
        /// <paramref name="oldText"/> is erased).</param>
        [MoonSharpVisible(true)]
        public void ReplaceText(List<string> columnNames, string oldText, string newText)
        {
            EnsureExecutionContext();
            Value.ReplaceText(_context, columnNames, oldText, newText);
        }

        /// <summary>
        /// Update values of the specified columns.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="closure">The function getting executed for each cell and returning the
        /// new value for the current cell.</param>
        [MoonSharpVisible(true)]
        public void Update(string columnName, Closure closure)
        {
            EnsureExecutionContext();
            Value.Update(_context, columnName, closure);
        }

        /// <summary>
        /// Makes fields of the specified columns lowercase strings.
        /// </summary>
        /// <param name="columnName">The column name of the column.</param>
        [MoonSharpVisible(true)]
        public void Lowercase(string columnName)
        {
            Lowercase(new List<string>{ columnName });
        }

        /// <summary>
        /// Makes fields of the specified columns lowercase strings.
        /// </summary>
        /// <param name="columnNames">The column names of the columns.</param>
        [MoonSharpVisible(true)]
        public void Lowercase(List<string> columnNames)
        {
            EnsureExecutionContext();
            Value.Lowercase(_context, columnNames);
        }

        /// <summary>
        /// Makes fields of the specified columns uppercase strings.
        /// </summary>
        /// <param name="columnName">The column name of the column.</param>
        [MoonSharpVisible(true)]
        public void Uppercase(string columnName)
        {
            Uppercase(new List<string>{ columnName });
        }

        /// <summary>
        /// Makes fields of the specified columns uppercase strings.
        /// </summary>
        /// <param name="columnNames">The column names of the columns.</param>
        [MoonSharpVisible(true)]
        public void Uppercase(List<string> columnNames)
        {
            EnsureExecutionContext();
            Value.Uppercase(_context, columnNames);
        }

        /// <summary>
        /// Formats numbers in the specified columns (sets type to text in the process).
        /// Use format {0:etc} to define the desired number format (examples: {0:0.00},{0:0000}).
        /// </summary>
        /// <param name="columnName">The column name of the column.</param>
        /// <param name="format">The format (use {0:etc} to define the desired number format, examples:
        /// {0:0.00},{0:0000}).</param>
        [MoonSharpVisible(true)]
        public void FormatNumber(string columnName, string format)
        {
            FormatNumber(new List<string>{ columnName }, format);
        }

        /// <summary>
        /// Formats numbers in the specified columns (sets type to text in the process).
        /// Use format {0:etc} to define the desired number format (examples: {0:0.00},{0:0000}).
        /// </summary>
        /// <param name="columnNames">The column names of the columns.</param>
        /// <param name="format">The format (use {0:etc} to define the desired number format, examples:
        /// {0:0.00},{0:0000}).</param>
        [MoonSharpVisible(true)]
        public void FormatNumber(List<string> columnNames, string format)
        {
            EnsureExecutionContext();
            Value.FormatNumber(_context, columnNames, format);
        }

        /// <summary>
        /// Formats numbers and time spans in the specified columns (sets type to text in the process).
        /// Use format {0:etc} to define the desired number format (examples: {0:0.00},{0:0000}).
        /// Use format {0:d|h|m|s} to define the desired time span format (examples: {0:d "Tage"},
        /// {0:h "h "m" Minuten"}, {0:"hh\:mm\:ss"}).
        /// </summary>
        /// <param name="columnName">The column name of the column.</param>
        /// <param name="format">The format (use {0:d|h|m|s} to define the desired time span format,
        /// examples:  {0:d "Tage"},  {0:h "h "m" Minuten"}, {0:"hh\:mm\:ss"}).</param>
        [MoonSharpVisible(true)]
        public void FormatNumberAndTimeSpan(string columnName, string format)
        {
            FormatNumberAndTimeSpan(new List<string>{ columnName }, format);
        }

        /// <summary>
        /// Formats numbers and time spans in the specified columns (sets type to text in the process).
        /// Use format {0:etc} to define the desired number format (examples: {0:0.00},{0:0000}).
        /// Use format {0:d|h|m|s} to define the desired time span format (examples: {0:d "Tage"},
        /// {0:h "h "m" Minuten"}, {0:"hh\:mm\:ss"}).
        /// </summary>
        /// <param name="columnNames">The column names of the columns.</param>
        /// <param name="format">The format (use {0:d|h|m|s} to define the desired time span format,
        /// examples:  {0:d "Tage"},  {0:h "h "m" Minuten"}, {0:"hh\:mm\:ss"}).</param>
        [MoonSharpVisible(true)]
        public void FormatNumberAndTimeSpan(List<string> columnNames, string format)
        {
            EnsureExecutionContext();
            Value.FormatNumberAndTimeSpan(_context, columnNames, format);
        }

        /// <summary>
        /// Formats dates/times in the specified columns (sets type to text in the process).
        /// Use format {0:etc} to define the desired date/time format (example: {0:g} is the short,
        /// preconfigured format including year, month, day, hour, minute; because it is "culture-sensitive",
        /// the result depends on the currently set language, example: for US English culture it results in
        /// "6/2/2008 1:45 PM"; use {0:format} for full format control: using for example a format of
        /// {0:"yyyy-MM-dd hh:mm:ss"} yields "2008-06-02 19:04:05", while using format {0:"yyyy-MM-dd hh:mm:ss.fff tt"}
        /// yields "2008-06-02 19:04:05.123 PM").
        /// </summary>
        /// <param name="columnName">The column name of the column.</param>
        /// <param name="format">The format (use {0:etc} to define the desired date/time format, example:
        /// {0:g} creating an output "6/2/2008 1:45 PM" for US English culture, use {0:format} for full
        /// control, for example using {0:"yyyy-MM-dd hh:mm:ss"} giving "2008-06-02 19:04:05" while using
        /// that giving "2008-06-02 19:04:05.123 PM").</param>
        [MoonSharpVisible(true)]
        public void FormatDateTime(string columnName, string format)
        {
            FormatDateTime(new List<string>{ columnName }, format);
        }

        /// <summary>
        /// Formats dates/times in the specified columns (sets type to text in the process).
        /// Use format {0:etc} to define the desired date/time format (example: {0:g} is the short,
        /// preconfigured format including year, month, day, hour, minute; because it is "culture-sensitive",
        /// the result depends on the currently set language, example: for US English culture it results in
        /// "6/2/2008 1:45 PM"; use {0:format} for full format control: using for example a format of
        /// {0:"yyyy-MM-dd hh:mm:ss"} yields "2008-06-02 19:04:05", while using format {0:"yyyy-MM-dd hh:mm:ss.fff tt"}
        /// yields "2008-06-02 19:04:05.123 PM").
        /// </summary>
        /// <param name="columnNames">The column names of the columns.</param>
        /// <param name="format">The format (use {0:etc} to define the desired date/time format, example:
        /// {0:g} creating an output "6/2/2008 1:45 PM" for US English culture, use {0:format} for full
        /// control, for example using {0:"yyyy-MM-dd hh:mm:ss"} giving "2008-06-02 19:04:05" while using
        /// that giving "2008-06-02 19:04:05.123 PM").</param>
        [MoonSharpVisible(true)]
        public void FormatDateTime(List<string> columnNames, string format)
        {
            EnsureExecutionContext();
            Value.FormatDateTime(_context, columnNames, format);
        }

        /// <summary>
        /// Renames the specified columns.
        /// </summary>
        /// <param name="oldColumnName">The old column name.</param>
        /// <param name="newColumnName">The new column name.</param>
        [MoonSharpVisible(true)]
        public void RenameColumn(string oldColumnName, string newColumnName)
        {
            // Old and new names are paired by position, so both lists must have the same length.
            RenameColumn(new List<string>{ oldColumnName }, new List<string>{ newColumnName });
        }

        /// <summary>
        /// Renames the specified columns.
        /// </summary>
        /// <param name="oldColumnNames">The old column names.</param>
        /// <param name="newColumnNames">The new column names.</param>
        /// <remarks>Both lists shall contain the same number of elements.</remarks>
        [MoonSharpVisible(true)]
        public void RenameColumn(List<string> oldColumnNames, List<string> newColumnNames)
        {
            EnsureExecutionContext();
            Value.RenameColumn(_context, oldColumnNames, newColumnNames);
        }

        /// <summary>
        /// Changes the order of columns (using the resulting column list in the specified order,
        /// not mentioned columns will be removed).
        /// </summary>
        /// <param name="reorderedColumnNames">The reordered column names.</param>
        [MoonSharpVisible(true)]
        public void ReorderColumns(List<string> reorderedColumnNames)
        {
            // Columns missing from the list are dropped, so the list must name every column that
            // should remain.
            EnsureExecutionContext();
            Value.ReorderColumns(_context, reorderedColumnNames);
        }

        /// <summary>
        /// Takes the top rows of the data table.
        /// </summary>
        /// <param name="count">Number of rows that shall remain in the data source.</param>
        [MoonSharpVisible(true)]
        public void TakeTop(int count)
        {
            EnsureExecutionContext();
            Value.TakeTop(_context, count);
        }

        /// <summary>
        /// Takes the last rows of the data table.
        /// </summary>
        /// <param name="count">Number of rows that shall remain in the data source.</param>
        [MoonSharpVisible(true)]
        public void TakeLast(int count)
        {
            EnsureExecutionContext();
            Value.TakeLast(_context, count);
        }

        /// <summary>
        /// Takes a range of rows from the data table.
        /// </summary>
        /// <param name="index">The index of the first returned row (zero-based).</param>
        /// <param name="count">Number of rows that shall remain in the data source.</param>
        [MoonSharpVisible(true)]
        public void TakeRange(int index, int count)
        {
            EnsureExecutionContext();
            Value.TakeRange(_context, index, count);
        }

        /// <summary>
        /// Removes duplicates from the specified column.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        [MoonSharpVisible(true)]
        public void RemoveDuplicates(string columnName)
        {
            EnsureExecutionContext();
            Value.RemoveDuplicates(_context, columnName);
        }

        /// <summary>
        /// Filters rows of the data source with a function of the script.
        /// </summary>
        /// <param name="closure">Script function which is invoked for each row of the tables.
        /// If the script function returns true, the row remains in the resulting data table.</param>
        [MoonSharpVisible(true)]
        public void Filter(Closure closure)
        {
            EnsureExecutionContext();
            Value.Filter(_context, closure);
        }

        /// <summary>
        /// Filters the specified DateTime columns with the specified filters.
        /// </summary>
        /// <param name="filters">The filters (array sequence: pattern1, filter1, pattern2, filter2...).</param>
        /// <param name="ignoreTime">Flag indicating whether the comparison is done without considering time.
        /// If false, only rows with dates which has no time are extracted; if true, rows matching the filter
        /// are returned.</param>
        [MoonSharpVisible(true)]
        public void FilterColumnsByDateTime(List<string> filters, bool ignoreTime = false)
        {
            EnsureExecutionContext();
            Value.FilterColumnsByDateTime(_context, filters, ignoreTime);
        }

        /// <summary>
        /// Aggregates a data source.
        /// </summary>
        /// <param name="groups">Names of the columns used for aggregrating. Empty list allowed.</param>
        /// <param name="functions">The sequence <c>"AggregateFunction1,Columnname1,AggregateFunctionName2,Columnname2,..."</c> describing the
        /// aggregate function and column to be recalculated. Use the non-localized name of the aggregate function
        /// prefixed by "Column".</param>
        [MoonSharpVisible(true)]
        public void Aggregate(List<string> groups, List<string> functions)
        {
            EnsureExecutionContext();
            Value.Aggregate(_context, groups, functions);
        }

        /// <summary>
        /// Accumulates values in specified column.
        /// </summary>
        /// <param name="targetColumnName">Name of the column whose values are accumulated.</param>
        /// <param name="accumulatedColumnName">Name of the column receiving the accumulated values.</param>
        /// <param name="referenceColumnName">If specified, the accumulation restarts when the reference
        /// values changes; typically a timestamp column allowing to break downs by day/hour/...</param>
        [MoonSharpVisible(true)]
        public void Accumulate(string targetColumnName, string accumulatedColumnName, string referenceColumnName = null)
        {
            EnsureExecutionContext();
            Value.Accumulate(_context, targetColumnName, accumulatedColumnName, referenceColumnName);
        }

        /// <summary>
        /// Calculates the duration between time/datetime values in multiple rows (creating a new column
        /// with the result).
        /// </summary>
        /// <param name="timestampColumnName">Name of the column whose values are assumed to represent time or
        /// date/time values.</param>
        /// <param name="inputFormat">The input format (on day resolution or time only fields this may be only
        /// a part of the total time span; for example assuming the timestamp column is date only and will be
        /// "2020-03-01,2020-03-04,2020-03-04", then the duration between these values reaches from midgihht to
        /// midgight, that is "24:00:00","48:00:00"... which may not be useful; setting the parameter
        /// <paramref name="inputFormat"/> to "d*(24*60*60)" will change the easy durations result to
        /// "0","86400","172800", the total duration in seconds, which may be more useful).</param>
        /// <param name="newColumnName">Name of the new column receiving the durations.</param>
        /// <param name="referenceColumnName">If specified, the duration calculation restarts when the reference
        /// values changes; typically a timestamp column allowing to break downs by day/hour/...</param>
        /// <param name="endTimeSourceName">If specified, the end time is taken from this column and the difference
        /// between <paramref name="timestampColumnName"/> and this column is calculated; if this parameter is
        /// null or empty, the end time is determined from refering row as earliest succeeding time in designated
        /// reference column or, if not available, the run time of the script.</param>
        [MoonSharpVisible(true)]
        public void Duration(string timestampColumnName, string inputFormat, string newColumnName, string referenceColumnName = null, string endTimeSourceName = null)
        {
            EnsureExecutionContext();
            Value.Duration(_context, timestampColumnName, inputFormat, newColumnName, referenceColumnName, endTimeSourceName);
        }

        /// <summary>
        /// Joins another data source with this data source.
        /// </summary>
        /// <param name="joinType">The join type.</param>
        /// <param name="data">The data source to be added.</param>
        /// <param name="leftKeyColumnNames">The names of the columns in this table which build the keys.</param>
        /// <param name="rightKeyColumnNames">The names of the columns in the other table which build the keys.</param>
        /// <param name="removableColumnNames">The names of the columns in the other table to be removed (useful
        /// for suppressing columns already available in this table, be careful: do not remove columns part of
        /// the keys).</param>
        [MoonSharpVisible(true)]
        public void Join(QueryListElementAppliedStepJoinTypes joinType, IListElementUserData data, List<string> leftKeyColumnNames, List<string> rightKeyColumnNames, List<string> removableColumnNames = null)
        {
            EnsureExecutionContext();
            // The joined source is passed as its underlying list element, so any
            // IListElementUserData can serve as the right side.
            Value.Join(_context, joinType, data.ListElement, leftKeyColumnNames, rightKeyColumnNames, removableColumnNames);
        }

        /// <summary>
        /// Unifies another data source with this data source.
        /// </summary>
        /// <param name="data">The data source to be added.</param>
        [MoonSharpVisible(true)]
        public void Union(IListElementUserData data)
        {
            EnsureExecutionContext();
            Value.Union(_context, data.ListElement);
        }

        /// <summary>
        /// Sorts the data table by the the specified columns.
        /// </summary>
        /// <param name="columnNames">The column names.</param>
        /// <param name="sortTypes">The sort types.</param>
        [MoonSharpVisible(true)]
        public void Sort(List<string> columnNames, List<ListElementColumnSortOrders> sortTypes)
        {
            EnsureExecutionContext();
            Value.Sort(_context, columnNames, sortTypes);
        }

        /// <summary>
        /// Parses a list of items of a json source into rows and columns.
        /// </summary>
        /// <param name="columnName">Name of the column containing the json content (text).</param>
        /// <param name="rowIndex">Index of the row containing the json content (text).</param>
        /// <param name="jpath">The jpath for finding the entry containing the list of items to be parsed.</param>
        /// <param name="skipRows">The number of rows to be scipped.</param>
        /// <param name="newColumns">The names of the columns of the items, the first column receives the id.
        /// Either list the column headers as seen by the query list element editor in a comma | separated list
        /// (note that leading and trailing spaces will be trimmed from column names), or use common JPath pattern
        /// specifying the columns to be used (example: Player.PlayerName.FirstName enters a column named
        /// FirstName with the corresponding fields as well as a field named PlayerName (equal to the preceding
        /// element)).</param>
        /// <param name="maxItems">The maximum items to be parsed. If 0, all items are parsed.</param>
        /// <param name="useFullPathForColumnNaming">Flag indicating whether the full path shall be used for naming columns.</param>
        /// <exception cref="ScriptRuntimeException">Text in column <paramref name="columnName"/> and row <paramref name="rowIndex"/> cannot be accessed.</exception>
        [MoonSharpVisible(true)]
        public void ParseTableFromJson(string columnName, int rowIndex, string jpath, int skipRows, string newColumns, int maxItems, bool useFullPathForColumnNaming)
        {
            EnsureExecutionContext();
            // The arguments are passed in a different order than this method's own: newColumns
            // comes before jpath and skipRows.
            Value.ParseTableFromJson(_context, columnName, rowIndex, newColumns, jpath, skipRows, maxItems, useFullPathForColumnNaming);
        }

        /// <summary>
        /// Parses a list of items of an xml document into rows and columns.
        /// </summary>
        /// <param name="columnName">Name of the column containing the xml content (text).</param>
        /// <param name="rowIndex">Index of the row containing the xml content (text).</param>
        /// <param name="xPath">The xPath for finding the entries containing the items to be parsed.</param>
        /// <param name="newColumns">The names of the columns of the items, the first column receives the id
        /// (either list the column headers as seen by the query list element editor in a comma | separated list
        /// (note that leading and trailing spaces will be trimmed from column names), or use common XPath pattern
        /// specifying which elements of the node and sub nodes are loaded for each entry; example: "Player/@*"
        /// is trimmed to "@*" meaning all attributes present in the entry named Player).</param>
        /// <param name="maxRows">The maximum rows to be extracted from the data table (use 0 for reading all
        /// data rows).</param>
        /// <exception cref="ScriptRuntimeException">Text in column <paramref name="columnName"/> and row <paramref name="rowIndex"/> cannot be accessed.</exception>
        [MoonSharpVisible(true)]
        public void ParseTableFromXml(string columnName, int rowIndex, string xPath, string newColumns, int maxRows)
        {
            EnsureExecutionContext();
            Value.ParseTableFromXml(_context, columnName, rowIndex, xPath, newColumns, maxRows);
        }

        /// <summary>
        /// Ensures that an execution context is available.
        /// </summary>
        private void EnsureExecutionContext()
        {
            // Guards every edit operation so that none runs before BeginEdit has set a context.
            if (_context == null)
                throw new ScriptRuntimeException($"No execution context available for query list '{Value.Name}'; must be passed in BeginEdit method.");
        }
    }
}
