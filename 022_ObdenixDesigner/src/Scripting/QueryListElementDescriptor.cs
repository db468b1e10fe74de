/*
 * Pairs QueryListElementInfo with QueryListElementUserData in the shared list-element descriptor
 * base; the one-argument constructor passes isReadOnly as false.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting;

internal class QueryListElementDescriptor : ListElementBaseDescriptor<QueryListElementInfo, QueryListElementUserData>
{
    public QueryListElementDescriptor(string name) : this(name, false)
    {
    }

    public QueryListElementDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
    }
}
