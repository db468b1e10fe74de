using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute to mark a marked member as ignored when saving and creating the mock.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    internal class MockMemberIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockMemberIgnoreAttribute"/> class.
        /// </summary>
        public MockMemberIgnoreAttribute()
        {
        }
    }
}
