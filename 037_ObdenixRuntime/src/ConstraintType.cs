/*
 * Names the two kinds of constraint, string or number; StringConstraint is the default value 0.
 */
namespace Obdenix.Runtime
{
    public enum ConstraintType
    {
        StringConstraint,
        NumberConstraint
    }
}
