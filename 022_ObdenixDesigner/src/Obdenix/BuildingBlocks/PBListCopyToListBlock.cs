
/*
 * Defines a statement block that picks a source list and a target list and emits a Lua copytolist
 * call between them.
 */
namespace Obdenix.BuildingBlocks;

[BlockDescription("Not used anymore")]
[TypeName("pb_box_clear_copytolist")]
class PBListCopyToListBlock : ListBlock
{
    protected string[] TargetLists { get; set; }

    public PBListCopyToListBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        // Both flags stay false unless the data string has at least two '~' parts, and each is
        // true only for the exact lowercase text "true".
        var dataTuple = data.Split('~');
        bool showOnlyDataSources = false;
        bool showOnlyInternalLists = false;
        if (dataTuple.Length > 1)
        {
            showOnlyDataSources = dataTuple[0] == "true";
            showOnlyInternalLists = dataTuple[1] == "true";
        }
        Lists = DataHelper.GetListNames(showOnlyDataSources, showOnlyInternalLists, showOnlyDataSources, null);
        // The second argument is true, the slot that carries showOnlyInternalLists in the call
        // above, so the target dropdown comes from its own internal-list query.
        TargetLists = DataHelper.GetListNames(false, true, false, null);

        if (Lists == null || Lists.Length == 0)
            SetIsValid(false);

        AppendDummyInput()
            .AppendField(Loc("SnippetsCollection_CopyList"))
            .AppendFieldDropdown(Lists, "LIST")
            .AppendField(Loc("_General_To4"))
            .AppendFieldDropdown(TargetLists, "TARGET");

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_RemoveAllItemsFromSelectedList_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var targetList = (string)GetFieldValue("TARGET");
        // Only a missing source list produces the Lua comment line; otherwise the result is, for
        // example, data.A.copytolist(data.B) followed by a newline.
        return list == null ? "-- !!! The block lacks the list !!!\n" : $"data.{list}.copytolist(data.{targetList})\n";
    }
}
