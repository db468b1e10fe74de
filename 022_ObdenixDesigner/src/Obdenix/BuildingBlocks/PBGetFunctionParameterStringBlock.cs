/*
 * Value block that stands for one String parameter of a personal function. The parameter name
 * arrives as data, labels the block and its tooltip, and is emitted unchanged as the Lua
 * expression.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_function_parameter_string")]
    [BlockDescription("TBD")]
    public class PBGetFunctionParameterStringBlock : Block
    {
        public PBGetFunctionParameterStringBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            string parameterName = data.GetOrThrowIfNullOrEmpty("data", "No parameter name defined for block.");

            AppendDummyInput().AppendField(Loc("_General_GetStringParameter_0_", parameterName));

            SetColour(Constants.BlocksHuePersonalFunctions);
            SetOutput(true, "String");

            SetToolTip(Loc("_General_ReturnsStringParameter_0_", parameterName));
        }

        public override CodeInfo GenerateCode()
        {
            // Data is the name passed in as data, emitted bare, so the Lua reads the variable of
            // that name rather than a quoted string.
            return (Data, Order.Atomic);
        }
    }
}
