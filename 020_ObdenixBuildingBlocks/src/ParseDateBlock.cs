/*
 * Defines a date block that emits a Lua date.parse call, turning a text value and a format text
 * into a date number. Other date blocks here take that number as their LUADATE input.
 */
using System;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    [TypeName("date_parse")]
    [BlockDescription(
     description: "Parses date text according to `FORMAT`.",
     output: "`Number` (Lua‑Datum/Zeit)",
     parameters: "DATESTRING:String; FORMAT:String",
     example: "<block type=\"date_parse\"><value name=\"DATESTRING\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"StatusStartTimestamp~String\" /></value><value name=\"FORMAT\"><block type=\"text_2\"><field name=\"TEXT\">yyyy-MM-dd HH:mm:ss</field></block></value></block>"
            )]
    class ParseDateBlock : Block
    {
        public ParseDateBlock(Workspace workspace, string typeName, string id)
               : base(workspace, typeName, id)
        {

            AppendValueInput("DATESTRING").SetCheck("String").AppendField("Parse date");
            AppendValueInput("FORMAT").SetCheck("String").AppendField("formatted as");

            

            SetColour(Constants.BlocksHueDate);

            SetOutput(true, "Number");

            SetToolTip("Create lua date from a given text and its format.");
        }


        public override CodeInfo GenerateCode()
        {
            // Both inputs are read with Order.None and inserted as returned. For example, a text s
            // and a format block f give date.parse(s, f), and the format pattern is interpreted by
            // the Lua runtime, not by this block.
            string dateString = Blockx.Lua.ValueToCode(this, "DATESTRING", Order.None);
            string format = Blockx.Lua.ValueToCode(this, "FORMAT", Order.None);

            string code = $"date.parse({dateString}, {format})";

            return (code, Order.High);
        }


    }
}
