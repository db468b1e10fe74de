/*
 * Exposes a tabular list element to MoonSharp Lua scripts as user data, so scripts can read rows,
 * search, sort, aggregate, group, join and copy rows between lists. Reads go straight to
 * Value.Items and Value.Columns. Changes to the rows, whether edits or whole-collection swaps, are
 * handed to DispatcherHelper.Run, and swaps are followed by Value.Update. The row-building paths
 * (CopyToList, AddList/ReplaceListWith, Add and Insert) match source values to target columns by
 * name and convert or default them by the target column's data type. Grouping and join methods
 * return new ListElementUserData wrappers and leave this list unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obdenix.Common.Logging;
using MoonSharp.Interpreter;
using ERPConnect;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Generic base for script wrappers of ListElement subclasses; T fixes which wrapper type the
    /// Add and join overloads accept as their list argument.
    /// </summary>
    public abstract class ListElementBaseUserData<T> : ComplexElementUserData<T>, IListElementUserData
        where T : ListElement
    {
        private string _instanceGuid;

        [MoonSharpVisible(true)] public int Count => Value.Items.Count;

        /// <summary>
        /// First and Last wrap the boundary row through ToDynValue(this) and give Nil for an empty
        /// list instead of throwing on index 0 or Count - 1.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue First => Value.Items.Count > 0
            ? ((DataElement) Value.Items[0]).ToDynValue(this)
            : DynValue.Nil;

        [MoonSharpVisible(true)]
        public DynValue Last => Value.Items.Count > 0
            ? ((DataElement) Value.Items[Value.Items.Count - 1]).ToDynValue(this)
            : DynValue.Nil;

        /// <summary>
        /// Explicit interface member, so code holding only IListElementUserData can reach the
        /// wrapped list without knowing T.
        /// </summary>
        ListElement IListElementUserData.ListElement => Value;

        /// <summary>
        /// UpdateMemberCache runs only when the base reports CachedMembersUsed as false, so a cache
        /// that is already in use is not rebuilt here.
        /// </summary>
        protected ListElementBaseUserData(T value) : base(value)
        {
            if (!CachedMembersUsed)
            {
                UpdateMemberCache();
            }
        }

        /// <summary>
        /// Built on IndexOf, so a null Value or no matching row gives false.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Contains(DynValue columnOrFilter, DynValue value)
        {
            return IndexOf(columnOrFilter, value) != -1;
        }
        /// <summary>
        /// Returns the zero-based position of the first row that matches, or -1; the same predicate
        /// rules as LastIndexOf apply (see BuildFindPredicate).
        /// </summary>
        [MoonSharpVisible(true)]
        public int IndexOf(DynValue columnOrFilter, DynValue value)
        {
            if (Value == null)
                return -1;

            var predicate = BuildFindPredicate(columnOrFilter, value);
            return Value.Items.IndexOf(i => predicate(i));
        }

        [MoonSharpVisible(true)]
        public int LastIndexOf(DynValue columnOrFilter, DynValue value)
        {
            if (Value == null)
                return -1;

            var predicate = BuildFindPredicate(columnOrFilter, value);
            // This takes the last matching object and then looks it up by reference. If the same
            // row object is in the list twice, IndexOf returns the earlier position. When nothing
            // matches, match is null, and IndexOf(null) should give -1 unless the list holds null
            // entries.
            var match = Value.Items.LastOrDefault(i => predicate(i));
            return Value.Items.IndexOf(match);
        }

        /// <summary>
        /// Two search modes. A Lua table such as {City="Rome", Qty=5} requires every pair to match,
        /// an AND filter. Any other value is turned into a column name and compared with value. An
        /// empty filter table matches every non-null row. Null rows never match in either mode.
        /// </summary>
        private static Func<ObjectElement, bool> BuildFindPredicate(DynValue columnOrFilter, DynValue value)
        {
            if (columnOrFilter != null && columnOrFilter.Type == DataType.Table)
            {
                var filter = columnOrFilter.Table;
                return item => item != null && FindTableMatches(item, filter);
            }

            var columnName = columnOrFilter?.CastToString();
            return item => item != null && FindColumnMatches(item, columnName, value);
        }

        /// <summary>
        /// Stops at the first pair that does not match. Keys are turned into strings with
        /// CastToString, so a numeric key is treated as a column named by its text.
        /// </summary>
        private static bool FindTableMatches(ObjectElement item, Table filter)
        {
            foreach (var pair in filter.Pairs)
            {
                if (!FindColumnMatches(item, pair.Key.CastToString(), pair.Value)) return false;
            }
            return true;
        }

        /// <summary>
        /// The expected Lua value is turned into a CLR object with ToObject and compared with
        /// Equals. A Lua number becomes a double, so it matches only a row value that is a boxed
        /// double: 5 in Lua equals a stored 5.0 but not a stored int 5. A missing property or a
        /// null value gives false.
        /// </summary>
        private static bool FindColumnMatches(ObjectElement item, string columnName, DynValue expected)
        {
            return item.Properties?[columnName]?.Value?.Equals(expected.ToObject()) == true;
        }

        /// <summary>
        /// Passes straight to the item collection; Enable and Disable are meant to be called in
        /// pairs around a batch of changes.
        /// </summary>
        [MoonSharpVisible(true)]
        public void EnableNotifications()
        {
            Value.Items.EnableNotifications();
        }

        [MoonSharpVisible(true)]
        public void DisableNotifications()
        {
            Value.Items.DisableNotifications();
        }

        /// <summary>
        /// Returns Nil when the copied element is not a ListElement. The copy is not tied to this
        /// wrapper.
        /// </summary>
        [MoonSharpVisible(true)]
        public virtual DynValue Copy()
        {
            return ((DataElement) Value).Copy() is ListElement elm ? elm.ToDynValue() : DynValue.Nil;
        }

        /// <summary>
        /// Creates a row laid out for this list's columns but does not add it; the script must pass
        /// the values to Add or Insert to store them.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue NewRow()
        {
            return Value.Create().ToDynValue();
        }

        /// <summary>
        /// Resource access is checked before the resource is looked up or any CSV text is built, so
        /// a denied call does no work.
        /// </summary>
        [MoonSharpVisible(true)]
        public void ExportToCsv(string resourceId)
        {
            RuntimeApplication.Current.CheckAccess(RA.ResourceManager);
            var resource = RuntimeApplication.Current.ResourceManager.GetResourceByID(resourceId);
            var text = Value.CreateCsv();
            // Blocks the calling script until the asynchronous write finishes;
            // GetAwaiter().GetResult() rethrows the write's own exception instead of an
            // AggregateException.
            resource.WriteToSourceAsync(text).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sorts the specified collection in ascending order.
        /// </summary>
        /// <param name="columnName">The name of the column to sort.</param>
        /// <returns>Returns true if the data element was sorted, otherwise false.</returns>
        [MoonSharpVisible(true)]
        public bool SortAsc(string columnName)
        {
            // An empty list returns false and is left unsorted.
            var oe = Value.Items.FirstOrDefault();
            if (oe == null)
                return false;

            // The column is checked only on the first row, case-insensitively. A later row without
            // it makes GetObjectElementValue's First throw InvalidOperationException during the
            // sort.
            var colFound = oe.Properties.Any(r => r.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
            if (!colFound)
                return false;

            // Keys are compared as plain objects with the default comparer, so all values in the
            // column must be comparable with each other. OrderBy is stable, so rows with equal
            // keys keep their relative order.
            var sortedItems = Value.Items.OrderBy(x => GetObjectElementValue(x, columnName))
                .ToObjectElementCollection();

            // A new sorted collection replaces Items as a whole, and Update runs right after the
            // swap in the same dispatched call.
            DispatcherHelper.Run(() =>
            {
                Value.Items = sortedItems;
                Value.Update();
            });

            return true;
        }

        /// <summary>
        /// Sorts the specified collection in descending order.
        /// </summary>
        /// <param name="columnName">The name of the column to sort.</param>
        /// <returns>Returns true if the data element was sorted, otherwise false.</returns>
        [MoonSharpVisible(true)]
        public bool SortDesc(string columnName)
        {
            // Same steps as SortAsc with OrderByDescending: false for an empty list or an unknown
            // column, otherwise the items are replaced and Update is called.
            var oe = Value.Items.FirstOrDefault();
            if (oe == null)
                return false;

            var colFound = oe.Properties.Any(r => r.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase));
            if (!colFound)
                return false;

            var sortedItems = Value.Items.OrderByDescending(x => GetObjectElementValue(x, columnName))
                .ToObjectElementCollection();

            DispatcherHelper.Run(() =>
            {
                Value.Items = sortedItems;
                Value.Update();
            });

            return true;
        }

        [MoonSharpVisible(true)]
        public bool CopyToList(object target)
        {
            // Only a ObdenixListElement target is accepted; any other target returns false and is
            // left as it is. The target's rows are replaced, not appended to.
            if (target is ObdenixListElementUserData userData && userData.Value is ObdenixListElement targetList)
            {
                var newItems = new ObjectElementCollection();
                var columnMapping = new Dictionary<int, int>();

                // Maps a source column index to a target column index only when the names match
                // exactly and the data types are equal. With source A:String, B:Number, C:Boolean
                // and target A:String, B:String, D:Number, only 0→0 is mapped, because B differs
                // in type and C has no target column.
                for (var i = 0; i < Value.Columns.Count; i++)
                {                      
                    var j = userData.Value.Columns.IndexOf(c => c.Name == Value.Columns[i].Name);
                    if (j != -1 && Value.Columns[i].DataType == userData.Value.Columns[j].DataType)
                    {
                        columnMapping.Add(i, j);
                    }
                }
                foreach (var item in Value.Items)
                {
                    var row = new ObjectElement();
                    foreach (var kv in columnMapping)
                    {
                        // The element type follows the target column, while name and value come
                        // from the source row's property at the source column index. This relies
                        // on each source row holding its properties in column order.
                        switch (userData.Value.Columns[columnMapping[kv.Key]].DataType)
                        {
                            case ListElementColumnDataType.Boolean:
                                row.Add(new BooleanElement()
                                {
                                    Name = item.Properties[kv.Key].Name,
                                    Value = item.Properties[kv.Key].Value,
                                });
                                break;
                            case ListElementColumnDataType.String:
                                row.Add(new StringElement()
                                {
                                    Name = item.Properties[kv.Key].Name,
                                    Value = item.Properties[kv.Key].Value,
                                });
                                break;
                            case ListElementColumnDataType.Number:
                                row.Add(new NumberElement
                                {
                                    Name = item.Properties[kv.Key].Name,
                                    Value = item.Properties[kv.Key].Value,
                                });
                                break;
                        }

                    }

                    // Unmapped target columns get false, an empty string or 0. In the example
                    // above each new row holds A first, then B = "" and D = 0. Mapped properties
                    // come first in source order and defaults follow in target order, so a row's
                    // property order can differ from the target's column order.
                    if (row.Properties.Count < userData.Value.Columns.Count)
                    {
                        //not all src columns were available in the destination, hence, we need to add the columns from the destination:
                        //(not all columns have been mapped)
                        foreach (var dstCol in userData.Value.Columns)
                        {
                            if(row.Properties.Any(c => c.Name == dstCol.Name))
                                continue;

                            //we don't have a column with this name, let's add it:
                            switch (dstCol.DataType)
                            {
                                case ListElementColumnDataType.Boolean:
                                    row.Add(new BooleanElement()
                                    {
                                        Name = dstCol.Name,
                                        Value = false
                                    });
                                    break;
                                case ListElementColumnDataType.String:
                                    row.Add(new StringElement()
                                    {
                                        Name = dstCol.Name,
                                        Value = string.Empty
                                    });
                                    break;
                                case ListElementColumnDataType.Number:
                                    row.Add(new NumberElement()
                                    {
                                        Name = dstCol.Name,
                                        Value = 0
                                    });
                                    break;
                            }
                        }
                    }
                    newItems.Add(row);
                }


                // The target's items are replaced by the new collection and updated; this list's
                // rows are not changed.
                DispatcherHelper.Run(() =>
                {
                    targetList.Items = newItems;
                    targetList.Update();
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses reflection to read a public instance property with this exact name whose type is
        /// assignable to T0, including inherited ones. The first such property wins. It returns
        /// null when no property matches or the value is not a T0. obj must be non-null, because
        /// GetType is called on it.
        /// </summary>
        private static T0 GetPropertyValueOfType<T0>(object obj, string propertyName) where T0 : class
        {
            var hostObject = obj;

            var allProperties = hostObject.GetType().GetProperties(
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.FlattenHierarchy
            );

            foreach (var pi in allProperties)
            {
                if (pi.Name == propertyName && typeof(T0).IsAssignableFrom(pi.PropertyType))
                    return pi.GetValue(hostObject) as T0;
            }

            return default;
        }

        /// <summary>
        /// Keeps the current rows and appends converted copies of the source rows.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool AddList(object data)
        {
            return AddListInternal(data, true);
        }

        /// <summary>
        /// Drops the current rows and fills the list with converted copies of the source rows only.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool ReplaceListWith(object data)
        {
            return AddListInternal(data, false);
        }
        
        /// <summary>
        /// data can be any object with a public ListElement-typed Value property, such as another
        /// list wrapper. A missing property or a null Items collection throws ArgumentException
        /// before anything changes.
        /// </summary>
        private bool AddListInternal(object data, bool append)
        {
            var comparableValue = GetPropertyValueOfType<ListElement>(data, "Value");
            if (comparableValue == null || comparableValue.Items == null)
            {
                throw new ArgumentException("Bad parameters for adding data to the variable list");
            }

            // Columns present on both sides with different data types are collected here. Their
            // values are skipped for every row and reported once each by a warning. The affected
            // target columns are then filled with defaults below.
            var columnsWithDifferentDatatypes = new HashSet<string>();
            foreach (var sourceColumn in comparableValue.Columns)
            {
                var correspondingColumn = Value.Columns.FirstOrDefault(x => x.Name == sourceColumn.Name);
                if (correspondingColumn != null)
                {
                    if (correspondingColumn.DataType != sourceColumn.DataType)
                    {
                        columnsWithDifferentDatatypes.Add(sourceColumn.Name);
                        Log.Warning(
                            $"Data of column '{sourceColumn.Name}' was not transferred because the data type of the source column ({sourceColumn.DataType}) does not match the data type of the target column ({correspondingColumn.DataType}).");
                    }
                }
            }

            var newItems = new ObjectElementCollection();
            // When appending, the existing row objects are reused in the new collection instead of
            // being rebuilt.
            if (append)
            {
                newItems.AddRange(Value.Items, false);
            }
            
            foreach (var item in comparableValue.Items)
            {
                var row = new ObjectElement();

                // Source properties whose name is not a column of this list are dropped. A kept
                // value is wrapped in an element of this list's column type without conversion,
                // because only matching types reach this point.
                foreach (var property in item.Properties)
                {
                    if (!columnsWithDifferentDatatypes.Contains(property.Name))
                    {
                        var column = Value.Columns.FirstOrDefault(x => x.Name == property.Name);
                        if (column != null)
                        {
                            switch (column.DataType)
                            {
                                case ListElementColumnDataType.Boolean:
                                    row.Add(new BooleanElement()
                                    {
                                        Name = property.Name,
                                        Value = property.Value
                                    });
                                    break;
                                case ListElementColumnDataType.String:
                                    row.Add(new StringElement()
                                    {
                                        Name = property.Name,
                                        Value = property.Value
                                    });
                                    break;
                                case ListElementColumnDataType.Number:
                                    row.Add(new NumberElement()
                                    {
                                        Name = property.Name,
                                        Value = property.Value
                                    });
                                    break;
                            }
                        }
                    }
                }

                // Pads each row to this list's full column set with false, an empty string or 0.
                // Example: this list has Name:String and Qty:Number, and a source row has Name =
                // "x", Qty = "3" as a String column, so Qty is skipped with a warning and the row
                // becomes Name = "x", Qty = 0.
                if (row.Properties.Count < Value.Columns.Count())
                {
                    foreach (var column in Value.Columns)
                    {
                        if (row.Properties.Any(x => x.Name == column.Name))
                        {
                            continue;
                        }

                        switch (column.DataType)
                        {
                            case ListElementColumnDataType.Boolean:
                                row.Add(new BooleanElement()
                                {
                                    Name = column.Name,
                                    Value = false
                                });
                                break;
                            case ListElementColumnDataType.String:
                                row.Add(new StringElement()
                                {
                                    Name = column.Name,
                                    Value = string.Empty
                                });
                                break;
                            case ListElementColumnDataType.Number:
                                row.Add(new NumberElement()
                                {
                                    Name = column.Name,
                                    Value = 0
                                });
                                break;
                        }
                    }
                }

                newItems.Add(row);
            }
            
            // The list is replaced in one swap followed by Update, so existing and new rows appear
            // together.
            DispatcherHelper.Run(() =>
            {
                Value.Items = newItems;
                Value.Update();
            });
            return true;
        }

        /// <summary>
        /// Accepts a Lua table of column values, a wrapper of the same list type, or a DynValue
        /// holding ListElementUserData, and passes each to the matching Add overload. Any other
        /// input, including a DynValue of another type, returns false without changing the list.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(object data)
        {
            switch (data)
            {
                case Table variableData:
                    return Add(variableData);
                case ListElementBaseUserData<T> newData:
                    return Add(new Script(), newData);
                case DynValue dynValueData:
                    if (dynValueData.Type == DataType.UserData && dynValueData.UserData != null)
                    {
                        if (dynValueData.UserData.Object is ListElementUserData luData)
                        {
                            return Add(luData);
                        }
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Builds a row the same way as Add(Table) and then inserts it at idx. The index is not
        /// checked here, so the range rule is the one Value.Insert applies.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Insert(int idx, Table table)
        {
            var row = Value.Create();

            // Values are updated depending on the data type.
            foreach (var pair in table.Pairs)
            {
                if (pair.Key.Type == DataType.String)
                {
                    var column = Value.Columns[pair.Key.String];
                    if (column != null)
                    {
                        // Converts by the column's type. For String, a value CastToString cannot
                        // convert becomes "". For Number it becomes 0, and a numeric string such
                        // as "5" becomes 5. Boolean uses Lua truth, so only nil and false are
                        // false. Non-string keys and names that are not columns are ignored, and
                        // columns left out keep the values Create gave them.
                        row[pair.Key.String].Value = column.DataType switch
                        {
                            ListElementColumnDataType.String => pair.Value.CastToString() ?? string.Empty,
                            ListElementColumnDataType.Number => pair.Value.CastToNumber() ?? 0,
                            ListElementColumnDataType.Boolean => pair.Value.CastToBool(),
                            _ => row[pair.Key.String].Value,
                        };
                    }
                }
            }

            // Only the insertion is dispatched; the row is built before it, on the calling thread.
            DispatcherHelper.Run(() => { Value.Insert(idx, row); });
            return true;
        }

        /// <summary>
        /// Accepts a Lua table such as {Name="x", Qty=3}. Keys are converted as in Insert and the
        /// row is appended at the end. Returns true whenever no exception is thrown.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(Table table)
        {
            var row = Value.Create();

            // Values are updated depending on the data type.
            foreach (var pair in table.Pairs)
            {
                if (pair.Key.Type == DataType.String)
                {
                    var column = Value.Columns[pair.Key.String];
                    if (column != null)
                    {
                        row[pair.Key.String].Value = column.DataType switch
                        {
                            ListElementColumnDataType.String => pair.Value.CastToString() ?? string.Empty,
                            ListElementColumnDataType.Number => pair.Value.CastToNumber() ?? 0,
                            ListElementColumnDataType.Boolean => pair.Value.CastToBool(),
                            _ => row[pair.Key.String].Value,
                        };
                    }
                }
            }

            DispatcherHelper.Run(() => { Value.Add(row); });
            return true;
        }

        /// <summary>
        /// Counts distinct values of the column across all rows, using each value's Equals. A null
        /// value counts as one distinct entry, and a row without the column makes First throw.
        /// </summary>
        [MoonSharpVisible(true)]
        public int CountDistinct(string column)
        {
            return Value.Items.Select(x => GetObjectElementValue(x, column!)).Distinct().Count();
        }

        /// <summary>
        /// Finds the property by case-insensitive name and throws InvalidOperationException when no
        /// property matches.
        /// </summary>
        private static object GetObjectElementValue(ObjectElement obj, string name)
        {
            return obj.Properties.First(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// Copies the row's properties into a new Lua table keyed by property name, then adds it
        /// through Add(Table), so the same column matching and conversion apply.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(Script script, ObjectElementUserData data)
        {
            var right = new Table(script);
            foreach (var property in data.GetOrThrowIfNull("data").Value.Properties)
            {
                right.Set(property.Name, property.ToDynValue());
            }

            return Add(right);
        }

        /// <summary>
        /// Each source row is added on its own through the private Add(Script,
        /// ObjectElementCollection), and the method returns true whatever that reports.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(Script script, ListElementBaseUserData<T> data)
        {
            Add(script, data.GetOrThrowIfNull("data").Value.Items);
            return true;
        }

        /// <summary>
        /// Adds the query result's rows one by one, using a new Script as the owner of the
        /// temporary tables.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Add(QueryListElementUserData data)
        {
            Add(new Script(), data.GetOrThrowIfNull("data").Value.Items);
            return true;
        }

        /// <summary>
        /// Empties the list through the dispatched Clear and always returns true.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Clear()
        {
            DispatcherHelper.Run(() => { Value.Clear(); });
            return true;
        }

        /// <summary>
        /// Returns false and changes nothing when ValidateIndex rejects the index. Otherwise the
        /// row is removed in the dispatched call.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Remove(int index)
        {
            if (Value.Items.ValidateIndex(index))
            {
                DispatcherHelper.Run(() => { Value.RemoveAt(index); });
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A null wrapper or a row not held by this list returns false. Membership is decided by
        /// the collection's Contains.
        /// </summary>
        [MoonSharpVisible(true)]
        public bool Remove(ObjectElementUserData data)
        {
            var item = data?.Value;
            if (item != null && Value.Items.Contains(item))
            {
                DispatcherHelper.Run(() => {
                    Value.Remove(item);
                });
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The column must exist and be of type Number, otherwise an exception is thrown. An empty
        /// list returns double.MaxValue instead of throwing.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Max(int index)
        {
            if (!Value.Columns.ValidateIndex(index))
                throw new ArgumentOutOfRangeException(nameof(index));

            if (Value.Columns[index].DataType != ListElementColumnDataType.Number)
                throw new ArgumentException("Column type of list is not of type number.", nameof(index));

            if (Value.Items.Count == 0)
                return double.MaxValue;

            // Rows whose value is null are skipped. If every row is null, LINQ Max on an empty
            // double sequence throws InvalidOperationException. Each value must be a boxed double,
            // because the cast unboxes it. Example: values 3, null, 5 give 5.
            return Value.Items.OfType<ObjectElement>()
                .Where(item => item.Properties[index]?.Value != null)
                .Max(item => (double) item.Properties[index].Value);
        }

        /// <summary>
        /// Finds the column by case-insensitive name. An unknown name gives index -1, which
        /// Max(int) passes to ValidateIndex.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Max(string name)
        {
            return Max(Value.Columns.IndexOf(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Same rules as Max(int). An empty list returns double.MinValue, and values 3, null, 5
        /// give 3.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Min(int index)
        {
            if (!Value.Columns.ValidateIndex(index))
                throw new ArgumentOutOfRangeException(nameof(index));

            if (Value.Columns[index].DataType != ListElementColumnDataType.Number)
                throw new ArgumentException("Column type of list is not of type number.", nameof(index));

            if (Value.Items.Count == 0)
                return double.MinValue;

            return Value.Items.OfType<ObjectElement>()
                .Where(item => item.Properties[index]?.Value != null)
                .Min(item => (double) item.Properties[index].Value);
        }

        [MoonSharpVisible(true)]
        public double Min(string name)
        {
            // Finds the column case-insensitively; an unknown name reaches Min(int) as index -1.
            return Min(Value.Columns.IndexOf(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Same column and type checks as Max(int); an empty list returns 0.
        /// </summary>
        [MoonSharpVisible(true)]
        public double Sum(int index)
        {
            if (!Value.Columns.ValidateIndex(index))
                throw new ArgumentOutOfRangeException(nameof(index));

            if (Value.Columns[index].DataType != ListElementColumnDataType.Number)
                throw new ArgumentException("Column type of list is not of type number.", nameof(index));

            if (Value.Items.Count == 0)
                return 0;

            // Unlike Max and Min, null values count as 0 instead of being skipped, so values 3,
            // null, 5 sum to 8 and an all-null column gives 0.
            return Value.Items.OfType<ObjectElement>().Sum(item => (double) (item.Properties[index]?.Value ?? 0d));
        }

        [MoonSharpVisible(true)]
        public double Sum(string name)
        {
            // Finds the column case-insensitively; an unknown name reaches Sum(int) as index -1.
            return Sum(Value.Columns.IndexOf(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Gets a list of result columns from the row in the list where the values column matches the value.
        /// </summary>
        /// <param name="value">The value to look for.</param>
        /// <param name="valueColumnName">The column name in which to look for the value.</param>
        /// <param name="resultColumnName">The column name from which to return the values.</param>
        /// <returns>Returns nil if the value was not found. Returns the single value from the result column if the value is a non tuple.</returns>
        [MoonSharpVisible(true)]
        public DynValue Lookup(DynValue value, string valueColumnName, string resultColumnName)
        {
            value.ThrowIfNull(nameof(value));
            // Both column names are matched case-insensitively. Either one being unknown throws
            // before the rows are checked.
            var valueColumnIndex =
                Value.Columns.IndexOf(c => string.Equals(c.Name, valueColumnName, StringComparison.OrdinalIgnoreCase));
            if (!Value.Columns.ValidateIndex(valueColumnIndex))
                throw new ArgumentException(nameof(valueColumnName));

            var resultColumnIndex =
                Value.Columns.IndexOf(c => string.Equals(c.Name, resultColumnName, StringComparison.OrdinalIgnoreCase));
            if (!Value.Columns.ValidateIndex(resultColumnIndex))
                throw new ArgumentException(nameof(resultColumnIndex));

            // An empty list gives Nil even if value could not be converted to the column's type.
            if (Value.Items.Count == 0)
                return DynValue.Nil;

            var valueColumn = Value.Columns[valueColumnIndex];
            ObjectElement lookupData = null;

            switch (valueColumn.DataType)
            {
                case ListElementColumnDataType.String:
                    var stringValue = value.CastToString();
                    if (stringValue == null)
                        throw new ArgumentException("Value is not valid.", nameof(value));

                    // Compares the text with the stored object using string Equals, so the match
                    // is case-sensitive and a stored non-string value never matches.
                    lookupData = Value.Items.OfType<ObjectElement>().FirstOrDefault(item =>
                        stringValue.Equals(item.Properties[valueColumnIndex]?.Value));
                    break;

                case ListElementColumnDataType.Number:
                    var doubleValue = value.CastToNumber();
                    if (doubleValue == null)
                        throw new ArgumentException("Value is not valid.", nameof(value));

                    // A null cell counts as 0, so looking up 0 also finds the first row whose
                    // value is null. The stored value must be a boxed double to be cast.
                    lookupData = Value.Items.OfType<ObjectElement>().FirstOrDefault(item =>
                        doubleValue == (double) (item.Properties[valueColumnIndex]?.Value ?? 0d));
                    break;

                case ListElementColumnDataType.Boolean:
                    var booleanValue = value.CastToBool();
                    // Uses Lua truth for value, so any non-nil, non-false value looks for true. A
                    // null cell counts as false.
                    lookupData = Value.Items.OfType<ObjectElement>().FirstOrDefault(item =>
                        booleanValue == (bool) (item.Properties[valueColumnIndex]?.Value ?? false));
                    break;

                default:
                    throw new InvalidOperationException("Unknown value column data type.");
            }

            if (lookupData == null)
                return DynValue.Nil;

            // Only the first matching row is used. If its result cell holds a value whose CLR type
            // does not fit the result column's type, or is null, the method falls through to Nil.
            var resultElementValue = lookupData.Properties[resultColumnIndex]?.Value;

            switch (Value.Columns[resultColumnIndex].DataType)
            {
                case ListElementColumnDataType.String:
                    if (resultElementValue is string resultStringValue)
                        return DynValue.NewString(resultStringValue);
                    break;
                case ListElementColumnDataType.Number:
                    if (resultElementValue is double resultDoubleValue)
                        return DynValue.NewNumber(resultDoubleValue);
                    break;
                case ListElementColumnDataType.Boolean:
                    if (resultElementValue is bool resultBooleanValue)
                        return DynValue.NewBoolean(resultBooleanValue);
                    break;
                default:
                    throw new InvalidOperationException("Unknown result column data type.");
            }

            return DynValue.Nil;
        }

        /// <summary>
        /// The single-column join wraps each key name in a one-element array for JoinHelper and
        /// returns a new list; neither input list is changed.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData InnerJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(JoinHelper.InnerJoin(Value, table.Value, new[] {ownKeyColumnName},
                new[] {otherKeyColumnName}));
        }

        /// <summary>
        /// Key columns are paired by position, so ownKeyColumnNames[0] matches
        /// otherKeyColumnNames[0], and so on.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData InnerJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(
                JoinHelper.InnerJoin(Value, table.Value, ownKeyColumnNames.ToArray(), otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Full join on one key column pair, delegated to JoinHelper.FullJoin.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData FullJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(JoinHelper.FullJoin(Value, table.Value, new[] {ownKeyColumnName},
                new[] {otherKeyColumnName}));
        }

        public ListElementUserData FullJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(
                JoinHelper.FullJoin(Value, table.Value, ownKeyColumnNames.ToArray(), otherKeyColumnNames.ToArray()));
        }

        [MoonSharpVisible(true)]
        public ListElementUserData LeftJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(JoinHelper.LeftJoin(Value, table.Value, new[] {ownKeyColumnName},
                new[] {otherKeyColumnName}));
        }

        public ListElementUserData LeftJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(
                JoinHelper.LeftJoin(Value, table.Value, ownKeyColumnNames.ToArray(), otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Same call as LeftJoin; both names give scripts the same result.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData LeftOuterJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(JoinHelper.LeftJoin(Value, table.Value, new[] {ownKeyColumnName},
                new[] {otherKeyColumnName}));
        }

        public ListElementUserData LeftOuterJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(
                JoinHelper.LeftJoin(Value, table.Value, ownKeyColumnNames.ToArray(), otherKeyColumnNames.ToArray()));
        }

        [MoonSharpVisible(true)]
        public ListElementUserData RightJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(JoinHelper.RightJoin(Value, table.Value, new[] {ownKeyColumnName},
                new[] {otherKeyColumnName}));
        }

        public ListElementUserData RightJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(
                JoinHelper.RightJoin(Value, table.Value, ownKeyColumnNames.ToArray(), otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Same call as RightJoin; both names give scripts the same result.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData RightOuterJoin(ListElementBaseUserData<T> table, string ownKeyColumnName,
            string otherKeyColumnName)
        {
            return new ListElementUserData(JoinHelper.RightJoin(Value, table.Value, new[] {ownKeyColumnName},
                new[] {otherKeyColumnName}));
        }

        public ListElementUserData RightOuterJoin(ListElementBaseUserData<T> table, List<string> ownKeyColumnNames,
            List<string> otherKeyColumnNames)
        {
            return new ListElementUserData(
                JoinHelper.RightJoin(Value, table.Value, ownKeyColumnNames.ToArray(), otherKeyColumnNames.ToArray()));
        }

        /// <summary>
        /// Counts rows per group and names the count column "COUNT".
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData GroupBy(string groupedColumnName)
        {
            return GroupBy(groupedColumnName, "COUNT");
        }

        [MoonSharpVisible(true)]
        public ListElementUserData GroupBy(string groupedColumnName, string countedColumnName)
        {
            var originListUnionColumn = Value.Columns[groupedColumnName];

            if (originListUnionColumn == null)
            {
                throw new ArgumentException("Grouped column does not exist in original list.");
            }

            // The count column name must be non-blank and must differ from the grouped column
            // name, compared case-insensitively; otherwise the result would hold two columns with
            // the same name.
            if (countedColumnName.IsNullOrWhiteSpace() || countedColumnName.Equals(groupedColumnName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Counted column is not valid.");
            }

            var dict = new Dictionary<string, double>();

            foreach(var item in Value.Items.OfType<ObjectElement>())
            {
                // Groups by the value's ToString text, so rows with a null value are left out. The
                // dictionary keys are case-sensitive, so "A" and "a" form separate groups.
                var key = item[groupedColumnName].Value?.ToString();
                if (key != null)
                {
                    if (dict.ContainsKey(key))
                        dict[key] += 1;
                    else
                        dict.Add(key, 1);
                }
            }

            // The result has the grouped column's copy at index 0 and a Number count column at
            // index 1, which is why rows are filled by property position below.
            var newList = new ListElement();
            newList.Columns.Add(originListUnionColumn.Copy());
            newList.Columns.Add(new ListElementColumn()
            {
                Name = countedColumnName,
                ElementName = countedColumnName,
                DataType = ListElementColumnDataType.Number
            });

            foreach(var keyValue in dict)
            {
                var row = newList.Create();
                // The key is written back as its text, so a Number or Boolean group column
                // receives string values. Example: Rome, Paris and Rome give the rows Rome 2 and
                // Paris 1.
                row.Properties[0].Value = keyValue.Key;
                row.Properties[1].Value = keyValue.Value;
                newList.Add(row);
            }

            return new ListElementUserData(newList);
        }

        /// <summary>
        /// Aggregates one column per group of another with Min, Max or Sum. Both columns must exist
        /// and differ, and the aggregated column must not be Boolean.
        /// </summary>
        [MoonSharpVisible(true)]
        public ListElementUserData GroupBy(string groupedColumnName, string aggregatedColumnName,
            AggregateTypes type)
        {
            var originListGroupColumn = Value.Columns[groupedColumnName];
            var originListAggregateColumn = Value.Columns[aggregatedColumnName];

            if (originListGroupColumn == null)
            {
                throw new ArgumentException("Grouped column does not exist in original list.");
            }

            if (originListAggregateColumn == null)
            {
                throw new ArgumentException("Aggregated column does not exist in original list.");
            }

            // Compares the names with case-sensitive Equals, unlike the case-insensitive count
            // column check in the other overload.
            if (originListAggregateColumn.Name.Equals(originListGroupColumn.Name))
            {
                throw new ArgumentException("Aggregated column is not valid.");
            }

            if (originListAggregateColumn.DataType == ListElementColumnDataType.Boolean)
            {
                throw new ArgumentException("Aggregated column must be of type Number or numerical string.");
            }

            var dict = new Dictionary<string, double>();

            foreach (var item in Value.Items.OfType<ObjectElement>())
            {
                var key = item[groupedColumnName].Value?.ToString();
                if (key != null)
                {
                    // Values that are neither a double nor a string parsable with the invariant
                    // culture count as 0, and that 0 takes part in Min and Max too. Example: a
                    // group with "1.5", "x" and 2.0 gives Sum 3.5, Min 0 and Max 2.
                    double numericalValue = 0;
                    DataElement aggregateElement = item[aggregatedColumnName];

                    // First check if value can be double.
                    if (aggregateElement.Value is double aggregateValue)
                    {
                        numericalValue = aggregateValue;
                    }
                    // Secondly check if string value can be parsed to number value.
                    else if (!double.TryParse(aggregateElement.Value as string, NumberStyles.Any, CultureInfo.InvariantCulture,
                                out numericalValue))
                    {
                        // Otherwise group will be added only based on grouping key with value = 0.
                        numericalValue = 0;
                    }

                    if (dict.ContainsKey(key))
                    {
                        var sum = dict[key];

                        // The first row of a group sets the starting value. For an AggregateTypes
                        // value other than Min, Max or Sum, no case applies, so the group keeps
                        // that first value.
                        switch (type)
                        {
                            case AggregateTypes.Min:
                                dict[key] = Math.Min(numericalValue, sum);
                                break;
                            case AggregateTypes.Max:
                                dict[key] = Math.Max(numericalValue, sum);
                                break;
                            case AggregateTypes.Sum:
                                dict[key] = numericalValue + sum;
                                break;
                        }
                    }
                    else
                    {
                        dict.Add(key, numericalValue);
                    }
                }
            }

            var newList = new ListElement();
            newList.Columns.Add(originListGroupColumn.Copy());
            if (originListAggregateColumn.DataType == ListElementColumnDataType.String)
            {
                // If original aggregate column is string type, the resulted aggregate column is cast to number type.
                newList.Columns.Add(new ListElementColumn()
                {
                    Name = originListAggregateColumn.Name,
                    ElementName = originListAggregateColumn.ElementName,
                    DataType = ListElementColumnDataType.Number
                });
            }
            else
            {
                // Otherwise original column type is used.
                newList.Columns.Add(originListAggregateColumn.Copy());
            }

            foreach (var keyValue in dict)
            {
                var row = newList.Create();
                // Group keys are written as text and aggregates as doubles, following the column
                // layout built just above.
                row.Properties[0].Value = keyValue.Key;
                row.Properties[1].Value = keyValue.Value;
                newList.Add(row);
            }

            return new ListElementUserData(newList);
        }

        /// <summary>
        /// SQL Server native lists log a warning and return a connection wrapper. SAP lists return
        /// a fresh TCP/IP R3Connection. Any other list returns a C# null instead of DynValue.Nil.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue GetConnection()
        {
            if (Value is SqlServerNativeListElement nativeListElement)
            {
                Log.Warning(
                    "Method 'data.<sqlListElement>.getconnection()' deprecated. " +
                    "Use 'connection.getfromid(\"<connectionId>\")");

                return UserData.Create(new SqlConnectionUserData(nativeListElement.Connection));
            }
            else if (Value is SapListElement sapListElement)
            {
                // A new connection object is built on every call, and its protocol is set to
                // TCP/IP before it is handed to the script.
                R3Connection conn = sapListElement.GenerateSapConnection();
                conn.Protocol = ClientProtocol.TCPIP;
                return UserData.Create(conn);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts each row into a Lua table and adds it through Add(Table), so each row goes
        /// through its own dispatched Add call. The return values of the individual adds are
        /// ignored and the method always returns true.
        /// </summary>
        bool Add(Script script, ObjectElementCollection items)
        {
            foreach (var item in items)
            {
                var right = new Table(script);
                foreach (var property in item.Properties)
                {
                    right.Set(property.Name, property.ToDynValue());
                }

                Add(right);
            }

            return true;
        }
        /// <summary>
        /// Supplies the "__iterator" metamethod so Lua loops over this user data walk the rows.
        /// Every other metamethod is resolved by the base class.
        /// </summary>
        public override DynValue MetaIndex(Script script, string metaname)
        {
            if(metaname == "__iterator")
            {
                return ListElementEnumerableWrapper.ConvertIterator(this, Value.Items);
            }

            return base.MetaIndex(script, metaname);
        }
        /// <summary>
        /// Yields one tuple per row whose key is the zero-based index as a string, followed by the
        /// row. Three rows give the keys "0", "1" and "2", not the numbers 1 to 3 that Lua arrays
        /// use.
        /// </summary>
        public override IEnumerator Pairs()
        {
            int i = 0;           
            foreach (var row in Value.Items)
            {
                yield return DynValue.NewTuple(DynValue.NewString((i++).ToString()), row.ToDynValue());                
            }
        }
    }
}
