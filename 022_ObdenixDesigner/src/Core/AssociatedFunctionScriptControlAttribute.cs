using System;

using Obdenix.Common;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute which can be used to set a function script contol for a data element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AssociatedFunctionScriptControlAttribute : Attribute
    {
        /// <summary>
        /// Gets the associated script function control type.
        /// </summary>
        public Type ControlType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociatedFunctionScriptControlAttribute"/> class
        /// with the given type.
        /// </summary>
        /// <param name="viewType">The associated control type.</param>
        public AssociatedFunctionScriptControlAttribute(Type viewType)
        {
            // The constructor parameter is named viewType, but the value is stored as ControlType;
            // a null type throws.
            this.ControlType = viewType.GetOrThrowIfNull(nameof(viewType));
        }
    }
}
