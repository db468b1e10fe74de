/*
 * A data field name found in a script, with how the script uses it; Semaphore stays null until the
 * manager links scripts that modify the same name.
 */
using System.Threading;

namespace Obdenix.Runtime.Scripting
{
	public class Variable
    {
        public SemaphoreSlim Semaphore { get; set; }
        public VariableActionType ActionType { get; }
        public string Name { get; }

        public Variable(string variableName, VariableActionType variableActionType)
        {
            Name = variableName;
            ActionType = variableActionType;
        }
    }
}
