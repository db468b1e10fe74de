using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute which can be used to specify an editor for conditional formatting.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConditionalFormattingPropertyAttribute : Attribute
    {
        public Type? EditorType { get; }
        public string? PropertyName { get; }

        /// <summary>
        /// Both arguments are optional, so either property can stay null, and readers have to
        /// handle that.
        /// </summary>
        public ConditionalFormattingPropertyAttribute(Type? editorType = null, string? propertyName = null)
        {
            this.EditorType = editorType;
            this.PropertyName = propertyName;
        }
    }
}
