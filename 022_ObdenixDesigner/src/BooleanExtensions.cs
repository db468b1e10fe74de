using System;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides a collection of extension methods in order to simplify code snippets.
    /// </summary>
    internal static class BooleanExtensions
    {
        /// <summary>
        /// The negation of the value, for use in a null-conditional chain such as <c>flag?.Not()</c>.
        /// </summary>
        public static bool Not(this bool value) => !value;

        /// <summary>
        /// Tests the specified boolean value whether it is equal to <paramref name="throwValue"/> and if so,
        /// an invalid operation exception is thrown with the specified error message.
        /// </summary>
        public static void ThrowIf(this bool value, bool throwValue, string message)
        {
            // Any mismatch returns silently, so passing false as throwValue turns this into an
            // assertion that the value is true.
            if (value == throwValue)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Tests the specified boolean value whether it is equal to <paramref name="throwValue"/> and if so,
        /// an invalid operation exception is thrown with the specified error message.
        /// </summary>
        public static void ThrowIf(this bool value, bool throwValue, string format, params object[] args)
        {
            if (value == throwValue)
            {
                // The message is only formatted when the exception is actually thrown, so callers
                // pay no formatting cost on the normal path.
                throw new InvalidOperationException(format.ReplaceWith(args));
            }
        }
    }
}
