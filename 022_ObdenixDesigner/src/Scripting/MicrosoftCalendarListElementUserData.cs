/*
 * Script wrapper for a MicrosoftCalendarList2ElementInfo value; all behaviour comes from
 * ListElementBaseUserData, and this class only fixes the element type.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class MicrosoftCalendarListElementUserData : ListElementBaseUserData<MicrosoftCalendarList2ElementInfo>
    {
        public MicrosoftCalendarListElementUserData(MicrosoftCalendarList2ElementInfo value)
            : base(value)
        {
        }
    }
}
