using System;

using Obdenix.Common;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute with which the dialog type can be specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AssociatedDialogAttribute : Attribute
    {
        /// <summary>
        /// Gets the <see cref="Type"/>.
        /// </summary>
        public Type DialogType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociatedDialogAttribute"/> class with the given values.
        /// </summary>
        /// <param name="dialogType">The <see cref="Type"/> of the dialog.</param>
        public AssociatedDialogAttribute(Type dialogType)
        {
            // Null is rejected, so the attribute always carries a dialog type.
            this.DialogType = dialogType.GetOrThrowIfNull(nameof(dialogType));
        }
    }
}
