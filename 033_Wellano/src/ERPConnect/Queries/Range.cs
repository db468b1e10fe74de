using System;
using System.Collections.Generic;

namespace ERPConnect.Queries
{
	/// <summary>Whether a range includes or excludes the values it matches (ABAP SIGN I/E).</summary>
	public enum Sign
	{
		Include,
		Exclude,
	}

	/// <summary>Comparison of a range (ABAP OPTION).</summary>
	public enum RangeOption
	{
		EQ,
		NE,
		GT,
		LT,
		GE,
		LE,
		BT,
		NB,
		CP,
		NP,
		MP,
	}

	/// <summary>
	/// One line of an ABAP selection table: sign, option and the low and high values.
	/// </summary>
	public class Range
	{
		public Range()
		{
		}

		public Range(Sign sign, RangeOption option, string lowValue, string highValue)
		{
			Sign = sign;
			Option = option;
			LowValue = lowValue;
			HighValue = highValue;
		}

		public Sign Sign { get; set; }

		public RangeOption Option { get; set; }

		public string LowValue { get; set; } = string.Empty;

		public string HighValue { get; set; } = string.Empty;

		/// <summary>The SIGN value of a selection table: I or E.</summary>
		public string SignCode => Sign == Sign.Exclude ? "E" : "I";

		/// <summary>
		/// The OPTION value of a selection table. MP (matches pattern) is sent as CP, the option ABAP knows.
		/// </summary>
		public string OptionCode => Option == RangeOption.MP ? "CP" : Option.ToString();
	}

	public class RangeCollection : List<Range>
	{
	}
}
