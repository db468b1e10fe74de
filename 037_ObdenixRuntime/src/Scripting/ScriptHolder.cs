/*
 * An immutable bundle of script source, its custom variables and a count of additionally added
 * script lines, stored as passed. The variable list is kept by reference, so later changes to it
 * show through.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime.Scripting
{
    public class ScriptHolder
    {
        public string ScriptCode { get; }

        public int AdditionallyAddedScriptlinesCount { get; }

        public List<Variable> CustomVariables { get; }

        public ScriptHolder(string scriptCode, List<Variable> customVariables, int additionallyAddedScriptlinesCount)
        {
            CustomVariables = customVariables;
            ScriptCode = scriptCode;
            AdditionallyAddedScriptlinesCount = additionallyAddedScriptlinesCount;
        }
    }
}
