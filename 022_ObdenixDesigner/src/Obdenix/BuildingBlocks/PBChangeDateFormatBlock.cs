/*
 * Builds a string-valued block with three string sockets: the date, its input format and the
 * wanted output format. GenerateCode turns the connected blocks' code into a single Lua call to
 * date.changedateformat, returned as an atomic expression.
 */
using System;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_change_date_format")]
    [BlockDescription("Changes the specified date string with the input format to the defined output format.", "String", "VALUE:String; INPFMT:String; OUTFMT:String",
        "<block type=\"pb_change_date_format\">" +
            "<value name=\"VALUE\">" +
                "<block type=\"pb_get_listitem_column\" data=\"true~false\">" +
                    "<field name=\"LIST\">Hub_Calendar_Values</field>" +
                    "<field name=\"COLUMN\">Date</field>" +
                    "<field name=\"INDEX\">FIRST</field>" +
                "</block>" +
            "</value>" +
            "<value name=\"INPFMT\">" +
                "<block type=\"text\">" +
                    "<field name=\"TEXT\">yyyyMMdd</field>" +
                "</block>" +
            "</value>" +
            "<value name=\"OUTFMT\">" +
                "<block type=\"text\">" +
                    "<field name=\"TEXT\">dddd</field>" +
                "</block>" +
            "</value>" +
        "</block>"
    )]
    class PBChangeDateFormatBlock : Block
    {
        public PBChangeDateFormatBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            AppendValueInput("VALUE")
                .SetCheck(new[] { DataType.String })
                .AppendField(Loc("PBChangeDateFormatBlock_ChangeDate"));
            AppendValueInput("INPFMT")
                .SetCheck(new[] { DataType.String })
                .AppendField(Loc("PBChangeDateFormatBlock_WithInputFormat"));
            AppendValueInput("OUTFMT")
                .SetCheck(new[] { DataType.String })
                .AppendField(Loc("PBChangeDateFormatBlock_ToOutputFormat"));

            SetColour(Constants.BlocksHueDate);
            SetOutput(true, new[] { DataType.String });
            SetToolTip(Loc("PBChangeDateFormatBlock_Tooltip"));
        }

        /// <summary>
        /// Each socket is read with Order.None, since its code stands alone as a call argument. An
        /// empty socket contributes empty text in its position. With the sample blocks, the call
        /// takes the list column's code, then the code of the text blocks holding yyyyMMdd and
        /// dddd, in that order.
        /// </summary>
        public override CodeInfo GenerateCode()
        {
            string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? string.Empty;
            string inp = Blockx.Lua.ValueToCode(this, "INPFMT", Order.None) ?? string.Empty;
            string output = Blockx.Lua.ValueToCode(this, "OUTFMT", Order.None) ?? string.Empty;

            return ($"date.changedateformat({value}, {inp},{output})", Order.Atomic);
        }
    }
}
