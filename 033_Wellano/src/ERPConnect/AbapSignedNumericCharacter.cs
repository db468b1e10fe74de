/*
 * Converts an ABAP numeric string that begins with a sign marker into a whole decimal number. Each
 * digit after the marker is weighted by PlaceValue according to its distance from the end of the
 * string. A '/' marker negates the result and also makes each digit be read as its nines
 * complement.
 */
using System;
using Wellano.Common;

namespace ERPConnect
{
    /// <summary>
    ///     ABAP formats <i>Numeric Character Strings</i> and <i>Numeric Text</i>.
    /// </summary>
    /// <remarks>
    ///     See
    ///     <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abennumc_ntext_comborat.htm?file=abennumc_ntext_comborat.htm">ABAP
    ///         documentation</a> for more information.
    /// </remarks>
    public static class AbapSignedNumericCharacter
    {
        /// <summary>
        /// Weight of a digit that many places from the right. Indexes 0 to 0x13 are the powers of
        /// ten written out, and indexes outside 0 to 0x1C throw.
        /// </summary>
        private static decimal PlaceValue(in short index) => index switch
        {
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
            0x1C => new decimal(268435456, 1042612833, 542101086, false, 0),
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="abapString" /> is to long or too short.</exception>
        /// <exception cref="ArgumentException">If an invalid sign value is encountered.</exception>
        public static decimal ToDecimal(in string abapString)
        {
            var stringLength = abapString.Length;

            // The marker plus at least one digit is needed. The 29-character limit leaves at most
            // 28 digits, whose highest place, 27, is within PlaceValue.
            if (2 > stringLength)
                throw new ArgumentOutOfRangeException(nameof(abapString), abapString, "Minimum allowed length is 2 characters.");

            if (29 < stringLength)
                throw new ArgumentOutOfRangeException(nameof(abapString), abapString, "Maximum supported length is 29 characters.");

            var signRead    = abapString[0x0];
            // '0' marks a positive value and '/' a negative one. Any other first character, '+'
            // and '-' included, throws ArgumentException.
            var isPositive = signRead switch
            {
                '/' => false,
                '0' => true,
                _   => throw new ArgumentException($"Invalid sign: '{signRead}'")
            };

            var result = default(decimal);

            for (var index = 0x1; stringLength > index; ++index)
            {
                var character = abapString[index];

                switch (character)
                {
                    case < '0' or > '9':
                        throw new ArgumentException("Only characters 0-9 are allowed.");
                }

                // Negative values store each digit as its nines complement. Example: "/987" gives
                // digits 0, 1, 2 and the result -12, while "0123" gives 123.
                var digit = isPositive ? character - '0' : '9' - character;
                // Distance from the last character, so the final digit has place 0.
                var scale = checked((short)(stringLength - index - 0x1));
                result += digit * AbapSignedNumericCharacter.PlaceValue(in scale);
            }

            // Every weight used has scale 0, so the result is always a whole number.
            return isPositive ? result : -result;
        }
    }
}
