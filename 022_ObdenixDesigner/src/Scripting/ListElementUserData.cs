/*
 * Script wrapper for a ListElementInfo value, with all behaviour taken from
 * ListElementBaseUserData.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class ListElementUserData : ListElementBaseUserData<ListElementInfo>
    {
        public ListElementUserData(ListElementInfo value)
            : base(value)
        { }
    }
}
