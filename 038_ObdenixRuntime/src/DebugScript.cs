namespace Obdenix.Runtime
{
    public enum DebugScriptType
    {
        /// <summary>
        /// First member, so it is the default when the script kind is unknown.
        /// </summary>
        Unknow,
        GlobalTimerScript,
        FileScript,
        GlobalEventScript,
        ActivationScript,
        ControlEventScript,
        DataEventScript
    }

    public enum DebuggerActionType
    {
        /// <summary>
        /// Messages between the runtime and the debugger: state updates and stepping commands.
        /// </summary>
        ExecutionStarted,
        UpdateVariables,
        UpdateBreakPoints,
        UpdateExecutionLine,
        ExecutionEnded,
        ScriptRuntimeException,
        AttachToRuntime,
        Attached,
        StopDebugging,
        StepIn,
        StepOver,
        Continue
    }
}
