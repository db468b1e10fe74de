/*
 * Holds one log line as a start time plus an elapsed offset, a level, a source and a message, and
 * converts it to and from text. New converts the inputs to UTC before storing them. ToString
 * writes the line, and Parse reads it back from a char segment using fixed character positions.
 * Both constructors cut the start time down to whole milliseconds in UTC.
 */
using System;
using System.Globalization;
using Wellano.Common;
using Wellano.Logging;

namespace Wellano.Logging
{
	/// <summary>
	/// Captures a Data Quality log entry
	/// </summary>
	/// <remarks>
	/// String representation of an entry looks like this:
	/// <c>
	/// PT1H25M16.591S I Rule 2C3299D1: Scanned: 3427b95d-b917-46d0-9e88-62eeb1e9fc09
	/// </c>
	/// </remarks>
	internal sealed class LogEntry
	{
		public DateTime StartedAt { get; private set; }
		public TimeSpan Elapsed { get; private set; }
		public DateTime Timestamp => this.StartedAt + this.Elapsed;
		public LogLevel Level { get; private set; }
		public string Source { get; private set; }
		public string Message { get; private set; }

		private LogEntry(DateTime startedAt, TimeSpan elapsed, LogLevel level, ArraySegment<char>? source, ArraySegment<char>? message)
		{
			this.StartedAt = NormalizeStartedAt(startedAt);
			this.Elapsed = elapsed;
			this.Level = level;
			this.Source = source.HasValue
				? new string(source.Value.Array, source.Value.Offset, source.Value.Count)
				: null;
			this.Message = message.HasValue
				? new string(message.Value.Array, message.Value.Offset, message.Value.Count)
				: string.Empty;
		}

		private LogEntry(DateTime startedAt, TimeSpan elapsed, LogLevel level, string source, string message)
		{
			this.StartedAt = NormalizeStartedAt(startedAt);
			// Rebuilding the span from its parts drops ticks below a millisecond, so 1.2345678 s
			// becomes 1.234 s, which is exactly the precision Parse can read back.
			this.Elapsed = new TimeSpan(elapsed.Days, elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds);
			this.Level = level;
			// Colons are replaced because Parse ends the source at the first colon.
			this.Source = string.IsNullOrEmpty(source) ? null : source.Replace(':', ' ');
			// Newlines are replaced so that the entry stays on a single line.
			this.Message = string.IsNullOrEmpty(message) ? string.Empty : message.Replace('\n', ' ');
		}

		private static DateTime NormalizeStartedAt(DateTime value)
		{
			if (value.Kind != DateTimeKind.Utc)
				value = value.ToUniversalTime();
			// Rebuilding the value from its components keeps the UTC kind and discards ticks below
			// a millisecond.
			return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, value.Millisecond, value.Kind);
		}

		#region factories
		/// <summary>
		/// Creates an instance and normalizes property values so that all tests passing in DQ also pass in DQT.
		/// </summary>
		public static LogEntry New(DateTime startedAt, DateTime timestamp, LogLevel level, string source, string message)
		{
			// Both times are converted to UTC before subtracting, so a local input and a UTC input
			// still give the correct difference.
			var startedAtUtc = startedAt.ToUniversalTime();
			var elapsed = timestamp.ToUniversalTime() - startedAtUtc;
			return new LogEntry(startedAtUtc, elapsed, level, source, message);
		}
		#endregion

		/// <summary>
		/// Gets the entry's string representation
		/// </summary>
		public override string ToString()
		{
			var elapsed = this.Elapsed;
			// Days are folded into hours because Parse reads only two hour digits; for example, 1
			// day 3 h gives 27, and anything above 99 is rejected.
			var hours = checked(elapsed.Days * 24 + elapsed.Hours);
			if (99 < hours) throw new InvalidOperationException("Max. 99h supported");
			var stringFilter = new StringFilter();
			// The level is written as its underlying value cast to char, which is the inverse of
			// the cast back to LogLevel in Parse.
			return string.Format(
				CultureInfo.InvariantCulture,
				"{0} {1} {2}: {3}",
				elapsed.ToIso8601Duration(),
				checked((char)this.Level),
				this.Source,
				stringFilter.RemoveControlCharacters(this.Message));
		}

