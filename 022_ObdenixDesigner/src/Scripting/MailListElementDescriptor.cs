/*
 * Pairs the mail list model MailListElementInfo with its script wrapper MailListElementUserData
 * through the list descriptor base; the one-argument constructor makes it writable.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class MailListElementDescriptor : ListElementBaseDescriptor<MailListElementInfo, MailListElementUserData>
    {
        public MailListElementDescriptor(string name)
            : this(name, false)
        { }

        public MailListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
