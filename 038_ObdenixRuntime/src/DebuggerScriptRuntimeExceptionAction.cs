/*
 * Debugger action reporting a script runtime error as a message, a line index and a FromChar to
 * ToChar character range.
 */
namespace Obdenix.Runtime
{
    public class DebuggerScriptRuntimeExceptionAction : DebuggerActionBase
    {
        public string Message { get; set; }
        public int LineIndex { get; set; }
        public int FromChar { get; set; }
        public int ToChar { get; set; }

        public DebuggerScriptRuntimeExceptionAction() : base()
        {
        }
    }
}
