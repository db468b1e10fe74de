/*
 * Defines a statement block that starts the global timer script picked from a dropdown by emitting
 * timers.<name>.start().
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_timer_start", typeof(Constants), nameof(Constants.TypeKeyPbTimerStart))]
[BlockDescription("—", "Statement", "NAME:Enum",
    "<block type=\"pb_timer_start\"><field name=\"NAME\">ScreenChangeDelay</field><next>" +
    "<block type=\"pb_timer_stop\"><field name=\"NAME\">AssemblyTime</field></block></next></block>")]
public class PBTimerScriptStartBlock : Block
{
    public PBTimerScriptStartBlock(Workspace workspace, string typeName, string id, string? data)
        : base(workspace, typeName, id, data)
    {
        string[] timerScriptNames = DataHelper.GetGlobalTimerScripts();

        this.AppendDummyInput()
            .AppendField(Loc("_General_TimerStarten"))
            .AppendFieldDropdown(timerScriptNames, "NAME");

        this.SetColour(Constants.BlocksHueFunctions);
        this.SetPreviousStatement(true);
        this.SetNextStatement(true);
    }

    public override CodeInfo GenerateCode()
    {
        // A missing selection falls back to an empty name instead of null, so the string
        // concatenation below always has a value.
        string timerName = (string?) this.GetFieldValue("NAME") ?? string.Empty;
        return "timers." + timerName + ".start()\n";
    }
}
