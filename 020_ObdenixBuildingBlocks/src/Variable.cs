using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Represents a variable with an unique ID, a name and a type.
    /// </summary>
    [DebuggerDisplay("{ToFormattedString()}")]
    public class Variable
    {
        /// <summary>
        /// Gets the ID of this <see cref="Variable"/>.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets the name of this <see cref="Variable"/>.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the type of this <see cref="Variable"/>.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets a <see cref="bool"/> value that indicates if the variable has been created by the user.
        /// </summary>
        public bool UserCreated { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class.
        /// </summary>
        /// <param name="name">The name of the new variable.</param>
        /// <param name="type">The type of the new variable.</param>
        public Variable(string name, string type)
            : this(null, name, type, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class.
        /// </summary>
        /// <param name="id">The ID of the new variable.</param>
        /// <param name="name">The name of the new variable.</param>
        /// <param name="type">The type of the new variable.</param>
        public Variable(string id, string name, string type)
            : this(id, name, type, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class.
        /// </summary>
        /// <param name="id">The ID of the new variable.</param>
        /// <param name="name">The name of the new variable.</param>
        /// <param name="type">The type of the new variable.</param>
        /// <param name="userCreated">A <see cref="bool"/> value that indicates if this variable was created by the user.</param>
        public Variable(string id, string name, string type, bool userCreated)
        {
            // A missing ID gets a new GUID in 32-hex-digit "N" form, so every variable has an ID.
            // A null name or type becomes empty; the empty type is the untyped bucket in
            // VariableMap.
            ID = id ?? Guid.NewGuid().ToString("N");
            Name = name ?? string.Empty;
            Type = type ?? string.Empty;
            UserCreated = userCreated;
        }

        /// <summary>
        /// Returns a <see cref="string"/> representation of this <see cref="Variable"/> object.
        /// </summary>
        /// <returns>A <see cref="string"/> in the following form: Name (Type) - ID.</returns>
        public string ToFormattedString()
        {
            // Used by DebuggerDisplay. Example: "count (Number) - <id>", or "count - <id>" when
            // the type is empty.
            if (!Type.IsNullOrEmpty())
            {
                return $"{Name} ({Type}) - {ID}";
            }

            return $"{Name} - {ID}";
        }

        /// <summary>
        /// The Lua value a variable of this type starts with, as the generated definitions set
        /// it; null for other types.
        /// </summary>
        public string GetDefaultValueString()
        {
            switch (Type)
            {
                case "String": return "''";
                case "Number": return "0";
                case "Boolean": return "false";
                default: return null;
            }
        }

        /// <summary>
        /// Writes this <see cref="Variable"/> to the passed in <see cref="XmlTextWriter"/>.
        /// </summary>
        /// <param name="writer">The <see cref="XmlTextWriter"/> to write this <see cref="Variable"/> to.</param>
        public void ToXml(XmlTextWriter writer)
        {
            // A null writer throws before anything is written.
            writer.ThrowIfNull(nameof(writer));

            // The name is written as element text, not as an attribute. "variabletype" is omitted
            // for an empty type and "userCreated" appears only when true. FromXml reads a missing
            // type back as empty.
            writer.WriteStartElement("variable", Constants.XmlNamespace);
            writer.WriteAttributeString("id", ID);
            if (Type.IsNotNullOrEmpty())
            {
                writer.WriteAttributeString("variabletype", Type);
            }

            if (UserCreated)
            {
                writer.WriteAttributeString("userCreated", "true");
            }
            writer.WriteString(Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Creates a new <see cref="Variable"/> from the passed in <see cref="XElement"/>.
        /// </summary>
        /// <param name="element">The node to read.</param>
        /// <returns>The <see cref="Variable"/> read from the node.</returns>
        public static Variable FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("variable");
            // Only a missing "id" attribute is rejected. An empty attribute value passes.
            string id = element.AttributeValueOrDefault("id", (string)null);
            if (id == null)
            {
                throw new BlockException("Variable ID must not be empty.");
            }

            // Value joins all descendant text, so any child markup inside the element becomes part
            // of the name.
            string name = element.Value;
            string type = element.AttributeValueOrDefault("variabletype", string.Empty);
            _ = element.AttributeValueOrDefault("userCreated", false);

            return new Variable(id, name, type, false); // no need to load user created flag since the first variable created by the user would not show up!
        }
    }
}
