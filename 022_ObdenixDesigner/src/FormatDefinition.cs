/*
 * Writes a named format with string parameters as text of the form name=p1~p2 and parses it back,
 * with FormatEncoder escaping separators inside each piece; a collection joins several definitions
 * with ';'. For example, name "a=b" with parameters x and y gives "a&#2;b=x~y".
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Obdenix.Designer
{
	[DebuggerDisplay("{Name}")]
	public class FormatDefinition
	{
		public string Name { get; set; }
		public string[] Parameters { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new();
			if (Name != null) sb.Append(FormatEncoder.Encode(Name));
			if ((Parameters != null) && (Parameters.Length > 0))
			{
				sb.Append('=');
				sb.Append(FormatEncoder.Join("~", Parameters));
			}
			return sb.ToString();
		}

		public static FormatDefinition Parse(string text)
		{
			if (!text.IsNullOrEmpty())
			{
				var strings = FormatEncoder.Split('=', text);
				if (strings.Length > 0)
				{
					// An empty name part, as in "=x", falls back to the literal "iv". Text after a
					// second '=' is not read.
					var name = strings[0].Length > 0 ? FormatEncoder.Decode(strings[0]) : "iv";

					var fd = new FormatDefinition() { Name = name };
					if ((strings.Length > 1) && (strings[1].Length > 0)) fd.Parameters = FormatEncoder.Split('~', strings[1]).ForEach(FormatEncoder.Decode).ToArray();
					return fd;
				}
			}
			return null;
		}
		public static bool TryParse(string text, out FormatDefinition format)
		{
			format = Parse(text);
			return format != null;
		}
	}

	public class FormatDefinitionCollection : Collection<FormatDefinition>
	{
		public override string ToString() => this.Count > 0 ? string.Join(';', this.Select(f => f.ToString())) : string.Empty;
	}
}
