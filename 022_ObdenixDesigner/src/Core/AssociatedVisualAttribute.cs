using System;

using Obdenix.Common;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for associating a visual element to a specified type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AssociatedVisualAttribute : Attribute
    {
        /// <summary>
        /// Gets the type of the associated visual element.
        /// </summary>
        public Type VisualElementType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociatedVisualAttribute"/> class with a given visual type.
        /// </summary>
        /// <param name="visualElementType">The visual type.</param>
        public AssociatedVisualAttribute(Type visualElementType)
        {
            // Null is rejected, so VisualElementType is always set.
            this.VisualElementType = visualElementType.GetOrThrowIfNull(nameof(visualElementType));
        }
    }
}