		public static LogEntry Parse(ArraySegment<char> entrySegment, DateTime startedAt)
		{
			var count = entrySegment.Count;
			// An empty segment yields null instead of an exception.
			if (0 == count) return null;
			// The fixed prefix takes 18 characters, "PT00H00M00.000S", a space, the level and a
			// space, so shorter input cannot be an entry.
			if (19 > count) throw ParseException;

			var offset = entrySegment.Offset;
			var data = entrySegment.Array;
			var sign = data[offset];
			var t = data[checked(offset + 1)];
			var h10 = data[checked(offset + 2)];
			var h = data[checked(offset + 3)];
			var hSep = data[checked(offset + 4)];
			var m10 = data[checked(offset + 5)];
			var m = data[checked(offset + 6)];
			var mSep = data[checked(offset + 7)];
			var s10 = data[checked(offset + 8)];
			var s = data[checked(offset + 9)];
			var sDec = data[checked(offset + 10)];
			var ms100 = data[checked(offset + 11)];
			var ms10 = data[checked(offset + 12)];
			var ms = data[checked(offset + 13)];
			var sMs = data[checked(offset + 14)];
			var space = data[checked(offset + 15)];
			var level = data[checked(offset + 16)];
			var spaceAfterLevel = data[checked(offset + 17)];

			if (
				'P' != sign ||
				'T' != t ||
				!h10.IsAsciiDigit() || !h.IsAsciiDigit() || 'H' != hSep ||
				!m10.IsAsciiDigit() || !m.IsAsciiDigit() || 'M' != mSep ||
				!s10.IsAsciiDigit() || !s.IsAsciiDigit() || '.' != sDec ||
				!ms100.IsAsciiDigit() || !ms10.IsAsciiDigit() || !ms.IsAsciiDigit() || 'S' != sMs ||
				' ' != space || ' ' != spaceAfterLevel)
				throw ParseException;

			switch (level)
			{
				case 'D':
				case 'E':
				case 'I':
				case 'W':
					break;
				default:
					throw ParseException;
			}

			var sourceIndex = checked(offset + 18);
			var index = checked(offset + count);
			var i = sourceIndex;
			// The source runs from position 18 to the first colon.
			while (index > i && ':' != data[i])
				++i;

			if (index == i)
				throw ParseException;

			// The colon must be followed by a space, which separates the source from the message.
			if (' ' != data[checked(i + 1)])
				throw ParseException;

			// For example, "PT01H02M03.004S" produces 1 h 2 min 3.004 s.
			var elapsed = checked(new TimeSpan(
				0,
				h10.AsciiDigitToInt() * 10 + h.AsciiDigitToInt(),
				m10.AsciiDigitToInt() * 10 + m.AsciiDigitToInt(),
				s10.AsciiDigitToInt() * 10 + s.AsciiDigitToInt(),
				ms100.AsciiDigitToInt() * 100 + ms10.AsciiDigitToInt() * 10 + ms.AsciiDigitToInt()));

			var levelEnum = (LogLevel)level;
			var sourceLength = checked(i - sourceIndex);
			// An empty source becomes a null segment, and the constructor then stores null for it;
			// an empty message is stored as the empty string.
			ArraySegment<char>? sourceSegment = 0 < sourceLength ? new ArraySegment<char>(data, sourceIndex, sourceLength) : default(ArraySegment<char>?);

			var messageIndex = checked(i + 2);
			var messageLength = checked(index - messageIndex);
			ArraySegment<char>? messageSegment = 0 < messageLength ? new ArraySegment<char>(data, messageIndex, messageLength) : default(ArraySegment<char>?);
			return new LogEntry(startedAt, elapsed, levelEnum, sourceSegment, messageSegment);
		}

		/// <summary>
		/// A single shared instance is thrown for every parse failure.
		/// </summary>
		private static readonly ArgumentException ParseException = new ArgumentException("Cannot parse entry", "entrySegment");
	}
}
