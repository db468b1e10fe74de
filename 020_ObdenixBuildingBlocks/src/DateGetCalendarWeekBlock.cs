/*
 * Defines a date block that emits a Lua date.getweeknumberofyear call for one date value and
 * outputs a Number.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("date_getcalendarweek")]
    [BlockDescription(
     description: "Calendar week (ISO-like; exact rule runtime-dependent).",
     output: "Number",
     parameters: "LUADATE:Number",
     example: "<block type=\"date_getcalendarweek\"><value name=\"LUADATE\"><block type=\"date_parse\"><value name=\"DATESTRING\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"CompletedOn~String\" /></value><value name=\"FORMAT\"><block type=\"text_2\"><field name=\"TEXT\">yyyyMMddHHmm</field></block></value></block></value></block>"

     )]
    class DateGetCalendarWeekBlock : Block
    {
        public DateGetCalendarWeekBlock(Workspace workspace, string typeName, string id)
                : base(workspace, typeName, id)
        {
            AppendValueInput("LUADATE").SetCheck("Number").AppendField("Get calendar week for");

            SetColour(Constants.BlocksHueDate);

            SetOutput(true, "Number");

            SetToolTip("For a given date, return the calendar week of the year.");
            
        }   

        public override CodeInfo GenerateCode()
        {
            string luaDate = Blockx.Lua.ValueToCode(this, "LUADATE", Order.None);

            // The input code is placed, as returned, as the only argument. For example, a parsed
            // date p gives date.getweeknumberofyear(p). Which week-numbering rule applies is
            // decided by that Lua function, not here.
            string code = "date.getweeknumberofyear(" + luaDate + ")";

            return (code, Order.High);
        }

    }

}
