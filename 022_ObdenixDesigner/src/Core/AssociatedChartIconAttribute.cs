using System;

using Obdenix.Common;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute with which the associated chart element of a mock type can be specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    internal sealed class AssociatedChartIconAttribute : Attribute
    {
        /// <summary>
        /// Gets the name of the chart icon.
        /// </summary>
        public string IconName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociatedChartIconAttribute"/> class with the given value.
        /// </summary>
        /// <param name="iconName">The name of the icon.</param>
        public AssociatedChartIconAttribute(string iconName)
        {
            // Null is rejected, but an empty name is accepted.
            IconName = iconName.GetOrThrowIfNull(nameof(iconName));
        }
    }
}
