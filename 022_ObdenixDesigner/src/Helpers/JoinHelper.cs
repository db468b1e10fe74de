using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Utility for merging two <see cref="ListElementInfo"/>s.
    /// </summary>
    internal static class JoinHelper
    {
        /// <summary>
        /// GetItemKey builds a tuple with one part per key column and has cases only for one to
        /// five parts, so six or more key pairs fail with this message.
        /// </summary>
        const string NumberOfKeyPairsErrorMessage = "More than 5 key pairs are not supported for this kind of join.";

        /// <summary>
        /// Executes an inner join on the specified <see cref="ListElementInfo"/>s.
        /// </summary>
        /// <param name="leftListElement"><see cref="ListElementInfo"/> for left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo InnerJoin(ListElementInfo leftListElement, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            // The right side is passed as a whole element because Merge needs its Name to prefix
            // colliding column names.
            return InnerJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        /// <summary>
        /// Executes an inner join on the specified tables.
        /// </summary>
        /// <param name="leftColumns">Columns of the left table.</param>
        /// <param name="leftItems">Items of the left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo InnerJoin(ListElementColumnInfoCollection leftColumns, ObjectElementInfoCollection leftItems, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);

            // Every matching left/right pair gives one row, so duplicate keys multiply: two left
            // rows and three right rows with key A give six rows. Rows follow the order of the
            // left items.
            var joinResults = leftItems.Join(rightListElement.Items, left => GetItemKey(left, leftKeyColumnNames), 
                right => GetItemKey(right, rightKeyColumnNames), (left, right) => new Tuple<ObjectElementInfo, ObjectElementInfo>(left, right));

            return Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinResults);
        }

        /// <summary>
        /// Executes a full join on the specified <see cref="ListElementInfo"/>s.
        /// </summary>
        /// <param name="leftListElement"><see cref="ListElementInfo"/> for left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo FullJoin(ListElementInfo leftListElement, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            return FullJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        /// <summary>
        /// Executes a full join on the specified tables.
        /// </summary>
        /// <param name="leftColumns">Columns of the left table.</param>
        /// <param name="leftItems">Items of the left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo FullJoin(ListElementColumnInfoCollection leftColumns, ObjectElementInfoCollection leftItems, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);

            // This lookup is used only to test whether a right row has any left match.
            var leftItemsLookup = leftItems.ToLookup(left => GetItemKey(left, leftKeyColumnNames));
            var rightItemsLookup = rightListElement.Items.ToLookup(right => GetItemKey(right, rightKeyColumnNames));

            // Right rows with no left match are paired with a null left side. Merge then fills the
            // left key columns from this right row.
            var rightResult = rightListElement.Items.Where(right => !leftItemsLookup.Contains(GetItemKey(right, rightKeyColumnNames)))
                                                    .Select(right => new Tuple<ObjectElementInfo, ObjectElementInfo>(null, right));

            // A left row with no right match yields a one-element array holding null, so
            // SelectMany still emits that left row once. Left-driven rows come first and unmatched
            // right rows are appended after them.
            var joinResults = leftItems.SelectMany(left => rightItemsLookup[GetItemKey(left, leftKeyColumnNames)].Any() ? rightItemsLookup[GetItemKey(left, leftKeyColumnNames)] : new ObjectElementInfo[1],
                                                  (left, right) => new Tuple<ObjectElementInfo, ObjectElementInfo>(left, right))
                                          .Concat(rightResult);

            return Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinResults);
        }

        /// <summary>
        /// Executes a left join on the specified <see cref="ListElementInfo"/>s.
        /// </summary>
        /// <param name="leftListElement"><see cref="ListElementInfo"/> for left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo LeftJoin(ListElementInfo leftListElement, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            return LeftJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        /// <summary>
        /// Executes a left join on the specified tables.
        /// </summary>
        /// <param name="leftColumns">Columns of the left table.</param>
        /// <param name="leftItems">Items of the left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo LeftJoin(ListElementColumnInfoCollection leftColumns, ObjectElementInfoCollection leftItems, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);

            // DefaultIfEmpty supplies a null right side when no right item matches, so every left
            // row appears at least once.
            var joinResults = leftItems.GroupJoin(rightListElement.Items,
                                                  left => GetItemKey(left, leftKeyColumnNames),
                                                  right => GetItemKey(right, rightKeyColumnNames),
                                                  (left, result) => new { Left = left, Result = result.DefaultIfEmpty().OnlyFirst() })
                                       .SelectMany(g => g.Result, (g, right) => new Tuple<ObjectElementInfo, ObjectElementInfo>(g.Left, right));

            return Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinResults);
        }

        /// <summary>
        /// Executes a right join on the specified <see cref="ListElementInfo"/>s.
        /// </summary>
        /// <param name="leftListElement"><see cref="ListElementInfo"/> for left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo RightJoin(ListElementInfo leftListElement, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            return RightJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        /// <summary>
        /// Executes a right join on the specified tables.
        /// </summary>
        /// <param name="leftColumns">Columns of the left table.</param>
        /// <param name="leftItems">Items of the left table.</param>
        /// <param name="rightListElement"><see cref="ListElementInfo"/> for right table.</param>
        /// <param name="leftKeyColumnNames">Key columns of the left table.</param>
        /// <param name="rightKeyColumnNames">Key columns of the right table.</param>
        /// <returns>Result merged <see cref="ListElementInfo"/>.</returns>
        public static ListElementInfo RightJoin(ListElementColumnInfoCollection leftColumns, ObjectElementInfoCollection leftItems, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);

            // This mirrors LeftJoin with the right items driving the query. The tuple is still
            // built as (left, right) because Merge expects that order. Rows follow the order of
            // the right items.
            var joinResults = rightListElement.Items.GroupJoin(leftItems,
                                                               right => GetItemKey(right, rightKeyColumnNames),
                                                               left => GetItemKey(left, leftKeyColumnNames),
                                                               (right, result) => new { Right = right, Result = result.DefaultIfEmpty().OnlyFirst() })
                                                    .SelectMany(g => g.Result, (g, left) => new Tuple<ObjectElementInfo, ObjectElementInfo>(left, g.Right));

            return Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinResults);
        }

        static void CheckArguments(ListElementColumnInfoCollection leftColumns, ObjectElementInfoCollection leftItems, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            leftColumns.ThrowIfNull("leftColumns");
            leftItems.ThrowIfNull("leftItems");
            rightListElement.ThrowIfNull("rightListElement");
            if (leftKeyColumnNames.GetOrThrowIfNull("leftKeyColumnNames").Length == 0)
            {
                // An empty key array is rejected with ArgumentNullException, the same exception as
                // a null array.
                throw new ArgumentNullException("leftKeyColumnNames");
            }
            if (rightKeyColumnNames.GetOrThrowIfNull("rightKeyColumnNames").Length == 0)
            {
                throw new ArgumentNullException("rightKeyColumnNames");
            }
            // Key columns are paired by position, both for building comparable tuples and for the
            // positional lookup in Merge. If the lengths differed, the tuples would differ in
            // arity and no key would ever match.
            if (leftKeyColumnNames.Length != rightKeyColumnNames.Length)
            {
                throw new ArgumentException("rightKeyColumnNames");
            }
        }

        /// <summary>
        /// The key is a Tuple because Tuple compares its parts by value. Two rows therefore match
        /// when all their key values are equal. Two null values count as equal, so null keys do
        /// match, unlike in SQL.
        /// </summary>
        static object GetItemKey(DataElementInfo item, string[] columnNames)
        {
            var objectElementInfo = item as ObjectElementInfo;
            if (objectElementInfo != null)
            {
                if (columnNames.Length == 1)
                {
                    return new Tuple<object>(objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value);
                }
                else if (columnNames.Length == 2)
                {
                    return new Tuple<object, object>(objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                     objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value);
                }
                else if (columnNames.Length == 3)
                {
                    return new Tuple<object, object, object>(objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                             objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value,
                                                             objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[2]).Value);
                }
                else if (columnNames.Length == 4)
                {
                    return new Tuple<object, object, object, object>(objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                                     objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value,
                                                                     objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[2]).Value,
                                                                     objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[3]).Value);
                }
                else if (columnNames.Length == 5)
                {
                    return new Tuple<object, object, object, object, object>(objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                                             objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value,
                                                                             objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[2]).Value,
                                                                             objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[3]).Value,
                                                                             objectElementInfo.Properties.FirstOrDefault(p => p.Name == columnNames[4]).Value);
                }
                else
                {
                    throw new InvalidOperationException(NumberOfKeyPairsErrorMessage);
                }
            }
            // Any item that is not an ObjectElementInfo cannot supply a key. Because the join
            // queries are lazy, this and the key-count error are raised only when Merge enumerates
            // the rows.
            throw new ArgumentException("Parameter must be of type ObjectElement.", "item");
        }

        static ListElementInfo Merge(ListElementColumnInfoCollection leftColumns, ListElementInfo rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames, IEnumerable<Tuple<ObjectElementInfo, ObjectElementInfo>> joinedItems)
        {
            var mergedTable = new ListElementInfo();
            // Left columns are cloned so the result does not share column objects with the source
            // table.
            leftColumns.ForEach(c => mergedTable.Columns.Add(c.Clone() as ListElementColumnInfo));

            var addedRightColumnNameMap = new Dictionary<string, string>();
            // Right key columns are left out because their values already appear in the left key
            // columns.
            rightListElement.Columns.Where(c => rightKeyColumnNames.Contains(c.Name) == false).ForEach(c =>
            {
                var clonedColumn = c.Clone() as ListElementColumnInfo;
                // A right column whose name is already used by a left column gets the right list's
                // name as a prefix. For example, with a right list named Orders, Id becomes
                // Orders_Id.
                if (leftColumns[c.Name] != null)
                {
                    clonedColumn.Name = clonedColumn.ElementName = rightListElement.Name + "_" + c.Name;
                }
                if (mergedTable.Columns.Any(a => a.Name == clonedColumn.Name) == false)
                {
                    mergedTable.Columns.Add(clonedColumn);
                }
                // The map entry is added even when the column itself was not added above.
                // Dictionary.Add throws if two right columns share a name.
                addedRightColumnNameMap.Add(c.Name, clonedColumn.Name);
            });

            // Enumerating here runs the deferred join query. This is also where key extraction
            // happens for the first time.
            foreach (var row in joinedItems)
            {
                var targetItem = new ObjectElementInfo();
                if (row.Item1 != null)
                {
                    // Properties are appended in column order: left properties first, then right
                    // non-key properties in map order. Changing this order would misalign values
                    // with mergedTable.Columns.
                    row.Item1.Properties.ForEach(p => targetItem.Properties.Add(p.Clone() as DataElementInfo));
                    if (row.Item2 != null)
                    {
                        foreach (var oldColumnName in addedRightColumnNameMap)
                        {
                            var newProperty = row.Item2.Properties[oldColumnName.Key].Clone() as DataElementInfo;
                            newProperty.Name = oldColumnName.Value;
                            targetItem.Properties.Add(newProperty);
                        }
                    }
                    else
                    {
                        // With no right match, each right column gets a fresh property created
                        // from its column definition.
                        foreach (var oldColumnName in addedRightColumnNameMap)
                        {
                            var newProperty = rightListElement.Columns[oldColumnName.Key].CreateProperty();
                            newProperty.Name = oldColumnName.Value;
                            targetItem.Properties.Add(newProperty);
                        }
                    }
                }
                else if (row.Item2 != null)
                {
                    // With no left row, each left key column is filled from the right key at the
                    // same position. This keeps the key visible under the left column name. All
                    // other left columns get fresh properties.
                    foreach (var column in leftColumns)
                    {
                        var foundIndex = Array.IndexOf(leftKeyColumnNames, column.Name);
                        if (foundIndex > -1)
                        {
                            var otherKeyColumnName = rightKeyColumnNames[foundIndex];
                            var newProperty = row.Item2.Properties[otherKeyColumnName].Clone() as DataElementInfo;
                            newProperty.Name = column.Name;
                            targetItem.Properties.Add(newProperty);
                        }
                        else
                        {
                            targetItem.Properties.Add(column.CreateProperty());
                        }
                    }

                    foreach (var oldColumnName in addedRightColumnNameMap)
                    {
                        var newProperty = row.Item2.Properties[oldColumnName.Key].Clone() as DataElementInfo;
                        newProperty.Name = oldColumnName.Value;
                        targetItem.Properties.Add(newProperty);
                    }
                }
                else
                {
                    // None of the join methods here pair two null sides, so this branch is not
                    // reached from them.
                    targetItem = mergedTable.Create();
                }

                mergedTable.Add(targetItem);
            }

            mergedTable.SetUnchanged();

            return mergedTable;
        }
    }
}
