namespace Obdenix.Designer.Scripting.Mocks.Handlers
{
    using System;

    /// <summary>
    /// This class provides the mock handler assignment attribute.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class MockHandlerAttribute : Attribute
    {
        /// <summary>
        /// Gets the type of the handler.
        /// </summary>
        /// <value>
        /// The type of the handler.
        /// </value>
        public Type HandlerType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockHandlerAttribute" /> class.
        /// </summary>
        /// <param name="handlerType">The handler type.</param>
        public MockHandlerAttribute(Type handlerType)
        {
            // A null handler type is rejected at attribute construction.
            HandlerType = handlerType.GetOrThrowIfNull(nameof(handlerType));
        }
    }
}
