/*
 * Exposes an edge list to scripts as an indexable object. The constructor wraps each item once,
 * using an Edge1 wrapper or an ADC wrapper depending on the list's edge type. It stores each
 * wrapper under a zero-based numeric key and, when the item's name cell is a non-empty string,
 * also under that title. Index serves string keys from the title map and numeric keys from the
 * position map. Reserved method names never fall through to the base class, and assigning any key
 * throws.
 */
using System.Collections.Generic;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class EdgeListElementUserData : ListElementBaseUserData<EdgeListElementInfo>
{
    public EdgeListElementUserData(EdgeListElementInfo value) : base(value)
    {
        EdgeElement = value;

        // Generate userdata map
        double index = 0.0;
        foreach (ObjectElementInfo info in EdgeElement.Items)
        {
            DynValue item;
            if (EdgeElement.EdgeType == ObdenixEdgeType.Edge1)
            {
                item = UserData.Create(new Edge1ElementUserData(info, EdgeElement));
            }
            else
            {
                item = UserData.Create(new EdgeAdcElementUserData(info, EdgeElement));
            }

            // Keys are doubles because script numbers arrive as doubles; the first item gets key
            // 0, the second 1, and so on, which is what Index reads through index.Number.
            EdgeUserDataMapIndex.Add(index++, item);
            // A name cell that is not a string becomes null through the as-cast, so that item is
            // reachable only by position. When two items share a title, the first one keeps it.
            string mappingTitle = info.Properties[EdgeElement.NameColIndex].Value as string;
            if (!string.IsNullOrEmpty(mappingTitle) && !EdgeUserDataMapTitle.ContainsKey(mappingTitle))
            {
                EdgeUserDataMapTitle.Add(mappingTitle, item);
            }
        }
    }

    protected EdgeListElementInfo EdgeElement { get; set; }
    protected Dictionary<double, DynValue> EdgeUserDataMapIndex { get; } = new Dictionary<double, DynValue>();
    protected Dictionary<string, DynValue> EdgeUserDataMapTitle { get; } = new Dictionary<string, DynValue>();

    public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
    {
        DynValue element;
        bool needToBaseCall = true;
        if (!string.IsNullOrEmpty(index.String))
        {
            // Reserved names are matched case-insensitively, but the title lookup below is
            // case-sensitive, so an item titled exactly like a reserved name is still returned.
            switch (index.String.ToUpperInvariant())
            {
                case "NEWROW":
                case "REMOVE":
                case "ADD":
                case "MAX":
                case "MIN":
                case "SUM":
                case "CLEAR":
                case "FIRST":
                case "GROUPBY":
                case "GETCONNECTION":
                case "LAST":
                    needToBaseCall = false;
                    break;
            }

            EdgeUserDataMapTitle.TryGetValue(index.String, out element);
        }
        else
        {
            EdgeUserDataMapIndex.TryGetValue(index.Number, out element);
        }

        // A found item wins. Otherwise a reserved name yields nil instead of reaching the base
        // class, and any other key goes to base.Index.
        return element ?? (needToBaseCall ? base.Index(script, index, isDirectIndexing) : DynValue.Nil);
    }

    public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
    {
        throw new ScriptRuntimeException(ResourcesHelper.GetValue("EdgeListElementUserData_NewObdenixEdgeCannotBeDefined_"));
    }
}
