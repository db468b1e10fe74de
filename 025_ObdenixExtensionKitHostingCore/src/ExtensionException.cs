using System;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    /// <summary>
    /// Describes extension-specific runtime errors
    /// </summary>
    public class ExtensionException : Exception
    {
        /// <summary>
        /// The stack trace of the original exception
        /// </summary>
        public string StackTraceString { get; }
        /// <summary>
        /// The type name of the original exception
        /// </summary>
        public string OriginalExceptionTypeName { get; }

        /// <summary>
        /// Creates an empty <see cref="ExtensionException"/> instance
        /// </summary>
        public ExtensionException()
        {
        }

        /// <summary>
        /// Creates a new <see cref="ExtensionException"/> instance
        /// </summary>
        /// <param name="message">The error message</param>
        /// <param name="stackTraceString">The stack trace of the original exception</param>
        /// <param name="originalExceptionTypeName">The type name of the original exception</param>
        public ExtensionException(string message, string stackTraceString, string originalExceptionTypeName) : base(message)
        {
            // Both may be null, and a wrong-target error relies on both staying null.
            StackTraceString = stackTraceString;
            OriginalExceptionTypeName = originalExceptionTypeName;
        }

        /// <summary>
        /// Fully qualified message used in the wrong target error
        /// </summary>
        public const string WrongTargetMessage = "Extension assembly does not target the expected .NET Framework";

        /// <summary>
        /// Exception message constants
        /// </summary>
        public static class ErrorID
        {
            /// <summary>
            /// Message for indicating wrong target framework use
            /// </summary>
            public static string WrongTarget = "PBEK:ERR*WRONGTARGET";
        }

        /// <summary>
        /// Convenience method to check if <see cref="Message"/> contains <see cref="WrongTargetMessage"/>
        /// </summary>
        /// <returns>True if <see cref="Message"/> contains <see cref="WrongTargetMessage"/></returns>
        public bool ContainsWrongTargetMessage()
        {
            // This is a case-insensitive substring match, so the text is also found inside a
            // longer message; a null message yields false.
            return Message?.Contains(WrongTargetMessage, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// Check if this exception is a wrong target error
        /// </summary>
        /// <returns></returns>
        public bool IsWrongTargetError()
        {
            // This compares the message with the error ID, not the readable message above, using
            // an exact ordinal match. An instance carrying a stack trace or type name is never
            // treated as a wrong-target error.
            return Message == ErrorID.WrongTarget && StackTraceString == null && OriginalExceptionTypeName == null;
        }

        /// <summary>
        /// Create a new wrong target exception
        /// </summary>
        /// <returns></returns>
        public static ExtensionException WrongTargetError()
        {
            // Both nulls are required for IsWrongTargetError to return true.
            return new ExtensionException(ErrorID.WrongTarget, null, null);
        }

        /// <summary>
        /// Check if the <see cref="Exception"/> provided is a wrong target error
        /// </summary>
        /// <param name="e">The exception to check</param>
        /// <returns></returns>
        public static bool IsWrongTargetError(Exception e)
        {
            // This returns false for null and for any other exception type, and inner exceptions
            // are not inspected.
            return e is ExtensionException ee && ee.IsWrongTargetError();
        }
    }
}
