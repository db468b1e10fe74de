/*
 * Reporter block that exposes one event-argument property: data gives the display name, the Lua
 * property name and the return type, and the type sets both the label and the output check.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_event_args")]
    [BlockDescription("TBD")]
    public class PBGetEventArgsBlock : Block
    {
        private string _luaProperty;

        public PBGetEventArgsBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var (parameterName, luaPropertyName, returnValueType) = DataHelper.SplitData<string, string, string>(data);
            _luaProperty = luaPropertyName;

            AppendDummyInput()
                .AppendField(Loc("_General_Get_0_Parameter_1_", returnValueType.ToLowerInvariant(), parameterName));
            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, returnValueType);
            SetToolTip(Loc("_General_ReturnEventArgs_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Only the Lua property name is used in code, so "e.<property>" is emitted and the
            // displayed parameter name serves only as a label.
            return ($"e.{_luaProperty}", Order.None);
        }
    }
}
