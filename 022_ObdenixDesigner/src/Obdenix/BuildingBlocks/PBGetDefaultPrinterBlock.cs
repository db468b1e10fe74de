/*
 * Value block with no inputs that places the Lua call runtime.getDefaultPrinter() into generated
 * code and offers the result to any socket that accepts a String.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_default_printer")]
    [BlockDescription("Not used anymore")]
    public class PBGetDefaultPrinterBlock : Block
    {
        public PBGetDefaultPrinterBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetDefaultPrinterBlock"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheDefaultPrinter"));
        }
        public override CodeInfo GenerateCode()
        {
            // The generated text is a constant call, so every instance of this block emits exactly
            // the same code.
            return ("runtime.getDefaultPrinter()", Order.Atomic);
        }
    }
}
