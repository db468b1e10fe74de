using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents an attribute providing a list of values in <see cref="ValueList"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class MockListValuesAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the list.
        /// </summary>
        public string[]? ValueList { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockListValuesAttribute"/> class.
        /// </summary>
        public MockListValuesAttribute()
        {
        }
    }
}
