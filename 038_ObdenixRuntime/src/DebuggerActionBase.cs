/*
 * Base for debugger action messages, carrying only a settable ActionType tag.
 */
namespace Obdenix.Runtime
{
    public class DebuggerActionBase
    {
        public DebuggerActionType ActionType { get; set; }
        public DebuggerActionBase()
        {

        }
    }
}
