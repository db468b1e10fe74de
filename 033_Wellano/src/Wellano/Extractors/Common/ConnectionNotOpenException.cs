using System;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Indicates that an operation could not be performed because the ERPConnect connection was not open.
	/// </summary>
	internal class ConnectionNotOpenException : Exception
	{
		/// <summary>
		/// Initializes the instance with <see cref="Exception.Message">Message</see> = "Connection expected to be open but is closed."
		/// </summary>
		public ConnectionNotOpenException() : base("Connection expected to be open but is closed.")
		{ }
	}
}
