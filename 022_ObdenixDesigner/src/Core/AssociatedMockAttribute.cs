using System;

using Obdenix.Common;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for associating a mock type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AssociatedMockAttribute : Attribute
    {
        /// <summary>
        /// Gets the associated mock type.
        /// </summary>
        public Type MockType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociatedMockAttribute"/> class with the given type.
        /// </summary>
        /// <param name="mockType">The associated designer mock type.</param>
        public AssociatedMockAttribute(Type mockType)
        {
            // Null is rejected, so MockType is always set.
            this.MockType = mockType.GetOrThrowIfNull(nameof(mockType));
        }
    }
}
