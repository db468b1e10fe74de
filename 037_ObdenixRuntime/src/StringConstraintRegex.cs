using System.Collections.Generic;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Regex-Constraint is used for string elements.
    /// </summary>
    public class StringConstraintRegex : ConstraintValue
    {
        /// <summary>
        /// Gets or Sets the XSD-Style Regex constraint
        /// </summary>
        /// <value>
        /// The regex.
        /// </value>
        public string Regex { get; set; }

        /// <summary>
        /// Wraps the pattern in a one-item list, which may hold null.
        /// </summary>
        public List<string> GetConstraintValues()
        {
            return new List<string> { Regex };
        }
    }
}
