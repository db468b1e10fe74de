/*
 * Abstract script wrapper base for EthernetIp list element types; it only forwards the element to
 * the list element base.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    public abstract class EthernetIpListElementUserData<TListElement> : ListElementBaseUserData<TListElement> 
        where TListElement : EthernetIpListElement
    {
        public EthernetIpListElementUserData(TListElement value) : base(value)
        { }
    }
}
