/*
 * Script wrapper for a mail list element; it takes its behaviour from
 * ReloadableListElementUserData and adds nothing.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class MailListElementUserData : ReloadableListElementUserData<MailListElementInfo>
    {
        public MailListElementUserData(MailListElementInfo value)
            : base(value)
        {
        }
    }
}
