/*
 * Defines an obsolete block with a date field whose value is emitted as a single-quoted Lua string
 * literal.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("date_picker")]
    [BlockDescription(
      obsoleteReason: "Not used anymore"
    )]
    class DateBlock : Block
    {
        public DateBlock(Workspace workspace, string typeName, string id)
          : base(workspace, typeName, id)
        {
            var input = AppendDummyInput(null);

            input.AppendFieldDate(null, "DATE");

            SetColour(Constants.BlocksHueBrushControl);

            SetOutput(true, "String");

            SetToolTip(Loc("_General_ChooseADate_"));
        }

        public override CodeInfo GenerateCode()
        {
            string date = (string)GetFieldValue("DATE");

            // The field text is wrapped in single quotes. When the field is null a fixed literal
            // is returned instead, so the output is always a quoted string.
            if (date is not null)
            {
                return ("\'" + date + "\'", Order.Atomic);
            }
            else
            {
                return ("\'1972-18-08\'", Order.Atomic);
            }
        }

    }
}
