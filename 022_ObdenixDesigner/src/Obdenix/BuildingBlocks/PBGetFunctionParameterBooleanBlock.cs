/*
 * Reporter block that yields a Boolean parameter of a user function, with data holding the
 * parameter name.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_function_parameter_boolean")]
    [BlockDescription("TBD")]
    public class PBGetFunctionParameterBooleanBlock : Block
    {
        public PBGetFunctionParameterBooleanBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // Data has to name the parameter, because that same string is both the label text and
            // the generated code.
            var parameterName = data.GetOrThrowIfNullOrEmpty(nameof(data), "No parameter name defined for block.");
            AppendDummyInput().AppendField(Loc("_General_GetBooleanParameter_0_", parameterName));
            SetColour(Constants.BlocksHuePersonalFunctions);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("_General_ReturnsBooleanParameter_0_", parameterName));
        }

        public override CodeInfo GenerateCode()
        {
            // Data is emitted as a bare Lua name and has to match the function's parameter
            // variable.
            return (Data, Order.None);
        }
    }
}
