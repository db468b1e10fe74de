/*
 * Converts the text form of ABAP field values into .NET values. Parse picks a parser by AbapType,
 * and each typed parser rejects null or empty input before handing the string to a framework
 * parser using the invariant culture, or to the ABAP helper types. Character-like types stay
 * strings, integers are narrowed from a shared 64-bit parse, and native time stamps go to
 * AbapTimestamp. The class keeps no state.
 */
namespace ERPConnect;

using System;
using System.Globalization;
using Wellano.Common;

public static class AbapString
{
	
	/// <summary>
	/// The unsigned styles allow only surrounding whitespace, so " 42 " parses to 42, while "-1" or
	/// "+1" throws FormatException.
	/// </summary>
	public static int ParseUnsignedInteger(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullOrEmptyException(nameof(value));
		}
		else
		{
			return int.Parse(value, UnsignedIntegerStyles, CultureInfo.InvariantCulture);
		}
	}
	
	/// <summary>
	/// Trailing signs are accepted, so "123-" yields -123; values beyond the long range throw
	/// OverflowException.
	/// </summary>
	public static long ParseSignedInteger(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullOrEmptyException(nameof(value));
		}
		else
		{
			return long.Parse(value, SignedIntegerStyles, CultureInfo.InvariantCulture);
		}
	}
	
	public static decimal ParseSignedNumericCharacter(in string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullOrEmptyException(nameof(value));
		}
		else
		{
			return AbapSignedNumericCharacter.ToDecimal(in value);
		}
	}
	
	public static decimal ParsePackedNumber(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullOrEmptyException(nameof(value));
		}
		else
		{
			return AbapPackedNumber.ToDecimal(in value);
		}
	}
	
	public static double ParseFloatingPoint(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullOrEmptyException(nameof(value));
		}
		else
		{
			// Fliesskommazahlen haben immer einen Dezimalpunkt. Teilweise wird von SAP
			// aber ein Komma zurückgegeben. Wir ersetzen hiermit der Einheitlichkeit
			// wegen zunächst alle Kommas durch Punkte.
			value = value.Replace(',', '.');

			// After the comma swap, "1,5E3" becomes "1.5E3" and parses to 1500; exponents and
			// signs on either side are allowed.
			return double.Parse(value, FloatingPointStyles, CultureInfo.InvariantCulture);
		}
	}
	
	public static byte[] ParseByteSequence(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullOrEmptyException(nameof(value));
		}
		else
		{
			// Führende und Nachlaufende Leerzeichen abschneiden:
			value = value.Trim();
			return value.ParseHexString();
		}
	}
	
	public static bool ParseBoolean(string value)
	{
		if (value == null)
			throw new ArgumentNullException(nameof(value));

		if (value.Length > 1)
			throw new ArgumentOutOfRangeException(nameof(value), value, "maximum length is 1");

		// An empty string or a single space means false, and any other single character, such as
		// "X", means true.
		return value.Length != 0 && value[0] != ' ';
	}
	
	public static bool TryParseTime(string value, out TimeSpan timeSpanVal)
	{
		timeSpanVal = TimeSpan.Zero;
		// The input must be exactly six characters in HHMMSS form, and NumberStyles.None rejects
		// signs and whitespace, so "235959" gives 23:59:59 while "23 59 " fails. Hours above 23,
		// or minutes or seconds above 59, return false with timeSpanVal left at zero.
		if (value.Length != 6)
		{
			return false;
		}

		if(!Int32.TryParse(value.Substring(0, 2), NumberStyles.None, CultureInfo.InvariantCulture, out int hour))
		{
			return false;
		}

		if(hour < 0 || hour > 23)
		{
			return false;
		}

		if(!Int32.TryParse(value.Substring(2, 2), NumberStyles.None, CultureInfo.InvariantCulture, out int minute))
		{
			return false;
		}
		if(minute < 0 || minute > 59)
		{
			return false;
		}

		if(!Int32.TryParse(value.Substring(4, 2), NumberStyles.None, CultureInfo.InvariantCulture, out int second))
		{
			return false;
		}
		if (second < 0 || second > 59)
		{
			return false;
		}

		try
		{
			timeSpanVal = new TimeSpan(hour, minute, second);
		}
		catch(Exception)
		{
			return false;
		}

		return true;
	}
	
	public static object Parse(string value, AbapType abapType)
	{
		if (value == null)
		{
			throw new ArgumentNullException(nameof(value));
		}

		// Empty input is not rejected here. Character-like types return an empty string and
		// NativeTimeStamp yields AbapTimestamp.InitialValue, while the numeric and byte types
		// throw from their parsers.
		switch (abapType)
		{
			case AbapType.CharacterString:
			case AbapType.NumericCharacterString:
			case AbapType.Date:
			case AbapType.Time:
			case AbapType.CharacterStringOfVariableLength:
			case AbapType.PostingPeriod:
				return value.TrimEndSpace();
			case AbapType.PackedNumber:
			case AbapType.DecimalTimeStampSeconds:
			case AbapType.DecimalTimeStampTicks:
				return AbapString.ParsePackedNumber(value);
			case AbapType.FourByteInteger:
				// Smaller integer types reuse the 64-bit parse and narrow it with checked casts,
				// so "40000" for TwoByteInteger throws OverflowException rather than wrapping.
				return checked((int)AbapString.ParseSignedInteger(value));
			case AbapType.FloatingPoint:
				return AbapString.ParseFloatingPoint(value);
			case AbapType.ByteSequence:
			case AbapType.ByteSequenceOfVariableLength:
				return AbapString.ParseByteSequence(value);
			case AbapType.TwoByteInteger:
				return checked((short)AbapString.ParseSignedInteger(value));
			case AbapType.OneByteInteger:
				// OneByteInteger goes through the unsigned parser, so any sign is a
				// FormatException and values above 255 overflow.
				return checked((byte)AbapString.ParseUnsignedInteger(value));
			case AbapType.EightByteInteger:
				return AbapString.ParseSignedInteger(value);
			case AbapType.NativeTimeStamp:
				return AbapTimestamp.Parse(value);
			default:
				throw new ArgumentOutOfRangeException(nameof(abapType));
		}
	}
	
	public static string ReplaceStar(string value, string starReplacement)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentNullOrEmptyException(nameof(value));
		}
		
		// Only a leading star is replaced: "*ABC" with "X" gives "XABC", while "A*BC" is returned
		// unchanged.
		if (value[0] == '*')
			return starReplacement + value.Substring(1);
		else
			return value;
	}

	private const NumberStyles UnsignedIntegerStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
	private const NumberStyles SignedIntegerStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign;
	private const NumberStyles PackedNumberStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint;
	private const NumberStyles FloatingPointStyles = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingSign | NumberStyles.AllowTrailingWhite;
}
