/*
 * Small string and number helpers: hex text to bytes and back, trimming of spaces and blanks,
 * ASCII digit conversion and ISO 8601 duration text. Hex parsing fills its target from right to
 * left and treats an odd-length string as if it had a leading zero. Hex output uses uppercase
 * letters. A null source string or byte array yields null, zero or nothing, while a null target
 * array throws.
 */
using System;
using System.Globalization;

namespace Wellano.Common
{
    internal static class StringHelper
    {
        /// <summary>
        /// Gets the decimal format information. Uses a decimal dot and does not group digits.
        /// </summary>
        public static NumberFormatInfo DecimalFormatDot { get; } = new NumberFormatInfo() {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = string.Empty
        };

        private static int ParseHexChar(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }

            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 0x0A;
            }

            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 0x0A;
            }

            // Any other character, including a sign or a space, throws. Because digits are parsed
            // from the right, bytes to the right of a bad digit may already be written.
            throw new ArgumentOutOfRangeException(nameof(c), "must be in [0-9A-Fa-f]");
        }

        private static void ParseHexString(string hexString, byte[] bytes, int bytesOffset, int bytesCount)
        {
            // Example "ABC": oddness is 1 and there are two bytes. At i = 2, 'C' at index 2 and
            // 'B' at index 1 give 0xBC. At i = 1, 'A' at index 0 has no high digit and gives 0x0A.
            // The result is 0A BC.
            var oddness = hexString.Length % 2; // number of prepended zeroes

            for (var i = bytesCount; i > 0; --i)
            {
                // right to left
                var lowDigitIndex = (2 * i) - 1;

                var lowNumDigit = ParseHexChar(hexString![lowDigitIndex - oddness]);

                var hi = lowDigitIndex - oddness - 1;
                var hiNumDigit = hi >= 0 ? ParseHexChar(hexString![hi]) : 0;

                unchecked
                {
                    bytes![bytesOffset + i - 1] = (byte)((hiNumDigit << 4) + lowNumDigit);
                }
            }
        }

        private static int HexBytesCount(int charsCount)
        {
            // Rounds up: 3 characters need 2 bytes, and 4 characters also need 2.
            return (charsCount / 2) + (charsCount % 2);
        } // prepends last 0

        public static void ParseHexString(string? hexString, byte[]? bytes, int bytesOffset)
        {
            if (hexString is null)
            {
                return;
            }

            if (bytes is null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            var hexStringLength = hexString.Length;
            var bytesLength = bytes.Length;
            var bytesCount = HexBytesCount(hexStringLength);

            if (0 > bytesOffset)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesOffset));
            }

            // The target must hold all bytesCount bytes starting at bytesOffset. An empty string
            // needs none and writes nothing.
            if (bytesLength < bytesOffset + bytesCount)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes));
            }

            ParseHexString(hexString, bytes, bytesOffset, bytesCount);
        }

        public static byte[]? ParseHexString(this string? hexString)
        {
            if (hexString is null)
            {
                return null;
            }

            var hexStringLength = hexString.Length;

            if (hexStringLength == 0)
            {
                return new byte[0];
            }

            var bytesCount = HexBytesCount(hexStringLength);
            var bytes = new byte[bytesCount];

            ParseHexString(hexString, bytes, 0, bytesCount);

            return bytes;
        }

        public static int ToHexAscii(byte[]? bytes, int bytesOffset, byte[] hexAscii, int hexAsciiOffset, int bytesCount)
        {
            if (bytes is null)
            {
                return 0;
            }

            if (0 > bytesOffset)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesOffset));
            }

            if (hexAscii is null)
            {
                throw new ArgumentNullException(nameof(hexAscii));
            }

            if (0 > hexAsciiOffset)
            {
                throw new ArgumentOutOfRangeException(nameof(hexAsciiOffset));
            }

            var bytesEnd = bytesOffset + bytesCount;

            if (bytes.Length < bytesEnd)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes));
            }

            var hexAsciiCount = 2 * bytesCount;

            if (hexAscii.Length < hexAsciiOffset + hexAsciiCount)
            {
                throw new ArgumentOutOfRangeException(nameof(hexAscii));
            }

            var hexAsciiPos = hexAsciiOffset;

            for (var bytesPos = bytesOffset; bytesPos < bytesEnd; ++bytesPos)
            {
                var hi = bytes[bytesPos] >> 4;
                var lo = bytes[bytesPos] & 0x0F;

                // Values 0 to 9 map to 0x30 + n ('0' to '9') and 10 to 15 map to 0x37 + n ('A' to
                // 'F'), so byte 0x3F yields 0x33, 0x46.
                hexAscii[hexAsciiPos] = hi < 10 ? (byte)(hi + 0x30) : (byte)(hi + 0x37);
                ++hexAsciiPos;
                hexAscii[hexAsciiPos] = lo < 10 ? (byte)(lo + 0x30) : (byte)(lo + 0x37);
                ++hexAsciiPos;
            }

            // This is always 2 * bytesCount, the number of ASCII bytes written.
            return hexAsciiPos - hexAsciiOffset;
        }

        public static string? ToHexString(byte[]? bytes)
        {
            if (bytes is null)
            {
                return null;
            }

            var c = bytes.Length;

            if (c == 0)
            {
                return string.Empty;
            }

            var hs = new char[2 * c];
            var p = 0;

            for (var i = 0; i < c; ++i)
            {
                var hi = bytes[i] >> 4;
                var lo = bytes[i] & 0x0F;

                // Uses the same nibble mapping as ToHexAscii. Bytes 0A BC become "0ABC", which
                // ParseHexString turns back into the same bytes.
                hs[p] = (char)(hi < 10 ? (ushort)(hi + 0x30) : (ushort)(hi + 0x37));
                ++p;
                hs[p] = (char)(lo < 10 ? (ushort)(lo + 0x30) : (ushort)(lo + 0x37));
                ++p;
            }

            return new string(hs);
        }

        public static string? TrimEndSpace(this string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var to = value.Length - 1;

            for (var i = to; i >= 0; --i)
            {
                // Only U+0020 counts as a trailing space, so a tab stops the scan. The same
                // instance is returned when nothing trails, and a string of only spaces becomes
                // empty.
                if ('\x20' != value[i])
                {
                    return i >= to ? value : value.Substring(0, i + 1);
                }
            }

            return string.Empty;
        }

        public static string? TrimNull(this string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            value = value!.Trim();

            // Whitespace-only input trims to nothing and yields null, so every blank value comes
            // back as null.
            return value.Length == 0 ? null : value;
        }

        public static string? ToUpperTrimNull(this string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            value = value!.Trim();

            return value.Length == 0 ? null : value.ToUpperInvariant();
        }


        public static bool IsAsciiDigit(this in char value)
        {
            return '0' <= value && value <= '9';
        }

        public static int AsciiDigitToInt(this in char value)
        {
            // There is no range check; the result lies in 0 to 9 only for characters that pass
            // IsAsciiDigit.
            return value - '0';
        }

        public static char ToAsciiDigit(in byte value)
        {
            if (10 > value)
            {
                return (char)('0' + value);
            }

            throw new ArgumentOutOfRangeException();
        }

        public static string ToIso8601Duration(this in TimeSpan timeSpanValue)
        {
            // Hours come from TotalHours truncated, so whole days fold into hours. For example, 1
            // day 2 h 3 min 4.005 s gives "PT26H03M04.005S".
            return string.Format(CultureInfo.InvariantCulture, "PT{0:00}H{1:00}M{2:00}.{3:000}S", Math.Truncate(timeSpanValue.TotalHours), timeSpanValue.Minutes,
                timeSpanValue.Seconds, timeSpanValue.Milliseconds);
        }
    }
}
