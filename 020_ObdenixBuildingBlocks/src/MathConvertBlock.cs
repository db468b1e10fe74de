/*
 * Defines a value block that turns a String or Boolean input into a Lua number. It picks the
 * generated expression by the output type of the block plugged into VALUE.
 */
using System.Linq;
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_convert")]
    [BlockDescription("Converts `VALUE` (String/Boolean) to number.", "Number", "VALUE:String|Boolean",
"<block type=\"math_convert\"><value name=\"VALUE\"><block type=\"pb_get_listitem_column\" data=\"true~false\"><field name=\"LIST\">DF_Cancel</field><field name=\"COLUMN\">buttonKey</field><field name=\"INDEX\">FIRST</field></block></value></block>")]
    public class MathConvertBlock : Block
    {
        public MathConvertBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE").SetCheck("String", "Boolean").AppendField(Loc("_General_ToNumber"));
            
            SetColour(Constants.BlocksHueMath);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_ConvertInputValue_stringOrBoolean_ToNumber_"));
        }

        public override CodeInfo GenerateCode()
        {
            // An empty socket becomes the string literal '0', which tonumber turns into 0.
            var input = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "'0'";
            var inputBlock = GetInput("VALUE");
            if (inputBlock != null && inputBlock.IsConnected())
            {
                var connectedBlock = inputBlock.Connection.TargetBlock;
                // The Boolean path is taken whenever the connected block's output check list
                // includes Boolean, even if it lists other types as well.
                if (connectedBlock != null && connectedBlock.HasOutput && connectedBlock.OutputValueConnection.Check.Contains("Boolean"))
                {
                    // The and/or idiom yields 1 for true and 0 for false or nil. Its outermost
                    // operator is or, hence Order.Or.
                    return ($"({input}) and 1 or 0", Order.Or);
                }
            }
            // In Lua, tonumber returns nil for a string that is not a numeral, such as "abc".
            return ($"tonumber({input})", Order.Atomic);
        }
    }
}
