/*
 * Turns the positional string parameters of a format definition into typed settings for reading
 * and writing dates, numbers and time spans. Each CreateFrom starts from fixed defaults and
 * overrides a field only when the matching position is present and usable, so a null or short
 * array gives all defaults. The input settings accept only listed values and drop anything else,
 * while the output settings take most strings as given.
 */
namespace Obdenix.Designer
{
	public class FormatDefInputDateTimeInfo
	{
		public string Format { get; set; }
		/// <summary>
		/// True when Format is null, empty or whitespace, which is what CreateFrom produces when
		/// the first parameter is missing or empty.
		/// </summary>
		public bool IsAutomatedDetectionDefined
		{
			get { return Format.IsNullOrWhiteSpace(); }
		}

		public static FormatDefInputDateTimeInfo CreateFrom(params string[] parameters)
		{
			var format = string.Empty; // eg. yyyy-MM-dd HH:mm

			if ((parameters != null) && (parameters.Length > 0))
			{
				if (parameters[0].Length > 0) format = parameters[0];
			}

			return new FormatDefInputDateTimeInfo()
			{
				Format = format
			};
		}
	}
	public class FormatDefInputNumberInfo
	{
		public string DecimalSeparator { get; set; }

		public static FormatDefInputNumberInfo CreateFrom(params string[] parameters)
		{
			var decimalSeparator = "."; // "." or ",";

			if ((parameters != null) && (parameters.Length > 0))
			{
				if (parameters[0].Length > 0)
				{
					var ds = parameters[0];
					// Any value other than exactly "." or ",", such as ";" or " . ", is ignored
					// and the default stays.
					if ((ds == ".") || (ds == ",")) decimalSeparator = ds;
				}
			}

			return new FormatDefInputNumberInfo()
			{
				DecimalSeparator = decimalSeparator
			};
		}
	}
	public class FormatDefInputTimeSpanInfo
	{
		public const string FormatDays = "xd";
		public const string FormatHours = "xh";
		public const string FormatMinutes = "xm";
		public const string FormatSeconds = "xs";

		public string Format { get; set; }

		public static FormatDefInputTimeSpanInfo CreateFrom(params string[] parameters)
		{
			var format = FormatDays;  // xd, xh, xm, xs

			if ((parameters != null) && (parameters.Length > 0))
			{
				if (parameters[0].Length > 0)
				{
					var s = parameters[0];
					// The comparison is exact and case-sensitive, so "XD" falls back to xd.
					if ((s == FormatDays) || (s == FormatHours) || (s == FormatMinutes) || (s == FormatSeconds)) format = s;
				}
			}

			return new FormatDefInputTimeSpanInfo()
			{
				Format = format
			};
		}
	}
	public class FormatDefOutputDateTimeInfo
	{
		public string Format { get; set; }
		public string LanguageTag { get; set; }

		public static FormatDefOutputDateTimeInfo CreateFrom(params string[] parameters)
		{
			var format = string.Empty; // eg. yyyy-MM-dd HH:mm
			var lang = string.Empty; // only for month or days in weeks

			if (parameters != null)
			{
				// Empty strings count as absent here, so either slot can be skipped by passing an
				// empty value.
				if ((parameters.Length > 0) && parameters[0].IsNotNullOrEmpty()) format = parameters[0];
				if ((parameters.Length > 1) && parameters[1].IsNotNullOrEmpty()) lang = parameters[1];
			}

			return new FormatDefOutputDateTimeInfo()
			{
				Format = format,
				LanguageTag = lang,
			};
		}
	}
	public class FormatDefOutputNumberInfo
	{
		public double Multiplier { get; set; }
		public string DecimalSeparator { get; set; }
		public string GroupSeparator { get; set; }
		public int DecimalDigits { get; set; }
		public string Prefix { get; set; }
		public string Suffix { get; set; }
		public string PrefixNegative { get; set; }
		public string PrefixPositive { get; set; }

		/// <summary>
		/// Slots are read by position: multiplier, decimal separator, group separator, decimal
		/// digits, prefix, suffix, negative prefix and positive prefix. For example, ["100", ",",
		/// ".", "1", "", "%"] gives multiplier 100, one decimal digit, a % suffix and the default
		/// minus sign.
		/// </summary>
		public static FormatDefOutputNumberInfo CreateFrom(params string[] parameters)
		{
			var multiplier = 1d;
			var decimalSeparator = ".";
			var groupSeparator = ",";
			var decimalDigits = 2;
			var prefix = string.Empty;
			var suffix = string.Empty;
			var prefixNegative = "-";
			var prefixPositive = string.Empty;

			if (parameters != null)
			{
				// The multiplier is parsed with the invariant culture and may contain thousands
				// separators, so "1,000" gives 1000. Text that does not parse resets it to 1.
				if ((parameters.Length > 0) && (parameters[0].Length > 0)) if (!double.TryParse(parameters[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out multiplier)) multiplier = 1;
				if ((parameters.Length > 1) && (parameters[1].Length > 0)) decimalSeparator = parameters[1];
				// Unlike the other slots, an empty value is kept here, so passing "" replaces the
				// "," default with an empty separator.
				if ((parameters.Length > 2)) groupSeparator = parameters[2];
				// Digits are parsed with the current culture, and a non-number resets them to 2.
				if ((parameters.Length > 3) && (parameters[3].Length > 0)) if (!int.TryParse(parameters[3], out decimalDigits)) decimalDigits = 2;
				if ((parameters.Length > 4) && (parameters[4].Length > 0)) prefix = parameters[4];
				if ((parameters.Length > 5) && (parameters[5].Length > 0)) suffix = parameters[5];
				if ((parameters.Length > 6) && (parameters[6].Length > 0)) prefixNegative = parameters[6];
				if ((parameters.Length > 7) && (parameters[7].Length > 0)) prefixPositive = parameters[7];
			}

			return new FormatDefOutputNumberInfo()
			{
				Multiplier = multiplier,
				DecimalSeparator = decimalSeparator,
				GroupSeparator = groupSeparator,
				DecimalDigits = decimalDigits,
				Prefix = prefix,
				Suffix = suffix,
				PrefixNegative = prefixNegative,
				PrefixPositive = prefixPositive
			};
		}
	}
	public class FormatDefOutputTimeSpanInfo
	{
		public string Format { get; set; }

		public static FormatDefOutputTimeSpanInfo CreateFrom(params string[] parameters)
		{
			var format = string.Empty;
			if ((parameters != null) && (parameters.Length > 0))
			{
				if (parameters[0].Length > 0)
				{
					var s = parameters[0];
					// A whitespace-only format is treated like an empty one and left as
					// string.Empty.
					if (s.IsNotNullOrWhiteSpace()) format = s;
				}
			}

			return new FormatDefOutputTimeSpanInfo()
			{
				Format = format
			};
		}
	}

}
