/*
 * Escapes and splits the text of format definitions. Encode replaces '|', '=' and '~' with &#1;,
 * &#2; and &#3;, and Decode reverses this, so a piece can hold these characters without being read
 * as a separator. Split cuts only at raw separator characters and steps over any &#digit; sequence
 * as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer
{
	public class FormatEncoder
	{
		public static string Encode(string text)
		{
			return (text ?? string.Empty).Replace("|", "&#1;").Replace("=", "&#2;").Replace("~", "&#3;");
		}
		public static string Decode(string text)
		{
			return (text ?? string.Empty).Replace("&#1;", "|").Replace("&#2;", "=").Replace("&#3;", "~");
		}
		public static string Join(string separator, string[] value)
		{
			return string.Join("~", value.ForEach(p => Encode(p)).ToArray());
		}
		public static string[] Split(char separator, string value)
		{
			return Split(separator, value, StringSplitOptions.None);
		}
		public static string[] Split(char separator, string value, StringSplitOptions options)
		{
			if (!value.IsNullOrEmpty())
			{
				// The four padding characters let the lookahead read index+3 without running past
				// the end. The loop still stops at the original length.
				var str = (value ?? string.Empty) + "\n\n\n\n";
				var index = 0;
				var nextStart = 0;

				var strings = new List<string>();

				for (index = 0; index < str.Length - 4; index++)
				{
					// Skipping the whole escape stops a ';' separator from cutting the text inside
					// &#1;.
					if ((str[index] == '&') && (str[index + 1] == '#') && char.IsDigit(str[index + 2]) && (str[index + 3] == ';'))
					{
						index += 3;
					}
					else if (str[index] == separator)
					{
						var s = str.Substring(nextStart, index - nextStart);
						if ((s.Length > 0) || ((s.Length == 0) && (options == StringSplitOptions.None))) strings.Add(s);
						nextStart = index + 1;
					}
				}

				// After the loop, index equals the text length, so this checks for a trailing
				// separator: Split('=', "a=") gives ["a", ""] with None and ["a"] with
				// RemoveEmptyEntries.
				if (nextStart == index)
				{
					if (options == StringSplitOptions.None) strings.Add(string.Empty);
				}
				else if (nextStart < index)
				{
					var s = str.Substring(nextStart, index - nextStart);
					if ((s.Length > 0) || ((s.Length == 0) && (options == StringSplitOptions.None))) strings.Add(s);
				}

				if (strings.Count > 0) return strings.ToArray();
			}
			return Array.Empty<string>();
		}
	}
}
