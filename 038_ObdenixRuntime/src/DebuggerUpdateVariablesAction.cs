/*
 * Debugger action whose payload is a list of DebuggerVariable entries, each holding a name and a
 * value.
 */
namespace Obdenix.Runtime
{
    using System.Collections.Generic;

    public class DebuggerUpdateVariablesAction : DebuggerActionBase
    {
        public List<DebuggerVariable> Variables { get; set; }

        public DebuggerUpdateVariablesAction() : base()
        {

        }
    }
}
