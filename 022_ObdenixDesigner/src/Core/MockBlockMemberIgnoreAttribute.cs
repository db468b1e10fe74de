using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents a <see cref="MockMemberIgnoreAttribute"/> for using inside a Mock.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    internal class MockBlockMemberIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockBlockMemberIgnoreAttribute"/> class.
        /// </summary>
        public MockBlockMemberIgnoreAttribute()
        {
        }
    }
}
