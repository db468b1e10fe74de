using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A dataflow step that holds scripts of its own; renaming a source rewrites them through
    /// <see cref="SetDefinedScript"/>.
    /// </summary>
    internal interface IQueryListElementAppliedStepScriptDefined
    {
        IEnumerable<string> DefinedScripts { get; }

        void SetDefinedScript(int index, string script, string oldSource, string newSource);
    }
}
