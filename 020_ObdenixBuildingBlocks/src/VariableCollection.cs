using System;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Represents an collection of variables.
    /// </summary>
    public class VariableCollection : ValueCollection<Variable>
    {
        /// <summary>
        /// Determines whether this collection contains the variable with the specified ID.
        /// </summary>
        /// <param name="id">The variable ID to check.</param>
        /// <returns>True if a variable with the specified ID is in this collection, otherwise false.</returns>
        public bool ContainsID(string id)
        {
            // IDs are compared with ordinal, case-sensitive string equality.
            return this.Any(v => v.ID == id);
        }

        /// <summary>
        /// Determines whether this collection contains the variable with the specified name.
        /// </summary>
        /// <param name="name">The variable name to check.</param>
        /// <returns>True if a variable with the specified name is in this collection, otherwise false.</returns>
        public bool ContainsName(string name)
        {
            // Names are compared case-sensitively here, whereas VariableMap.GetVariable ignores
            // case. "Count" and "count" count as different names in this check.
            return this.Any(v => v.Name == name);
        }

        /// <summary>
        /// Parses the passed in <see cref="XElement" /> and if it contains a valid variable collection, returns it.
        /// </summary>
        /// <param name="element">The <see cref="XElement" /> that contains the variable collection.</param>
        /// <returns>The variable collection.</returns>
        public static VariableCollection FromXml(XElement element)
        {
            // The element must pass the "variables" name and type check before any child is read.
            element.ThrowIfNameAndTypeIsNotValid("variables");

            VariableCollection variables = new VariableCollection();
            // Only direct children whose local name is "variable" are read, whatever their
            // namespace. A child without an id throws and aborts the whole load.
            foreach (var node in element.Elements())
            {
                if (node.Name.LocalName.Equals("variable", StringComparison.InvariantCulture))
                {
                    var variable = Variable.FromXml(node);
                    if (variable != null)
                    {
                        variables.Add(variable);
                    }
                }
            }
            return variables;
        }
    }
}
