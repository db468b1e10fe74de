/*
 * Defines a Boolean-output block that reads whether the chosen global timer script is enabled.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_timer_is_enabled", typeof(Constants), nameof(Constants.TypeKeyPbTimerIsEnabled))]
[BlockDescription("TBD")]
public class PbTimerScriptIsEnabledBlock : Block
{
    public PbTimerScriptIsEnabledBlock(Workspace workspace, string typeName, string id, string? data)
        : base(workspace, typeName, id, data)
    {
        string[] timerScriptNames = DataHelper.GetGlobalTimerScripts();

        this.AppendDummyInput()
            .AppendField(Loc("_General_IstTimerAktiv"))
            .AppendFieldDropdown(timerScriptNames, "NAME");

        this.SetColour(Constants.BlocksHueGetList);
        this.SetOutput(true, "Boolean");
    }

    public override CodeInfo GenerateCode()
    {
        string timerName = (string?) this.GetFieldValue("NAME") ?? string.Empty;
        // Emits the property access timers.<name>.isenabled, with no call parentheses, as an
        // atomic expression.
        return ("timers." + timerName + ".isenabled", Order.Atomic);
    }
}
