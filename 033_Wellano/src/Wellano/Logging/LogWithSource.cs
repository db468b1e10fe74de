using System;
using System.Globalization;

namespace Wellano.Logging
{
	/// <summary>
	/// Wraps a log and a source and provides the same Log methods as <see cref="ILog"/> with source specified by a private member.
	/// Useful if the source of a class will can be predefined.
	/// </summary>
	internal readonly struct LogWithSource
	{
		/// <summary>
		/// The default struct value has a null log, and logging through it throws.
		/// </summary>
		private readonly ILog log;
		private readonly string source;

		/// <summary>
		/// Gets the wrapped <see cref="ILog"/> instance
		/// </summary>
		public ILog WithoutSource => this.log;

		/// <summary>
		/// Initializes the instance with <paramref name="log"/> and <paramref name="source"/>.
		/// </summary>
		public LogWithSource(in ILog log, in string source)
		{
			this.log = log;
			this.source = source;
		}

		/// <summary>
		/// Formats <paramref name="message"/> according to <c>string.Format(CultureInfo.InvariantCulture, message, args)</c>
		/// and logs the resulting message with level <paramref name="level"/>, current time and this instance's source.
		/// </summary>
		public void FormatAndLog(in LogLevel level, in string message, params object[] args) => this.log.Log(DateTime.UtcNow, this.source, level, string.Format(CultureInfo.InvariantCulture, message, args));

		/// <summary>
		/// Logs the message with current time, the given level and this instance's source.
		/// </summary>
		public void Log(in LogLevel level, in FormattableString message) => this.log.Log(DateTime.UtcNow, this.source, level, FormattableString.Invariant(message));

		/// <summary>
		/// Logs the message with current time, by using <see cref="LogLevel.Debug"/> and this instance's source.
		/// </summary>
		public void Debug(in FormattableString message) => this.Log(LogLevel.Debug, message);

		/// <summary>
		/// Logs the message with current time, by using <see cref="LogLevel.Info"/> and this instance's source.
		/// </summary>
		public void Inform(in FormattableString message) => this.Log(LogLevel.Info, message);

		/// <summary>
		/// Logs the message with current time, by using <see cref="LogLevel.Warning"/> and this instance's source.
		/// </summary>
		public void Warn(in FormattableString message) => this.Log(LogLevel.Warning, message);

		/// <summary>
		/// Logs the message with current time, by using <see cref="LogLevel.Error"/> and this instance's source.
		/// </summary>
		public void Err(in FormattableString message) => this.Log(LogLevel.Error, message);

		/// <summary>
		/// Logs the message and the exception with this instance's source.
		/// </summary>
		public void Err(in FormattableString message, Exception exception) => this.log.Log(this.source, exception, FormattableString.Invariant(message));

		/// <summary>
		/// Logs the exception with this instance's source and an empty message.
		/// </summary>
		public void Err(Exception exception) => this.log.Log(this.source, exception, string.Empty);

		/// <summary>
		/// Provides the variables as a deconstruction for pattern-matching
		/// </summary>
		public void Deconstruct(out ILog logger, out string logSource)
		{
			logger = this.log;
			logSource = this.source;
		}
	}
}
