/*
 * Holds script functions that can be looked up by Name. GetExecutableScripts yields one executable
 * script per function in collection order, and an empty collection gives an empty list. Cloning
 * copies each function into a new collection, and ToJson serializes the whole collection through
 * JsonHelper.
 */
using System.Collections.Generic;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;
using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels
{
    public class FunctionScriptInfoCollection : InfoObjectCollection<FunctionScriptInfo>
    {
        public new FunctionScriptInfo this[string name] => GetByStringSelector(name, function => function.Name); 

        public IList<string> GetExecutableScripts()
        {
            var executableScripts = new List<string>();

            foreach (var function in this)
            {
                executableScripts.Add(function.ExecutableScript);
            }

            return executableScripts;
        }

        protected override object CloneOverride()
        {
            var clone = new FunctionScriptInfoCollection();

            foreach (var function in this)
            {
                clone.Add(function.Clone() as FunctionScriptInfo);
            }

            return clone;
        }

        public string ToJson()
        {
            return JsonHelper.SerializeObject(this, true);
        }
    }
}
