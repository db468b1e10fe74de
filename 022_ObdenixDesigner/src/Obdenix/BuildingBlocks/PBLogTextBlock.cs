namespace Obdenix.BuildingBlocks;

using System;
using System.Linq;

/// <summary>
/// Block for writing log entries in Lua code.
/// </summary>
[TypeName("pb_log_text")]
[BlockDescription(
    "Writes a log entry that is not visible on the user interface.",
    "Statement",
    "VALUE:String|Number|Boolean",
    "<block type=\"pb_log_text\"><value name=\"VALUE\"><block type=\"text\"><field name=\"TEXT\">A problem occurred!</field></block></value></block>"
)]
public class PBLogTextBlock : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBLogTextBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBLogTextBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        // Accepts text, numbers and Booleans so any simple value can be logged.
        AppendValueInput("VALUE")
            .SetCheck(["String", "Number", "Boolean"])
            .AppendField(Loc("_General_LogToConsole"));

        SetColour(Constants.BlocksHueObdenixRuntime);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_LogToConsoleView_"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        // An unconnected input logs an empty string: obdenix.log('').
        string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.Atomic) ?? "''";

        Block inputBlock = GetInputTargetBlock("VALUE");

        // This goes by the connected block's declared output types, not the value. Only Boolean
        // outputs get wrapped in tostring; strings and numbers are passed as they are.
        if (inputBlock is not null && inputBlock.HasOutput && inputBlock.OutputValueConnection.Check?.Contains("Boolean") is true)
        {
            value = "tostring(" + value + ")";
        }

        return "obdenix.log(" + value + ")\n";
    }

    /// <summary>
    /// Dictates whether this block has a default QuickAddBlock connection.
    /// </summary>
    /// <param name="connection">The connection to evaluate against.</param>
    /// <returns>Whether to add the QuickAddBlock.</returns>
    public override bool HasDefaultQuickAddBlock(Connection connection)
    {
        // An empty VALUE input always offers a quick-add block.
        return true;
    }

    /// <summary>
    /// Sets the quick add block tooltip.
    /// </summary>
    /// <param name="connection">The connection for the tooltip.</param>
    /// <returns>The tooltip.</returns>
    public override string GetDefaultQuickAddTooltip(Connection connection)
    {
        return Loc("Block_QuickAdd_AddSimple_0_Block", "text");
    }

    /// <summary>
    /// Sets which block is created for the QuickAddBlock.
    /// </summary>
    /// <param name="connection">The connection for the block.</param>
    /// <returns>The resulting block name.</returns>
    public override object GetDefaultQuickAddBlock(Connection connection)
    {
        // Quick-add inserts a text_2 block, although the tooltip names "text".
        return "text_2";
    }
}
