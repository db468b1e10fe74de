/*
 * String helpers: read-and-clear for a StringBuilder, appending a header line, and a
 * case-insensitive search for non-overlapping match positions.
 */
using System.Collections.Generic;
using System.Text;

namespace Obdenix.Runtime;

public static class StringBuilderExtensions
{
	public static string ToStringWithClearing(this StringBuilder value)
	{
		if (value != null)
		{
			var result = value.ToString();
			// Clearing after the read lets the same builder be reused for the next chunk.
			value.Clear();
			return result;
		}

		return string.Empty;
	}

	public static StringBuilder AppendHeader(this StringBuilder value, string headerName, string headerValue)
	{
		if (value != null)
		{
			value.Append(headerName);
			value.Append(": ");
			value.Append(headerValue);
			// Lines end in CRLF, as in HTTP and MIME headers.
			value.Append("\r\n");
		}

		return value;
	}
		
	public static List<int> AllNonAdjacentIndexesOf(this string str, string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			// An empty or null pattern gives null, not an empty list.
			return null;
		}

		var indexes = new List<int>();

		var startIndex = 0;

		while (true)
		{
			startIndex = str.IndexOf(value, startIndex, System.StringComparison.OrdinalIgnoreCase);
			if (startIndex == -1)
			{
				return indexes;
			}

			// avoid to add adjacents
			//
			if (indexes.Count == 0 || startIndex - indexes[indexes.Count - 1] != value.Length)
			{
				indexes.Add(startIndex);
			}

			// Skipping past the whole match prevents overlaps. Adjacency is measured against the
			// last recorded index, so "ababab" searched for "ab" gives 0 and 4.
			startIndex += value.Length;
		}
	}
}
