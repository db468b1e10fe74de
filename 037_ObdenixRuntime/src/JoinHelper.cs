/*
 * Joins two lists of object elements on matching key columns and returns a new list whose columns
 * are the left columns followed by the right non-key columns. Each join has an overload taking two
 * whole lists, which passes the left list's columns and items to the second overload. The second
 * overload validates its arguments with CheckArguments, pairs left and right items as tuples using
 * composite keys from GetItemKey, and hands the pairs to Merge. Merge copies the columns, renames
 * right columns whose names clash, and builds one result item per pair, filling a missing side
 * with default properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime
{
    public static class JoinHelper
    {
        /// <summary>
        /// Thrown by GetItemKey when more than five key names are given; CheckArguments only
        /// rejects empty or unequal key arrays.
        /// </summary>
        private const string NumberOfKeyPairsErrorMessage = "More than 5 key pairs are not supported for this kind of join.";

        public static ListElement InnerJoin(ListElement leftListElement, ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            return JoinHelper.InnerJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        public static ListElement InnerJoin(ListElementColumnCollection leftColumns, ObjectElementCollection leftItems,
            ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            // The join query is deferred, so GetItemKey runs only when Merge enumerates the pairs.
            // Items without a match on the other side are dropped. A left item matching two right
            // items yields two pairs, ordered by left item.
            JoinHelper.CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
            var joinedItems = from left in leftItems
                              join right in rightListElement.Items on JoinHelper.GetItemKey(left, leftKeyColumnNames) equals JoinHelper.GetItemKey(right, rightKeyColumnNames)
                              select new Tuple<ObjectElement, ObjectElement>(left, right);

            return JoinHelper.Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinedItems);
        }

        public static ListElement FullJoin(ListElement leftListElement, ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            return JoinHelper.FullJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        public static ListElement FullJoin(ListElementColumnCollection leftColumns, ObjectElementCollection leftItems,
            ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            JoinHelper.CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
            // Both lookups are built eagerly, so the five-key limit fails here, before any columns
            // are built. lookupLeft only finds right items with no left match; lookupRight gives
            // every right item for a left key.
            var lookupLeft = leftItems.ToLookup(left => JoinHelper.GetItemKey(left, leftKeyColumnNames));
            var lookupRight = rightListElement.Items.ToLookup(right => JoinHelper.GetItemKey(right, rightKeyColumnNames));
            // Right items whose key never occurs on the left become (null, right) pairs, which
            // Merge handles in its right-only branch.
            var joinRight = rightListElement.Items.Where(right => !lookupLeft.Contains(JoinHelper.GetItemKey(right, rightKeyColumnNames))).Select(right => new Tuple<ObjectElement, ObjectElement>(null, right));
            var joinLeft = leftItems.SelectMany(left =>
                {
                    IEnumerable<ObjectElement> result = lookupRight[JoinHelper.GetItemKey(left, leftKeyColumnNames)];
                    // A left item with no match yields a single null right, so it survives as
                    // (left, null). With matches it yields one pair per matching right item.
                    return result.Any() ? result : new[] { (ObjectElement)null };
                },
                (left, right) => new Tuple<ObjectElement, ObjectElement>(left, right));
            // Left-driven pairs come first in left order, then unmatched right items in right
            // order.
            var joinedItems = joinLeft.Concat(joinRight);

            return JoinHelper.Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinedItems);
        }

        public static ListElement LeftJoin(ListElement leftListElement, ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            return JoinHelper.LeftJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        public static ListElement LeftJoin(ListElementColumnCollection leftColumns, ObjectElementCollection leftItems,
            ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            JoinHelper.CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
            // A group join collects the matching right items per left item. DefaultIfEmpty turns
            // an empty group into one null, so a left item with no match still produces (left,
            // null). Each group then passes through OnlyFirst before pairing.
            var joinedItems = from left in leftItems
                              join right in rightListElement.Items on JoinHelper.GetItemKey(left, leftKeyColumnNames) equals JoinHelper.GetItemKey(right, rightKeyColumnNames) into g
                              select from result in g.DefaultIfEmpty().OnlyFirst()
                                     select new Tuple<ObjectElement, ObjectElement>(left, result);

            // Each left item produced its own sequence of pairs; SelectMany flattens them into one
            // sequence in left order.
            return JoinHelper.Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinedItems.SelectMany(g => g));
        }

        public static ListElement RightJoin(ListElement leftListElement, ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            return JoinHelper.RightJoin(leftListElement.Columns, leftListElement.Items, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
        }

        public static ListElement RightJoin(ListElementColumnCollection leftColumns, ObjectElementCollection leftItems,
            ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            JoinHelper.CheckArguments(leftColumns, leftItems, rightListElement, leftKeyColumnNames, rightKeyColumnNames);
            // Mirror of LeftJoin, driven by right items in right order. An unmatched right item
            // yields (null, right), and Merge fills the left key columns from that item's key
            // values.
            var joinedItems = from right in rightListElement.Items
                              join left in leftItems on JoinHelper.GetItemKey(right, rightKeyColumnNames) equals JoinHelper.GetItemKey(left, leftKeyColumnNames) into g
                              select from result in g.DefaultIfEmpty().OnlyFirst()
                                     select new Tuple<ObjectElement, ObjectElement>(result, right);

            return JoinHelper.Merge(leftColumns, rightListElement, leftKeyColumnNames, rightKeyColumnNames, joinedItems.SelectMany(g => g));
        }

        /// <summary>
        /// Empty key arrays throw ArgumentNullException rather than ArgumentException. The lengths
        /// must be equal because left key i is paired with right key i, both here and in Merge.
        /// </summary>
        private static void CheckArguments(ListElementColumnCollection leftColumns, ObjectElementCollection leftItems, ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames)
        {
            leftColumns.ThrowIfNull("leftColumns");
            leftItems.ThrowIfNull("leftItems");
            rightListElement.ThrowIfNull("rightListElement");

            if (leftKeyColumnNames.GetOrThrowIfNull("leftKeyColumnNames").Length == 0)
            {
                throw new ArgumentNullException("leftKeyColumnNames");
            }
            if (rightKeyColumnNames.GetOrThrowIfNull("rightKeyColumnNames").Length == 0)
            {
                throw new ArgumentNullException("rightKeyColumnNames");
            }
            if (leftKeyColumnNames.Length != rightKeyColumnNames.Length)
            {
                throw new ArgumentException("rightKeyColumnNames");
            }
        }

        /// <summary>
        /// Builds a Tuple of the named property values in key order. Tuple equality and hashing
        /// compare element by element, so two items both having Id=1 and Code="A" produce equal
        /// keys. Because CheckArguments forces equal lengths, left and right keys always have the
        /// same tuple arity.
        /// </summary>
        private static object GetItemKey(DataElement item, string[] columnNames)
        {
            var objElem = item as ObjectElement;

            if (objElem != null)
            {
                if (columnNames.Length == 1)
                {
                    // The first property whose name equals the key name exactly (case-sensitive)
                    // supplies the value.
                    return new Tuple<object>(objElem.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value);
                }
                else if (columnNames.Length == 2)
                {
                    return new Tuple<object, object>(objElem.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                     objElem.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value);
                }
                else if (columnNames.Length == 3)
                {
                    return new Tuple<object, object, object>(objElem.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                             objElem.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value,
                                                             objElem.Properties.FirstOrDefault(p => p.Name == columnNames[2]).Value);
                }
                else if (columnNames.Length == 4)
                {
                    return new Tuple<object, object, object, object>(objElem.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                                     objElem.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value,
                                                                     objElem.Properties.FirstOrDefault(p => p.Name == columnNames[2]).Value,
                                                                     objElem.Properties.FirstOrDefault(p => p.Name == columnNames[3]).Value);
                }
                else if (columnNames.Length == 5)
                {
                    return new Tuple<object, object, object, object, object>(objElem.Properties.FirstOrDefault(p => p.Name == columnNames[0]).Value,
                                                                             objElem.Properties.FirstOrDefault(p => p.Name == columnNames[1]).Value,
                                                                             objElem.Properties.FirstOrDefault(p => p.Name == columnNames[2]).Value,
                                                                             objElem.Properties.FirstOrDefault(p => p.Name == columnNames[3]).Value,
                                                                             objElem.Properties.FirstOrDefault(p => p.Name == columnNames[4]).Value);
                }

                throw new InvalidOperationException(NumberOfKeyPairsErrorMessage);
            }

            // Reached when the item is null or is not an ObjectElement.
            throw new ArgumentException("Parameter must be of type ObjectElement.", "item");
        }

        /// <summary>
        /// Columns are built before any rows. Right key columns are left out because the matching
        /// left key columns carry those values.
        /// </summary>
        private static ListElement Merge(ListElementColumnCollection leftColumns, ListElement rightListElement, string[] leftKeyColumnNames, string[] rightKeyColumnNames, IEnumerable<Tuple<ObjectElement, ObjectElement>> joinedItems)
        {
            var resultListElement = new ListElement();

            leftColumns.ForEach(c => resultListElement.Columns.Add(c.Copy()));
            // Maps each added right column's original name to its name in the result. Every row
            // uses it to copy or create right-side values.
            var addedRightColumnNameMap = new Dictionary<string, string>();
            rightListElement.Columns
                .Where(c => !rightKeyColumnNames.Contains(c.Name))
                .ForEach(c =>
                {
                    var copy = c.Copy();

                    // A clash with any left column name gets a prefix. For example, right list
                    // "Orders" with column "Date", when the left also has "Date", becomes
                    // "Orders_Date". Name and ElementName are changed together.
                    if (leftColumns[c.Name] != null)
                    {
                        copy.Name = copy.ElementName = String.Format("{0}_{1}", rightListElement.Name, c.Name);
                    }

                    resultListElement.Columns.Add(copy);
                    addedRightColumnNameMap.Add(c.Name, copy.Name);
                });

            // Enumerating here runs the deferred join queries, so GetItemKey errors can surface
            // after the columns are already built.
            foreach (var item in joinedItems)
            {
                ObjectElement resultItem = new ObjectElement();

                if (item.Item1 != null)
                {
                    // Left properties are copied in their own order, then the right non-key values
                    // are appended under their mapped names.
                    item.Item1.Properties.ForEach(p => resultItem.Properties.Add(p.Copy()));

                    if (item.Item2 != null)
                    {
                        foreach (var map in addedRightColumnNameMap)
                        {
                            var destPropertyCopy = item.Item2.Properties[map.Key].Copy();
                            destPropertyCopy.Name = map.Value;
                            resultItem.Properties.Add(destPropertyCopy);
                        }
                    }
                    else
                    {
                        foreach (var map in addedRightColumnNameMap)
                        {
                            // With no right match, fresh properties are created from the right
                            // column definitions and renamed the same way. Every row therefore
                            // gets the same property set.
                            var destProperty = rightListElement.Columns[map.Key].CreateProperty();
                            destProperty.Name = map.Value;
                            resultItem.Properties.Add(destProperty);
                        }
                    }
                }
                else if (item.Item2 != null)
                {
                    // Right-only rows rebuild the left columns. A left key column takes its value
                    // from the right key at the same position. For example, if left key "CustId"
                    // and right key "CustomerId" are both at index 0, the right item's CustomerId
                    // is stored as CustId. Other left columns get default properties.
                    foreach (var destListElementCol in leftColumns)
                    {
                        var indexOfDestKeyColName = Array.IndexOf(leftKeyColumnNames, destListElementCol.Name);

                        if (indexOfDestKeyColName > -1)
                        {
                            var sourceKeyColName = rightKeyColumnNames[indexOfDestKeyColName];
                            var propertyCopy = item.Item2.Properties[sourceKeyColName].Copy();
                            propertyCopy.Name = destListElementCol.Name;
                            resultItem.Properties.Add(propertyCopy);
                        }
                        else
                        {
                            resultItem.Properties.Add(destListElementCol.CreateProperty());
                        }
                    }


                    foreach (var map in addedRightColumnNameMap)
                    {
                        var destPropertyCopy = item.Item2.Properties[map.Key].Copy();
                        destPropertyCopy.Name = map.Value;
                        resultItem.Properties.Add(destPropertyCopy);
                    }
                }
                else
                {
                    // A pair with neither side set produces an item created by the result list
                    // itself.
                    resultItem = resultListElement.Create();
                }

                // Result items are added in the order of the pairs, so row order follows the
                // join's ordering.
                resultListElement.Add(resultItem);
            }

            return resultListElement;
        }
    }
}
