/*
 * Defines a statement block that stops the global timer script picked from a dropdown by emitting
 * timers.<name>.stop().
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_timer_stop", typeof(Constants), nameof(Constants.TypeKeyPbTimerStop))]
[BlockDescription("—", "Statement", "NAME:Enum", 
    "<block type=\"pb_timer_stop\"><field name=\"NAME\">Countdown</field><next>" +
    "<block type=\"pb_set_variable\"><field name=\"VAR\">TimerRunning</field><value name=\"VALUE\">" +
    "<block type=\"logic_boolean\"><field name=\"BOOL\">FALSE</field></block></value></block></next></block>")]
public class PBTimerScriptStopBlock : Block
{
    public PBTimerScriptStopBlock(Workspace workspace, string typeName, string id, string? data)
        : base(workspace, typeName, id, data)
    {
        // The dropdown options are the names returned by DataHelper.GetGlobalTimerScripts.
        string[] timerScriptNames = DataHelper.GetGlobalTimerScripts();

        this.AppendDummyInput()
            .AppendField(Loc("_General_TimerStoppen"))
            .AppendFieldDropdown(timerScriptNames, "NAME");

        this.SetColour(Constants.BlocksHueFunctions);
        this.SetPreviousStatement(true);
        this.SetNextStatement(true);
    }

    public override CodeInfo GenerateCode()
    {
        // A missing selection falls back to an empty name instead of null before being joined into
        // the Lua line.
        string timerName = (string?) this.GetFieldValue("NAME") ?? string.Empty;
        return "timers." + timerName + ".stop()\n";
    }
}
