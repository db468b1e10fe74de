/*
 * Debugger action describing an execution position: line index, that line's code, the full code
 * text, and a FromChar to ToChar character range.
 */
namespace Obdenix.Runtime
{
    public class DebuggerUpdateExecutionLineAction : DebuggerActionBase
    {
        public int LineIndex { get; set; }  
        public string LineCode { get; set; }
        public string LineFullCode { get; set; }
        public int FromChar { get; set; }
        public int ToChar { get; set; }
        public DebuggerUpdateExecutionLineAction() : base()
        {

        }
    }
}
