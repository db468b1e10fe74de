using System;

namespace Wellano.Json
{
	/// <summary>
	/// Exception which is thrown when problems occur while reading JSON.
	/// </summary>
	internal class JsonException : Exception
	{
		/// <summary>
		/// Create a new exception.
		/// </summary>
		public JsonException()
		{
		}

		/// <summary>
		/// Create a new exception using the specified message.
		/// </summary>
		/// <param name="message">Description of the exception.</param>
		public JsonException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Create a new exception using the specified message and inner exception.
		/// </summary>
		/// <param name="message">Description of the exception.</param>
		/// <param name="innerException">The source exception.</param>
		public JsonException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
