using System;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public class SearchBoxItem
{
	public string Name { get; set; }

	public object IconName { get; set; }

	public string Description { get; set; }

	public Action Action { get; set; }

	public string[] Shortcut { get; set; }

	/// <summary>
	/// Automation ID for the search result. This ID is used to identify the search result in automated tests.
	/// </summary>
	public string AutomationId
	{
		get
		{
			// Keeps only letters, digits and underscores, so "Open File" with description "Ctrl+O"
			// becomes "OpenFile_CtrlO".
			var resultString = new string((Name + "_" + Description).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
			if (string.IsNullOrEmpty(resultString))
			{
				// When both parts hold no usable characters the ID falls back to a fixed word, so
				// it is never just the bare prefix.
				resultString = "Unknown";
			}
			return "SearchBox_Result_" + resultString;
		}
	}

	public string[] AltTexts { get; set; } = [];
}
