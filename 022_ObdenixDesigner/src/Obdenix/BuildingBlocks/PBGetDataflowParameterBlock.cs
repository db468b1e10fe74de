/*
 * Reporter block for a named dataflow parameter: data supplies the name and type, the lower-cased
 * type is shown in the label, and the type also sets the output check.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_dataflow_parameter")]
    [BlockDescription("TBD")]
    public class PBGetDataflowParameterBlock : Block
    {
        private string _parameterName;

        public PBGetDataflowParameterBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var (name, type) = DataHelper.SplitData<string, string>(data);
            _parameterName = name;

            AppendDummyInput()
                .AppendField(Loc("_General_InParameterDataFlowGet_0_1_", name, type.ToLowerInvariant()));
            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, type);
            SetToolTip(Loc("_General_ReturnsParameterDataflow"));
        }

        public override CodeInfo GenerateCode()
        {
            // The name is emitted unquoted as a bare Lua expression, so it has to match a variable
            // visible in the generated script.
            return (_parameterName, Order.None);
        }
    }
}
