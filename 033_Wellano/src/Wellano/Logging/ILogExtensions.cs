using System;

namespace Wellano.Logging
{
	/// <summary>
	/// Provides extensions to <see cref="ILog"/> instances.
	/// </summary>
	internal static class ILogExtensions
	{
		/// <summary>
		/// Invokes <see cref="ILog.Start(in DateTime)"/> that the current time is taken.
		/// </summary>
		public static void StartNow(this ILog log)
		{
			// The start time is always in UTC, which matches the UTC timestamps written by
			// LogWithSource.
			log.Start(DateTime.UtcNow);
		}

		/// <summary>
		/// Returns a <see cref="LogWithSource"/> instance.
		/// </summary>
		/// <param name="log">The logger</param>
		/// <param name="source">The source to include in log entries forwarded by the returned instance</param>
		public static LogWithSource WithSource(this ILog log, in string source) => new LogWithSource(log, source);
	}
}
