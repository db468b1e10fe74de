/*
 * Orders variables by name, ignoring case through invariant lower-casing, so "apple" sorts before
 * "Banana".
 */
using System.Collections.Generic;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Compares two <see cref="Variable"/> objects.
    /// </summary>
    public class VariableComparer : IComparer<Variable>
    {
        public int Compare(Variable x, Variable y)
        {
            string xName = x.Name.ToLowerInvariant();
            string yName = y.Name.ToLowerInvariant();
            return xName.CompareTo(yName);
        }
    }
}
