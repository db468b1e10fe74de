/*
 * Defines an expression block, marked as no longer used, that yields the number of entries in an
 * edge list as a Number. The constructor offers the edge list names in LIST and preselects the
 * first. GenerateCode emits data.<list>.count, or 0 when no list is chosen, both with atomic
 * precedence.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_edge_get_list_count")]
[BlockDescription("Not used anymore")]
internal class PBEdgeGetListCountBlock : ListBlock
{
    public PBEdgeGetListCountBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        Lists = DataHelper.GetEdgeListNames();

        string? list = null;

        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);
        }
        else
        {
            list = Lists[0];
        }

        AppendDummyInput().AppendField(Loc("_General_CountItemsInList")).AppendFieldDropdown(Lists, list, "LIST");

        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, "Number");
        SetToolTip(Loc("_General_DetermineTheNumberOfElementsInTheList_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");

        if (list.IsNullOrEmpty())
            return ("0", Order.Atomic);

        return ("data." + list + ".count", Order.Atomic);
    }
}
