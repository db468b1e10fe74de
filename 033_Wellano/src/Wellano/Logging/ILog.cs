using System;

namespace Wellano.Logging
{
	/// <summary>
	/// Severity of a log entry. The value is the character that stands for it in a written entry.
	/// </summary>
	internal enum LogLevel : ushort
	{
		Debug = 'D',
		Error = 'E',
		Info = 'I',
		Warning = 'W',
	}

	/// <summary>
	/// A target of log entries.
	/// </summary>
	internal interface ILog
	{
		void Log(in DateTime timestamp, in string source, in LogLevel level, in string message);

		void Log(in string source, in Exception exception, in string message);

		void Start(in DateTime startedAt);
	}
}
