/*
 * Defines a date block that emits a Lua date.difference call on two date values and outputs a
 * Number.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("date_difference")]
    [BlockDescription(
      description: "Difference between two Lua data.",
     output: "Number",
     parameters: "LUADATEA:Number; LUADATEB:Number",
     example: "<block type=\"date_difference\"><value name=\"LUADATEA\"><block type=\"pb_time_get_lua_date\"><field name=\"TIME\">DateTime</field></block></value><value name=\"LUADATEB\"><block type=\"date_parse\"><value name=\"DATESTRING\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"StatusStartTimestamp~String\" /></value><value name=\"FORMAT\"><block type=\"text_2\"><field name=\"TEXT\">yyyy-MM-dd HH:mm:ss</field></block></value></block></value></block>"
    )]
    class DateDifferenceBlock : Block
    {
        public DateDifferenceBlock(Workspace workspace, string typeName, string id)
              : base(workspace, typeName, id)
        {

            AppendValueInput("LUADATEA").SetCheck("Number").AppendField("From date");          
            AppendValueInput("LUADATEB").SetCheck("Number").AppendField("substract date");
            // This is the only date block here that calls SetInputsInline, which places both value
            // inputs side by side.
            SetInputsInline(true);

            SetColour(Constants.BlocksHueDate);

            SetOutput(true, "Number");

            SetToolTip("Calculate the difference between two dates.");
        }

        public override CodeInfo GenerateCode()
        {
            string luaDatea = Blockx.Lua.ValueToCode(this, "LUADATEA", Order.None);
            string luaDateb = Blockx.Lua.ValueToCode(this, "LUADATEB", Order.None);


            // Argument order follows input order: LUADATEA first, then LUADATEB. For example, a
            // and b give date.difference(a, b), and swapping the inputs swaps the arguments. How
            // the result is signed is decided by the Lua date.difference function.
            string code = $"date.difference({luaDatea}, {luaDateb})";

            return (code, Order.High);
        }
    }
}
