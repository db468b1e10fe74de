using System.Collections.Generic;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// String value constaint
    /// </summary>
    public class StringConstraintValue : ConstraintValue
    {
        /// <summary>
        /// Gets or Sets the value constraint.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Returns a one-item list that may hold null.
        /// </summary>
        public List<string> GetConstraintValues()
        {
            return new List<string> { Value };
        }

        public static StringConstraintValue FromXml(XElement element)
        {
            // Throws unless the element is a Value element.
            element.ThrowIfNameAndTypeIsNotValid("Value");

            return new StringConstraintValue
            {
                Value = element.Value
            };
        }
    }
}
