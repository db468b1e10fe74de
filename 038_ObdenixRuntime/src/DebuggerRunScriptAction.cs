/*
 * Debugger action with no payload beyond the inherited ActionType tag.
 */
namespace Obdenix.Runtime
{
    public class DebuggerRunScriptAction : DebuggerActionBase
    {
        public DebuggerRunScriptAction() : base ()
        {
        }
    }
}
