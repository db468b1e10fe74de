using System;

namespace Obdenix
{
    internal static class BooleanExtensions
    {
        #region Methods

        /// <summary>
        /// Throws InvalidOperationException when value equals throwValue, so ThrowIf(false, msg)
        /// throws on false.
        /// </summary>
        public static void ThrowIf(this bool value, bool throwValue, string message)
        {
            if (value == throwValue)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Throws an InvalidOperationException if value equals throwValue.
        /// </summary>
        /// <param name="value">The Value to check for throwing an exception.</param>
        /// <param name="throwValue">Value on which an exception will be thrown.</param>
        /// <param name="format">Format of the message for the exception.</param>
        /// <param name="args">Array of objects to write using format.</param>
        public static void ThrowIf(this bool value, bool throwValue, string format, params object[] args)
        {
            if (value == throwValue)
            {
                throw new InvalidOperationException(format.ReplaceWith(args));
            }
        }
        #endregion
    }
}
