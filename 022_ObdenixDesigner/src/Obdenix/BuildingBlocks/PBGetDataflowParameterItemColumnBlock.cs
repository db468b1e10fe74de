/*
 * Reporter block that reads one column of the current dataflow row `item`, with data supplying the
 * column name and its type for the label and output check.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_dataflow_parameter_item_column")]
    [BlockDescription("TBD")]
    public class PBGetDataflowParameterItemColumnBlock : Block
    {
        private string _column;

        public PBGetDataflowParameterItemColumnBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var (column, type) = DataHelper.SplitData<string, string>(data);
            _column = column;

            AppendDummyInput()
                .AppendField(Loc("_General_InParameterItemGet_0_Column", type.ToLowerInvariant()))
                .AppendField(column);
            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, type);
            SetToolTip(Loc("_General_ReturnsParameterItem_"));
        }

        public override CodeInfo GenerateCode()
        {
            // The column name goes in as a plain field access with no quoting, so "Price" yields
            // item.Price.
            return ($"item.{_column}", Order.None);
        }
    }
}
