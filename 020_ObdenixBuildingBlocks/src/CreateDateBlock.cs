/*
 * Defines a block with a date-time picker field. At code generation time its value is turned into
 * a Lua date.create call with literal year-to-second values.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    [TypeName("date_createlua")]
    [BlockDescription(
     description: "Creates a date/time from `DATETIME`.",
     output: "`Number` (Lua‑Datum/Zeit)",
     parameters: "DATETIME:DateTime",
     example: "<block type=\"date_createlua\"><field name=\"DATETIME\">2025-08-14 12:29:50</field></block>"

                  )]
    class CreateDateBlock : Block
    {
        public CreateDateBlock(Workspace workspace, string typeName, string id)
             : base(workspace, typeName, id)
        {

            AppendDummyInput(null)
              .AppendFieldDateTime(null, "DATETIME");

            SetColour(Constants.BlocksHueDate);

            SetOutput(true, "Number");
            SetToolTip(Loc("CreateDateBlock_CreateSpecificDateAndTime"));
        }


        public override CodeInfo GenerateCode()
        {
            string dataTimeString = (string)GetFieldValue("DATETIME");
            DateTime dataTime;

            // The field text is parsed with the invariant culture. If parsing fails, the current
            // local time at generation is used, so the emitted date is fixed when code is
            // generated, not when the Lua runs.
            if
                (!DateTime.TryParse(dataTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out dataTime))
            {
                dataTime = DateTime.Now;
            }

            // Each part is written as a plain integer, so month 8 appears as 8, not 08, and any
            // milliseconds are dropped.
            string code = $"date.create({dataTime.Year}, {dataTime.Month}, {dataTime.Day}, {dataTime.Hour}, {dataTime.Minute}, {dataTime.Second})";

            return (code, Order.High);
        }

    }

}
