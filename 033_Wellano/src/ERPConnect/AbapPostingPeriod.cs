using System;
using Wellano.Common;

namespace ERPConnect
{
    /// <summary>
    ///     ABAP posting period structure.
    /// </summary>
    /// <remarks>
    ///     See
    ///     <a href="https://help.sap.com/doc/abapdocu_751_index_htm/7.51/en-US/abennumc_ntext_comborat.htm?file=abennumc_ntext_comborat.htm">ABAP
    ///         documentation</a> for more information.
    /// </remarks>
    public readonly struct AbapPostingPeriod
    {
        /// <summary>
        /// 9999-12 is the latest period; both bounds go through CheckDateRange.
        /// </summary>
        public static AbapPostingPeriod MaxValue { get; } = new AbapPostingPeriod(0x270F, 0xC);
        public static AbapPostingPeriod MinValue { get; } = new AbapPostingPeriod(1, 1);
        /// <summary>
        /// The zero struct stands for "000000" and is never validated.
        /// </summary>
        public static AbapPostingPeriod InitialValue { get; } = default;

        /// <returns>
        ///     The posting period of the current UTC date.
        /// </returns>
        /// <remarks>
        ///     The <see cref="DateTime" /> objects from cross-platform .NET UTC can handle this.
        /// </remarks>
        public static AbapPostingPeriod UtcToday()
        {
            var utcNow       = DateTime.UtcNow.Date;
            var currentYear  = checked((ushort)utcNow.Year);
            var currentMonth = checked((byte)utcNow.Month);

            return new AbapPostingPeriod(currentYear, currentMonth);
        }

        /// <returns>1-9999 (calendar).</returns>
        public ushort Year { get; }

        /// <returns>1-12 (calendar).</returns>
        public byte Month { get; }

        /// <exception cref="ArgumentOutOfRangeException">Parameters that don't fall within the allowed value range.</exception>
        public AbapPostingPeriod(in ushort year, in byte month)
        {
            // Day 1 is used only to validate year and month; every month has a day 1, and
            // 1582-10-01 is outside the skipped days.
            AbapDate.CheckDateRange(in year, in month, 0x1);

            this.Year  = year;
            this.Month = month;
        }

        public override string ToString() => string.Format("{0:0000}{1:00}", this.Year, this.Month);

        /// <exception cref="FormatException">
        ///     <paramref name="abapString" /> does not represent a valid <see cref="AbapPostingPeriod" />
        ///     or has precision higher than 0.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     Parameter <paramref name="abapString" /> not within the allowed
        ///     range.
        /// </exception>
        public static AbapPostingPeriod Parse(in string abapString)
        {
            if ("000000".Equals(abapString, StringComparison.Ordinal))
                return AbapPostingPeriod.InitialValue;

            var length = abapString.Length;

            if (6 != length) throw new FormatException();

            var c0 = abapString[0x0];
            var c1 = abapString[0x1];
            var c2 = abapString[0x2];
            var c3 = abapString[0x3];
            var c4 = abapString[0x4];
            var c5 = abapString[0x5];

            if (!(StringHelper.IsAsciiDigit(in c0) &&
                  StringHelper.IsAsciiDigit(in c1) &&
                  StringHelper.IsAsciiDigit(in c2) &&
                  StringHelper.IsAsciiDigit(in c3) &&
                  StringHelper.IsAsciiDigit(in c4) && StringHelper.IsAsciiDigit(in c5)))
                throw new FormatException();

            // E.g. "202403" gives year 2024 and month 3.
            var year  = checked((ushort)((StringHelper.AsciiDigitToInt(in c0) * 0x3E8) + (StringHelper.AsciiDigitToInt(in c1) * 0x64) + (StringHelper.AsciiDigitToInt(in c2) * 10) + StringHelper.AsciiDigitToInt(in c3)));
            var month = checked((byte)((StringHelper.AsciiDigitToInt(in c4) * 10) + StringHelper.AsciiDigitToInt(in c5)));

            return new AbapPostingPeriod(in year, in month);
        }

        /// <returns>
        ///     <see langword="null" /> if <see cref="Year" /> is 0.
        /// </returns>
        public DateTime? ToDateTime() =>
            0x0 == this.Year ? null : new DateTime(this.Year, this.Month, 1, 0, 0, 0, 0, DateTimeKind.Utc);
    }
}
