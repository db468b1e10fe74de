
/*
 * Registers MicrosoftTeamsListElement for scripting, so that scripts see it through
 * MicrosoftTeamsListElementUserData. Both constructors pass straight to the base descriptor.
 */
namespace Obdenix.Runtime.Scripting;

public class MicrosoftTeamsListElementDescriptor : ListElementBaseDescriptor<MicrosoftTeamsListElement, MicrosoftTeamsListElementUserData>
{
    public MicrosoftTeamsListElementDescriptor(string name)
        : base(name)
    {
    }

    public MicrosoftTeamsListElementDescriptor(string name, bool isReadOnly)
        : base(name, isReadOnly)
    {
    }
}
