
/*
 * Registers MicrosoftToDoListElement for scripting, so that scripts see it through
 * MicrosoftToDoListElementUserData. Both constructors pass straight to the base descriptor.
 */
namespace Obdenix.Runtime.Scripting;

public class MicrosoftToDoListElementDescriptor : ListElementBaseDescriptor<MicrosoftToDoListElement, MicrosoftToDoListElementUserData>
{
    public MicrosoftToDoListElementDescriptor(string name)
    : base(name)
    {
    }

    public MicrosoftToDoListElementDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
    }
}
