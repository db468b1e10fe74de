/*
 * Registers MitsubishiListElement for scripting, so that scripts see it through
 * MitsubishiListElementUserData. Both constructors pass straight to the base descriptor.
 */
using Obdenix.Runtime.Mitsubishi;

namespace Obdenix.Runtime.Scripting;

public class MitsubishiListElementDescriptor : ListElementBaseDescriptor<MitsubishiListElement, MitsubishiListElementUserData>

{
    public MitsubishiListElementDescriptor(string name)
        : base(name)
    {
    }

    public MitsubishiListElementDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
    }
}
