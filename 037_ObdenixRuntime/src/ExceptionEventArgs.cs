/*
 * Event data carrying an exception plus a message; the one-argument constructor stores an empty
 * string as the message rather than null.
 */
using System;

namespace Obdenix.Runtime
{
	public class ExceptionEventArgs : EventArgs
	{
		public Exception Exception { get; }

		public string Message { get; }

		public ExceptionEventArgs(Exception exception)
			: this(exception, string.Empty)
		{
		}

		public ExceptionEventArgs(Exception exception, string message)
		{
			Exception = exception;
			Message = message;
		}
	}
}
