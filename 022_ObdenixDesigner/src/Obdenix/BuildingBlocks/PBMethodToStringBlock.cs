namespace Obdenix.BuildingBlocks;

using System;

/// <summary>
/// Block for generating String.ToString value.
/// </summary>
[TypeName("pb_method_tostring")]
[BlockDescription(
    "Convert input value to string.",
    "String",
    "VALUE:Number|Boolean"
)]
class PBMethodToStringBlock : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBMethodToStringBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBMethodToStringBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        // Only Number or Boolean inputs connect; strings need no conversion.
        AppendValueInput("VALUE")
            .SetCheck(["Number", "Boolean"])
            .AppendField(Loc("_General_ToString"));

        SetColour(Constants.BlocksHueGlobalVariables);
        SetOutput(true, "String");
        SetToolTip(Loc("_General_ConvertInputValueToString_"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    /// <returns>The generated code.</returns>
    public override CodeInfo GenerateCode()
    {
        // An unconnected input becomes tostring('').
        string text = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "''";
        // Reported as Order.None, so callers may wrap the call in parentheses when embedding it.
        return ("tostring(" + text + ")\n", Order.None);
    }
}
