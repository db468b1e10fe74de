using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for a property to mark it as ignored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false,
        AllowMultiple = false)]
    public class IgnoreForMarkupEnumerationAttribute : Attribute
    {
        /// <summary>
        /// Returns true if the property should be ignored.
        /// </summary>
        public bool IsIgnored { get; }

        /// <summary>
        /// Creates a new <see cref="IgnoreForMarkupEnumerationAttribute"/> to mark a property as ignored.
        /// </summary>
        /// <param name="isIgnored">Determines if the property is ignored for the markup enumeration.</param>
        public IgnoreForMarkupEnumerationAttribute(bool isIgnored)
        {
            // The attribute is not inherited and can be applied only once per member.
            IsIgnored = isIgnored;
        }
    }
}
