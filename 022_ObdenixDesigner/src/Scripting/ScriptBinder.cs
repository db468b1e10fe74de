/*
 * Keeps event and property script bindings in insertion order and joins each list into one string
 * of name=script pairs separated by ';'.
 */
using System.Collections.Generic;
using System.Text;

namespace Obdenix.Designer.Scripting;

public class ScriptBinder
{
	private readonly List<ScriptBinding> _eventBindings = new List<ScriptBinding>();
	private readonly List<ScriptBinding> _propertyBindings = new List<ScriptBinding>();
	
	public IEnumerable<ScriptBinding> EventBindings => _eventBindings;
	public IEnumerable<ScriptBinding> PropertyBindings => _propertyBindings;

	public bool IsScriptDefined(string text)
	{
		// Null counts as empty and outer whitespace is ignored, so "  #{x}#  " is defined.
		text = text?.Trim() ?? string.Empty;

		return text.StartsWith("#{") && text.EndsWith("}#");
	}
	
	public void BindToEvent(string eventName, string script)
	{
		// Empty names or scripts are skipped; duplicates are kept and serialized in order.
		if (eventName.IsNullOrEmpty() || script.IsNullOrEmpty()) return;
		
		_eventBindings.Add(new ScriptBinding(eventName!, script!));
	}
	
	public void BindToProperty(string propertyName, string script)
	{
		if (propertyName.IsNullOrEmpty() || script.IsNullOrEmpty()) return;
		
		_propertyBindings.Add(new ScriptBinding(propertyName!, script!));
	}

	public string? ToEventScripts()
	{
		if (_eventBindings.Count > 0)
		{
			var text = new StringBuilder();

			foreach (var binding in _eventBindings)
			{
				text.Append(binding.ToValue()).Append(";");
			}

			// TrimEnd drops every trailing ';', including one that ends the last script; bindings
			// Click=a and Load=b give "Click=a;Load=b".
			return text.ToString().TrimEnd(';');
		}

		// No bindings yields null, not an empty string.
		return null;
	}
	
	public string? ToPropertyScripts()
	{
		if (_propertyBindings.Count > 0)
		{
			var text = new StringBuilder();

			foreach (var binding in _propertyBindings)
			{
				text.Append(binding.ToValue()).Append(";");
			}

			return text.ToString().TrimEnd(';');
		}

		return null;
	}
}
