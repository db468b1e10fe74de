using System;

using Obdenix.Common;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute with which the asscociated events of a data element can be specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class AssociatedEventAttribute : Attribute
    {
        /// <summary>
        /// Gets the event name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the <see cref="Type"/> of the event itself.
        /// </summary>
        public Type MockType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociatedEventAttribute"/> class with the given values.
        /// </summary>
        /// <param name="name">The event name.</param>
        /// <param name="mockType">The <see cref="Type"/> of the event.</param>
        public AssociatedEventAttribute(string name, Type mockType)
        {
            // The name must be neither null nor empty. Several events can be attached to one
            // class, since AllowMultiple is true.
            this.Name = name.GetOrThrowIfNullOrEmpty(nameof(name));
            // The mock type must not be null.
            this.MockType = mockType.GetOrThrowIfNull(nameof(mockType));
        }
    }
}
