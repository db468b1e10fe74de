/*
 * Registers the hub data-source list element and its script wrapper with the shared list
 * descriptor base, optionally as read-only.
 */
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Runtime.Scripting
{

    public class ObdenixHUBDsListElementDescriptor : ListElementBaseDescriptor<ObdenixHUBDsListElement, ObdenixHUBDsListElementUserData>
    {
        public ObdenixHUBDsListElementDescriptor(string name) : base(name)
        { }

        public ObdenixHUBDsListElementDescriptor(string name, bool isReadOnly) : base(name, isReadOnly)
        { }
    }
}
