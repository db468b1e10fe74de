/*
 * Statement block bound to a single list name, given as data when it is constructed, that emits a
 * Lua call removing the item at a numeric index from that list.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_remove_listitem_fix")]
[BlockDescription("Not used anymore - use pb_remove_listitem instead")]
public class PBRemoveListItemFixBlock : Block
{
    private string _list;

    public PBRemoveListItemFixBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        // The list name is fixed for the block's lifetime. Null or empty data throws instead of
        // building a block.
        _list = data.GetOrThrowIfNullOrEmpty("data", "No list defined for block.");

        _ = AppendValueInput("VALUE")
            .SetCheck(["Number"])
            .AppendField(Loc("_General_InList_0_RemoveItemAtIndex", _list));

        SetColour(Constants.BlocksHueListRelated);

        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_RemoveItemFromList_0_AtGivenIndex_", _list));
    }

    public override CodeInfo GenerateCode()
    {
        // An unconnected VALUE input becomes index 0, which gives data.Items.remove(0).
        var index = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "0";

        return $"data.{_list}.remove({index})" + "\n";
    }
}
