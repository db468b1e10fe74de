/*
 * Chooses whether list output appends to the list or overrides it.
 */
namespace Obdenix.Runtime
{
    public enum OutputToListFlowStepAction
    {
        Append,
        Override
    }
}
