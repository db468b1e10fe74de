/*
 * Read-only description of one debugger variable, fixed at construction. IsObject and
 * VariablesReference default to false and 0 when omitted, so a plain value needs only a name and a
 * value.
 */
namespace Obdenix.Runtime
{
    public class DebuggerVariable
    {
        public string Name { get; }
        public string Value { get; }
        public int VariablesReference { get; }
        public bool IsObject { get; }

        public DebuggerVariable(string name, string value, bool isObject = false, int variablesReference = 0)
        {
            this.Name = name;
            this.Value = value;
            this.VariablesReference = variablesReference;
            this.IsObject = isObject;
        }
    }
}
