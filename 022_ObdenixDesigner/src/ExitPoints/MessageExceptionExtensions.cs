using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.ExitPoints
{
    internal static class MessageExceptionExtensions
    {
        /// <summary>
        /// Throws a <see cref="MessageException"/> with the given message, shown to the user,
        /// when <paramref name="value"/> is null.
        /// </summary>
        public static void ThrowMessageExceptionIfNull(this object value, string message)
        {
            if (value is null)
            {
                throw new MessageException(message);
            }
        }
    }
}
