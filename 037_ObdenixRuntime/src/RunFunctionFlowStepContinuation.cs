/*
 * Sets when a run-function flow step continues: on false, on true, or always.
 */
namespace Obdenix.Runtime
{
    public enum RunFunctionFlowStepContinuation
    {
        False = 0,
        True = 1,
        Always = 2
    }
}
