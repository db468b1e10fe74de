using System;
using System.Globalization;
using Wellano.Common;

namespace ERPConnect
{
    /// <summary>
    ///     ABAP date structure.
    /// </summary>
    /// <remarks>
    ///     See <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/index.htm?file=abendatatypes_date.htm">ABAP
    ///         documentation</a> for more information.
    /// </remarks>
    public readonly struct AbapDate
    {
        /// <summary>
        ///     According to documentation minimum value is 0001-01-01 if not initial.
        /// </summary>
        private const ushort MinYear = 0x1;

        /// <summary>
        ///     According to documentation maximum value is 9999-12-31.
        /// </summary>
        private const ushort MaxYear = 0x270F;

        /// <summary>
        ///     1-12.
        /// </summary>
        private const byte MinMonth = 0x1;

        /// <summary>
        ///     1-12.
        /// </summary>
        private const byte MaxMonth = 0xC;

        /// <summary>
        /// Indexed by month number 1-12; slot 0 is padding so that month can index directly.
        /// </summary>
        private static readonly byte[] DaysInMonth365 =
        {
            0,
            31,
            28,
            31,
            30,
            31,
            30,
            31,
            31,
            30,
            31,
            30,
            31
        };

        /// <summary>
        /// Same layout as DaysInMonth365 but with 29 days in February, chosen by CheckDateRange for
        /// leap years.
        /// </summary>
        private static readonly byte[] DaysInMonth366 =
        {
            0,
            31,
            29,
            31,
            30,
            31,
            30,
            31,
            31,
            30,
            31,
            30,
            31
        };

        /// <summary>
        ///     According to documentation there were 10 unused dates in 1582-10 when switching from Julian and Gregorian calendar.
        /// </summary>
        /// <remarks>
        ///     See <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abenjulian_or_gregorian.htm">ABAP
        ///         Documentation</a> for more information.
        /// </remarks>
        private const ushort YearOfCalendarChange = 1582;

        internal static readonly JulianCalendar Julius = new JulianCalendar();
        internal static readonly GregorianCalendar Gregory13 = new GregorianCalendar();

        /// <summary>
        ///     Does the date belong to the Julian calendar?
        /// </summary>
        /// <returns><see langword="true" />, if up to and including 1582-10-04.</returns>
        /// <remarks>
        ///     See <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abenjulian_or_gregorian.htm">ABAP
        ///         Documentation</a> for more information about the actual calendar switch.
        /// </remarks>
        public static bool IsJulianDate(in ushort year, in byte month, in byte day) => YearOfCalendarChange == year
            ? 10 > month || (10 == month && 4 >= day)
            : YearOfCalendarChange > year;

        /// <summary>
        /// Built through the validating constructor, so 9999-12-31 is checked like any other date.
        /// </summary>
        public static AbapDate MaxValue { get; } = new AbapDate(MaxYear, MaxMonth, 0x1F);

        public static AbapDate MinValue { get; } = new AbapDate(0x1, 0x1, 0x1);
        /// <summary>
        /// The all-zero struct (year 0) bypasses the constructor; it stands for the initial
        /// "00000000" date and is never range-checked.
        /// </summary>
        public static AbapDate InitialValue { get; } = default;

        /// <summary>
        ///     The <see cref="DateTime" /> objects from cross-platform .NET UTC can handle this.
        /// </summary>
        public static AbapDate UtcToday()
        {
            // Only the date part is used; the year of DateTime is 1-9999, so the checked casts
            // below cannot overflow.
            var utcNow       = DateTime.UtcNow.Date;
            var currentYear  = checked((ushort)utcNow.Year);
            var currentMonth = checked((byte)utcNow.Month);
            var currentDay   = checked((byte)utcNow.Day);

            return new AbapDate(currentYear, currentMonth, currentDay);
        }

        public byte Day { get; }
        public byte Month { get; }
        public ushort Year { get; }

        /// <exception cref="ArgumentOutOfRangeException">Parameters that don't fall within the allowed date range.</exception>
        private static void CheckYearRange(in ushort year)
        {
            switch (year)
            {
                // Year 0 is rejected here, so the initial value can only come from default, never
                // from the constructor.
                case < AbapDate.MinYear:
                case > AbapDate.MaxYear:
                    throw new ArgumentOutOfRangeException(nameof(year), string.Format("Must be between {0} and {1} (inclusive). Actual value: {2}", MinYear, MaxYear, year));
                default: return;
            }
        }

        /// <exception cref="ArgumentOutOfRangeException">Parameters that don't fall within the allowed date range.</exception>
        private static void CheckMonthRange(in byte month)
        {
            switch (month)
            {
                case < AbapDate.MinMonth:
                case > AbapDate.MaxMonth:
                    throw new ArgumentOutOfRangeException(nameof(month), string.Format("Must be between {0} and {1} (inclusive). Actual value: {2}", MinMonth, MaxMonth, month));
                default: return;
            }
        }

        /// <exception cref="ArgumentOutOfRangeException">
        ///     Parameters that don't fall into a valid <see cref="AbapDate" />.<br />
        ///     Or 1582-10-05 to 1582-10-14 (inclusive) due to calendar change with skipping dates!
        /// </exception>
        /// <remarks>
        ///     The documentation says <see cref="YearOfCalendarChange" /> was the first <a
        ///         href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abenjulian_or_gregorian.htm">calendar
        ///         switch</a>.
        /// </remarks>
        internal static void CheckDateRange(in ushort year, in byte month, in byte day)
        {
            // The month must be checked first because it indexes the days table below; 13 would go
            // past the array.
            AbapDate.CheckMonthRange(in month);
            // IsLeapYear also validates the year range, so a year of 0 or above 9999 throws from
            // there.
            var monthThing = IsLeapYear(in year) ? DaysInMonth366 : DaysInMonth365;

            switch (day)
            {
                case < 0x1:
                // Upper bound depends on the month and leap year, e.g. 1900-02-29 fails
                // (Gregorian, not leap) but 1500-02-29 passes (Julian rule).
                case var _ when day > monthThing[month]:
                    throw new ArgumentOutOfRangeException(nameof(day), string.Format("Must be between 1 and {0} (inclusive). Actual value: {1}", monthThing[month], day));
            }


            switch (day)
            {
                // Rejects days 5-14 of 1582-10 only, the ten dates skipped at the calendar switch;
                // 1582-10-04 and 1582-10-15 stay valid.
                case > 4 when day < 0xF && YearOfCalendarChange == year && 0xA == month:
                    throw new ArgumentOutOfRangeException(nameof(day), "Date range 1582-10-05 to 1582-10-14 is invalid.");
                default: return;
            }
        }

        public static bool IsLeapYear(in ushort year)
        {
            AbapDate.CheckYearRange(in year);
            switch (year)
            {
                // Before 1582 the Julian rule applies: every fourth year is a leap year, so 1500
                // is one.
                case < AbapDate.YearOfCalendarChange: return (year % 4) == 0;

                // From 1582 on the Gregorian rule applies: 1900 is not a leap year, 2000 is.
                default: return (year % 4) == 0 && ((0 != (year % 100)) || (0 == (year % 400)));
            }
        }

        /// <exception cref="ArgumentOutOfRangeException">Parameters that don't fall within the allowed value range.</exception>
        public AbapDate(in ushort year, in byte month, in byte day)
        {
            AbapDate.CheckDateRange(in year, in month, in day);

            this.Year  = year;
            this.Month = month;
            this.Day   = day;
        }

        public override string ToString() => string.Format("{0:0000}{1:00}{2:00}", this.Year, this.Month, this.Day);

        /// <exception cref="FormatException">
        ///     <paramref name="abapString" /> does not represent a valid <see cref="AbapDate" />
        ///     or has precision higher than 0.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     Parameter <paramref name="abapString" /> not within the allowed
        ///     range.
        /// </exception>
        public static AbapDate Parse(in string abapString)
        {
            // The initial date is checked before the length and digit tests and returns the
            // default value without range validation.
            if ("00000000".Equals(abapString, StringComparison.Ordinal))
                return AbapDate.InitialValue;

            var length = abapString.Length;

            // A null string throws NullReferenceException here, not FormatException.
            if (8 != length) throw new FormatException();

            var c0 = abapString[0x0];
            var c1 = abapString[0x1];
            var c2 = abapString[0x2];
            var c3 = abapString[0x3];
            var c4 = abapString[0x4];
            var c5 = abapString[0x5];
            var c6 = abapString[0x6];
            var c7 = abapString[0x7];

            if (!(StringHelper.IsAsciiDigit(in c0) &&
                  StringHelper.IsAsciiDigit(in c1) &&
                  StringHelper.IsAsciiDigit(in c2) &&
                  StringHelper.IsAsciiDigit(in c3) &&
                  StringHelper.IsAsciiDigit(in c4) &&
                  StringHelper.IsAsciiDigit(in c5) &&
                  StringHelper.IsAsciiDigit(in c6) &&
                  StringHelper.IsAsciiDigit(in c7)))
                throw new FormatException();


            // Digits are combined by place, e.g. "20240131" gives year 2*1000+0+2*10+4 = 2024,
            // month 1, day 31.
            var year  = checked((ushort)((StringHelper.AsciiDigitToInt(in c0) * 0x3E8) + (StringHelper.AsciiDigitToInt(in c1) * 0x64) + (StringHelper.AsciiDigitToInt(in c2) * 10) + StringHelper.AsciiDigitToInt(in c3)));
            var month = checked((byte)((StringHelper.AsciiDigitToInt(in c4) * 10) + StringHelper.AsciiDigitToInt(in c5)));
            var day   = checked((byte)((StringHelper.AsciiDigitToInt(in c6) * 10) + StringHelper.AsciiDigitToInt(in c7)));

            // The constructor rejects values like month 13 or 1582-10-10 with
            // ArgumentOutOfRangeException after the format has passed.
            return new AbapDate(in year, in month, in day);
        }

        /// <returns>
        ///     <see langword="false" /> if the date does not fit into a <see cref="DateTime" />
        ///     caused by <a href="https://en.wikipedia.org/wiki/Julian_day">Julian</a> <a
        ///         href="https://en.wikipedia.org/wiki/Gregorian_calendar#Dates">Gregorian</a><br />
        ///     Date does not exist, or <see cref="DateTime" /> does not support dates between 0001-01-01 and
        ///     0001-01-02 (inclusive).
        /// </returns>
        public bool TryToDateTime(out DateTime? value)
        {
            var yearLocal  = this.Year;
            var monthLocal = this.Month;
            var dayLocal   = this.Day;

            switch (yearLocal)
            {
                // Year 0 only occurs for the initial value; it maps to null and counts as success.
                case 0x0:
                    value = null;
                    return true;
                // Julian 0001-01-01 and 0001-01-02 come before DateTime.MinValue once converted,
                // so they are reported as not representable.
                case 0x1 when 0x1 == monthLocal && 0x3 > dayLocal:
                    value = null;
                    return false;
                default:
                    // Dates up to 1582-10-04 are read as Julian so that the resulting DateTime
                    // matches the ABAP day.
                    Calendar calendar = AbapDate.IsJulianDate(in yearLocal, in monthLocal, in dayLocal) ? Julius : Gregory13;

                    value = new DateTime(this.Year, this.Month, this.Day, 0, 0, 0, 0, calendar, DateTimeKind.Utc);
                    return true;
            }
        }
    }
}
