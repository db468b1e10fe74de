/*
 * Sets when an output-to-list flow step continues; Always is the only member.
 */
namespace Obdenix.Runtime
{
    public enum OutputToListFlowStepContinuation
    {
        Always
    }
}
