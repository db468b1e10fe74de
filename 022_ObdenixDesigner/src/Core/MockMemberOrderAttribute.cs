using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute for specifying the order of a member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    internal class MockMemberOrderAttribute : Attribute
    {
        /// <summary>
        /// Gets the value for the order.
        /// </summary>
        public int Value { get; }

        /// <summary>
        /// Initialies a new instance of the <see cref="MockMemberOrderAttribute"/> class.
        /// </summary>
        /// <param name="value">The value for order.</param>
        public MockMemberOrderAttribute(int value)
        {
            // The value is stored as given; no range is enforced.
            this.Value = value;
        }
    }
}
