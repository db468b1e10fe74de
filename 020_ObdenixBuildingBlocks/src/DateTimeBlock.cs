/*
 * Defines an obsolete block with a date-time field whose text is emitted as a single-quoted Lua
 * string literal. A fixed fallback literal is used when the field is null.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("datetime_picker")]
    [BlockDescription(
   obsoleteReason: "Not used anymore"
 )]
    class DateTimeBlock : Block
    {
        public DateTimeBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            var input = AppendDummyInput(null);

            input.AppendFieldDateTime(null, "DATETIME");

            SetColour(Constants.BlocksHueBrushControl);

            SetOutput(true, "String");

            SetToolTip(Loc("_General_ChooseADate_"));
        }

        public override CodeInfo GenerateCode()
        {
            string dateTime = (string)GetFieldValue("DATETIME");

            // Unlike CreateDateBlock, the text is not parsed, so the output is declared as a
            // String rather than a date number.
            if (dateTime is not null)
            {
                return ("\'" + dateTime + "\'", Order.Atomic);
            }
            else
            {
                return ("\'1972-18-08 11:44\'", Order.Atomic);
            }
        }

    }

    
}
