using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for marking a property as copyable style.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CopyableStyleAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CopyableStyleAttribute"/> class.
        /// </summary>
        public CopyableStyleAttribute() { }
    }
}
