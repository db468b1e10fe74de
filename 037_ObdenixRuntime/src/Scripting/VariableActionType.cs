/*
 * Classifies a variable action as modifying, index or Unknown.
 */
namespace Obdenix.Runtime.Scripting
{
    public enum VariableActionType
    {
        Unknown,
        Modifying,
        Index
    }
}
