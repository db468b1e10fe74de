/*
 * Parses and serializes named event scripts. Parse scans text shaped like name=#{code}# one
 * character at a time: letters before an equals sign form the name, and everything between the
 * markers forms the script. ToEventScripts joins entries as name=script separated by semicolons,
 * without the markers.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
	internal class ScriptDefinition
	{
		public string Name { get; set; }

		public string Script { get; set; }

		public Delegate Handler { get; set; }

		public string ToValue()
		{
			// An entry with an empty name or script still gets a separator in ToEventScripts. So
			// an empty first entry leaves a leading semicolon.
			if (Name.IsNullOrEmpty() || Script.IsNullOrEmpty())
				return String.Empty;

			return Name + "=" + Script;
		}
	}

	internal class ScriptCollection : Collection<ScriptDefinition>
	{
		#region Public methods

		public string ToEventScripts()
		{
			if (Count > 0)
			{
				StringBuilder data = new StringBuilder();
				foreach (ScriptDefinition script in this) data.Append(script.ToValue()).Append(";");

				// Only the trailing separator is removed. An empty collection returns null rather
				// than an empty string.
				return data.ToString().TrimEnd(';');
			}

			return null;
		}

		#endregion

		#region Statics

		public static ScriptCollection Parse(string definition)
		{
			ScriptCollection scripts = new ScriptCollection();

			try
			{
				// The two appended newlines let the lookahead at i+1 and i+2 stay in range, since
				// the loop stops two characters before the end.
				string script = (definition ?? string.Empty) + "\n\n";

				bool inCodeSection = false;
				StringBuilder currentName = new StringBuilder();
				StringBuilder currentScript = new StringBuilder();
				ScriptDefinition currentDefinition = null;

				for (int i = 0; i < script.Length - 2; i++)
					if (script[i] == '#' && script[i + 1] == '{')
					{
						// Inside code, #{{ is an escape that writes a literal #{ into the script;
						// likewise, }}# writes }#.
						if (script[i + 2] == '{')
						{
							if (!inCodeSection)
								throw new InvalidOperationException("Code blocks not defined correctly.");

							currentScript.Append("#{");
							i += 2;
						}
						else
						{
							if (inCodeSection) throw new InvalidOperationException("Nested code blocks not allowed.");

							inCodeSection = true;
							i++;
						}
					}
					else if (script[i] == '}' && script[i + 1] == '}' && script[i + 2] == '#')
					{
						if (!inCodeSection)
							throw new InvalidOperationException("Code blocks not defined correctly.");

						currentScript.Append("}#");
						i += 2;
					}
					else if (script[i] == '}' && script[i + 1] == '#')
					{
						if (!inCodeSection)
							throw new InvalidOperationException("Code blocks not defined correctly.");

						// A closing marker with no preceding name= is rejected.
						if (currentDefinition == null)
							throw new InvalidOperationException("Event script blocks not defined correctly.");

						inCodeSection = false;
						i++;

						currentDefinition.Script = currentScript.ToString();
						scripts.Add(currentDefinition);

						currentScript.Length = 0;
						currentName.Length = 0;
					}
					else if (script[i] == '=' && !inCodeSection)
					{
						// Each equals sign outside code starts a new definition. Only letters
						// reach currentName, so a name like on_Click2 is stored as onClick.
						currentDefinition = new ScriptDefinition();
						currentDefinition.Name = currentName.ToString();
					}
					else if (inCodeSection)
					{
						currentScript.Append(script[i]);
					}
					else if (Char.IsLetter(script[i]))
					{
						currentName.Append(script[i]);
					}
			}
			catch (Exception ex)
			{
				// A malformed block is logged and parsing stops. The definitions completed before
				// the error are still returned.
				Log.Error(ex);
			}

			return scripts;
		}

		#endregion
	}
}
