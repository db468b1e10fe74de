/*
 * Streams JSON text to a TextWriter using two pieces of state: indentationLevel tracks nesting for
 * pretty printing, and isCommaRequired records whether the next member or element needs a leading
 * comma. Every value write starts with WriteNewMemberOrElement and ends by setting
 * isCommaRequired. Object and array starts clear the flag, so callers only need to pair each Start
 * with its End and write members in between. Named overloads leave a member out entirely when its
 * value is null, while unnamed ones emit a null literal. The static ToJson and ToFile helpers run
 * an IJsonSerializable's WriteJson against a fresh writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using Wellano.Common;

namespace Wellano.Json {
	/// <summary>
	/// Each instance holds mutable nesting and comma state plus a reusable time buffer, so one
	/// instance serves one output sequence at a time.
	/// </summary>
	internal sealed class JsonWriter {
		/// <summary>
		/// Pretty printing keeps its field default here, which is enabled.
		/// </summary>
		public JsonWriter(TextWriter textWriter) {
			this.textWriter = textWriter ?? throw new ArgumentNullException(nameof(textWriter));
		}

		public JsonWriter(TextWriter textWriter, bool isPrettyPrintEnabled) : this(textWriter) {
			this.isPrettyPrintEnabled = isPrettyPrintEnabled;
		}

		/// <summary>
		/// Emits a line break followed by four spaces per nesting level, taken from the shared
		/// indentation array, so nesting depth is bounded by that array's length. In compact mode
		/// nothing is written.
		/// </summary>
		private void WriteNewLine() {
			if (!this.isPrettyPrintEnabled) {
				return;
			}

			this.textWriter.WriteLine();

			// NOTE uses static readonly field.
			// ReSharper disable once PossibleNullReferenceException
			this.textWriter.Write(indentation, 0, this.indentationLevel * 4);
		}

		/// <summary>
		/// Call this before each member or array element: the comma separates it from the previous
		/// sibling, and the line break puts it on its own indented line.
		/// </summary>
		public void WriteNewMemberOrElement() {
			if (this.isCommaRequired) {
				this.textWriter.Write(',');
			}

			this.WriteNewLine();
		}

		public void WriteObjectStart() {
			this.textWriter.Write('{');
			++this.indentationLevel;
			this.isCommaRequired = false;
		}

		/// <summary>
		/// The level is decremented before the line break so that the closing brace lines up with
		/// the parent; for example, level 1 drops to 0 and the brace starts at column 0. Setting
		/// the flag lets a following sibling be separated by a comma.
		/// </summary>
		public void WriteObjectEnd() {
			--this.indentationLevel;
			this.WriteNewLine();
			this.textWriter.Write('}');
			this.isCommaRequired = true;
		}

		public void WriteArrayStart() {
			this.textWriter.Write('[');
			++this.indentationLevel;
			this.isCommaRequired = false;
		}

		public void WriteArrayEnd() {
			--this.indentationLevel;
			this.WriteNewLine();
			this.textWriter.Write(']');
			this.isCommaRequired = true;
		}

		/// <summary>
		/// Unlike WriteArray, which leaves out empty sequences, this always emits the member: the
		/// name, then [ and ] on successive lines when pretty printing.
		/// </summary>
		public void WriteEmptyArray(string name) {
			this.WriteNewMemberOrElement();
			this.WriteName(name);
			this.WriteNewLine();
			this.WriteArrayStart();
			this.WriteArrayEnd();
		}

		/// <summary>
		/// A null or empty sequence writes nothing, so the member is absent, though the name and
		/// callback are still validated first. The enumerator is advanced once before any output so
		/// that emptiness is detected without enumerating twice.
		/// </summary>
		public void WriteArray<T>(string name, IEnumerable<T> values, Action<T> writeValue) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException(nameof(name));
			}

			if (writeValue == null) {
				throw new ArgumentNullException(nameof(writeValue));
			}

			if (values == null) {
				return;
			}

			using (var enumerator = values.GetEnumerator()) {
				if (!enumerator.MoveNext()) {
					return;
				}

				this.WriteNewMemberOrElement();
				this.WriteName(name);
				this.WriteNewLine();
				this.WriteArrayStart();

				// writeValue writes only the bare value, so the comma, line break and comma flag
				// for each element are handled here.
				do {
					this.WriteNewMemberOrElement();
					writeValue(enumerator.Current);
					this.isCommaRequired = true;
				}
				while (enumerator.MoveNext());
			}

			this.WriteArrayEnd();
		}

		private void WriteString(string value) {
			this.textWriter.Write('"');

			foreach (var @char in value) {
				switch (@char) {
					case '"':
						this.textWriter.Write("\\\"");
						break;
					case '\\':
						this.textWriter.Write("\\\\");
						break;
					case '\b':
						this.textWriter.Write("\\b");
						break;
					case '\f':
						this.textWriter.Write("\\f");
						break;
					case '\n':
						this.textWriter.Write("\\n");
						break;
					case '\r':
						this.textWriter.Write("\\r");
						break;
					case '\t':
						this.textWriter.Write("\\t");
						break;
					default:
						if (@char <= 31) {
							this.textWriter.Write("\\u");
							this.textWriter.Write(((int)@char).ToString("X4", CultureInfo.InvariantCulture));
						} else {
							this.textWriter.Write(@char);
						}

						break;
				}
			}

			this.textWriter.Write('"');
		}

		private void WriteNumber(long value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		private void WriteNumber(int value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		private void WriteNumber(ulong value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		/// <summary>
		/// E17 produces scientific notation with 17 fractional digits, e.g. 1.5 becomes
		/// 1.50000000000000000E+000, which is enough digits to round-trip a double.
		/// </summary>
		private void WriteNumber(double value) => this.textWriter.Write(value.ToString("E17", CultureInfo.InvariantCulture));

		private void WriteNumber(ushort value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		private void WriteNumber(decimal value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		private void WriteNumber(short value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		private void WriteNumber(byte value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		private void WriteNumber(Number value) => this.textWriter.Write(value.ToString(CultureInfo.InvariantCulture));

		private void WriteBool(bool value) => this.textWriter.Write(value ? "true" : "false");

		private void WriteNullValue() => this.textWriter.Write("null");

		private void WriteBytes(byte[] value) {
			this.textWriter.Write('"');
			this.textWriter.Write(Convert.ToBase64String(value));
			this.textWriter.Write('"');
		}

		/// <summary>
		/// The quoted literals in the format string put the JSON quotes into the output itself,
		/// giving a quoted yyyy-MM-dd value with invariant-culture digits.
		/// </summary>
		private void WriteDateValue(DateTime date) => this.textWriter.Write(date.ToString("'\"'yyyy-MM-dd'\"'", CultureInfo.InvariantCulture));

		/// <summary>
		/// Fills the timeBuffer template: a quote, six digit slots split by colons, and a closing
		/// quote. index starts on the opening quote, each pair pre-increments into the next two
		/// slots, and the extra ++index skips a colon. Days are folded into hours, so 1 day 2 h 3
		/// min 4 s becomes "26:03:04".
		/// </summary>
		private void WriteTimeValue(TimeSpan time) {
			var index = 0;

			void WriteTwoDigits(in int twoDigits) {
				var tens = twoDigits / 10;
				var ones = twoDigits - (tens * 10);

				this.timeBuffer[++index] = StringHelper.ToAsciiDigit(checked((byte)tens));

				this.timeBuffer[++index] = StringHelper.ToAsciiDigit(checked((byte)ones));
			}

			WriteTwoDigits(time.Days * 24 + time.Hours);
			++index;
			WriteTwoDigits(time.Minutes);
			++index;
			WriteTwoDigits(time.Seconds);
			this.textWriter.Write(this.timeBuffer);
		}

		/// <summary>
		/// Unnamed writes serve array elements and top-level values. They emit their own comma and
		/// line break, and write null for a missing value.
		/// </summary>
		public void Write(string value) {
			this.WriteNewMemberOrElement();

			if (value == null) {
				this.WriteNullValue();
			} else {
				this.WriteString(value);
			}

			this.isCommaRequired = true;
		}

		public void Write(long? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(int? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(ulong? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(double? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(decimal? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(short? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(byte? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void WriteTheoNumber(Number? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteNumber(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(bool? nullable) {
			this.WriteNewMemberOrElement();

			if (nullable == null) {
				this.WriteNullValue();
			} else {
				this.WriteBool(nullable.Value);
			}

			this.isCommaRequired = true;
		}

		public void Write(byte[] bytes) {
			this.WriteNewMemberOrElement();

			if (bytes == null) {
				this.WriteNullValue();
			} else {
				this.WriteBytes(bytes);
			}

			this.isCommaRequired = true;
		}

		public void WriteDate(DateTime? date) {
			this.WriteNewMemberOrElement();

			if (date == null) {
				this.WriteNullValue();
			} else {
				this.WriteDateValue(date.Value);
			}

			this.isCommaRequired = true;
		}

		/// <summary>
		/// There is no null case here; the TimeSpan always goes through the time template.
		/// </summary>
		public void WriteTime(TimeSpan time) {
			this.WriteNewMemberOrElement();
			this.WriteTimeValue(time);
			this.isCommaRequired = true;
		}

		/// <summary>
		/// Clears the comma flag so that the value written right after the name is not preceded by
		/// a comma.
		/// </summary>
		public void WriteName(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException(nameof(name));
			}

			this.WriteString(name);

			if (this.isPrettyPrintEnabled) {
				this.textWriter.Write(": ");
			} else {
				this.textWriter.Write(':');
			}

			this.isCommaRequired = false;
		}

		/// <summary>
		/// Unlike the named Write overloads, which drop null members, this writes the member with
		/// an explicit null.
		/// </summary>
		public void WriteNull(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException(nameof(name));
			}

			this.WriteNewMemberOrElement();
			this.WriteName(name);
			this.WriteNullValue();
			this.isCommaRequired = true;
		}

		/// <summary>
		/// Shared path for the named reference overloads. The name is validated even when the value
		/// is null, and a null value writes nothing, so the member is left out.
		/// </summary>
		private void Write<T>(string name, T reference, Action<T> writeValue) where T : class {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException(nameof(name));
			}

			if (reference == null) {
				return;
			}

			this.WriteNewMemberOrElement();
			this.WriteName(name);
			writeValue(reference);
			this.isCommaRequired = true;
		}

		/// <summary>
		/// Nullable counterpart of the reference helper above; writeValue receives the unwrapped
		/// value.
		/// </summary>
		private void Write<T>(string name, T? nullable, Action<T> writeValue) where T : struct {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException(nameof(name));
			}

			if (nullable == null) {
				return;
			}

			this.WriteNewMemberOrElement();
			this.WriteName(name);
			writeValue(nullable.Value);
			this.isCommaRequired = true;
		}

		public void Write(string name, string value) => this.Write(name, value, this.WriteString);

		public void Write(string name, IEnumerable<string> values) => this.WriteArray(name, values, value => {
			if (value == null) {
				this.WriteNullValue();
			} else {
				this.WriteString(value);
			}
		});

		public void Write<T>(string name, IEnumerable<T> values) where T : IJsonSerializable => this.WriteArray(name, values, value => {
			if (value == null) {
				this.WriteNullValue();
			} else {
				value.WriteJson(this);
			}
		});

		public void Write(string name, int? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, long? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, ushort? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void WriteTheoNumber(string name, Number? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, double? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, decimal? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, ulong? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, short? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, byte? nullable) => this.Write(name, nullable, this.WriteNumber);

		public void Write(string name, IEnumerable<int> values) => this.WriteArray(name, values, this.WriteNumber);

		public void Write(string name, bool? nullable) => this.Write(name, nullable, this.WriteBool);

		public void Write(string name, byte[] value) => this.Write(name, value, this.WriteBytes);

		/// <summary>
		/// A null enum becomes a null string, so the member is left out; otherwise the enum's
		/// ToString name is written.
		/// </summary>
		public void Write(string name, Enum value) => this.Write(name, value?.ToString());

		/// <summary>
		/// The enum requirement is checked at run time rather than through a generic constraint,
		/// and elements are written as their quoted ToString names.
		/// </summary>
		public void WriteEnums<T>(string name, IEnumerable<T> values) {
			if (!typeof(T).IsEnum) {
				throw new ArgumentException("must be an IEnumerable of enums", nameof(values));
			}

			this.WriteArray(name, values, value => this.WriteString(value.ToString()));
		}

		/// <summary>
		/// The lambda ignores its argument and uses the captured value, which is the same reference
		/// already checked for null.
		/// </summary>
		public void Write(string name, IJsonSerializable value) => this.Write(name, value, _ => value?.WriteJson(this));

		public void Write(string name, IEnumerable<IJsonSerializable> values) => this.WriteArray(name, values, value => {
			if (value == null) {
				this.WriteNullValue();
			} else {
				value.WriteJson(this);
			}
		});

		/// <summary>
		/// Converts to UTC and writes a quoted yyyyMMddTHHmmss.fff value with a trailing Z. Values
		/// of Unspecified kind are treated as local time by ToUniversalTime.
		/// </summary>
		public void WriteTimestamp(string name, DateTime? nullable) => this.Write(name, nullable, value =>
			this.textWriter.Write(value.ToUniversalTime().ToString("'\"'yyyyMMdd'T'HHmmss.fff'Z\"'", CultureInfo.InvariantCulture)));

		/// <summary>
		/// Wraps the text from ToIso8601Duration in quotes without escaping it.
		/// </summary>
		public void WriteDuration(string name, TimeSpan? nullable) => this.Write(name, nullable, value =>
			this.textWriter.Write($"\"{value.ToIso8601Duration()}\""));

		public void WriteDate(string name, DateTime? nullable) => this.Write(name, nullable, this.WriteDateValue);

		public void WriteTime(string name, TimeSpan? nullable) => this.Write(name, nullable, this.WriteTimeValue);

		/// <summary>
		/// The writer is built with only a TextWriter, so the output is pretty printed. Flush runs
		/// before ToString so that all text is in the StringWriter.
		/// </summary>
		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		public static string ToJson(IJsonSerializable value) {
			if (value == null) {
				throw new ArgumentNullException(nameof(value));
			}

			using (var writer = new StringWriter(CultureInfo.InvariantCulture)) {
				value.WriteJson(new JsonWriter(writer));
				writer.Flush();
				return writer.ToString();
			}
		}

		/// <summary>
		/// An empty sequence returns string.Empty rather than []. Otherwise the elements are
		/// written as one array, with nulls as null, setting the private comma flag directly as
		/// WriteArray does.
		/// </summary>
		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		public static string ToJson(IEnumerable<IJsonSerializable> values) {
			if (values == null) {
				throw new ArgumentNullException(nameof(values));
			}

			// This avoids enumerating the values multiple times and the null checks it involves (while addressing the needs)
			using (var enumerator = values.GetEnumerator()) {
				if (!enumerator.MoveNext()) {
					return string.Empty;
				}

				using (var writer = new StringWriter(CultureInfo.InvariantCulture)) {
					var jsonWriter = new JsonWriter(writer);
					jsonWriter.WriteArrayStart();

					do {
						var value = enumerator.Current;
						jsonWriter.WriteNewMemberOrElement();

						if (value == null) {
							jsonWriter.WriteNullValue();
						} else {
							value.WriteJson(jsonWriter);
						}

						jsonWriter.isCommaRequired = true;
					}
					while (enumerator.MoveNext());

					jsonWriter.WriteArrayEnd();
					writer.Flush();
					return writer.ToString();
				}
			}
		}

		/// <summary>
		/// Generic variant of the single-value overload, with the same null check and output.
		/// </summary>
		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		public static string ToJson<T>(T value) where T : IJsonSerializable {
			if (value == null) {
				throw new ArgumentNullException(nameof(value));
			}

			using (var writer = new StringWriter(CultureInfo.InvariantCulture)) {
				value.WriteJson(new JsonWriter(writer));
				writer.Flush();
				return writer.ToString();
			}
		}

		/// <summary>
		/// Opens the target with FileMode.Create, which replaces existing content, and with
		/// FileShare.None for exclusive access. If the StreamWriter cannot be created, the file
		/// stream is disposed here. Once the writer exists it owns the stream, and disposing it
		/// closes the file even when WriteJson throws.
		/// </summary>
		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		public static void ToFile(IJsonSerializable value, string path) {
			if (value == null) {
				throw new ArgumentNullException(nameof(value));
			}

			if (string.IsNullOrEmpty(path)) {
				throw new ArgumentNullOrEmptyException(nameof(path));
			}

			var file = IoHelper.OpenFileRetryWrite(path, FileMode.Create, FileShare.None);

			// ReSharper disable once SuspiciousTypeConversion.Global
			TextWriter writer;

			try {
				writer = new StreamWriter(file, Wellano.Common.Encoding.Utf8NoPreamble.Instance);
			} catch {
				file.Dispose();
				throw;
			}

			try {
				value.WriteJson(new JsonWriter(writer));
				writer.Flush();
			} finally {
				writer.Dispose();
			}
		}

		private static readonly char[] indentation = { ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ' };

		private readonly TextWriter textWriter;
		/// <summary>
		/// Incremented by each Start and decremented by each End, so unbalanced calls shift all
		/// later indentation.
		/// </summary>
		private int indentationLevel;
		/// <summary>
		/// True after a value has been written at the current level, so the next sibling needs a
		/// comma.
		/// </summary>
		private bool isCommaRequired;
		/// <summary>
		/// The quotes and colons stay fixed, while WriteTimeValue rewrites all six digit slots on
		/// every call.
		/// </summary>
		private readonly char[] timeBuffer = { '"', '0', '0', ':', '0', '0', ':', '0', '0', '"' };
		/// <summary>
		/// Defaults to true; only the two-argument constructor can turn it off.
		/// </summary>
		private readonly bool isPrettyPrintEnabled = true;
	}
}
