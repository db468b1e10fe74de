/*
 * Holds a number as either a decimal or a double, never both: int, long and decimal inputs are
 * stored as decimal, and double is stored as double. The implicit conversions read back whichever
 * form is present and convert it as needed. TryParse chooses the form from the text. It tries
 * decimal first when any exponent fits decimal's range, and falls back to double otherwise.
 */
using System;
using System.Globalization;

namespace Wellano.Common
{
    internal readonly struct Number
    {
        private readonly decimal? decimalValue;
        private readonly double? doubleValue;

        public Number(int value) : this((long)value)
        {
        }

        public Number(long value) : this((decimal)value)
        {
        }

        public Number(decimal value)
        {
            doubleValue = null;
            decimalValue = value;
        }

        public Number(double value)
        {
            doubleValue = value;
            decimalValue = null;
        }

        public static implicit operator Number(int value)
        {
            return new Number(value);
        }

        public static implicit operator Number(double value)
        {
            return new Number(value);
        }

        public static implicit operator Number(decimal value)
        {
            return new Number(value);
        }

        public static implicit operator int(Number n)
        {
            // Both casts truncate toward zero and throw OverflowException when the result lies
            // outside int's range.
            return n.decimalValue.HasValue ? (int)n.decimalValue.Value : checked((int)n.doubleValue!.Value);
        }

        public static implicit operator decimal(Number n)
        {
            return n.decimalValue ?? (decimal)n.doubleValue!.Value;
        }

        public static implicit operator double(Number n)
        {
            return n.doubleValue ?? (double)n.decimalValue!.Value;
        }

        public override string ToString()
        {
            return ToString(null);
        }

        public string ToString(IFormatProvider format)
        {
            if (decimalValue.HasValue)
            {
                return decimalValue.Value.ToString(format);
            }

            return doubleValue!.Value.ToString(format);
        }

        public static bool TryParse(string? value, NumberStyles numberStyles, IFormatProvider? formatProvider, out Number? number)
        {
            // If the decimal parse fails here, for example on a mantissa too large for decimal,
            // the text still gets a double attempt below.
            if (IsExponentInDecimalRange(value))
            {
                if (decimal.TryParse(value, numberStyles, formatProvider, out decimal d))
                {
                    number = new Number(d);
                    return true;
                }
            }

            if (double.TryParse(value, numberStyles, formatProvider, out double v))
            {
                number = new Number(v);
                return true;
            }

            number = null;
            return false;
        }

        private static bool IsExponentInDecimalRange(string? str)
        {
            // decimal range ends at 7.92281625142643E28

            const int rangeSize = 29;
            var len = str?.Length ?? 0;

            // Strings shorter than 4 characters cannot hold a two-digit exponent, so they pass.
            if (len < 2 + rangeSize - 27)
            {
                return true;
            }

            var exponentStart = len;
            for (var i = len - 1; i >= 0; --i)
            {
                if (str![i] == 'e' || str[i] == 'E')
                {
                    // A sign after e or E is skipped and not weighed, so e-30 is rejected just
                    // like e+30 and goes to double parsing.
                    exponentStart = i + 1 < len && (str[i + 1] == '+' || str[i + 1] == '-') ? i + 2 : i + 1;
                    break;
                }
            }

            // With no e or E, exponentStart stays at len, which gives zero digits and a pass. Two
            // digits pass up to 28: "2.5E+28" reads '2' then '8' and returns true, while "1E29"
            // fails.
            var exponentDigits = len - exponentStart;

            if (exponentDigits > 2)
            {
                return false;
            }

            if (exponentDigits <= 1)
            {
                return true;
            }

            var tensDigit = str![exponentStart];
            if (tensDigit > '2')
            {
                return false;
            }

            if (tensDigit < '2')
            {
                return true;
            }

            var onesDigit = str[exponentStart + 1];
            return onesDigit <= '8';
        }
    }
}
