/*
 * Exposes one object's properties to scripts as named members and through a string indexer, and
 * lets a script step to neighbouring objects in a list. The neighbour functions need
 * SetNeighborContext to have set the list and this object's position; until then they return nil.
 * A search moves outward one entry at a time and returns the first non-null entry that passes an
 * optional filter table of column/value pairs.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class ObjectElementUserData : ComplexElementUserData<ObjectElementInfo>, IDataElementProvider
    {
        /// <summary>
        /// -1 means no position is set; FindNeighbor then returns nil.
        /// </summary>
        private int _neighborIndex = -1;
        private IList<ObjectElementInfo>? _neighbors;

        [MoonSharpVisible(true)]
        public int PropertyCount
        {
            get
            {
                return Value?.Properties?.Count ?? 0;
            }
        }

        [MoonSharpVisible(true)]
        public object this[string colName]
        {
            // Throws through GetElement when no property has that name, rather than returning nil.
            get { return this.GetElement(colName).Value!; }
        }

        public ObjectElementUserData(ObjectElementInfo value, bool isReadOnly = false)
            : base(value)
        {
            // Each property becomes a member under its own name, carrying the given read-only
            // flag.
            foreach (DataElementInfo dataElement in Value!.Properties)
            {
                this.AddMember(dataElement.Name, dataElement.ToMemberDescriptor(dataElement.Name, isReadOnly));
            }
        }

        public DataElementInfo GetElement(string name)
        {
            DataElementInfo? test = Value?.Properties?[name];
            // A null Value, null Properties or unknown name all end in the same
            // NullReferenceException, with a localized message naming the column.
            return test ?? throw new NullReferenceException(ResourcesHelper.GetValue("ObjectElementUserData_NoColumnWithName_0_Available", name));
        }

        public void AddOrIgnoreElement(DataElementInfo element)
        {
            if (element is not null)
            {
                Value?.AddOrIgnore(element);
            }
        }

        public void AddOrUpdateElement(DataElementInfo element)
        {
            if (element is not null)
            {
                Value?.AddOrUpdate(element);
            }
        }

        [MoonSharpVisible(true)]
        public virtual DynValue Copy()
        {
            // If the clone is not an ObjectElementInfo, the script gets nil.
            return (Value.Clone() as ObjectElementInfo)?.ToDynValue() ?? DynValue.Nil;
        }

        public void SetNeighborContext(IList<ObjectElementInfo>? neighbors, int index)
        {
            _neighbors = neighbors;
            _neighborIndex = index;
        }

        [MoonSharpVisible(true)]
        public DynValue NextItem(Table? filter = null)
        {
            return FindNeighbor(1, filter);
        }

        [MoonSharpVisible(true)]
        public DynValue PreviousItem(Table? filter = null)
        {
            return FindNeighbor(-1, filter);
        }

        [MoonSharpVisible(true)]
        public DynValue NextItemExists(Table? filter = null)
        {
            return DynValue.NewBoolean(!FindNeighbor(1, filter).IsNil());
        }

        [MoonSharpVisible(true)]
        public DynValue PreviousItemExists(Table? filter = null)
        {
            return DynValue.NewBoolean(!FindNeighbor(-1, filter).IsNil());
        }

        private DynValue FindNeighbor(int direction, Table? filter)
        {
            if (_neighbors is null || _neighborIndex < 0)
            {
                return DynValue.Nil;
            }

            // Example: with four neighbours and index 1, direction 1 checks entries 2 and 3, and
            // direction -1 checks entry 0; from the last index, direction 1 checks nothing and
            // yields nil.
            for (int i = _neighborIndex + direction; i >= 0 && i < _neighbors.Count; i += direction)
            {
                ObjectElementInfo? candidate = _neighbors[i];
                if (candidate is null)
                {
                    continue;
                }

                if (MatchesFilter(candidate, filter))
                {
                    return candidate.ToDynValue();
                }
            }

            return DynValue.Nil;
        }

        private static bool MatchesFilter(ObjectElementInfo candidate, Table? filter)
        {
            if (filter is null)
            {
                return true;
            }

            foreach (TablePair pair in filter.Pairs)
            {
                // Keys are turned into strings, so a numeric key 1 looks up the column named "1".
                string columnName = pair.Key.CastToString();
                DataElementInfo? element = candidate.Properties?[columnName];
                // All pairs must match; an empty filter table matches every candidate, just like a
                // nil filter.
                if (element is null || !ValueMatches(element.Value, pair.Value))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ValueMatches(object? actual, DynValue expected)
        {
            switch (expected.Type)
            {
                case DataType.Number:
                    if (actual is double actualNumber)
                    {
                        return actualNumber == expected.Number;
                    }

                    // Other values go through invariant text and are parsed with NumberStyles.Any,
                    // so a stored int 5 or string "5" matches 5, and a string "1,000" matches
                    // 1000.
                    return double.TryParse(Convert.ToString(actual, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double parsed) && parsed == expected.Number;
                case DataType.Boolean:
                    // Only a stored bool can match; a string "true" does not.
                    return actual is bool actualBool && actualBool == expected.Boolean;
                case DataType.String:
                    // Compared as invariant text, so a stored double 1.5 matches "1.5".
                    return Convert.ToString(actual, CultureInfo.InvariantCulture) == expected.String;
                case DataType.Nil or DataType.Void:
                    return actual is null;
                default:
                    return false;
            }
        }

        public override IEnumerator Pairs()
        {
            foreach (DataElementInfo dataElement in Value!.Properties)
            {
                // Each step yields a tuple of the property name and its script value.
                yield return DynValue.NewTuple(DynValue.NewString(dataElement.Name), dataElement.ToDynValue());
            }
        }
    }
}
