/*
 * Names the hub list instructions: append, remove, set and clear.
 */
namespace Obdenix.Runtime
{
    public enum ObdenixHUBDataListInstructionType
    {
        Append,
        Remove,
        Set,
        Clear
    }
}
