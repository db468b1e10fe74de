/*
 * Abstract descriptor base tying an EthernetIp list element type to its user data wrapper; the
 * name-only constructor passes isReadOnly false, and both forward to the list element base.
 */
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    public abstract class EthernetIpListElementDescriptor<TListElement, TUserData>
        : ListElementBaseDescriptor<TListElement, TUserData>
        where TListElement : EthernetIpListElement
        where TUserData : EthernetIpListElementUserData<TListElement>
    {
        public EthernetIpListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public EthernetIpListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
