/*
 * Names the list instructions: append, remove, insert, set, clear and update.
 */
namespace Obdenix.Runtime
{
    public enum ObdenixDataListInstructionType
    {
        Append,
        Remove,
        Insert,
        Set,
        Clear,
        Update
    }
}
