/*
 * Debugger action whose only payload is a list of breakpoint line numbers.
 */
namespace Obdenix.Runtime
{
    using System.Collections.Generic;

    public class DebuggerUpdateBreakPointsAction : DebuggerActionBase
    {
        public List<int> Lines { get; set;  }
        public DebuggerUpdateBreakPointsAction () : base()
        {

        }
    }
}
