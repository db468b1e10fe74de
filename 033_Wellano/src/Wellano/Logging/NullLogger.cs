using System;

namespace Wellano.Logging
{
	/// <summary>
	/// An implementation of <see cref="ILog"/> which discards all messages.
	/// </summary>
	internal sealed class NullLogger : ILog
	{
		#region ILog Members

		/// <inheritdoc cref="ILog.Log(in System.DateTime, in string, in LogLevel, in string)"/>
		public void Log(in DateTime timestamp, in string source, in LogLevel level, in string message)
		{ }

		/// <inheritdoc cref="ILog.Log(in string, in Exception, in string)"/>
		public void Log(in string source, in Exception exception, in string message)
		{ }

		/// <inheritdoc cref="ILog.Start(in DateTime)"/>
		public void Start(in DateTime startedAt)
		{ }

		#endregion
	}
}
