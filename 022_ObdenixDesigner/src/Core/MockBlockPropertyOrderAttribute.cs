namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents a <see cref="MockPropertyOrderAttribute"/> for using inside a Mock.
    /// </summary>
    internal sealed class MockBlockPropertyOrderAttribute : MockPropertyOrderAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockBlockPropertyOrderAttribute"/> class with a given order value.
        /// </summary>
        /// <param name="value">The order value.</param>
        public MockBlockPropertyOrderAttribute(int value)
            : base(value)
        {
        }
    }
}
