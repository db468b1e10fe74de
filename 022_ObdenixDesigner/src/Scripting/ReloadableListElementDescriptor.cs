/*
 * Binds reloadable list elements to their script wrapper through the shared list descriptor. The
 * name-only constructor makes the member writable.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting;

internal class ReloadableListElementDescriptor : ListElementBaseDescriptor<ReloadableListElementInfo, ReloadableListElementUserData>
{
    public ReloadableListElementDescriptor(string name) : this(name, false)
    {
    }

    public ReloadableListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
    {
    }
}
