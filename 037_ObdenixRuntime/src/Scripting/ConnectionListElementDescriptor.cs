/*
 * Script descriptor pairing a connection list element type with its user data wrapper; the
 * name-only constructor passes isReadOnly false, and both constructors just forward to the list
 * element base.
 */
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    public class ConnectionListElementDescriptor<TListElement, TListElementUserData>
        : ListElementBaseDescriptor<TListElement, TListElementUserData>
        where TListElement : ConnectionListElement
        where TListElementUserData : ConnectionListElementUserData<TListElement>
    {
        public ConnectionListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public ConnectionListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
