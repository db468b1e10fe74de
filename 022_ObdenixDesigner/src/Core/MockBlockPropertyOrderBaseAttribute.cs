namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents a <see cref="MockPropertyOrderBaseAttribute"/> for using inside a Mock.
    /// </summary>
    internal sealed class MockBlockPropertyOrderBaseAttribute : MockPropertyOrderBaseAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockBlockPropertyOrderBaseAttribute"/> class with the given order value.
        /// </summary>
        /// <param name="value">The order value.</param>
        public MockBlockPropertyOrderBaseAttribute(int value)
            : base(value)
        {
        }
    }
}
