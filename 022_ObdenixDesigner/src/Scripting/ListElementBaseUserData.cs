/*
 * Exposes a list element, a set of typed columns plus rows of ObjectElementInfo, to MoonSharp Lua
 * scripts as userdata, so scripts can read, search, add, remove, sort, join and group rows. Rows
 * mostly enter through Add(Table). The other Add overloads turn each source row into a Lua table
 * keyed by property name and pass it there, so column checks and type coercion happen in one
 * place. Search methods build a single row predicate, from either a column name and value or a
 * filter table, and apply it to Value.Items. When DynamicUserData.CompileMode is set, First and
 * Last on an empty list return a mock row built from the column definitions instead of nil.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using static MoonSharp.Interpreter.DynValue;
using PropertyInfo = System.Reflection.PropertyInfo;

#endregion

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Generic over the wrapped list type so derived wrappers can hold ListElementInfo subtypes.
    /// IListElementUserData gives callers the underlying list without knowing T.
    /// </summary>
    [MoonSharpUserData]
    internal class ListElementBaseUserData<T> : ComplexElementUserData<T>, IListElementUserData
        where T : ListElementInfo
    {
        #region Properties

        /// <summary>
        /// Reads Items live, so the count follows every Add, Remove and Clear made by scripts.
        /// </summary>
        [MoonSharpVisible(true)] public int Count => this.Value.Items.Count;

        /// <summary>
        /// Converts row 0 by passing this wrapper to ToDynValue. An empty list falls back to
        /// CompileModeColumnsMock, which is nil outside compile mode.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue First => this.Value.Items.Count > 0
            ? this.Value.Items[0].ToDynValue(this)
            : this.CompileModeColumnsMock();

        /// <summary>
        /// The Count &gt; 0 guard keeps the index Count - 1 from ever being -1. An empty list uses
        /// the same mock fallback as First.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue Last => this.Value.Items.Count > 0
            ? this.Value.Items[this.Value.Items.Count - 1].ToDynValue(this)
            : this.CompileModeColumnsMock();

        /// <summary>
        /// Explicit interface implementation, so the raw list is reachable through the interface
        /// but is not a script-visible member.
        /// </summary>
        ListElementInfo IListElementUserData.ListElement => this.Value;

        #endregion

        #region Constructors

        public ListElementBaseUserData(T value) : base(value)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a mock row with one property per column via CreateProperty and wraps it in a new
        /// ObjectElementUserData. For example, columns Name and Age give an object with properties
        /// Name and Age.
        /// </summary>
        private DynValue CompileModeColumnsMock()
        {
            // All three conditions must hold, and a null Columns short-circuits before Count is
            // read. Any failure returns Nil, exactly as a non-compile run would.
            if (DynamicUserData.CompileMode && this.Value.Columns != null && this.Value.Columns.Count > 0)
            {
                ObjectElementInfo o = new ObjectElementInfo();
                foreach (var column in this.Value.Columns)
                    o.Properties.Add(column.CreateProperty());
                return UserData.Create(new ObjectElementUserData(o, false));
            }

            return DynValue.Nil;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// True exactly when IndexOf finds a match, so it accepts the same column-name or
        /// filter-table arguments.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Contains(DynValue columnOrFilter, DynValue value)
        {
            return this.IndexOf(columnOrFilter, value) != -1;
        }

        /// <summary>
        /// Returns the zero-based position of the first row the predicate accepts, or -1 when no
        /// list is wrapped. Example: Name values "A","B","B" with IndexOf("Name","B") give 1.
        /// </summary>
        [MoonSharpVisible(true)]
        public int IndexOf(DynValue columnOrFilter, DynValue value)
        {
            if (this.Value == null) return -1;
            var matches = BuildFindPredicate(columnOrFilter, value);
            return this.Value.Items.IndexOf(item => matches(item));
        }

        /// <summary>
        /// Finds the last matching row object, then asks Items for that object's position. With
        /// Name values "A","B","B", LastIndexOf("Name","B") gives 2.
        /// </summary>
        [MoonSharpVisible(true)]
        public int LastIndexOf(DynValue columnOrFilter, DynValue value)
        {
            if (this.Value == null) return -1;
            var matches = BuildFindPredicate(columnOrFilter, value);
            var lastMatch = this.Value.Items.LastOrDefault(i => matches(i));
            return this.Value.Items.IndexOf(lastMatch);
        }

        /// <summary>
        /// A Lua table argument means every key/value pair in it must match (logical AND). Any
        /// other argument is cast to a string column name and compared against value. Null rows
        /// never match in either form.
        /// </summary>
        private static Func<ObjectElementInfo, bool> BuildFindPredicate(DynValue columnOrFilter, DynValue value)
        {
            if (columnOrFilter != null && columnOrFilter.Type == DataType.Table)
            {
                var filter = columnOrFilter.Table;

                return item =>
                    item != null && FindTableMatches(item, filter);
            }

            string columnName = columnOrFilter?.CastToString();
            return item => item != null && FindColumnMatches(item, columnName, value);
        }

        /// <summary>
        /// An empty filter table has no pairs to fail, so it matches every non-null row. The filter
        /// {Name="B", Age=3} requires both properties to match.
        /// </summary>
        private static bool FindTableMatches(ObjectElementInfo item, Table filter)
        {
            foreach (var pair in filter.Pairs)
            {
                if (!FindColumnMatches(item, pair.Key.CastToString(), pair.Value))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A missing Properties collection, missing property or null property value all give false.
        /// Equals is type-sensitive: Lua numbers convert to double through ToObject, which matches
        /// the doubles Add(Table) stores from CastToNumber.
        /// </summary>
        private static bool FindColumnMatches(ObjectElementInfo item, string columnName, DynValue expected)
        {
            return item.Properties?[columnName]?.Value?.Equals(expected.ToObject()) ?? false;
        }

        /// <summary>
        /// Returns Nil when the clone is not a ListElementInfo. The method is virtual so derived
        /// wrappers can return their own copy.
        /// </summary>
        [MoonSharpVisible(true)]
        public virtual DynValue Copy()
        {
            return (this.Value.Clone() as ListElementInfo)?.ToDynValue() ?? DynValue.Nil;
        }

        /// <summary>
        /// Creates a row from the list's structure and returns it to the script. Add(Table) also
        /// starts from Value.Create but then calls Value.Add as a separate step.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue NewRow()
        {
            return this.Value.Create().ToDynValue();
        }

        /// <summary>
        /// Checks the id, then looks the resource up in the current window's package, then checks
        /// that it supports export. Error texts come from localized resource keys.
        /// </summary>
        [MoonSharpVisible(true)]
        public void ExportToCsv(string resourceId)
        {
            // An empty id is reported as ArgumentNullException as well, not only null.
            if (string.IsNullOrEmpty(resourceId))
                throw new ArgumentNullException(nameof(resourceId));
            var resource = MainWindow.Current.ViewModel.Package.Resources.GetById(resourceId);
            if (resource == null)
                throw new ArgumentException(ResourcesHelper.GetValue("ObdenixListElementUserData_CouldNotFindResourceWithGivenID"));
            if (!resource.CanExportTo())
                throw new NotImplementedException(ResourcesHelper.GetValue(
                    "ObdenixListElementUserData_CannotWriteToResourcesOfType_0_", resource.GetType()));
        }

        /// <summary>
        ///     deprecated, use <see cref="ReplaceListWith(object)" />
        /// </summary>
        [MoonSharpVisible(true)]
        public bool CopyToList(object data)
        {
            // Throws on every call. The message names the list and points scripts to
            // replacelistwith.
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead",
                Value.Name + ".copytolist(..)", Value.Name + ".replacelistwith(..)"));
        }

        /// <summary>
        /// Uses reflection to find a public instance property with exactly this name whose declared
        /// type is assignable to T0, and returns the first one's value. Returns null if no property
        /// qualifies.
        /// </summary>
        private static T0 GetPropertyValueOfType<T0>(object obj, string propertyName) where T0 : class
        {
            foreach (PropertyInfo pi in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance |
                                                                    BindingFlags.FlattenHierarchy))
            {
                if (pi.Name != propertyName)
                    continue;

                // Same-named properties of an incompatible type are skipped. A Value property of
                // type string is passed over, while one typed ListElementInfo or a subtype is
                // used.
                if (!typeof(T0).IsAssignableFrom(pi.PropertyType))
                    continue;
                return pi.GetValue(obj) as T0;
            }

            return null;
        }

        /// <summary>
        /// Rejects any argument that does not expose a ListElementInfo through a public Value
        /// property.
        /// </summary>
        [MoonSharpVisible(true)]
        public void AddList(object data)
        {
            if (GetPropertyValueOfType<ListElementInfo>(data, "Value") == null)
                throw new ArgumentException("Bad parameters for adding data to the variable list");
        }

        /// <summary>
        /// Uses the same argument check as AddList, including the same error message.
        /// </summary>
        [MoonSharpVisible(true)]
        public void ReplaceListWith(object data)
        {
            if (GetPropertyValueOfType<ListElementInfo>(data, "Value") == null)
                throw new ArgumentException("Bad parameters for adding data to the variable list");
        }

        /// <summary>
        /// Dispatches on the runtime type in this order: Lua table, ListElementUserData,
        /// NetworkInfoCollectionElementUserData, then a DynValue wrapping a ListElementUserData.
        /// Any other input returns false and changes nothing.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(object data)
        {
            if (data is Table table)
                return this.Add(table);

            if (data is ListElementUserData)
                return this.Add((ListElementBaseUserData<T>)data);

            if (data is NetworkInfoCollectionElementUserData networkInfoCollectionElementUserData)
                return this.Add(networkInfoCollectionElementUserData);
            // Scripts may pass the list still boxed in a DynValue, so the wrapped userdata object
            // is unwrapped before dispatch.
            if (data is DynValue dynValue && dynValue.Type == DataType.UserData)
            {
                if (dynValue.UserData != null && dynValue.UserData.Object is ListElementUserData)
                    return Add((ListElementBaseUserData<T>)dynValue.UserData.Object);
            }

            return false;
        }

        /// <summary>
        /// Compares boxed values with their Equals, so 1.0, 1.0 and 2.0 give 2, and all null values
        /// count as one. A row without the column throws inside GetObjectElementValue.
        /// </summary>
        [MoonSharpVisible(true)]
        public int CountDistinct(string column) => Value.Items.Select(x => GetObjectElementValue(x, column)).Distinct().Count();

        /// <summary>
        /// Collects every unknown string key before throwing, so one error lists them all.
        /// Non-string keys, such as array-part indexes, are ignored, and a null table or column set
        /// skips the check.
        /// </summary>
        protected static void ValidateTableKeysAgainstColumns(Table table, ListElementColumnInfoCollection columns, string listName)
        {
            if (table == null || columns == null)
                return;

            List<string> unknownKeys = new List<string>();
            foreach (var pair in table.Pairs)
            {
                if (pair.Key.Type != DataType.String)
                    continue;

                string key = pair.Key.String;
                if (columns[key] == null)
                    unknownKeys.Add(key);
            }

            // Example: columns Name and Age with the table {Name="x", Agee=1} give "Unknown
            // column(s) 'Agee' for list 'L'. Available columns: 'Name', 'Age'.".
            // ScriptRuntimeException surfaces it as a Lua error.
            if (unknownKeys.Count > 0)
            {
                string availableColumns = columns.Count > 0
                    ? string.Join(", ", columns.Select(c => $"'{c.Name}'"))
                    : "<none>";
                string unknownKeysMessage = string.Join(", ", unknownKeys.Select(k => $"'{k}'"));
                throw new ScriptRuntimeException(
                    $"Unknown column(s) {unknownKeysMessage} for list '{listName}'. Available columns: {availableColumns}.");
            }
        }

        /// <summary>
        /// Validation runs before the row is created, so a table with any unknown key adds nothing.
        /// Columns missing from the table keep whatever Value.Create gave them.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(Table table)
        {
            ValidateTableKeysAgainstColumns(table, Value.Columns, Value.Name);

            //create the object
            ObjectElementInfo o = Value.Create();

            //set all values
            foreach (var pair in table.Pairs)
            {
                if (pair.Key.Type == DataType.String)
                {
                    ListElementColumnInfo column = Value.Columns[pair.Key.String];
                    if (column != null)
                    {
                        // Coerces each value to the column's type: Text uses CastToString, with
                        // null becoming "". Number uses CastToNumber, with a non-numeric value
                        // becoming 0. Boolean uses CastToBool. Example: {Name=5, Age="7"} stores
                        // "5" and 7.0. Column types outside these three are left unset.
                        switch (column.DataType)
                        {
                            case DataElementInfoTypes.Text:
                                o.Properties[pair.Key.String].Value = pair.Value.CastToString() ?? string.Empty;
                                break;
                            case DataElementInfoTypes.Number:
                                o.Properties[pair.Key.String].Value = pair.Value.CastToNumber() ?? 0;
                                break;
                            case DataElementInfoTypes.Boolean:
                                o.Properties[pair.Key.String].Value = pair.Value.CastToBool();
                                break;
                        }
                    }
                }
            }

            // The row is appended only after all its values are set, and the method then reports
            // true.
            Value.Add(o);
            return true;
        }

        /// <summary>
        /// Round-trips the row through a fresh Lua table, so the values land in a new row and pass
        /// the same column check. A property that this list has no column for makes Add(Table)
        /// throw. A null argument throws through GetOrThrowIfNull.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(ObjectElementUserData data)
        {
            Table table = new Table(null);
            foreach (var pair in data.GetOrThrowIfNull(nameof(data)).Value.Properties)
            {
                table.Set(pair.Name, pair.ToDynValue());
            }

            return this.Add(table);
        }

        /// <summary>
        /// Adds each source row on its own. If a later row fails validation, the rows before it
        /// stay added. The inner results are not inspected, and true is returned.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(ListElementBaseUserData<T> data)
        {
            foreach (var o in data.GetOrThrowIfNull(nameof(data)).Value.Items)
            {
                Table table = new Table(null);
                foreach (var pair in o.Properties)
                {
                    table.Set(pair.Name, pair.ToDynValue());
                }

                Add(table);
            }

            return true;
        }

        /// <summary>
        /// Same per-row copy as the list overload, reading the rows of a network info collection.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(NetworkInfoCollectionElementUserData data)
        {
            foreach (var o in data.GetOrThrowIfNull(nameof(data)).Value.Items)
            {
                Table table = new Table(null);
                foreach (var pair in o.Properties)
                {
                    table.Set(pair.Name, pair.ToDynValue());
                }

                Add(table);
            }

            return true;
        }

        /// <summary>
        /// Empties the rows through Value.Clear and reports true.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Clear()
        {
            Value.Clear();
            return true;
        }

        /// <summary>
        /// Uses the index as a zero-based position exactly as given, with no Lua 1-based
        /// adjustment. An out-of-range index returns false instead of throwing.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Remove(int index)
        {
            if (this.Value.Items.ValidateIndex(index))
            {
                this.Value.Items.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes by the wrapped row object and returns false when the list does not contain it.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Remove(ObjectElementUserData data)
        {
            var o = data.Value;

            if (Value.Items.Contains(o))
            {
                Value.Items.Remove(o);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects an out-of-range column index first, then any column whose type is not Number.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Max(int index)
        {
            if (!Value.Columns.ValidateIndex(index))
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (Value.Columns[index].DataType != DataElementInfoTypes.Number)
            {
                throw new ArgumentException("Column type of list is not of type number.", nameof(index));
            }

            return 0;
        }

        /// <summary>
        /// Finds the column name case-insensitively, then reuses the index overload's checks. An
        /// unknown name yields an index that those checks reject.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Max(string name)
        {
            return Max(Value.Columns.IndexOf(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Uses the same column index and Number type checks as Max.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Min(int index)
        {
            if (!Value.Columns.ValidateIndex(index))
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (Value.Columns[index].DataType != DataElementInfoTypes.Number)
            {
                throw new ArgumentException("Column type of list is not of type number.", nameof(index));
            }

            return 0;
        }

        /// <summary>
        /// Resolves the name case-insensitively as Max(string) does.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Min(string name)
        {
            return Min(Value.Columns.IndexOf(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Uses the same column index and Number type checks as Max and Min.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Sum(int index)
        {
            if (!Value.Columns.ValidateIndex(index))
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            if (Value.Columns[index].DataType != DataElementInfoTypes.Number)
            {
                throw new ArgumentException("Column type of list is not of type number.", nameof(index));
            }

            return 0;
        }

        /// <summary>
        /// Resolves the name case-insensitively, then applies the index overload's checks.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Sum(string name)
        {
            return Sum(Value.Columns.IndexOf(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Returns the result column of the first row whose value column equals value. Column names
        /// are matched case-insensitively. The column checks run before the empty-list check, so a
        /// bad name throws even when there are no rows.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue Lookup(DynValue value, string valueColumnName, string resultColumnName)
        {
            value.ThrowIfNull(nameof(value));

            var valueColumnIndex = this.Value.Columns.IndexOf(c => c.Name.Equals(valueColumnName, StringComparison.OrdinalIgnoreCase));
            if (!this.Value.Columns.ValidateIndex(valueColumnIndex))
            {
                throw new ArgumentException(nameof(valueColumnName));
            }

            var resultColumnIndex = this.Value.Columns.IndexOf(c => c.Name.Equals(resultColumnName, StringComparison.OrdinalIgnoreCase));
            if (!this.Value.Columns.ValidateIndex(resultColumnIndex))
            {
                throw new ArgumentException(nameof(resultColumnIndex));
            }

            //lookup
            if (this.Value.Items.Count == 0)
                return DynValue.Nil;

            // Rows are read by column position below, so each row's properties must be in the same
            // order as Columns.
            var valueColumn = this.Value.Columns[valueColumnIndex];

            ObjectElementInfo match = null;
            // string.Equals(object) is ordinal and case-sensitive. A Lua number 5 is cast to "5"
            // and matches the text "5".
            if (valueColumn.DataType == DataElementInfoTypes.Text)
            {
                var stringValue = value.CastToString();
                if (stringValue == null)
                {
                    throw new ArgumentException("Value is not valid.", nameof(value));
                }

                match = this.Value.Items.OfType<ObjectElementInfo>().FirstOrDefault(item =>
                    stringValue.Equals(item.Properties[valueColumnIndex]?.Value));
            }
            else if (valueColumn.DataType == DataElementInfoTypes.Number)
            {
                // A null stored number is treated as 0, so looking up 0 also matches empty cells.
                // A stored value must be a boxed double for the unboxing cast to succeed.
                var doubleValue = value.CastToNumber();
                if (doubleValue == null)
                {
                    throw new ArgumentException("Value is not valid.", nameof(value));
                }

                match = this.Value.Items.OfType<ObjectElementInfo>()
                    .FirstOrDefault(item => doubleValue.Value == (double)(item.Properties[valueColumnIndex]?.Value ?? 0d));
            }
            else if (valueColumn.DataType == DataElementInfoTypes.Boolean)
            {
                // CastToBool follows Lua truthiness, and a null stored value is treated as false.
                var booleanValue = value.CastToBool();

                match = this.Value.Items.OfType<ObjectElementInfo>().FirstOrDefault(item =>
                    booleanValue == (bool)(item.Properties[valueColumnIndex]?.Value ?? false));
            }
            else
            {
                throw new InvalidOperationException("Unknown value column data type.");
            }

            // The result is returned only when its CLR type fits the column type: string, double
            // or bool. Anything else falls through to Nil.
            if (match != null)
            {
                var matchResult = match.Properties[resultColumnIndex]?.Value;
                if (match != null)
                {
                    ListElementColumnInfo resultColumn = this.Value.Columns[resultColumnIndex];
                    if (resultColumn.DataType == DataElementInfoTypes.Text)
                    {
                        if (matchResult is string stringResult)
                        {
                            return NewString(stringResult);
                        }
                    }
                    else if (resultColumn.DataType == DataElementInfoTypes.Number)
                    {
                        if (matchResult is double doubleResult)
                        {
                            return NewNumber(doubleResult);
                        }
                    }
                    else if (resultColumn.DataType == DataElementInfoTypes.Boolean)
                    {
                        if (matchResult is bool boolResult)
                        {
                            return NewBoolean(boolResult);
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("Unknown result column data type.");
                    }
                }
            }

            return DynValue.Nil;
        }

        /// <summary>
        /// Uses "COUNT" as the name of the counted column.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData GroupBy(string groupedColumnName)
        {
            return this.GroupBy(groupedColumnName, "COUNT");
        }

        /// <summary>
        /// Wraps the single key names into one-element arrays. JoinHelper builds the joined list,
        /// which comes back in a new ListElementUserData.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData InnerJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(
                JoinHelper.InnerJoin(this.Value, table.Value, new[] { ownKeyColumnName }, new[] { otherKeyColumnName }));
        }

        /// <summary>
        /// The key lists are passed to JoinHelper as arrays in the order the script gave them.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData InnerJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(JoinHelper.InnerJoin(this.Value, table.Value, ownKeyColumnNames.ToArray(),
                otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Wraps the single key names into arrays just as InnerJoin does.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData FullJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(
                JoinHelper.FullJoin(this.Value, table.Value, new[] { ownKeyColumnName }, new[] { otherKeyColumnName }));
        }

        [MoonSharpVisible(true)]
        public ListElementUserData FullJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(JoinHelper.FullJoin(this.Value, table.Value, ownKeyColumnNames.ToArray(),
                otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Own and other key names go to JoinHelper.LeftJoin as one-element arrays.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData LeftJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(
                JoinHelper.LeftJoin(this.Value, table.Value, new[] { ownKeyColumnName }, new[] { otherKeyColumnName }));
        }

        public ListElementUserData LeftJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(JoinHelper.LeftJoin(this.Value, table.Value, ownKeyColumnNames.ToArray(),
                otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Calls the same JoinHelper.LeftJoin as LeftJoin, so both names give the same result.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData LeftOuterJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(
                JoinHelper.LeftJoin(this.Value, table.Value, new[] { ownKeyColumnName }, new[] { otherKeyColumnName }));
        }

        public ListElementUserData LeftOuterJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(JoinHelper.LeftJoin(this.Value, table.Value, ownKeyColumnNames.ToArray(),
                otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Own and other key names go to JoinHelper.RightJoin as one-element arrays.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData RightJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(
                JoinHelper.RightJoin(this.Value, table.Value, new[] { ownKeyColumnName }, new[] { otherKeyColumnName }));
        }

        public ListElementUserData RightJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(JoinHelper.RightJoin(this.Value, table.Value, ownKeyColumnNames.ToArray(),
                otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Calls the same JoinHelper.RightJoin as RightJoin, so both names give the same result.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData RightOuterJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(
                JoinHelper.RightJoin(this.Value, table.Value, new[] { ownKeyColumnName }, new[] { otherKeyColumnName }));
        }

        public ListElementUserData RightOuterJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(JoinHelper.RightJoin(this.Value, table.Value, ownKeyColumnNames.ToArray(),
                otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// The grouped column must exist. The counted name must be non-blank and must differ
        /// case-insensitively from the grouped name. Example: GroupBy("City") gives columns City,
        /// with the source's element name and type, and COUNT of type Number.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData GroupBy(string groupedColumnName, string countedColumnName)
        {
            var groupedColumn = this.Value.Columns[groupedColumnName];
            if (groupedColumn == null)
            {
                throw new ArgumentException("Grouped column does not exist in original list.");
            }

            if (string.IsNullOrWhiteSpace(countedColumnName) ||
                countedColumnName.Equals(groupedColumnName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Counted column is not valid.");
            }

            return new ListElementUserData(new ListElementInfo()
            {
                Columns =
                {
                    new ListElementColumnInfo()
                    {
                        Name = groupedColumn.Name,
                        ElementName = groupedColumn.ElementName,
                        DataType = groupedColumn.DataType
                    },
                    new ListElementColumnInfo()
                    {
                        Name = countedColumnName,
                        ElementName = countedColumnName,
                        DataType = DataElementInfoTypes.Number
                    }
                }
            });
        }

        /// <summary>
        /// Both columns must exist and the aggregated one must be Number. Their names are compared
        /// case-sensitively here, unlike the count overload. The result copies both column
        /// definitions.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData GroupBy(string groupedColumnName, string aggregatedColumnName,
            AggregateTypesMock type)
        {
            var groupedColumn = this.Value.Columns[groupedColumnName];
            var aggregatedColumn = this.Value.Columns[aggregatedColumnName];
            if (groupedColumn == null)
            {
                throw new ArgumentException("Grouped column does not exist in original list.");
            }

            if (aggregatedColumn == null)
            {
                throw new ArgumentException("Aggregated column does not exist in original list.");
            }

            if (aggregatedColumn.Name.Equals(groupedColumn.Name))
            {
                throw new ArgumentException("Aggregated column is not valid.");
            }

            if (aggregatedColumn.DataType != DataElementInfoTypes.Number)
            {
                throw new ArgumentException("Aggregated column must be of type Number.");
            }

            return new ListElementUserData(new ListElementInfo()
            {
                Columns =
                {
                    new ListElementColumnInfo()
                    {
                        Name = groupedColumn.Name,
                        ElementName = groupedColumn.ElementName,
                        DataType = groupedColumn.DataType
                    },
                    new ListElementColumnInfo()
                    {
                        Name = aggregatedColumn.Name,
                        ElementName = aggregatedColumn.ElementName,
                        DataType = aggregatedColumn.DataType
                    }
                }
            });
        }

        /// <summary>
        /// Returns false for an empty list, or when the first row has no property of that name
        /// (case-insensitive). Only the first row is checked, so a later row without it makes
        /// GetObjectElementValue throw.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool SortAsc(string columnName)
        {
            if (Value.Items.FirstOrDefault() == null || !Value.Items.FirstOrDefault().Properties.Any(r => r.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // OrderBy is lazy over Items, so ToList must materialize the order before Items is
            // cleared. Otherwise the source would already be empty when read. The sort is stable
            // and uses the default comparer, so ties keep their order and the values must be
            // mutually comparable.
            var tmp = Value.Items.OrderBy(x => GetObjectElementValue(x, columnName)).ToList();

            // Refills the same Items instance instead of replacing it, so anything holding that
            // collection sees the new order.
            Value.Items.Clear();
            foreach (var u in tmp)
            {
                Value.Items.Add(u);
            }
            return true;
        }

        /// <summary>
        /// Mirrors SortAsc with the same first-row check and the same materialize-then-refill
        /// steps.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool SortDesc(string columnName)
        {
            if (Value.Items.FirstOrDefault() == null || !Value.Items.FirstOrDefault().Properties.Any(r => r.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // ToList again runs before the Clear, so the descending order is captured while the
            // rows still exist.
            var tmp = Value.Items.OrderByDescending(x => GetObjectElementValue(x, columnName)).ToList();

            Value.Items.Clear();
            foreach (var u in tmp)
            {
                Value.Items.Add(u);
            }

            return true;
        }

        /// <summary>
        /// Matches the property name case-insensitively. First throws InvalidOperationException
        /// when the row has no such property.
        /// </summary>
        public static object GetObjectElementValue(ObjectElementInfo obj, string name)
        {
            return obj.Properties.First(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
        }
        #endregion

        #region MetaMethods

        /// <summary>
        /// Answers the __iterator metamethod with an iterator over the rows. Every other metamethod
        /// is left to the base class.
        /// </summary>
        public override DynValue MetaIndex(Script script, string metaname)
        {
            if (metaname == "__iterator")
            {
                return ListElementEnumerableWrapper.ConvertIterator(Value.Items);
            }

            return base.MetaIndex(script, metaname);
        }

        /// <summary>
        /// Yields (key, row) tuples with string keys from a zero-based counter. Three rows give
        /// "0", "1" and "2".
        /// </summary>
        public override IEnumerator Pairs()
        {
            int i = 0;
            foreach (var o in Value.Items)
            {
                yield return DynValue.NewTuple(DynValue.NewString((i++).ToString()), o.ToDynValue());
            }
        }

        #endregion
    }
}
