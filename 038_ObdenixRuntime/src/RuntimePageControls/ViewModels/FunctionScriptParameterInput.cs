/*
 * A function script parameter together with the value entered for it.
 */
namespace Obdenix.Runtime.RuntimePageControls.ViewModels;

public class FunctionScriptParameterInput : FunctionScriptParameter
{
    public object Value { get; set; }
}
