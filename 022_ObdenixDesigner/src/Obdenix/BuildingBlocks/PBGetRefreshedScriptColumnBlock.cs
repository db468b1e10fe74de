/*
 * Defines a value block that reads one named column from a chosen row of a data table entry, with
 * the row supplied by a number input.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_refreshed_script_column", new string[] { }), BlockDescription("—", "None", "ROW:Number", "<block type=\"pb_get_refreshed_script_column\" data=\"StatusData~Station1~String\"><value name=\"ROW\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block>")]
    public class PBGetRefreshedScriptColumnBlock : Block
    {
        private string _type;
        private string _colName;
        private string _dataName;

        public PBGetRefreshedScriptColumnBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // Data has three tilde-separated parts: data name, column name and type, as in
            // StatusData~Station1~String. The type sets the output check and appears lower-cased
            // in the label.
            var (dataName, colName, type) = DataHelper.SplitData<string, string, string>(data);
            _dataName = dataName;
            _colName = colName;
            _type = type;

            AppendValueInput("ROW")
                .SetCheck("Number")
                .AppendField(string.Format(ResourcesHelper.GetValue("PBGetRefreshedScriptColumnBlock_GetTypeOfColumnInRow"), type.ToLower(), colName));
            this.SetColour(Constants.BlocksHueGlobalVariables);
            this.SetOutput(true, type);
        }

        // With data StatusData~Station1~String and no row attached, this yields
        // data.StatusData[0].Station1.
        public override CodeInfo GenerateCode()
        {
            var row = Blockx.Lua.ValueToCode(this, "ROW", Order.Exponentiation) ?? "0";
            return ($"data.{_dataName}[{row}].{_colName}", Order.None);
        }
    }
}
