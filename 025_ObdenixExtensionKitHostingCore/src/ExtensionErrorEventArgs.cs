using System;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    /// <summary>
    /// Provides arguments for global extension error event handlers
    /// </summary>
    public class ExtensionErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The ID of the extension throwing the error
        /// </summary>
        public string ExtensionID { get; }
        /// <summary>
        /// Extended error message
        /// </summary>
        public string Message { get; }
        /// <summary>
        /// Reference to the original exception, if any
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Creates a new <see cref="ExtensionErrorEventArgs"/> instance
        /// </summary>
        /// <param name="extensionID">The extension ID to bind to</param>
        /// <param name="message">The error message to set</param>
        /// <param name="exception">The original exception or null if none is given</param>
        public ExtensionErrorEventArgs(string extensionID, string message, Exception exception)
        {
            // Values are stored exactly as given, with no validation.
            ExtensionID = extensionID;
            Message = message;
            // The exception may be null when the error was reported only as a message, so handlers
            // must check it before use.
            Exception = exception;
        }
    }
}
