/*
 * Pairs the calendar list model MicrosoftCalendarList2ElementInfo with its script wrapper
 * MicrosoftCalendarListElementUserData through the list descriptor base; the one-argument
 * constructor makes it writable.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting
{
    internal class MicrosoftCalendarListElementDescriptor : ListElementBaseDescriptor<MicrosoftCalendarList2ElementInfo, MicrosoftCalendarListElementUserData>
    {
        public MicrosoftCalendarListElementDescriptor(string name)
            : this(name, false)
        { }

        public MicrosoftCalendarListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        { }
    }
}
