/*
 * Reporter block that reads one element of an event-argument list property, with the element
 * position typed into a text field.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_event_args_list")]
    [BlockDescription("TBD")]
    public class PBGetEventArgsListBlock : Block
    {
        private string _luaProperty;

        public PBGetEventArgsListBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            var (parameterName, luaPropertyName, returnValueType) = DataHelper.SplitData<string, string, string>(data);
            _luaProperty = luaPropertyName;

            AppendDummyInput()
                .AppendField(Loc("PBGetEventArgsListBlock_Get_Row", returnValueType.ToLower()))
                .AppendFieldTextInput("0", "INDEX")
                .AppendField(Loc("_General_Of") + " " + parameterName);
            SetColour(Constants.BlocksHueGetList);
            SetOutput(true, returnValueType);
        }

        public override CodeInfo GenerateCode()
        {
            // The INDEX text is inserted inside the brackets without validation, so the default
            // "0" yields e.<property>[0].
            var index = this.GetFieldValue("INDEX");
            return ($"e.{_luaProperty}[{index}]", Order.None);
        }
    }
}
