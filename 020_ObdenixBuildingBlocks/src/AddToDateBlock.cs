/*
 * Defines a date block that emits a Lua call adding an amount of a chosen time unit to a date
 * value. The constructor builds a Number input for the date, a Number input for the amount with a
 * unit dropdown, and a Number output. GenerateCode reads the inputs back by the same names and
 * joins the chosen unit into the function name.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Registers under date_add, with date_add2 kept by TypeNameAttribute as an alternative name.
    /// </summary>
    [TypeName("date_add", "date_add2")]
    [BlockDescription(
     description: "Adds a time amount to `LUADATE`.",
     output: "`Number` (Lua date/time)",
     parameters: "LUADATE:Number; TIMETYPE:Enum (second, minute, hour, day, month, year); ADD:Number",
     example: "<block type=\"date_add\"><value name=\"LUADATE\"><block type=\"date_parse\"><value name=\"DATESTRING\"><block type=\"pb_get_variable\" data=\"VarS_Selected_MonthYear\"><field name=\"VAR\">VarS_Selected_MonthYear</field></block></value><value name=\"FORMAT\"><block type=\"text_2\"><field name=\"TEXT\">yyyyMM</field></block></value></block></value><field name=\"TIMETYPE\">month</field><value name=\"ADD\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value></block>"

                )]

    class AddToDateBlock : Block
    {
        public AddToDateBlock(Workspace workspace, string typeName, string id)
             : base(workspace, typeName, id)
        {

            // These strings are both the dropdown options and, through GenerateCode, the suffix of
            // the Lua function name. For example, "day" gives date.addday, so a new entry needs a
            // matching date.add function at run time.
            var dataTimeTypes = new string[] { "second", "minute", "hour", "day", "month", "year" };


            AppendValueInput("LUADATE").SetCheck("Number").AppendField("To date");

            AppendValueInput("ADD")
             .SetCheck("Number")
             .AppendField("add")
                    .AppendFieldDropdown(dataTimeTypes, "TIMETYPE");
            



            SetColour(Constants.BlocksHueDate);
            SetOutput(true, "Number");

            SetToolTip("Add a given value to a date.");
        }


        public override CodeInfo GenerateCode()
        {
            // Unconnected inputs fall back to a default so the call keeps both arguments.
            string valLuaDate = Blockx.Lua.ValueToCode(this, "LUADATE", Order.None);
            if (string.IsNullOrEmpty(valLuaDate)) valLuaDate = "nil";
            string valAdd = Blockx.Lua.ValueToCode(this, "ADD", Order.None);            
            if (string.IsNullOrEmpty(valAdd)) valAdd = "0";
            string fieldTimeType = (string)GetFieldValue("TIMETYPE");
            // Example: a date d, an amount 1 and the unit month give date.addmonth(d, 1). With
            // both inputs empty it gives date.addmonth(nil, 0).
            string code = $"date.add{fieldTimeType}({valLuaDate}, {valAdd})";

            return (code, Order.High);
        }

    }
}
