/*
 * Builds the language-aware variant of the date format block. It has the same three string
 * sockets, and the input and output format rows each add a language dropdown offering EN, DE, FR
 * or ES. GenerateCode passes the date, input format, input language, output format and output
 * language, in that order, to date.changedateformatc as one atomic expression.
 */
using System;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_change_date_formatc")]
    [BlockDescription("Changes the specified date string with the input format to the defined output format.", "String", "VALUE:String; LANGINP:Enum(EN|DE|FR|ES); INPFMT:String; LANGOUT:Enum(EN|DE|FR|ES); OUTFMT:String",
        @"<block type=""pb_change_date_formatc""> <value name=""VALUE""> <block type=""text""> <field name=""TEXT"">20240108</field> </block> </value> <field name=""LANGINP"">EN</field> <value name=""INPFMT""> <block type=""text""> <field name=""TEXT"">yyyyMMdd</field> </block> </value> <field name=""LANGOUT"">DE</field> <value name=""OUTFMT""> <block type=""text""> <field name=""TEXT"">dd.MM.yyyy</field> </block> </value></block>"
    )]
    class PBChangeDateFormatCBlock : Block
    {
        public PBChangeDateFormatCBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            AppendValueInput("VALUE")
                .SetCheck(new[] { DataType.String })
                .AppendField(Loc("PBChangeDateFormatBlock_ChangeDate"));
            // The LANGINP dropdown sits on the INPFMT row, after its label, so each format and its
            // language appear together.
            AppendValueInput("INPFMT")
                .SetCheck(new[] { DataType.String })
                .AppendField(Loc("PBChangeDateFormatCBlock_WithInputFormat"))
                .AppendFieldDropdown(new OptionList()
                {
                    {"EN","EN"},
                    {"DE","DE"},
                    {"FR","FR"},
                    {"ES","ES"},
                }, "LANGINP");
            AppendValueInput("OUTFMT")
                .SetCheck(new[] { DataType.String })
                .AppendField(Loc("PBChangeDateFormatCBlock_ToOutputFormat"))
                .AppendFieldDropdown(new OptionList()
                {
                    {"EN","EN"},
                    {"DE","DE"},
                    {"FR","FR"},
                    {"ES","ES"},
                }, "LANGOUT");

            SetColour(Constants.BlocksHueDate);
            SetOutput(true, new[] { DataType.String });
            SetToolTip(Loc("PBChangeDateFormatCBlock_Tooltip"));
        }

        public override CodeInfo GenerateCode()
        {
            string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? string.Empty;
            string inp = Blockx.Lua.ValueToCode(this, "INPFMT", Order.None) ?? string.Empty;
            string inpLang = GetFieldValue<string>("LANGINP");
            string output = Blockx.Lua.ValueToCode(this, "OUTFMT", Order.None) ?? string.Empty;
            string outpLang = GetFieldValue<string>("LANGOUT");

            return ($"date.changedateformatc({value}, {inp}, '{inpLang}', {output}, '{outpLang}')", Order.Atomic);
        }
    }
}
