/*
 * Reporter block shaped like the event-argument getter, except that the second data part is a Lua
 * expression that is emitted verbatim.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_event_args_code")]
    [BlockDescription("TBD")]
    public class PBGetEventArgsCodeBlock : Block
    {
        private string _code;

        public PBGetEventArgsCodeBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var (parameterName, code, returnValueType) = DataHelper.SplitData<string, string, string>(data);
            _code = code;

            AppendDummyInput()
                .AppendField(Loc("_General_Get_0_Parameter_1_", returnValueType.ToLowerInvariant(), parameterName));
            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, returnValueType);
            SetToolTip(Loc("_General_ReturnEventArgs_"));
        }

        public override CodeInfo GenerateCode()
        {
            // The stored text is returned unchanged as an expression with Order.None, with no `e.`
            // prefix or quoting added.
            return (_code, Order.None);
        }
    }
}
