using System;

namespace Obdenix.Designer.Core.Events
{
    /// <summary>
    /// Helper object for routing exceptions.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the global exception.
        /// </summary>
        /// <value>
        /// Gets the global exception.
        /// </value>
        public Exception Exception { get; }

        /// <summary>
        /// Gets the exception message.
        /// </summary>
        /// <value>
        /// Exception message
        /// </value>
        public string Message { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionEventArgs" /> class.
        /// </summary>
        /// <param name="exception">
        /// Exception
        /// </param>
        public ExceptionEventArgs(Exception exception) : this(exception, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionEventArgs" /> class.
        /// </summary>
        /// <param name="exception">
        /// Exception
        /// </param>
        /// <param name="message">
        /// Optional message
        /// </param>
        public ExceptionEventArgs(Exception exception, string message)
        {
            Exception = exception;
            Message = message;
        }
    }
}
