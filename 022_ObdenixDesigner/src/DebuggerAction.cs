/*
 * Plain data classes for debugger messages. Each subclass adds one payload to the ActionType set
 * on the shared base: a variable list, breakpoint line numbers, the current execution line with a
 * character range, or a script runtime error with its position. The run and step actions carry
 * nothing beyond the type.
 */
using System.Collections.Generic;

namespace Obdenix.Designer
{
    public class DebuggerActionBase
    {
        public DebuggerActionType ActionType { get; set; }
    }

    public class DebuggerUpdateVariablesAction : DebuggerActionBase
    {
        public List<DebuggerVariable> Variables { get; set; }
    }

    public class DebuggerVariable
    {
        /// <summary>
        /// When only name and value are given, the variable is not an object and its
        /// VariablesReference is 0.
        /// </summary>
        public DebuggerVariable(string name, string value, bool isObject = false, int variablesReference = 0)
        {
            Name = name;
            Value = value;
            VariablesReference = variablesReference;
            IsObject = isObject;
        }
        public string Name { get; }

        public string Value { get; }

        public int VariablesReference { get; }

        public bool IsObject { get; }
    }

    public class DebuggerUpdateBreakPointsAction : DebuggerActionBase
    {
        /// <summary>
        /// Breakpoint lines travel as plain integers; an empty list and a null list are both
        /// possible values.
        /// </summary>
        public List<int> Lines { get; set; }
    }

    public class DebuggerUpdateExecutionLineAction : DebuggerActionBase
    {
        public int LineIndex { get; set; }
        public string LineCode { get; set; }
        public string LineFullCode { get; set; }
        /// <summary>
        /// FromChar and ToChar mark a character range inside the line; no ordering between them is
        /// checked here.
        /// </summary>
        public int FromChar { get; set; }
        public int ToChar { get; set; }
    }

    public class DebuggerScriptRuntimeExceptionAction : DebuggerActionBase
    {
        public string Message { get; set; }

        public int LineIndex { get; set; }

        public int FromChar { get; set; }
        public int ToChar { get; set; }
    }

    public class DebuggerRunScriptAction : DebuggerActionBase
    {
    }

    public class DebuggerStepAction : DebuggerActionBase
    {
    }
}
