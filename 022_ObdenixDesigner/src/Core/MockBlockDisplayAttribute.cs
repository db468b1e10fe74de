namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents a <see cref="MockDisplayAttribute"/> for using inside a Mock.
    /// </summary>
    internal class MockBlockDisplayAttribute : MockDisplayAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockBlockDisplayAttribute"/> class with a given name.
        /// </summary>
        /// <param name="name">The given name.</param>
        public MockBlockDisplayAttribute(string name)
            : base(name, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockBlockDisplayAttribute"/> class with a given name and description.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="description">The description of the attribute.</param>
        public MockBlockDisplayAttribute(string name, string description)
            : base(name, description)
        {
        }
    }
}
