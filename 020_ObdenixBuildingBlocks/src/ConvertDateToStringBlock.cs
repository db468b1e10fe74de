/*
 * Defines a date block that emits a Lua date.tostring call, formatting a date value with a format
 * text. The constructor declares the Number LUADATE and String FORMAT inputs, and GenerateCode
 * reads both back by those names.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("date_converttostring")]
    [BlockDescription(
     description: "Formats a Lua date as text.",
     output: "String",
     parameters: "LUADATE:Number; FORMAT:String",
     example: "<block type=\"date_converttostring\"><value name=\"LUADATE\"><block type=\"pb_time_get_lua_date\"><field name=\"TIME\">Time</field></block></value><value name=\"FORMAT\"><block type=\"text_2\"><field name=\"TEXT\">yyyy-MM-dd HH:mm:ss</field></block></value></block>"

                )]
    class ConvertDateToStringBlock : Block
    {
        public ConvertDateToStringBlock(Workspace workspace, string typeName, string id)
                : base(workspace, typeName, id)
        {

           AppendValueInput("LUADATE").SetCheck("Number").AppendField("Convert date");
           AppendValueInput("FORMAT").SetCheck("String").AppendField("to string, formatted as");

            SetColour(Constants.BlocksHueDate);
            SetOutput(true, "String");

            SetToolTip(Loc("_General_AddItemToList_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Both values go into the call exactly as ValueToCode returns them; unlike
            // AddToDateBlock, no default is substituted. For example, a date d and a format block
            // f give date.tostring(d, f).
            string valLuaDate = Blockx.Lua.ValueToCode(this, "LUADATE", Order.None);
            string valFormat = Blockx.Lua.ValueToCode(this, "FORMAT", Order.None);            

            string code = $"date.tostring({valLuaDate}, {valFormat})";

            return (code, Order.High);
        }

    }

}
