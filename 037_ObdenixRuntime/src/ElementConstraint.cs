/*
 * Builds a constraint from a Constraint XML node, choosing by the Type attribute between a list of
 * allowed strings, a string regex and a number constraint.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obdenix.Runtime.Json;

namespace Obdenix.Runtime
{
    [JsonConverter(typeof(ElementConstraintJsonConverter))]
    public class ElementConstraint
    {
        public ConstraintType Type { get; set; }
        public ConstraintValue Value { get; set; }

        public static ElementConstraint FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Constraint");

            // If the attribute is missing or unparsable, type keeps the enum's default value and
            // goes through the switch like a parsed value.
            System.Enum.TryParse(element.AttributeValueOrDefault("Type", string.Empty), out ConstraintType type);

            ElementConstraint constraint = new ElementConstraint();
            constraint.Type = type;
            switch (type)
            {
                case ConstraintType.StringConstraint:
                    var coll = new ElementConstraintCollection();
                    foreach (var child in element.Elements())
                    {
                        // Only the first Values child is read, and its Value children become the
                        // allowed strings.
                        if (child.Name.LocalName.Equals("Values", StringComparison.Ordinal))
                        {
                            foreach (var constraintChild in child.Elements())
                            {
                                if (constraintChild.Name.LocalName.Equals("Value", StringComparison.Ordinal))
                                {
                                    coll.Add(StringConstraintValue.FromXml(constraintChild));
                                }
                            }
                            break;
                        }
                    }

                    // The Regex attribute counts only when the node has no child elements at all
                    // and the regex is not blank. Otherwise Value becomes the string collection,
                    // which may be empty.
                    if (!element.Elements().Any())
                    {
                        element.TryGetAttributeValueIfNotEmptyOrWhiteSpace("Regex", out string regex);

                        if (!string.IsNullOrWhiteSpace(regex))
                        {
                            constraint.Value = new StringConstraintRegex() { Regex = regex };
                            break;
                        }
                    }

                    constraint.Value = coll;
                    break;
                case ConstraintType.NumberConstraint:
                    constraint.Value = NumberConstraint.FromXml(element); ;
                    break;
                // Any other constraint type throws NotSupportedException.
                default: 
                    throw new NotSupportedException();
            }

            return constraint;
        }
    }
}
