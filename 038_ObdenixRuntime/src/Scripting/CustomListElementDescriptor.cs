/*
 * Describes a CustomListElement for scripting by handing its name and read-only flag to
 * ListElementBaseDescriptor, with CustomListElementUserData as the wrapper type; the one-argument
 * constructor passes isReadOnly as false.
 */
using Obdenix.Runtime;


namespace Obdenix.Runtime.Scripting
{
    internal class CustomListElementDescriptor : ListElementBaseDescriptor<CustomListElement, CustomListElementUserData>
    {
        public CustomListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public CustomListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }

    }

}
