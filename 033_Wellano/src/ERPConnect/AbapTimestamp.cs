/*
 * Represents an ABAP date-time as one unsigned count of 100-nanosecond ticks, with Year, Month,
 * Day and Time derived from it on construction. Ticks 0 is the initial value, with all fields
 * zero. Every real moment is stored as its tick offset from year 1 plus one, so each conversion
 * back first subtracts that one. Days are counted on a continuous Julian scheme: below
 * ChangeOfCalendars the fields come straight from that count, and later ones are converted through
 * AbapDate.Julius and DateTime. Equality, ordering and hashing use Ticks only.
 */
namespace ERPConnect;

using System;
using Wellano.Common;

public readonly struct AbapTimestamp : IComparable, IComparable<AbapTimestamp>, IEquatable<AbapTimestamp>
{
	public static AbapTimestamp MaxValue { get; }
	
	public static AbapTimestamp MinValue { get; }
	
	public static AbapTimestamp InitialValue => cv;
	
	/// <summary>
	/// The date comes from AbapDate.UtcToday and the time of day is zero.
	/// </summary>
	public static AbapTimestamp UtcToday()
	{
		AbapDate utcToday = AbapDate.UtcToday();

		ushort abapYear = utcToday.Year;
		byte abapMonth = utcToday.Month;
		byte abapDay = utcToday.Day;
		return new AbapTimestamp(in abapYear, in abapMonth, in abapDay);
	}
	
	public static AbapTimestamp UtcNow()
	{
		DateTime todayNow = DateTime.UtcNow;

		ushort parsedYear = checked((ushort)todayNow.Year);
		byte parsedMonth = checked((byte)todayNow.Month);
		byte parsedDay = checked((byte)todayNow.Day);
		TimeSpan abapTime = todayNow.TimeOfDay;
		return new AbapTimestamp(in parsedYear, in parsedMonth, in parsedDay, in abapTime);
	}
	
	public int CompareTo(AbapTimestamp other)
	{
		return Ticks.CompareTo(other.Ticks);
	}
	
	/// <summary>
	/// A null argument sorts before every timestamp, and any other type throws ArgumentException.
	/// </summary>
	public int CompareTo(object obj)
	{
		if (obj == null)
		{
			return 1;
		}

		if (obj is not AbapTimestamp d)
		{
			throw new ArgumentException("Must be of same type", nameof(obj));
		}

		return CompareTo(d);
	}
	
	public bool Equals(AbapTimestamp other)
	{
		return Ticks == other.Ticks;
	}
	
	public override bool Equals(object obj)
	{
		if (obj is AbapTimestamp d)
		{
			return Equals(d);
		}

		return false;
	}
	
	public override int GetHashCode()
	{
		return Ticks.GetHashCode();
	}
	
	/// <summary>
	/// Separates date and time with 'T', whereas Parse expects a space at that position.
	/// </summary>
	public override string ToString()
	{
		return $"{this.Year:0000}-{this.Month:00}-{this.Day:00}T{this.Time:hh\\:mm\\:ss\\.fffffff}";
	}
	
	private static void GetDatePart(in ulong ticks, out ushort outYear, out byte outMonth, out byte outDay)
	{
		// Ticks 0 maps to year, month and day 0 instead of to the first day of year 1.
		if (ticks == 0)
		{
			outYear = 0;
			outMonth = 0;
			outDay = 0;
		}
		else
		{
			// Removes the offset of one added by ToTicks, so Ticks 1 becomes day 0, which is year
			// 1, month 1, day 1.
			ulong ticksWithoutStartOffset = checked(ticks - 1);
			if (ChangeOfCalendars > ticksWithoutStartOffset)
			{
				GetDatePartJulian(in ticksWithoutStartOffset, out outYear, out outMonth, out outDay);
			}
			else
			{
				GetDatePartGregorian(in ticksWithoutStartOffset, out outYear, out outMonth, out outDay);
			}
		}
	}
	
	private static void GetDatePartJulian(in ulong ticks, out ushort outYear, out byte outMonth, out byte outDay)
	{
		int allDays = checked((int)(ticks / TicksPerDay));
		int fourYearCycles = allDays / 1461;
		allDays = checked(allDays - fourYearCycles * 1461);
		int yearInCycle = allDays / 365;
		// For allDays 1460, the last day of a 1461-day cycle, 1460 / 365 is 4. It is clamped to 3,
		// so the day lands on year 4, month 12, day 31 rather than in a fifth year.
		if (4 == yearInCycle)
		{
			yearInCycle = 3;
		}

		ushort year = checked((ushort)(fourYearCycles * 4 + yearInCycle + 1));
		outYear = year;
		allDays = checked(allDays - yearInCycle * 365);
		ushort[] daysToMonth = ((year % 4 == 0) ? DaysToMonth366 : DaysToMonth365);
		byte month = 0;
		// Advances past every cumulative month start not greater than the day of year, and the
		// final table entry, the year length, ends the loop. Day 59 of a common year gives month
		// 3, day 1.
		while (allDays >= daysToMonth[month])
		{
			month = checked((byte)(month + 1));
		}

		outMonth = month;
		outDay = checked((byte)(allDays - daysToMonth[month - 1] + 1));
	}
	
	private static void GetDatePartGregorian(in ulong ticks, out ushort outYear, out byte outMonth, out byte outDay)
	{
		GetDatePartJulian(in ticks, out ushort year, out byte month, out byte day);
		// The Julian fields are read as a date in the AbapDate.Julius calendar, and DateTime
		// returns the matching Gregorian year, month and day.
		DateTime dateTime = new DateTime(year, month, day, AbapDate.Julius);
		outYear = checked((ushort)dateTime.Year);
		outMonth = checked((byte)dateTime.Month);
		outDay = checked((byte)dateTime.Day);
	}
	
	private static TimeSpan GetTime(in ulong ticks)
	{
		if (ticks == 0)
		{
			return new TimeSpan(0L);
		}
		else
		{
			return new TimeSpan((long)((ticks - 1) % TicksPerDay));
		}
	}
	
	public AbapTimestamp AddTicks(in long ticks)
	{
		// A result below zero throws, and a result above MaxTicks is rejected by the tick
		// constructor. Subtracting exactly Ticks yields the initial value.
		long totalTicks = checked((long)this.Ticks + ticks);
		if (0 > totalTicks)
		{
			throw new ArgumentOutOfRangeException(nameof(ticks), ticks, "Cannot subtract more than total ticks.");
		}
		
		ulong newTicks = (ulong)totalTicks;
		return new AbapTimestamp(in newTicks);
	}
	
	public AbapTimestamp AddDays(in int days)
	{
		// Each unit is turned into ticks with a checked multiply, so very large counts throw
		// OverflowException before AddTicks runs.
		long dayTicks = checked((long)TicksPerDay * days);
		return this.AddTicks(in dayTicks);
	}
	
	public AbapTimestamp AddHours(in int hours)
	{
		long hourTicks = checked((long)TicksPerHour * hours);
		return this.AddTicks(in hourTicks);
	}
	
	public AbapTimestamp AddMinutes(in long minutes)
	{
		long minuteTicks = checked((long)TicksPerMinute * minutes);
		return this.AddTicks(in minuteTicks);
	}
	
	public AbapTimestamp AddSeconds(in long seconds)
	{
		long secondTicks = checked((long)TicksPerSecond * seconds);
		return this.AddTicks(in secondTicks);
	}
	
	public static AbapTimestamp operator +(AbapTimestamp a, AbapTimestamp b)
	{
		// Raw Ticks are combined with checked ulong arithmetic: b greater than a throws
		// OverflowException on subtraction, and sums above MaxTicks are rejected by the
		// constructor.
		ulong ticks = checked(a.Ticks + b.Ticks);
		return new AbapTimestamp(in ticks);
	}
	
	public static AbapTimestamp operator -(AbapTimestamp a, AbapTimestamp b)
	{
		ulong ticks = checked(a.Ticks - b.Ticks);
		return new AbapTimestamp(in ticks);
	}
	
	public static bool operator ==(AbapTimestamp a, AbapTimestamp b)
	{
		return a.Ticks == b.Ticks;
	}
	
	public static bool operator !=(AbapTimestamp a, AbapTimestamp b)
	{
		return !(a == b);
	}
	
	public static bool operator >(AbapTimestamp a, AbapTimestamp b)
	{
		return a.Ticks > b.Ticks;
	}
	
	public static bool operator <(AbapTimestamp a, AbapTimestamp b)
	{
		return a.Ticks < b.Ticks;
	}

	/// <summary>
	/// This is the tick count, after the offset of one is removed, at which date fields switch from
	/// direct Julian arithmetic to Gregorian conversion.
	/// </summary>
	private const ulong ChangeOfCalendars = 499164768000000000uL;

	private const ulong TicksPerMicrosecond = 10uL;

	private const ulong TicksPerMillisecond = 10000uL;

	private const ulong TicksPerSecond = 10000000uL;

	private const ulong TicksPerMinute = 600000000uL;

	private const ulong TicksPerHour = 36000000000uL;

	private const ulong TicksPerDay = 864000000000uL;

	private const ushort DaysPerYear = 365;

	private const ushort DaysPer4Years = 1461;

	private const ulong MaxTicks = 3155380704000000000uL;

	/// <summary>
	/// Holds the days before each month in a common year; index 12 holds the length of the year and
	/// stops the month search.
	/// </summary>
	private static readonly ushort[] DaysToMonth365 = new ushort[13]
	{
		0, 31, 59, 90, 120, 151, 181, 212, 243, 273,
		304, 334, 365
	};

	private static readonly ushort[] DaysToMonth366 = new ushort[13]
	{
		0, 31, 60, 91, 121, 152, 182, 213, 244, 274,
		305, 335, 366
	};

	private static readonly AbapTimestamp cv = default;

	/// <summary>
	/// Static field initializers run before this body. MinValue uses Ticks 1, the first moment that
	/// is not the initial value.
	/// </summary>
	static AbapTimestamp()
	{
		MaxValue = new AbapTimestamp(MaxTicks);
		MinValue = new AbapTimestamp(1);
	}

	public byte Day { get; }

	public byte Month { get; }

	public ushort Year { get; }

	public TimeSpan Time { get; }

	public ulong Ticks { get; }
	
	public AbapTimestamp(in ulong ticks)
	{
		// Values above MaxTicks throw, while zero is allowed and becomes the initial value.
		if (3155380704000000000uL < ticks)
		{
			throw new
#pragma warning disable S3928
ArgumentOutOfRangeException(nameof(ticks), $"Ticks must be less or equal than {3155380704000000000uL}");
#pragma warning restore S3928
		}

		Ticks = ticks;
		GetDatePart(in ticks, out var outYear, out var outMonth, out var outDay);
		Year = outYear;
		Month = outMonth;
		Day = outDay;
		Time = GetTime(in ticks);
	}
	
	public static AbapTimestamp FromPackedNumber(in decimal packedNumber)
	{
		if (decimal.Zero == packedNumber)
		{
			return InitialValue;
		}

		if (packedNumber < 10101000000m || packedNumber > 99991231235959.9999999m)
		{
			var specialErrorMessage = "Value must be between 10101000000 and 99991231235959.9999999 (inclusive)";
			throw new ArgumentOutOfRangeException(nameof(packedNumber), packedNumber, specialErrorMessage);
		}

		// Fields are peeled off by decimal place: the lower bound 10101000000 gives year 1 with
		// remainder 101000000, then month 1 with remainder 1000000, then day 1 and a time of 0.
		// The fraction times 10^7 gives ticks, so .5 adds 5000000.
		ulong remainder = (ulong)packedNumber;
		uint fractionTicks = (uint)((packedNumber - (decimal)remainder) * 10000000m);
		ushort year = checked((ushort)(remainder / 10000000000uL));
		remainder = checked(remainder - (ulong)year * 10000000000uL);
		byte month = checked((byte)(remainder / 100000000uL));
		remainder = checked(remainder - month * 100000000u);
		byte day = checked((byte)(remainder / 1000000uL));
		remainder = checked(remainder - (uint)(day * 1000000));
		byte hour = checked((byte)(remainder / 10000uL));
		remainder = checked(remainder - (uint)(hour * 10000));
		byte minute = checked((byte)(remainder / 100uL));
		remainder = checked(remainder - (uint)(minute * 100));
		byte second = checked((byte)remainder);
		TimeSpan time = new TimeSpan(hour, minute, second) + new TimeSpan(fractionTicks);
		return new AbapTimestamp(in year, in month, in day, in time);
	}
	
	public AbapTimestamp(in ushort year, in byte month, in byte day)
		: this(in year, in month, in day, in TimeSpan.Zero)
	{
	}
	
	public AbapTimestamp(in ushort year, in byte month, in byte day, in TimeSpan time)
	{
		AbapDate.CheckDateRange(in year, in month, in day);
		// A time of 24 hours or more would spill into days, which the date fields already carry,
		// so it is rejected.
		if (time.Days != 0)
		{
			throw new ArgumentException("Cannot express one or more days", nameof(time));
		}

		Year = year;
		Month = month;
		Day = day;
		Time = time;
		Ticks = ToTicks(in year, in month, in day, in time);
	}
	
	private static ulong ToTicks(in ushort year, in byte month, in byte day, in TimeSpan time)
	{
		int totalDays;
		// Julian dates are counted directly. For year 5, month 3, day 1, previousYears is 4,
		// giving 1460 + 1 + 59 + 0 = 1520 days, which GetDatePartJulian maps back to the same
		// date.
		if (AbapDate.IsJulianDate(in year, in month, in day))
		{
			ushort[] daysToMonth = ((year % 4 == 0) ? DaysToMonth366 : DaysToMonth365);
			int previousYears = checked(year - 1);
			totalDays = checked(previousYears * 365 + previousYears / 4 + daysToMonth[month - 1] + day - 1);
		}
		else
		{
			// Later dates are built as Gregorian DateTime values and re-expressed as a Julius year
			// and day of year, which keeps one continuous day count across the calendar change.
			DateTime gregorianDate = new DateTime(year, month, day);
			int dayOfYear = AbapDate.Julius.GetDayOfYear(gregorianDate);
			int previousYears = checked(AbapDate.Julius.GetYear(gregorianDate) - 1);
			totalDays = checked(previousYears * 365 + previousYears / 4 + dayOfYear - 1);
		}

		ulong dayTicks = checked((ulong)totalDays * 864000000000uL);
		TimeSpan timeSpan = time;
		// The final + 1 keeps Ticks 0 free for the initial value.
		return checked(dayTicks + (ulong)timeSpan.Ticks + 1);
	}
	
	public static AbapTimestamp Parse(in string abapString)
	{
		if (string.IsNullOrEmpty(abapString))
		{
			return InitialValue;
		}

		int length = abapString.Length;
		// Only the 27-character layout yyyy-MM-dd HH:mm:ss.fffffff is accepted, with a space
		// between date and time; null or empty returned the initial value above.
		if (27 != length)
		{
			throw new FormatException();
		}

		char year1 = abapString[0];
		char year2 = abapString[1];
		char year3 = abapString[2];
		char year4 = abapString[3];
		char dash1 = abapString[4];
		char month1 = abapString[5];
		char month2 = abapString[6];
		char dash2 = abapString[7];
		char day1 = abapString[8];
		char day2 = abapString[9];
		char separator = abapString[10];
		char hour1 = abapString[11];
		char hour2 = abapString[12];
		char colon1 = abapString[13];
		char minute1 = abapString[14];
		char minute2 = abapString[15];
		char colon2 = abapString[16];
		char second1 = abapString[17];
		char second2 = abapString[18];
		char dot = abapString[19];
		char fraction1 = abapString[20];
		char fraction2 = abapString[21];
		char fraction3 = abapString[22];
		char fraction4 = abapString[23];
		char fraction5 = abapString[24];
		char fraction6 = abapString[25];
		char fraction7 = abapString[26];

		bool isValid = StringHelper.IsAsciiDigit(in year1) && StringHelper.IsAsciiDigit(in year2) && StringHelper.IsAsciiDigit(in year3) && StringHelper.IsAsciiDigit(in year4)
			&& '-' == dash1
			&& StringHelper.IsAsciiDigit(in month1) && StringHelper.IsAsciiDigit(in month2)
			&& '-' == dash2
			&& StringHelper.IsAsciiDigit(in day1) && StringHelper.IsAsciiDigit(in day2)
			&& ' ' == separator
			&& StringHelper.IsAsciiDigit(in hour1) && StringHelper.IsAsciiDigit(in hour2)
			&& ':' == colon1
			&& StringHelper.IsAsciiDigit(in minute1) && StringHelper.IsAsciiDigit(in minute2)
			&& ':' == colon2
			&& StringHelper.IsAsciiDigit(in second1) && StringHelper.IsAsciiDigit(in second2)
			&& '.' == dot
			&& StringHelper.IsAsciiDigit(in fraction1) && StringHelper.IsAsciiDigit(in fraction2) && StringHelper.IsAsciiDigit(in fraction3) && StringHelper.IsAsciiDigit(in fraction4)
			&& StringHelper.IsAsciiDigit(in fraction5) && StringHelper.IsAsciiDigit(in fraction6) && StringHelper.IsAsciiDigit(in fraction7);
		if (!isValid)
		{
			throw new FormatException();
		}

		// Characters are only checked to be digits. Month and day go to AbapDate.CheckDateRange
		// through the constructor, and hour 24 or more throws ArgumentException there.
		ushort abapYear = checked((ushort)(StringHelper.AsciiDigitToInt(in year1) * 1000 + StringHelper.AsciiDigitToInt(in year2) * 100 + StringHelper.AsciiDigitToInt(in year3) * 10 + StringHelper.AsciiDigitToInt(in year4)));
		byte abapMonth = checked((byte)(StringHelper.AsciiDigitToInt(in month1) * 10 + StringHelper.AsciiDigitToInt(in month2)));
		byte abapDay = checked((byte)(StringHelper.AsciiDigitToInt(in day1) * 10 + StringHelper.AsciiDigitToInt(in day2)));
		int hours = checked(StringHelper.AsciiDigitToInt(in hour1) * 10 + StringHelper.AsciiDigitToInt(in hour2));
		int minutes = checked(StringHelper.AsciiDigitToInt(in minute1) * 10 + StringHelper.AsciiDigitToInt(in minute2));
		int seconds = checked(StringHelper.AsciiDigitToInt(in second1) * 10 + StringHelper.AsciiDigitToInt(in second2));
		// The seven fractional digits are 100-nanosecond ticks, so .1234567 adds 1234567 ticks.
		int fractionTicks = checked(StringHelper.AsciiDigitToInt(in fraction1) * 1000000 + StringHelper.AsciiDigitToInt(in fraction2) * 100000 + StringHelper.AsciiDigitToInt(in fraction3) * 10000 + StringHelper.AsciiDigitToInt(in fraction4) * 1000 + StringHelper.AsciiDigitToInt(in fraction5) * 100 + StringHelper.AsciiDigitToInt(in fraction6) * 10 + StringHelper.AsciiDigitToInt(in fraction7));
		TimeSpan time = new TimeSpan(hours, minutes, seconds) + new TimeSpan(fractionTicks);
		return new AbapTimestamp(in abapYear, in abapMonth, in abapDay, in time);
	}
	
	public bool TryToDateTime(out DateTime? value)
	{
		// The initial value converts to null and still counts as success.
		if (Ticks == 0)
		{
			value = null;
			return true;
		}

		AbapDate abapDate;
		ushort year = Year;
		byte month = Month;
		byte day = Day;
		abapDate = new AbapDate(in year, in month, in day);
		bool converted = abapDate.TryToDateTime(out var date);
		// If AbapDate cannot convert, the date and therefore the result are null, and false is
		// returned.
		DateTime? dateTimeDate = (converted ? date : null);
		TimeSpan time = Time;
		value = dateTimeDate + time;
		return converted;
	}
}
