using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for specifying the base order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    internal class MockMemberOrderBaseAttribute : Attribute
    {
        /// <summary>
        /// Gets the value of base order.
        /// </summary>
        public int Value { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockMemberOrderBaseAttribute"/> class.
        /// </summary>
        /// <param name="value">The value of base order.</param>
        public MockMemberOrderBaseAttribute(int value)
        {
            // The value is stored as given, with no range check; how it combines with member
            // orders is left to the code that reads it.
            this.Value = value;
        }
    }
}
