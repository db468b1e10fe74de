/*
 * Defines a contract that returns a constraint's allowed values as a list of strings.
 */
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    public interface ConstraintValue
    {
        List<string> GetConstraintValues();
    }
}
