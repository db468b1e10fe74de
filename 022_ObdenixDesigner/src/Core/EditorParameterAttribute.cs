using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for creating an editor for a specified parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class EditorParameterAttribute : Attribute
    {
        /// <summary>
        /// Gets the parameter.
        /// </summary>
        public string Parameter { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorParameterAttribute"/> class with a given parameter.
        /// </summary>
        /// <param name="parameter">A value to be set for the parameter.</param>
        public EditorParameterAttribute(string parameter)
        {
            // The value is stored as given, with no null check.
            this.Parameter = parameter;
        }
    }
}
