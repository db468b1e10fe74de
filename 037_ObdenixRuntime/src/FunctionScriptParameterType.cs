/*
 * Types a function script parameter; Undefined is the default value 0 and is distinct from None.
 */
namespace Obdenix.Runtime
{
    public enum FunctionScriptParameterType
    {
        Undefined,
        None,
        Number,
        String,
        Boolean
    }
}
