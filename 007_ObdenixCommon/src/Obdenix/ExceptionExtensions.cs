using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace Obdenix
{
    /// <summary>
    /// Extension method class for exceptions
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Gets the most inner exception message.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string GetMostInnerMessage(this Exception exception)
        {
            // The chain starts with the exception itself. With no inner exceptions, this returns
            // its own message, and a null exception returns null.
            var inners = exception.GetInnerExceptions();

            return inners.LastOrDefault()?.Message;
        }

        /// <summary>
        /// Gets all exception messages.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static IList<string> GetInnerMessagesAsList(this Exception exception)
        {
            // One line per level, outermost first, as "TypeName: message". A null exception gives
            // an empty list.
            var inners = exception.GetInnerExceptions();

            return inners.Select(i => $"{i.GetType().Name}: {i.Message}").ToList();
        }

        /// <summary>
        /// Gets all exception messages joined by CR LF line breaks.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string GetInnerMessagesAsString(this Exception exception)
        {
            // The separator is a fixed CR LF and does not follow Environment.NewLine.
            return string.Join("\r\n", exception.GetInnerMessagesAsList());
        }

        /// <summary>
        /// Gets the inner exceptions in a <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static IEnumerable<Exception> GetInnerExceptions(this Exception exception)
        {
            // Only the InnerException chain is followed. The other inners of an AggregateException
            // are not visited.
            while (exception != null)
            {
                // The exception itself is yielded first.
                yield return exception;
                exception = exception.InnerException;
            }
        }

        /// <summary>
        /// Checks if the exception is not a critical exception.   
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool IsSafeException(this Exception exception)
        {
            // Null counts as safe, so callers can test a caught value without a null check.
            if (exception == null)
                return true;

            // These are exact type checks by "is", so derived types count as well.
            if (exception is StackOverflowException
                || exception is OutOfMemoryException
                || exception is ThreadAbortException
                || exception is AccessViolationException
                || exception is SEHException)
                return false;

            // SecurityException and its subclasses count as critical too.
            return !typeof(SecurityException).IsAssignableFrom(exception.GetType());
        }
    }
}
