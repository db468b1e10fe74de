/*
 * Reporter block with no data that yields the row index of a row-by-row dataflow script as a
 * Number.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_dataflow_parameter_index")]
    [BlockDescription("Script is executed row by row. Returns the index of the respective line.", "Number", "<block type=\"controls_return\"><value name=\"RETVAL\"><block type=\"pb_get_dataflow_parameter_index\" /></value></block>", "Just available in Dataflow scripts: Add Column, Update Column, Filter")]
    public class PBGetDataflowParameterIndexBlock : Block
    {
        public PBGetDataflowParameterIndexBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendField(Loc("_General_GetNumberParameterIndex"));
            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_ReturnsParameterIndex_number_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Only the bare identifier `index` is emitted, so the block depends on a variable of
            // that name existing where the generated Lua runs.
            return ("index", Order.None);
        }
    }
}
