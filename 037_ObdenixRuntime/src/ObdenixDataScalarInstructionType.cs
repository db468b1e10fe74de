/*
 * Names the scalar instructions: set, the arithmetic operations, power and append.
 */
namespace Obdenix.Runtime
{
    public enum ObdenixDataScalarInstructionType
    {
        Set,
        Add,
        Subtract,
        Multiply,
        Divide,
        Power,
        Append
    }
}
