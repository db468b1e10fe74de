/*
 * Exposes a query list element to MoonSharp scripts as user data, with visible methods that edit
 * the underlying QueryListElementInfo. BeginEdit stores an execution context in _context, and the
 * editing methods first check it through EnsureExecutionContext, then pass it with their arguments
 * to the method of the same name on Value, so a script must call BeginEdit before any of them,
 * EndEdit included. Single-column overloads wrap the name in a one-item list and defer to the list
 * form. When the query declares parameters, the constructor also registers a ReloadWithParams
 * member built by QueryListElementParametersFunctionDescriptor.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Scripting
{
    internal class QueryListElementUserData : ReloadableListElementUserData<QueryListElementInfo>
    {
        /// <summary>
        /// Set only by BeginEdit and never cleared in this class, so after one BeginEdit the same
        /// context serves every later call until BeginEdit runs again.
        /// </summary>
        private QueryListElementExecutionContext _context;
        
        public QueryListElementUserData(QueryListElementInfo value) : base(value)
        {
            // Parameterless queries get no ReloadWithParams member; CreateMembers would return an
            // empty map for them anyway.
            if (value.Parameters != null && value.Parameters.Count > 0)
            {
                // GetType() yields the runtime type, so a subclass becomes the declaring type of
                // the added overload set.
                foreach (var parameterValue in QueryListElementParametersFunctionDescriptor.CreateMembers(GetType(), value))
                {
                    AddMember(parameterValue.Key, parameterValue.Value);
                }
            }
        }

        [MoonSharpVisible(true)]
        public bool Reload(Table parameters)
        {
            return true;
        }

        [MoonSharpVisible(true)]
        public void BeginEdit(QueryListElementExecutionContext context)
        {
            // A null argument is replaced by a fresh context built from the query name, so calling
            // BeginEdit without a context still enables the other methods.
            _context = context ?? new QueryListElementExecutionContext(Value.Name);
            // The context is stored before Value.BeginEdit runs, so it stays set even if that call
            // throws.
            Value.BeginEdit(_context);
        }

        [MoonSharpVisible(true)]
        public void EndEdit()
        {
            // EndEdit hands the context on but does not clear _context, so edits after EndEdit
            // still pass the check.
            EnsureExecutionContext();
            Value.EndEdit(_context);
        }

        [MoonSharpVisible(true)]
        public void AddSource(IListElementUserData data)
        {
            EnsureExecutionContext();
            // Only the ListElement of the given user data reaches the query; a null data argument
            // fails here before Value is called.
            Value.AddSource(_context, data.ListElement);
        }

        [MoonSharpVisible(true)]
        public void AddColumn(string columnName, ListElementColumnInfoDataType columnType, Closure closure)
        {
            EnsureExecutionContext();
            // The closure is handed to Value unchanged, together with the column name and type.
            Value.AddColumn(_context, columnName, columnType, closure);
        }

        [MoonSharpVisible(true)]
        public void RemoveColumn(string columnName)
        {
            // Example: RemoveColumn("A") becomes RemoveColumn(["A"]), so the context check happens
            // once, in the list overload.
            RemoveColumn(new List<string> { columnName });
        }

        [MoonSharpVisible(true)]
        public void RemoveColumn(List<string> columnNames)
        {
            EnsureExecutionContext();
            Value.RemoveColumn(_context, columnNames);
        }

        [MoonSharpVisible(true)]
        public void SwitchRowsColumns(bool isLegacy)
        {
            EnsureExecutionContext();
            Value.SwitchRowsColumns(_context, isLegacy);
        }

        [MoonSharpVisible(true)]
        public void ChangeType(string columnName, ListElementColumnInfoDataType newColumnType, DynValue defaultValue)
        {
            // defaultValue stays a raw DynValue here, so any conversion to the new column type is
            // left to Value.
            ChangeType(new List<string> { columnName }, newColumnType, defaultValue);
        }

        [MoonSharpVisible(true)]
        public void ChangeType(List<string> columnNames, ListElementColumnInfoDataType newColumnType, DynValue defaultValue)
        {
            EnsureExecutionContext();
            Value.ChangeType(_context, columnNames, newColumnType, defaultValue);
        }

        [MoonSharpVisible(true)]
        public void ReplaceText(string columnName, string oldText, string newText)
        {
            ReplaceText(new List<string> { columnName }, oldText, newText);
        }

        [MoonSharpVisible(true)]
        public void ReplaceText(List<string> columnNames, string oldText, string newText)
        {
            EnsureExecutionContext();
            Value.ReplaceText(_context, columnNames, oldText, newText);
        }

        [MoonSharpVisible(true)]
        public void Update(string columnName, Closure closure)
        {
            EnsureExecutionContext();
            // Update takes a single column name and a closure and has no list overload.
            Value.Update(_context, columnName, closure);
        }

        [MoonSharpVisible(true)]
        public void Lowercase(string columnName)
        {
            Lowercase(new List<string> { columnName });
        }

        [MoonSharpVisible(true)]
        public void Lowercase(List<string> columnNames)
        {
            EnsureExecutionContext();
            Value.Lowercase(_context, columnNames);
        }

        [MoonSharpVisible(true)]
        public void Uppercase(string columnName)
        {
            Uppercase(new List<string> { columnName });
        }

        [MoonSharpVisible(true)]
        public void Uppercase(List<string> columnNames)
        {
            EnsureExecutionContext();
            Value.Uppercase(_context, columnNames);
        }

        [MoonSharpVisible(true)]
        public void FormatNumber(string columnName, string format)
        {
            FormatNumber(new List<string> { columnName }, format);
        }

        [MoonSharpVisible(true)]
        public void FormatNumber(List<string> columnNames, string format)
        {
            EnsureExecutionContext();
            Value.FormatNumber(_context, columnNames, format);
        }

        [MoonSharpVisible(true)]
        public void FormatNumberAndTimeSpan(string columnName, string format)
        {
            FormatNumberAndTimeSpan(new List<string> { columnName }, format);
        }

        [MoonSharpVisible(true)]
        public void FormatNumberAndTimeSpan(List<string> columnNames, string format)
        {
            EnsureExecutionContext();
            Value.FormatNumberAndTimeSpan(_context, columnNames, format);
        }

        [MoonSharpVisible(true)]
        public void FormatDateTime(string columnName, string format)
        {
            FormatDateTime(new List<string> { columnName }, format);
        }

        [MoonSharpVisible(true)]
        public void FormatDateTime(List<string> columnNames, string format)
        {
            EnsureExecutionContext();
            Value.FormatDateTime(_context, columnNames, format);
        }

        [MoonSharpVisible(true)]
        public void RenameColumn(string oldColumnName, string newColumnName)
        {
            // Each name gets its own one-item list, so ("a", "b") becomes (["a"], ["b"]).
            RenameColumn(new List<string> { oldColumnName }, new List<string> { newColumnName });
        }

        [MoonSharpVisible(true)]
        public void RenameColumn(List<string> oldColumnNames, List<string> newColumnNames)
        {
            EnsureExecutionContext();
            Value.RenameColumn(_context, oldColumnNames, newColumnNames);
        }

        [MoonSharpVisible(true)]
        public void ReorderColumns(List<string> reorderedColumnNames)
        {
            EnsureExecutionContext();
            Value.ReorderColumns(_context, reorderedColumnNames);
        }

        [MoonSharpVisible(true)]
        public void TakeTop(int count)
        {
            EnsureExecutionContext();
            Value.TakeTop(_context, count);
        }

        [MoonSharpVisible(true)]
        public void TakeLast(int count)
        {
            EnsureExecutionContext();
            Value.TakeLast(_context, count);
        }

        [MoonSharpVisible(true)]
        public void TakeRange(int index, int count)
        {
            EnsureExecutionContext();
            Value.TakeRange(_context, index, count);
        }

        [MoonSharpVisible(true)]
        public void RemoveDuplicates(string columnName)
        {
            EnsureExecutionContext();
            Value.RemoveDuplicates(_context, columnName);
        }

        [MoonSharpVisible(true)]
        public void Filter(Closure closure)
        {
            EnsureExecutionContext();
            Value.Filter(_context, closure);
        }

        [MoonSharpVisible(true)]
        public void FilterColumnsByDateTime(List<string> filters, bool ignoreTime = false)
        {
            EnsureExecutionContext();
            Value.FilterColumnsByDateTime(_context, filters, ignoreTime);
        }

        [MoonSharpVisible(true)]
        public void Aggregate(List<string> groups, List<string> functions)
        {
            EnsureExecutionContext();
            Value.Aggregate(_context, groups, functions);
        }

        [MoonSharpVisible(true)]
        public void Accumulate(string targetColumnName, string accumulatedColumnName, string referenceColumnName = null)
        {
            EnsureExecutionContext();
            Value.Accumulate(_context, targetColumnName, accumulatedColumnName, referenceColumnName);
        }

        [MoonSharpVisible(true)]
        public void Duration(string timestampColumnName, string inputFormat, string newColumnName, string referenceColumnName = null, string endTimeSourceName = null)
        {
            // Both optional names, the reference column and the end-time source, are forwarded as
            // null when omitted.
            EnsureExecutionContext();
            Value.Duration(_context, timestampColumnName, inputFormat, newColumnName, referenceColumnName, endTimeSourceName);
        }

        [MoonSharpVisible(true)]
        public void Join(QueryListElementAppliedStepJoinInfoJoinTypes joinType, IListElementUserData data, List<string> leftKeyColumnNames, List<string> rightKeyColumnNames, List<string> removableColumnNames = null)
        {
            // As in AddSource and Union, only data.ListElement reaches the query;
            // removableColumnNames may be null.
            EnsureExecutionContext();
            Value.Join(_context, joinType, data.ListElement, leftKeyColumnNames, rightKeyColumnNames, removableColumnNames);
        }

        [MoonSharpVisible(true)]
        public void Union(IListElementUserData data)
        {
            EnsureExecutionContext();
            Value.Union(_context, data.ListElement);
        }

        [MoonSharpVisible(true)]
        public void Sort(List<string> columnNames, List<ListElementColumnInfoSortOrders> sortTypes)
        {
            // No check is made here that columnNames and sortTypes have the same length.
            EnsureExecutionContext();
            Value.Sort(_context, columnNames, sortTypes);
        }

        [MoonSharpVisible(true)]
        public void ParseTableFromJson(string columnName, int rowIndex, string jpath, int skipRows, string newColumns, int maxItems, bool useFullPathForColumnNames)
        {
            // Every argument is forwarded unchanged; row index, skip count and item limit are not
            // validated here.
            EnsureExecutionContext();
            Value.ParseTableFromJson(_context, columnName, rowIndex, jpath, skipRows, newColumns, maxItems, useFullPathForColumnNames);
        }

        [MoonSharpVisible(true)]
        public void ParseTableFromXml(string columnName, int rowIndex, string xPath, string newColumns, int maxItems)
        {
            EnsureExecutionContext();
            Value.ParseTableFromXml(_context, columnName, rowIndex, xPath, newColumns, maxItems);
        }

        private void EnsureExecutionContext()
        {
            // Throws ScriptRuntimeException rather than a plain .NET exception, so the failure
            // surfaces as a script error naming the query.
            if(_context == null)
            {
                throw new ScriptRuntimeException($"No execution context available for query list '{Value.Name}'; must be passed in BeginEdit method.");
            }
        }
    }
}
