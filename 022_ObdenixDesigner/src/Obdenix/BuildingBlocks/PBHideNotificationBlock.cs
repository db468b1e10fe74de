namespace Obdenix.BuildingBlocks;


/// <summary>
/// Block for hiding the currently displayed notification.
/// </summary>
[TypeName("pb_close_notification")]
[BlockDescription(
    "Hide the notification currently displayed.",
    "Statement",
    "—"
)]
public class PBHideNotificationBlock : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBHideNotificationBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBHideNotificationBlock(
        Workspace workspace,
        string typeName,
        string id)
        : base(workspace, typeName, id)
    {
        // No inputs, so the generated line is always the same.
        AppendDummyInput()
            .AppendField(Loc("PBHideNotificationBlock_HideNotification"));

        SetColour(Constants.BlocksHueObdenixRuntime);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("PBHideNotificationBlock_HideNotificationToolTip"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        // This call goes on the runtime table, not on the obdenix table the other runtime blocks
        // use.
        return "runtime.hidenotification()\n";
    }
}
