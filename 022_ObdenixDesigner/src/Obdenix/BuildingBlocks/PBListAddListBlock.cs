using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Appends all rows of one list to a variable list: "data.Target.addlist(data.Source)".
/// </summary>
[TypeName("pb_list_addlist")]
[BlockDescription("Appends all rows of the selected list to the selected variable list.", "Statement", "SOURCE:Enum; LIST:Enum")]
public class PBListAddListBlock : ListBlock
{
    public PBListAddListBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetListNames(false, true, false);
        if (Lists.Length == 0)
        {
            SetIsValid(false);
        }

        AppendDummyInput()
            .AppendField(Loc("_General_AddList"))
            .AppendFieldDropdown(DataHelper.GetListNames(), "SOURCE")
            .AppendField(Loc("_General_To4"))
            .AppendFieldDropdown(Lists, "LIST");

        SetColour(Constants.BlocksHueListRelated);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_AddListToVariableList_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = GetFieldValue<string>("LIST");
        if (list == null) return "-- !!! The block lacks the list !!!\n";

        return $"data.{list}.addlist(data.{GetFieldValue<string>("SOURCE")})\n";
    }
}
