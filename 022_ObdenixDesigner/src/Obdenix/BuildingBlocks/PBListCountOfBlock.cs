/*
 * Defines a Number-output block with one value input that accepts List connections and emits the
 * connected expression's count member.
 */
using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks;

[BlockDescription("Not used anymore - use pb_list_count instead")]
[TypeName("pb_list_count_of")]
public class PBListCountOfBlock : Block
{
    public PBListCountOfBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        AppendValueInput("VALUE")
            .SetCheck(["List"])
            .AppendField(Loc("_General_CountItemsOf"));

        SetColour(Constants.BlocksHueListRelated);
        SetOutput(true, DataHelper.DataTypeNumber);
        SetToolTip(Loc("_General_DetermineTheNumberOfElementsInTheList_"));
    }

    public override CodeInfo GenerateCode()
    {
        // Order.High is the precedence passed for the connected code, which gets .count appended;
        // with nothing connected the result is 0.
        var value = Lua.ValueToCode(this, "VALUE", Order.High);
        return (value != null ? value + ".count" : "0", Order.High);
    }
}
