/*
 * Defines an expression block, marked as no longer used, that reads a Number column from a named
 * edge box. The data string is split into box and column once, at construction, and both are shown
 * as fixed text. GenerateCode emits data.Edge.<box>.<column>, for example data.Edge.Box1.Temp.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_edge_get_listitem_number_column")]
[BlockDescription("Not used anymore")]
public class PBEdgeGetListItemNumberColumnBlock : Block
{
    private string _edgeBox;
    private string _column;

    public PBEdgeGetListItemNumberColumnBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (string edgeBox, string column) = DataHelper.SplitData<string, string>(data);
        _edgeBox = edgeBox;
        _column = column;

        // The label shows the localised name for the column when one exists, otherwise the raw
        // column name.
        AppendDummyInput().AppendField(Loc("_General_OnEdgeBox")).AppendField(_edgeBox)
            .AppendField(Loc("_General_Get_1")).AppendField(LocOrDefault("_General_GetNumberColumnInListItemOnEdgeBox_" + _column, _column));

        SetColour(Constants.BlocksHueGetList);
        SetOutput(true, "Number");
        SetToolTip(LocFirst("_General_GetNumberColumnInListItemOnEdgeBox_" + _column + "_ToolTip", "_General_GetNumberColumnInListItemOnEdgeBox_ToolTip"));
    }

    public override CodeInfo GenerateCode()
    {
        return ("data.Edge." + _edgeBox + "." + _column, Order.Atomic);
    }
}
