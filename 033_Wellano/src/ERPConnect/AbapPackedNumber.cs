/*
 * Decodes ABAP packed numbers into .NET decimal values, either from raw BCD bytes or from their
 * text form. The byte path reads two digits per byte, high nibble first, treats the final low
 * nibble as the sign, and weights each digit with PlaceValue. The text path passes each character
 * through the On* handlers, a state machine that accepts optional leading whitespace, one leading
 * or trailing sign, digits with at most one separator, and trailing whitespace. It then rebuilds
 * the value from the recorded positions using the same PlaceValue table. Both paths finish by
 * adding a zero at the lowest place so the result keeps its decimal places.
 */
using System;
using Wellano.Common;

namespace ERPConnect
{
    /// <summary>
    ///     ABAP packed number format.
    /// </summary>
    /// <remarks>
    ///     See
    ///     <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abenabap_numc_character_string.htm?version=7.51.5">ABAP
    ///         documentation</a> for more information and the conversion of <i>Numeric Character Strings</i>.
    /// </remarks>
    public readonly struct AbapPackedNumber
    {
        /// <summary>
        /// Returns the weight of a digit at position index relative to the decimal point. Indexes
        /// -14 to -1 build 1 with scale -index, e.g. -2 gives 0.01. Indexes 0 to 0x13 are the
        /// powers of ten written out. Any index outside -14 to 0x1B throws, which caps both the
        /// decimal and the integer places.
        /// </summary>
        private static decimal PlaceValue(in short index) => index switch
        {
            -14 => new decimal(1, 0, 0, false, 0xE),
            -13 => new decimal(1, 0, 0, false, 0xD),
            -12 => new decimal(1, 0, 0, false, 0xC),
            -11 => new decimal(1, 0, 0, false, 0xB),
            -10 => new decimal(1, 0, 0, false, 0xA),
            -9 => new decimal(1, 0, 0, false, 9),
            -8 => new decimal(1, 0, 0, false, 8),
            -7 => new decimal(1, 0, 0, false, 7),
            -6 => new decimal(1, 0, 0, false, 6),
            -5 => new decimal(1, 0, 0, false, 5),
            -4 => new decimal(1, 0, 0, false, 4),
            -3 => new decimal(1, 0, 0, false, 3),
            -2 => new decimal(1, 0, 0, false, 2),
            -1 => new decimal(1, 0, 0, false, 1),
            0x0 => 1M,
            0x1 => 10M,
            0x2 => 100M,
            0x3 => 1000M,
            0x4 => 10000M,
            0x5 => 100000M,
            0x6 => 1000000M,
            0x7 => 10000000M,
            0x8 => 100000000M,
            0x9 => 1000000000M,
            0xA => new decimal(10000000000U),
            0xB => new decimal(100000000000U),
            0xC => new decimal(1000000000000U),
            0xD => new decimal(10000000000000U),
            0xE => new decimal(100000000000000U),
            0xF => new decimal(1000000000000000U),
            0x10 => new decimal(10000000000000000U),
            0x11 => new decimal(100000000000000000U),
            0x12 => new decimal(1000000000000000000U),
            0x13 => new decimal(10000000000000000000UL),
            0x14 => new decimal(1661992960, 1808227885, 5, false, 0),
            0x15 => new decimal(-559939584, 902409669, 54, false, 0),
            0x16 => new decimal(-1304428544, 434162106, 542, false, 0),
            0x17 => new decimal(-159383552, 46653770, 5421, false, 0),
            0x18 => new decimal(-1593835520, 466537709, 54210, false, 0),
            0x19 => new decimal(1241513984, 370409800, 542101, false, 0),
            0x1A => new decimal(-469762048, -590869294, 5421010, false, 0),
            0x1B => new decimal(-402653184, -1613725636, 54210108, false, 0),
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <exception cref="ArgumentOutOfRangeException">
        ///     If <paramref name="bcdBytesSegment" /> exceeds 16 bytes, or
        ///     <paramref name="decimalsCount" /> exceeds 14.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     Maximum integer places were exceeded (1 to 28 for .NET) or maximum precision was exceeded
        ///     (1 to 28 for .NET).
        /// </exception>
        /// <remarks>
        ///     <see cref="decimal" /> is not able to represent the max value of a packed number,
        ///     so we can ignore point [17] in
        ///     <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abenPACK_TO_CHAR.htm">ABAP
        ///         documentation</a> for
        ///     <c>ABAP_PACK</c>.
        /// </remarks>
        public static decimal ToDecimal(in ArraySegment<byte> bcdBytesSegment, in int decimalsCount)
        {
            // Each byte holds two nibbles and the last nibble is the sign, so 1 to 16 bytes carry
            // 1 to 31 digits, e.g. 3 bytes give 5 digits.
            var sizeInBytes = bcdBytesSegment.Count;

            switch (sizeInBytes)
            {
                case > 16 or < 1:
                    throw new ArgumentOutOfRangeException(nameof(sizeInBytes));
            }

            switch (decimalsCount)
            {
                case > 14:
                    throw new ArgumentOutOfRangeException(nameof(decimalsCount));
            }

            var byteCount = (byte)((2 * sizeInBytes) - 1);

            if (decimalsCount > byteCount)
                throw new ArgumentOutOfRangeException(nameof(decimalsCount));

            // Digits left of the decimal point. With 16 bytes and no decimals this is 31, which is
            // more than decimal holds; the block below handles that case.
            var integersCount = (byte)(byteCount - decimalsCount);

            var array = bcdBytesSegment.Array;
            var        arrayIndex  = bcdBytesSegment.Offset;

            byte value = 0;
            var start = true;
            var isValid = true;

            // Surplus leading nibbles are skipped, and each must be zero. For 30 or 31 places the
            // whole first byte is skipped and must be 0x00. For 29 or 31 places, one more high
            // nibble is skipped and must be 0, and start is cleared so the loop resumes at that
            // byte's low nibble. Every case leaves exactly 28 integer digits.
            if (28 < integersCount)
            {
                if (29 < integersCount)
                {
                    value   = array[arrayIndex++];
                    isValid = 0 == value;
                }

                if (isValid && 30 != integersCount)
                {
                    value   = array[arrayIndex++];
                    isValid = 0 == value >> 4;
                    start   = false;
                }

                integersCount = 28;
                byteCount     = (byte)(integersCount + decimalsCount);
            }

            if (!isValid)
                throw new InvalidOperationException("A packed number exceeds the maximum supported integer places of 28.");

            // Starts one above the first digit's place because it is decremented before each
            // digit. With 2 integer places the first digit gets PlaceValue(1).
            short signedIndex  = integersCount;
            var result       = default(decimal);
            byte paddingCount = 0,
                 zeroCount    = 0;

            // Convert BCD to Decimal. Ignore point [17] from packed doc, because .NET decimal is not capable 
            for (var i = 0; byteCount > i; ++i)
            {
                --signedIndex;

                byte thisValue;
                // When start is true, a new byte is read and its high nibble used. When false, the
                // low nibble of the byte already in value is used. The flag flips after every
                // digit.
                if (start)
                {
                    value      = array[arrayIndex++];
                    thisValue  = (byte)(value >> 4);
                }
                else
                    thisValue = (byte)(value & 0xF);
                
                // Zeros before the first non-zero digit count as padding. Zeros after it build up
                // in zeroCount until the next non-zero digit resets it. Neither adds to result.
                if (0 == thisValue)
                {
                    if (0.0M == result)
                        ++paddingCount;
                    else
                        ++zeroCount;
                }
                else
                {
                    zeroCount =  0;
                    result    += thisValue * PlaceValue(in signedIndex);
                }

                // For a non-zero digit this is the number of digits from the first significant one
                // through this one, minus one, so a 29th such digit throws. A trailing run of
                // zeros counts only once a non-zero digit follows it.
                switch (i - paddingCount - zeroCount)
                {
                    case >= 28:
                        throw new InvalidOperationException("A packed number exceeds the maximum supported precision of 28.");
                }

                start = !start;
            }

            // Trailing zeros add nothing, so a zero at the last place is added to raise the scale,
            // since decimal addition keeps the larger scale. Example: 0x12 0x0C with one decimal
            // gives digits 1, 2, 0, result 12, signedIndex -1, and this turns it into 12.0.
            if (0 < zeroCount)
                result += decimal.Zero * PlaceValue(in signedIndex);

            // The digits end on the high nibble of the last byte read, which stays in value, so
            // its low nibble is the sign and only 0xD negates. Example: 0x12 0x3D with one decimal
            // gives -12.3, while 0x3C gives 12.3.
            return (value & 0xF) switch
            {
                0xD => -result,
                _   => result
            };
        }

        /// <summary>
        /// The NoSign and LeadingSign branches run in parallel, so a number that began with a sign
        /// cannot take a second sign at the end.
        /// </summary>
        private enum ParserState
        {
            Initial,
            LeadingWhitespace,
            IntegerNoSign,
            PointNoSign,
            DecimalNoSign,
            LeadingSign,
            IntegerLeadingSign,
            PointLeadingSign,
            DecimalLeadingSign,
            TrailingSign,
            TrailingWhitespace
        }

        /// <exception cref="InvalidOperationException"><see cref="parserState" /> is not allowed in this scope.</exception>
        /// <exception cref="FormatException">Whitespace after a leading sign or a decimal separator.</exception>
        private static ParserState OnWhitespace(in ParserState parserState)
        {
            // Whitespace counts as leading until a digit or sign is seen. After digits or a
            // trailing sign it is trailing, and only more whitespace may follow. A space right
            // after a leading sign or a separator is rejected.
            switch (parserState)
            {
                case ParserState.Initial:
                case ParserState.LeadingWhitespace: return ParserState.LeadingWhitespace;

                case ParserState.IntegerLeadingSign:
                case ParserState.IntegerNoSign:
                case ParserState.DecimalLeadingSign:
                case ParserState.DecimalNoSign:
                case ParserState.TrailingSign:
                case ParserState.TrailingWhitespace: return ParserState.TrailingWhitespace;

                case ParserState.LeadingSign: throw new FormatException("No whitespace allowed after leading sign.");

                case ParserState.PointNoSign:
                case ParserState.PointLeadingSign: throw new FormatException("No whitespace allowed after decimal separator.");

                default:
                    throw new InvalidOperationException(parserState.ToString());
            }
        }

        /// <exception cref="InvalidOperationException"><see cref="parserState" /> is not allowed in this scope.</exception>
        /// <exception cref="FormatException">More than one sign, or a sign after a decimal separator or trailing whitespace.</exception>
        private static ParserState OnSign(in ParserState parserState)
        {
            // A sign is leading before any digit and trailing after digits that had no leading
            // sign, so "12-" is accepted and "-12-" is not.
            switch (parserState)
            {
                case ParserState.Initial:
                case ParserState.LeadingWhitespace: return ParserState.LeadingSign;

                case ParserState.IntegerNoSign:
                case ParserState.DecimalNoSign: return ParserState.TrailingSign;

                case ParserState.LeadingSign:
                case ParserState.IntegerLeadingSign:
                case ParserState.DecimalLeadingSign:
                case ParserState.TrailingSign: throw new FormatException("Not more than one sign allowed.");

                case ParserState.PointNoSign:
                case ParserState.PointLeadingSign: throw new FormatException("No sign allowed after decimal separator.");

                case ParserState.TrailingWhitespace: throw new FormatException("Sign not allowed after trailing whitespace.");

                default: throw new InvalidOperationException(parserState.ToString());
            }
        }

        /// <exception cref="InvalidOperationException"><see cref="parserState" /> is not allowed in this scope.</exception>
        /// <exception cref="FormatException">Digits after a trailing sign or trailing whitespace.</exception>
        private static ParserState OnNumber(in ParserState parserState)
        {
            // The first digit after a separator moves to the decimal state, and later digits keep
            // their state. Digits after a trailing sign or trailing whitespace fail, so "1 2" is
            // rejected.
            switch (parserState)
            {
                case ParserState.Initial:
                case ParserState.LeadingWhitespace: return ParserState.IntegerNoSign;
                case ParserState.LeadingSign:       return ParserState.IntegerLeadingSign;

                case ParserState.IntegerNoSign: return ParserState.IntegerNoSign;

                case ParserState.IntegerLeadingSign: return ParserState.IntegerLeadingSign;

                case ParserState.PointNoSign:   return ParserState.DecimalNoSign;
                case ParserState.PointLeadingSign: return ParserState.DecimalLeadingSign;

                case ParserState.DecimalNoSign: return ParserState.DecimalNoSign;

                case ParserState.DecimalLeadingSign: return ParserState.DecimalLeadingSign;

                case ParserState.TrailingSign:
                case ParserState.TrailingWhitespace: throw new FormatException("No digits allowed after trailing sign or whitespace.");

                default: throw new InvalidOperationException(parserState.ToString());
            }
        }

        /// <exception cref="InvalidOperationException"><see cref="parserState" /> is not allowed in this scope.</exception>
        /// <exception cref="FormatException">More than one separator or no integer places.</exception>
        private static ParserState OnSeparator(in ParserState parserState)
        {
            // A separator is valid only right after integer digits, so ".5" and "-.5" fail, and
            // any second separator fails.
            switch (parserState)
            {
                case ParserState.IntegerNoSign: return ParserState.PointNoSign;

                case ParserState.IntegerLeadingSign: return ParserState.PointLeadingSign;

                case ParserState.PointNoSign:
                case ParserState.DecimalNoSign:
                case ParserState.PointLeadingSign:
                case ParserState.DecimalLeadingSign: throw new FormatException("Not more than one decimal separator allowed.");

                case ParserState.Initial:
                case ParserState.LeadingWhitespace:
                case ParserState.LeadingSign: throw new FormatException("Decimal separator must be preceded by at least one integer place.");

                case ParserState.TrailingSign:
                case ParserState.TrailingWhitespace: throw new FormatException("No decimal separator allowed after trailing sign or whitespace.");

                default: throw new InvalidOperationException(parserState.ToString());
            }
        }

        /// <exception cref="FormatException">
        ///     <paramref name="abapString" /> has an invalid format, e.g. too many integer or
        ///     decimals places, or too many separators.
        /// </exception>
        public static decimal ToDecimal(in string abapString)
        {
            // Positions found by the scan: the first digit, the separator, and where the number
            // ends, which is the first trailing space or trailing sign. Null means the position
            // was not seen.
            int? integerStart = null,
                 decimalPoint  = null,
                 decimalEnd    = null;

            var  isPositive  = true;
            var state        = ParserState.Initial;
            var  stringLength = abapString.Length;

            int integerPlaces,
                decimalPlaces;

            for (var index = 0; stringLength > index; ++index)
            {
                var character = abapString[index];

                // Only FormatException is wrapped under a common message; an
                // InvalidOperationException from an unexpected state passes through unchanged.
                try
                {
                    switch (character)
                    {
                        case >= '0' and <= '9':
                            integerStart ??= index;
                            state        =   OnNumber(in state);
                            break;
                        // Whitespace:
                        case ' ':
                        {
                            state = OnWhitespace(in state);
                            // Only the first trailing space fixes decimalEnd; later spaces leave
                            // it unchanged.
                            if (ParserState.TrailingWhitespace == state)
                                decimalEnd ??= index;

                            break;
                        }

                        // Separator:
                        case ',' or '.':
                            decimalPoint = index;
                            state        = OnSeparator(in state);
                            break;

                        // Positive or negative signs:
                        case '-' or '+':
                        {
                            // The sign character decides the sign whether it is leading or
                            // trailing; "+" leaves the value positive.
                            if ('-' == character)
                                isPositive = false;

                            state = OnSign(in state);
                            if (ParserState.TrailingSign == state)
                                decimalEnd ??= index;

                            break;
                        }

                        default:
                            throw new FormatException($"Character {character} is not allowed.");
                    }
                }
                catch (FormatException exc)
                {
                    throw new FormatException("Error while parsing packed number.", exc);
                }
            }

            // Input with no digit, such as an empty string, only spaces, or a lone sign, fails
            // here.
            if (!integerStart.HasValue)
                throw new FormatException("At least one integer place is required.");

            // With no trailing sign or space, the number runs to the end of the string. With no
            // separator, the point sits at that end, so there are no decimals.
            decimalEnd   ??= stringLength;
            decimalPoint ??= decimalEnd;

            integerPlaces = decimalPoint.Value - integerStart.Value;

            // The separator itself is not counted; "12." gives decimalEnd 3 and decimalPoint 2, so
            // decimalPlaces is 0.
            decimalPlaces = decimalEnd.Value == decimalPoint.Value
                ? 0
                : decimalEnd.Value - 0x1 - decimalPoint.Value;

            // Exclude separator(s) and sign(s):
            var valueLength = integerPlaces + decimalPlaces;

            // These limits throw ArgumentOutOfRangeException rather than FormatException. They
            // keep every scale used below inside PlaceValue's -14 to 27 range.
            switch (valueLength)
            {
                case > 28:
                    throw new ArgumentOutOfRangeException(nameof(abapString), abapString, "Maximum supported total places is 28.");
            }

            switch (decimalPlaces)
            {
                case > 14:
                    throw new ArgumentOutOfRangeException(nameof(abapString), abapString, "Maximum allowed decimal places is 14.");
            }

            var unscaledDecimal = default(decimal);
            // Decremented before each digit, so the first digit gets the highest place. Example "
            // -12.50": integerStart 2, decimalPoint 4, decimalEnd 7, giving 2 integer and 2
            // decimal places. The digits take scales 1, 0, -1 and -2, which sums to 12.5.
            var scale           = checked((short)integerPlaces);

            for (var index = integerStart.Value; decimalEnd.Value > index; ++index)
            {
                if (decimalPoint.Value == index)
                    continue;

                --scale;

                var digit = checked((byte)(abapString[index] - '0'));

                if (0 < digit)
                    unscaledDecimal += digit * PlaceValue(in scale);
            }

            // Unfortunately there is no way to specify scale directly without precision limits. This should do the trick without using division.
            unscaledDecimal += decimal.Zero * PlaceValue(in scale);

            // The zero added at the final scale (-2 in the example) makes " -12.50" come back as
            // -12.50 rather than -12.5. The sign is applied last.
            return isPositive ? unscaledDecimal : -unscaledDecimal;
        }
    }
}
