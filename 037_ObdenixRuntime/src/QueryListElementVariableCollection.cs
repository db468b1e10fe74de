/*
 * Holds named variables, filters them by type, and reads them from either a "Variables" or a
 * "Parameters" XML element, so one class serves both sections of a definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obdenix.Common;

namespace Obdenix.Runtime;

public class QueryListElementVariableCollection : DataCollection<QueryListElementVariable>
{
    public QueryListElementVariable this[string name]
    {
        get { return GetByStringSelector(name, v => v.Name); }
    }

    protected override void InsertItem(int index, QueryListElementVariable item)
    {
        // Null or blank-named variables are dropped silently on insert and replace.
        if (item != null && !item.Name.IsNullOrWhiteSpace())
        {
            base.InsertItem(index, item);
        }
    }

    protected override void SetItem(int index, QueryListElementVariable item)
    {
        if (item != null && !item.Name.IsNullOrWhiteSpace())
        {
            base.SetItem(index, item);
        }
    }

    public IEnumerable<QueryListElementVariable> OfTypeScript()
    {
        // Deferred query: it reflects the collection at the time it is enumerated, not at the time
        // of the call.
        return this.Where(v => v.Type == QueryListElementVariableTypes.Script);
    }


    public QueryListElementVariable GetJsonVariable(string name)
    {
        // Names match ignoring case under the invariant culture, and the first Json variable with
        // that name wins if names repeat; a non-Json variable with the same name is never
        // returned.
        return this.Where(v => v.Type == QueryListElementVariableTypes.Json)
            .FirstOrDefault(v => v.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
    }

    public static QueryListElementVariableCollection FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Variables or Parameters", "Variables", "Parameters");
        var collection = new QueryListElementVariableCollection();
        foreach (var el in element.Elements())
        {
            if (el.Name.LocalName.Equals("Variable"))
            {
                collection.Add(QueryListElementVariable.FromXml(el));
            }
        }

        return collection;
    }
}
