/*
 * Pairs a name with a script and renders it as name=script, or as empty text when either part is
 * empty.
 */
namespace Obdenix.Designer.Scripting
{
	public class ScriptBinding
	{
		public ScriptBinding(string name, string script)
		{
			Name = name;
			Script = script;
		}

		public string Name { get; set; }
		public string Script { get; set; }

		public string ToValue()
		{
			if (Name.IsNullOrEmpty() || Script.IsNullOrEmpty())
			{
				return string.Empty;
			}

			return $"{Name}={Script}";
		}
	}
}
