/*
 * Presents an ObjectElement to Lua as an object whose properties can be reached by name, either as
 * members or through the indexer. When no cached member set is used, the constructors register one
 * member per property. The class can also walk to neighbouring elements in a list, which only
 * works once SetNeighborContext has supplied that list and this element's position. Neighbour
 * searches can be narrowed with a filter table that compares property values. Pairs lets scripts
 * iterate over the properties as name and value pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common;

namespace Obdenix.Runtime.Scripting;

public class ObjectElementUserData
    : ComplexElementUserData<ObjectElement>, IDataElementProvider
{
    /// <summary>
    /// Set only through SetNeighborContext; until then the list is null and the index is -1, and
    /// both conditions make every neighbour search return nil.
    /// </summary>
    private IList<ObjectElement?> _neighbors;
    private int _neighborIndex = -1;

    [MoonSharpVisible(true)]
    public new int PropertyCount => Value?.Properties?.Count ?? 0;

    /// <summary>
    /// Returns the named property's value; an unknown name throws through GetElement instead of
    /// returning nil.
    /// </summary>
    [MoonSharpVisible(true)]
    public new object this[string colName] => GetElement(colName).Value;

    public ObjectElementUserData(ObjectElement value)
        : this(value, null)
    {
    }

    /// <summary>
    /// Member registration is skipped when the base reports that cached members are in use.
    /// Otherwise each property becomes a member and the cache is refreshed for the next instance
    /// that uses the same key.
    /// </summary>
    public ObjectElementUserData(ObjectElement value, string cacheKey)
        : base(value, cacheKey)
    {
        if (!CachedMembersUsed)
        {
            foreach (var p in Value.Properties)
            {
                AddOrReplaceMember(p.Name, p.ToMemberDescriptor(p.Name));
            }
            UpdateMemberCache();
        }
    }

    /// <summary>
    /// A call with only a value and a key resolves to the two-parameter constructor above, so this
    /// one runs only when isReadOnly is passed explicitly.
    /// </summary>
    public ObjectElementUserData(ObjectElement value, string cacheKey, bool isReadOnly = false)
        : base(value, cacheKey)
    {
        if (!CachedMembersUsed)
        {
            foreach (var p in Value.Properties)
            {
                AddOrReplaceMember(p.Name, p.ToMemberDescriptor(p.Name, isReadOnly));
            }
            UpdateMemberCache();
        }
    }

    /// <summary>
    /// A non-empty key is prefixed with the type name, for example "ObjectElementUserData/orders",
    /// so instances of different types that share a key text get separate cache entries.
    /// </summary>
    protected override string GetCacheKey()
    {
        if (!CacheKey.IsNullOrEmpty())
        {
            return GetType().Name + "/" + CacheKey;
        }

        return base.GetCacheKey();
    }

    /// <summary>
    /// Missing properties, or an element without properties, produce a NullReferenceException that
    /// names the column.
    /// </summary>
    public DataElement GetElement(string name)
    {
        DataElement element = Value?.Properties?[name];
        if (element == null) throw new NullReferenceException("No column with name '" + name + "' available.");
        return element;
    }

    public void AddOrIgnoreElement(DataElement element)
    {
        if (element != null)
        {
            Value?.AddOrIgnore(element);
        }
    }

    public void AddOrUpdateElement(DataElement element)
    {
        if (element != null)
        {
            Value?.AddOrUpdate(element);
        }
    }

    [MoonSharpVisible(true)]
    public virtual DynValue Copy()
    {
        return (Value.Copy() as ObjectElement)?.ToDynValue() ?? DynValue.Nil;
    }

    /// <summary>
    /// index is this element's position in neighbors. Searches start one step away from it and
    /// never return the element itself.
    /// </summary>
    public void SetNeighborContext(IList<ObjectElement?> neighbors, int index)
    {
        _neighbors = neighbors;
        _neighborIndex = index;
    }

    [MoonSharpVisible(true)]
    public DynValue NextItem(Table filter = null)
    {
        return FindNeighbor(1, filter);
    }

    [MoonSharpVisible(true)]
    public DynValue PreviousItem(Table filter = null)
    {
        return FindNeighbor(-1, filter);
    }

    [MoonSharpVisible(true)]
    public DynValue NextItemExists(Table filter = null)
    {
        return DynValue.NewBoolean(!FindNeighbor(1, filter).IsNil());
    }

    [MoonSharpVisible(true)]
    public DynValue PreviousItemExists(Table filter = null)
    {
        return DynValue.NewBoolean(!FindNeighbor(-1, filter).IsNil());
    }

    /// <summary>
    /// direction is 1 for forward and -1 for backward, and the loop stops at either end of the
    /// list. Example: neighbors [A, null, C] with index 0 skips the null at 1 and returns C,
    /// provided C matches the filter.
    /// </summary>
    private DynValue FindNeighbor(int direction, Table filter)
    {
        if (_neighbors == null || _neighborIndex < 0) return DynValue.Nil;

        for (int i = _neighborIndex + direction; i >= 0 && i < _neighbors.Count; i += direction)
        {
            var candidate = _neighbors[i];
            if (candidate != null && MatchesFilter(candidate, filter))
                return candidate.ToDynValue();
        }

        return DynValue.Nil;
    }

    /// <summary>
    /// Every filter pair must match, so an empty or nil filter accepts any candidate. A filter key
    /// naming a property the candidate lacks rejects it.
    /// </summary>
    private static bool MatchesFilter(ObjectElement candidate, Table filter)
    {
        if (filter == null) return true;
        foreach (var pair in filter.Pairs)
        {
            string name = pair.Key.CastToString();
            var prop = candidate.Properties?[name];
            if (prop == null || !ValueMatches(prop.Value, pair.Value)) return false;
        }
        return true;
    }

    /// <summary>
    /// Compares one property value with a Lua value. Numbers are compared numerically, booleans
    /// only against real bools, and strings by exact ordinal text. Nil matches only a null value,
    /// and any other Lua type never matches.
    /// </summary>
    private static bool ValueMatches(object actual, DynValue expected)
    {
        switch (expected.Type)
        {
            case DataType.Number:
                if (actual is double a) return a == expected.Number;
                // Non-double values are compared through their invariant text. For example, an int
                // 5 becomes "5", parses to 5.0 and matches a filter value of 5, and text that does
                // not parse never matches.
                return double.TryParse(Convert.ToString(actual, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var ad) && ad == expected.Number;
            case DataType.Boolean:
                // A string such as "true" does not match a boolean filter; no conversion is
                // attempted.
                if (actual is bool b) return b == expected.Boolean;
                return false;
            case DataType.String:
                // The invariant text is used here too, so a numeric property 5 matches the filter
                // string "5".
                return string.Equals(Convert.ToString(actual, System.Globalization.CultureInfo.InvariantCulture), expected.String, StringComparison.Ordinal);
            case DataType.Nil:
            case DataType.Void:
                return actual == null;
            default:
                return false;
        }
    }

    /// <summary>
    /// Yields one (name, value) tuple per property in the element's own order, which is what a Lua
    /// pairs loop over this object receives.
    /// </summary>
    public override IEnumerator Pairs()
    {
        foreach (var prop in Value.Properties)
        {
            yield return DynValue.NewTuple(DynValue.NewString(prop.Name), prop.ToDynValue());
        }
    }
}
