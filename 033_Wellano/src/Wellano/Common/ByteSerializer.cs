/*
 * Serializes primitive values, decimals, dates and UTF-8 strings into and out of caller-supplied
 * byte arrays at a given offset. Multi-byte integers, chars and doubles are handled by the
 * abstract overloads, which New implements by choosing a little-endian or big-endian subclass. The
 * concrete helpers here build on those overloads, for example for the four-byte length prefix of
 * strings. Every write and most reads first call IsBufferBigEnough. When the range does not fit,
 * they return a negative count of missing bytes instead of throwing. Otherwise they return the
 * number of bytes consumed or produced, so callers can advance their offset by the result.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Wellano.Common.Encoding;

namespace Wellano.Common {
	/// <summary>
	/// Just like BitConverter although quite different.
	/// </summary>
	internal abstract class ByteSerializer {
		/// <summary>
		/// The concrete helpers below treat a negative result from these overloads as failure, so
		/// implementations are expected to follow the same return convention as IsBufferBigEnough.
		/// </summary>
		public abstract int Write(byte[] buffer, int offset, char value);
		public abstract int Write(byte[] buffer, int offset, double value);
		public abstract int Write(byte[] buffer, int offset, ushort value);
		public abstract int Write(byte[] buffer, int offset, short value);
		public abstract int Write(byte[] buffer, int offset, uint value);
		public abstract int Write(byte[] buffer, int offset, int value);
		public abstract int Write(byte[] buffer, int offset, ulong value);
		public abstract int Write(byte[] buffer, int offset, long value);

		public abstract int Read(byte[] buffer, int offset, out char value);
		public abstract int Read(byte[] buffer, int offset, out double value);
		public abstract int Read(byte[] buffer, int offset, out ushort value);
		public abstract int Read(byte[] buffer, int offset, out short value);
		public abstract int Read(byte[] buffer, int offset, out uint value);
		public abstract int Read(byte[] buffer, int offset, out int value);
		public abstract int Read(byte[] buffer, int offset, out ulong value);
		public abstract int Read(byte[] buffer, int offset, out long value);

		/// <summary>
		/// Creates a new instance of a <see cref="ByteSerializer"/>.
		/// </summary>
		/// <param name="endianness">The endianness type.</param>
		/// <returns>New instance of <see cref="ByteSerializer"/>.</returns>
		public static ByteSerializer New(Endianness endianness) {
			// Any value other than the two declared members, such as an integer cast to
			// Endianness, reaches the default branch and throws.
			switch (endianness) {
				case Endianness.LittleEndian:
					return new ByteSerializerLE();
				case Endianness.BigEndian:
					return new ByteSerializerBE();
				default:
					throw new ArgumentException("Endianness not expected", nameof(endianness));
			}
		}

		/// <summary>
		/// Guards the decimal overloads, which copy the 16-byte in-memory decimal directly through
		/// a pointer. That byte order ignores the instance's Endianness, and this check restricts
		/// it to little-endian hosts.
		/// </summary>
		public static void EnsureLittleEndian() {
			if (!BitConverter.IsLittleEndian) {
				throw new NotSupportedException("Not supported on big endian architectures.");
			}
		}

		/// <summary>
		/// Returns true if there is enough or equal amount of bytes remaining. Otherwise returns false.
		/// </summary>
		/// <param name="buffer">The buffer the offset belongs to.</param>
		/// <param name="offset">Offset based on buffer time.</param>
		/// <param name="required">Amount of bytes.</param>
		/// <param name="available">A negative number indicating the amount of missing bytes. Zero or above if none is missing.</param>
		public bool IsBufferBigEnough(byte[] buffer, int offset, int required, out int available) {
			// The sum offset + required is evaluated in the checked context, so a result outside
			// int range throws OverflowException instead of wrapping. Example: Length 10, offset 8
			// and required 4 give 10 - 12 = -2, meaning two bytes are missing.
			available = checked(unchecked(buffer.Length) - (offset + required));
			return available >= 0;
		}

		public int Read(byte[] buffer, int offset, out byte value) {
			if (!this.IsBufferBigEnough(buffer, offset, 1, out var available)) {
				value = 0;
				return available;
			}

			value = buffer[offset];
			return 1;
		}

		/// <summary>
		/// Copies length bytes from buffer into the start of value, so value must be non-null and
		/// hold at least length bytes; only the source range is checked here.
		/// </summary>
		public int Read(byte[] buffer, int offset, int length, byte[] value) {
			if (!this.IsBufferBigEnough(buffer, offset, length, out var available)) {
				return available;
			}

			// ReSharper disable once PossibleNullReferenceException
			Buffer.BlockCopy(buffer, offset, value, 0, length);
			return length;
		}

		public unsafe int Read(byte[] buffer, int offset, out decimal value) {
			EnsureLittleEndian();

			if (!this.IsBufferBigEnough(buffer, offset, 16, out var available)) {
				value = 0; // definite assignment analysis
				return available;
			}

			// Pinning the array lets the 16 bytes at offset be reinterpreted as a decimal in a
			// single read.
			fixed (byte* p = &buffer[offset]) {
				value = *(decimal*)p;
			}

			return 16;
		}

		/// <summary>
		/// Reads the layout produced by Write(DateTime): day, month, then the year as 16 bits low
		/// byte first, whatever the instance's Endianness. For example, bytes 0x2C, 0x01 at offset
		/// + 2 give year 0x012C = 300. Invalid components make the DateTime constructor throw, and
		/// the result carries no time of day.
		/// </summary>
		public int Read(byte[] buffer, int offset, out DateTime value) {
			if (!this.IsBufferBigEnough(buffer, offset, 4, out var available)) {
				value = default;
				return available;
			}

			var day = buffer[offset];
			var month = buffer[offset + 1];
			var year = (ushort)(buffer[offset + 2] | (buffer[offset + 3] << 8));
			value = new DateTime(year, month, day);
			return 4;
		}

		/// <summary>
		/// Unlike the other reads, a short buffer yields string.Empty rather than a negative count,
		/// so callers cannot tell that case from a zero-length string.
		/// </summary>
		public string ReadString(byte[] buffer, int offset, int length) {
			if (!this.IsBufferBigEnough(buffer, offset, length, out var _)) {
				return string.Empty;
			}

			return System.Text.Encoding.UTF8.GetString(buffer, offset, length);
		}

		/// <summary>
		/// The length prefix is read through the endian-specific int overload, and the body is then
		/// checked separately starting four bytes later. The total returned is prefix size plus
		/// body length, e.g. 4 + 5 = 9 for a five-byte string.
		/// </summary>
		public int ReadStringPrefixedLength(byte[] buffer, int offset, out string value) {
			var amount = this.Read(buffer, offset, out int length);

			if (amount < 0) {
				value = default;
				return amount;
			}

			if (!this.IsBufferBigEnough(buffer, offset + 4, length, out var available)) {
				value = default;
				return available;
			}

			value = this.ReadString(buffer, offset + 4, length);
			return amount + length;
		}

		/// <summary>
		/// Dispatches on the runtime type to the matching overload. An sbyte is widened to short
		/// and so occupies two bytes. Types with no case, such as bool, char or float, throw
		/// ArgumentException.
		/// </summary>
		public int Write(byte[] buffer, int offset, object value) {
			int amount;

			switch (value) {
				case byte x:
					amount = this.Write(buffer, offset, x);
					break;
				case sbyte x:
					amount = this.Write(buffer, offset, (short)x);
					break;
				case short x:
					amount = this.Write(buffer, offset, x);
					break;
				case ushort x:
					amount = this.Write(buffer, offset, x);
					break;
				case int x:
					amount = this.Write(buffer, offset, x);
					break;
				case uint x:
					amount = this.Write(buffer, offset, x);
					break;
				case long x:
					amount = this.Write(buffer, offset, x);
					break;
				case ulong x:
					amount = this.Write(buffer, offset, x);
					break;
				case double x:
					amount = this.Write(buffer, offset, x);
					break;
				case decimal x:
					amount = this.Write(buffer, offset, x);
					break;
				case byte[] x:
					amount = this.Write(buffer, offset, x);
					break;
				case string x:
					amount = this.Write(buffer, offset, x);
					break;
				case DateTime x:
					amount = this.Write(buffer, offset, x);
					break;
				default:
					throw new ArgumentException($"Type not expected {value.GetType()}", nameof(value));
			}

			return amount;
		}

		public int Write(byte[] buffer, int offset, byte value) {
			if (!this.IsBufferBigEnough(buffer, offset, 1, out var available)) {
				return available;
			}

			buffer[offset] = value;
			return 1;
		}

		/// <summary>
		/// Null or empty input writes nothing and returns 0 without checking the buffer.
		/// </summary>
		public int Write(byte[] buffer, int offset, byte[] values) {
			if (values == null || values.Length == 0) {
				return 0;
			}

			if (!this.IsBufferBigEnough(buffer, offset, values.Length, out var available)) {
				return available;
			}

			// ReSharper disable once PossibleNullReferenceException
			Buffer.BlockCopy(values, 0, buffer, offset, values.Length);
			return values.Length;
		}

		public unsafe int Write(byte[] buffer, int offset, decimal value) {
			EnsureLittleEndian();

			if (!this.IsBufferBigEnough(buffer, offset, 16, out var available)) {
				return available;
			}

			fixed (byte* p = &buffer[offset]) {
				*(decimal*)p = value;
			}

			return 16;
		}

		/// <summary>
		/// Day and month always fit in a byte, so the checked casts cannot fail. The year is split
		/// into low byte then high byte, e.g. 300 is written as 0x2C, 0x01. The time of day is
		/// discarded.
		/// </summary>
		public int Write(byte[] buffer, int offset, DateTime value) {
			if (!this.IsBufferBigEnough(buffer, offset, 4, out var available)) {
				return available;
			}

			buffer[offset] = checked((byte)value.Day);
			buffer[offset + 1] = checked((byte)value.Month);
			buffer[offset + 2] = unchecked((byte)value.Year);
			buffer[offset + 3] = (byte)(value.Year >> 8);
			return 4;
		}

		public int Write(byte[] buffer, int offset, string value) {
			if (string.IsNullOrEmpty(value)) {
				return 0;
			}

			// Room is demanded for the encoder's worst-case byte count for this many chars, not
			// for the actual encoded size. A buffer that would hold the exact bytes can therefore
			// still be rejected. The value returned is the actual number of bytes written.
			var requiredLength = Wellano.Common.Encoding.Utf8NoPreamble.Instance.GetMaxByteCount(value.Length);

			if (!this.IsBufferBigEnough(buffer, offset, requiredLength, out var available)) {
				return available;
			}

			// ReSharper disable once PossibleNullReferenceException
			return Wellano.Common.Encoding.Utf8NoPreamble.Instance.GetBytes(value, 0, value.Length, buffer, offset);
		}

		/// <summary>
		/// The string is encoded first at offset + 4 so that its actual byte count is known. That
		/// count is then written into the prefix slot before it through the endian-specific int
		/// overload. An empty string still gets a zero prefix.
		/// </summary>
		public int WriteStringLengthPrefixed(byte[] buffer, int offset, string value) {
			var length = this.Write(buffer, offset + 4, value);

			if (length < 0) {
				return length;
			}

			return this.Write(buffer, offset, length) + length;
		}

		/// <summary>
		/// Selects which subclass New returns.
		/// </summary>
		public enum Endianness {
			LittleEndian, BigEndian
		}
	}
}
