/*
 * Defines two statement blocks on a single list chosen from a dropdown. One clears the whole list
 * and the other removes the item at a numeric index. Both build the list dropdown from names
 * filtered by the two boolean flags in their data string, and both are marked invalid when no list
 * is offered.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_remove_listitem_all")]
[BlockDescription("Removes all elements from the specified list.", "Statement", "LIST:Enum",
    """
    <block type="pb_remove_listitem_all" data="false~true"><field name="LIST">LastErrors</field></block>
    """)]
public class PBRemoveListItemAllBlock : ListBlock
{
    public PBRemoveListItemAllBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (var excludeAllDropdownOptions, var includeNoneConnection) = DataHelper.SplitData<bool, bool>(data);

        // The two flags from data decide which list names are offered, for example "false~true".
        Lists = DataHelper.GetListNames(excludeAllDropdownOptions, includeNoneConnection);

        string? selectedList = null;

        FieldDropdown listsDropdown;

        // With no lists, the block is marked invalid and the dropdown is empty.
        if (Lists is null || Lists.Length == 0)
        {
            SetIsValid(false);
            listsDropdown = new FieldDropdown([]);
        }
        else
        {
            selectedList = Lists[0];
            listsDropdown = new FieldDropdown(Lists, selectedList);
        }

        _ = AppendDummyInput()
            .AppendField(Loc("_General_InList"))
            .AppendField(listsDropdown, "LIST")
            .AppendField(Loc("_General_ClearAllItems"));

        SetColour(Constants.BlocksHueListRelated);

        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_RemoveAllItemsFromList_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        // Only a null field value yields the warning comment.
        if (list is null)
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // Example: data.LastErrors.clear().
        return "data." + list + ".clear()" + "\n";
    }
}

/// <summary>
/// Removes the list item at the position given by the INDEX input. Its list handling matches the
/// clear-all block above.
/// </summary>
[TypeName("pb_remove_listitem", "pb_remove_listitem_2")]
[BlockDescription("TBD")]
public class PBRemoveListItemBlock : ListBlock
{
    public PBRemoveListItemBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (var excludeAllDropdownOptions, var includeNoneConnection) = DataHelper.SplitData<bool, bool>(data);

        Lists = DataHelper.GetListNames(excludeAllDropdownOptions, includeNoneConnection);

        string? selectedList = null;

        FieldDropdown listsDropdown;

        if (Lists is null || Lists.Length == 0)
        {
            SetIsValid(false);
            listsDropdown = new FieldDropdown([]);
        }
        else
        {
            selectedList = Lists[0];
            listsDropdown = new FieldDropdown(Lists, selectedList);
        }

        // The list dropdown sits on the INDEX input, which accepts only Number values.
        _ = AppendValueInput("INDEX")
            .SetCheck(["Number"])
            .AppendField(Loc("_General_InList"))
            .AppendField(listsDropdown, "LIST")
            .AppendField(Loc("_General_RemoveItem_"));

        SetColour(Constants.BlocksHueListRelated);

        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_RemoveItemFromListAtGivenIndex_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        // An unconnected INDEX becomes 0.
        var index = Blockx.Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";
        if (list is null)
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // Example: data.LastErrors.remove(2).
        return $"data.{list}.remove({index})" + "\n";
    }
}
