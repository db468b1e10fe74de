using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Obdenix
{
	internal static partial class StringExtensions
	{
		/// <summary>
		/// Matches any single character the platform reports as invalid in a path; Regex.Escape
		/// keeps those characters literal inside the character class.
		/// </summary>
		private static readonly Regex _invalidPathNameCharsRegex = new Regex(string.Format("[{0}]", Regex.Escape(new string(System.IO.Path.GetInvalidPathChars()))), RegexOptions.Compiled);

		private static readonly Regex _invalidFileNameCharsRegex = new Regex(string.Format("[{0}]", Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()))), RegexOptions.Compiled);


		#region Convert

		/// <summary>
		/// Converts to int32.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Result</returns>
		public static int ToInt32(this string value)
		{
			// Parses with the invariant culture and returns 0 on failure, so an input of "0" and
			// an unreadable input give the same result.
			return ToInt32(value, 0, null);
		}

		/// <summary>
		/// Converts to int32 or default value.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="defaultValue">Default value, if conversion fails.</param>
		/// <param name="provider">Culture dependency</param>
		/// <returns>Result</returns>
		public static int ToInt32(this string value, int defaultValue, IFormatProvider provider)
		{
			// NumberStyles.Any allows currency symbols, thousands separators, parentheses and
			// exponents, so "(1,000)" parses as -1000 under the invariant culture; a value outside
			// the int range fails and gives the default.
			if (int.TryParse(value, NumberStyles.Any, provider ?? CultureInfo.InvariantCulture, out var x))
			{
				return x;
			}
			return defaultValue;
		}

		/// <summary>
		/// Tries to convert to int32.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="result">Result</param>
		/// <returns>True, if successfull</returns>
		public static bool TryConvertToInt32(this string value, out int result)
		{
			return TryConvertToInt32(value, CultureInfo.InvariantCulture, out result);
		}

		/// <summary>
		/// Tries to convert to int32.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="result">Result</param>
		/// <param name="provider">Culture dependency</param>
		/// <returns>True, if successfull</returns>
		public static bool TryConvertToInt32(this string value, IFormatProvider provider, out int result)
		{
			return int.TryParse(value, NumberStyles.Any, provider ?? CultureInfo.InvariantCulture, out result);
		}


		/// <summary>
		/// Converts to double.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Result</returns>
		public static double ToDouble(this string value)
		{
			return ToDouble(value, 0, null);
		}

		/// <summary>
		/// Converts to double or default value.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="defaultValue">Default value, if conversion fails.</param>
		/// <param name="provider">Culture dependency</param>
		/// <returns>Result</returns>
		public static double ToDouble(this string value, double defaultValue, IFormatProvider provider)
		{
			// Under the invariant culture "1,5" parses as 15 because the comma is read as a
			// thousands separator, not a decimal point.
			if (double.TryParse(value, NumberStyles.Any, provider ?? CultureInfo.InvariantCulture, out var x))
			{
				return x;
			}
			return defaultValue;
		}

		/// <summary>
		/// Tries to convert to double.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="result">Result</param>
		/// <returns>True, if successfull</returns>
		public static bool TryConvertToDouble(this string value, out double result)
		{
			return TryConvertToDouble(value, CultureInfo.InvariantCulture, out result);
		}

		/// <summary>
		/// Tries to convert to double.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="result">Result</param>
		/// <param name="provider">Culture dependency</param>
		/// <returns>True, if successfull</returns>
		public static bool TryConvertToDouble(this string value, IFormatProvider provider, out double result)
		{
			return double.TryParse(value, NumberStyles.Any, provider ?? CultureInfo.InvariantCulture, out result);
		}


		/// <summary>
		/// Converts to boolean.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Result</returns>
		public static bool ToBoolean(this string value)
		{
			return ToBoolean(value, false);
		}


		/// <summary>
		/// Converts to boolean or default value.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="defaultValue">Default value, if conversion fails.</param>
		/// <returns>Result</returns>
		public static bool ToBoolean(this string value, bool defaultValue)
		{
			// bool.TryParse accepts only "true" or "false" in any casing, with surrounding
			// whitespace allowed; "1" and "yes" give the default.
			if (bool.TryParse(value, out var x))
			{
				return x;
			}
			return defaultValue;
		}


		/// <summary>
		/// Tries to convert to boolean.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="result">Result</param>
		/// <returns>True, if successfull</returns>
		public static bool TryConvertToBoolean(this string value, out bool result)
		{
			return bool.TryParse(value, out result);
		}

		#endregion


		#region Is

		/// <summary>
		/// Determines if the string is null or empty.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>True, if null or empty</returns>
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}


		/// <summary>
		/// Determines if the string is null or whitespace.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>True, if null or whitespace</returns>
		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}


		/// <summary>
		/// Determines if the string is not null or empty.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>True, if not null or empty</returns>
		public static bool IsNotNullOrEmpty(this string value)
		{
			return !string.IsNullOrEmpty(value);
		}


		/// <summary>
		/// Determines, if all strings are null or empty.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="others">Others</param>
		/// <returns>True, if value and all others are null or empty</returns>
		public static bool AreAllNullOrEmpty(this string value, params string[] others)
		{
			// When value is empty, a null others array throws in All.
			if (value.IsNullOrEmpty())
			{
				if (others.All(v => v.IsNullOrEmpty()))
				{
					return true;
				}
			}
			return false;
		}

		#endregion


		#region Replace

		/// <summary>
		/// Replaces the part of the string with another value
		/// </summary>
		/// <param name="value"></param>
		/// <param name="start"></param>
		/// <param name="length"></param>
		/// <param name="replacement"></param>
		/// <returns></returns>
		public static string Replace(this string value, int start, int length, string replacement)
		{
			//stop if there are no chars
			if (value.IsNullOrEmpty())
			{
				return value;
			}

			//stop if start char is out of the value bounds
			if (start > value.Length - 1)
			{
				return value;
			}

			//stop if end char is out of the value bounds
			if (start + length > value.Length)
			{
				return value;
			}

			//create the return string. Take the start from original text, add the 
			//replacement and attach the ending
			var builder = new StringBuilder();
			builder.Append(value.Substring(0, start));
			builder.Append(replacement ?? string.Empty);
			builder.Append(value.Substring(start + length));
			return builder.ToString();
		}

		#endregion


		#region Others

		/// <summary>
		/// Determines, if value is any of these values.
		/// </summary>
		/// <param name="value">Value</param>
		/// <param name="values">Values</param>
		/// <returns>True if any is equal</returns>
		public static bool IsOneOf(this string value, params string[] values)
		{
			// A null entry in values throws when its Equals is called; a null value returns false
			// before values is read.
			return value != null && values.Any(v => string.Equals(v, value, StringComparison.Ordinal));
		}


		/// <summary>
		/// Determines, if the value starts with a letter or underscore, and only contains letters, numbers or and underscore.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>True if valid</returns>
		public static bool IsValidName(this string value)
		{
			// chars is filled by StartsWithLetterOrUnderscore and is then checked in full for
			// letters, digits and underscores.
			if (!value.StartsWithLetterOrUnderscore(out char[] chars))
			{
				return false;
			}

			foreach (var c in chars)
			{
				// IsLower and IsUpper accept any Unicode cased letter, so accented names pass,
				// while letters with no case, such as many CJK characters, are rejected.
				if (!char.IsLower(c) && !char.IsUpper(c) && !char.IsDigit(c) && c != '_')
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Determines, if the value does not starts with a letter or underscore, and only contains letters, numbers or and underscore.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>True if valid</returns>
		public static bool IsNotValidName(this string value)
		{
			return !IsValidName(value);
		}


		/// <summary>
		/// Determines, if this is a valid folder name.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsValidFolderName(this string value)
		{
			// Slash and colon are rejected in addition to the platform's invalid path characters,
			// so the value has to be a single folder name, not a path or drive.
			return value != null && !value.Contains("/") && !value.Contains(":") && !_invalidPathNameCharsRegex.IsMatch(value);
		}


		/// <summary>
		/// Determines, if this is a valid file name.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsValidFileName(this string value)
		{
			return value != null && !_invalidFileNameCharsRegex.IsMatch(value);
		}


		/// <summary>
		/// Removes invalid file name chars from the string. Replaces it with underscores.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string CleanFileName(this string value)
		{
			return value.CleanFileName("_");
		}


		/// <summary>
		/// Removes invalid file name chars from the string. Replaces it with the submitted value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="invalidCharReplacementValue"></param>
		/// <returns></returns>
		public static string CleanFileName(this string value, string invalidCharReplacementValue)
		{
			if (value != null)
			{
				// Each invalid character becomes its own split point, so two invalid characters in
				// a row give two replacements; "a<>b" turns into "a__b".
				return string.Join(invalidCharReplacementValue ?? String.Empty, value.Split(System.IO.Path.GetInvalidFileNameChars()));
			}
			return null;
		}


		/// <summary>
		/// Trims each string in the array.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string[] TrimEach(this string[] value)
		{
			if (value != null)
			{
				for (var i = 0; i < value.Length; i++)
				{
					if (value[i] != null)
					{
						// The array is trimmed in place and the same instance is returned, so
						// callers holding the array see the change.
						value[i] = value[i].Trim();
					}
				}
			}
			return value;
		}


		/// <summary>
		/// Creates a static resource binding string from the string.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string ToStaticResourceString(this string value)
		{
			// A null value produces a reference to a resource key named UNKNOWN.
			return "{StaticResource " + (value ?? "UNKNOWN") + "}";
		}

		/// <summary>
		/// Lowers the first letter.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public static string LowerFirstLetter(this string name)
		{
			if (!String.IsNullOrEmpty(name))
			{
				var temp = char.ToLowerInvariant(name[0]);
				return temp + name.Substring(1);
			}
			return name;
		}


		/// <summary>
		/// Returns NULL if the string is empty.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string ToNullIfEmpty(this string value)
		{
			if (value != null && value.Length == 0)
				return null;

			return value;
		}


		/// <summary>
		///  Returns NULL if the string is null or whitespace.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string ToNullOrWhiteSpaceIfEmpty(this string value)
		{
			if (value.IsNullOrWhiteSpace())
				return null;

			return value;
		}


		/// <summary>
		/// Splits on capital letters.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string SplitOnCapitalLetters(this string value)
		{
			var sb = new StringBuilder();
			// A null value throws here. Every uppercase letter after the first starts a new word,
			// so "HTTPServer" becomes "H T T P Server".
			foreach (var ch in value)
			{
				if (char.IsUpper(ch) && sb.Length > 0)
				{
					sb.Append(' ');
				}
				sb.Append(ch);
			}
			return sb.ToString();
		}


		/// <summary>
		/// Tries to create a solid color brush from the string.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static SolidColorBrush ToSolidColorBrush(this string value)
		{
			if (value.IsNotNullOrWhiteSpace())
			{
				// The ColorConverter throws on text that is not a known color name or hex form, so
				// invalid input gives an exception, not null.
				return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
			}
			return null;
		}
		
		/// <summary>
		/// Trims the string by all occurrences of a given string in the beginning of a tested string
		/// </summary>
		/// <remarks>
		/// Neither <paramref name="target"/> nor <paramref name="trimString"/> must be null, otherwise the original <paramref name="target"/> input will be returned 
		/// without any changes.
		/// </remarks>
		/// <param name="target">string to test</param>
		/// <param name="trimString">string to be trimmed from the beginning</param>
		/// <param name="comparisonType"> source string handling of given characters</param>
		/// <returns>trimmed text</returns>
		public static string TrimStart(this string target, string trimString, StringComparison comparisonType)
		{
			// An empty trimString would match at every position and loop forever, so it returns
			// early.
			if (target == null || string.IsNullOrEmpty(trimString))
			{
				return target;
			}

			var result = target;
			// Removes repeated prefixes: trimming "ab" from "ababc" returns "c".
			while (result.StartsWith(trimString, comparisonType))
			{
				result = result.Substring(trimString.Length);
			}

			return result;
		}
		
		/// <summary>
		/// Removes suffix from string.
		/// </summary>
		/// <param name="input">Input string</param>
		/// <param name="suffixToRemove">
		/// Suffix to remove from input string
		/// </param> 
		/// <param name="comparisonType">
		/// Casing option to apply when comparing.
		/// </param>
		/// <returns>
		/// Original input string without the suffix that has been applied. 
		/// If nothing has been changed it will be identical to the data in input.
		/// </returns>
		public static string TrimEnd(this string input, string suffixToRemove, StringComparison comparisonType)
		{
			// Unlike TrimStart, only one occurrence of the suffix is removed.
			if (input != null && suffixToRemove != null && input.EndsWith(suffixToRemove, comparisonType))
			{
				return input.Substring(0, input.Length - suffixToRemove.Length);
			}

			return input;
		}
		
		#endregion
	}
}
