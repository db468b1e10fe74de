using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
	/// <summary>
	/// Converter to generate meaningful AutomationIds for TemplateExplorer TreeViewItems
	/// based on the tree hierarchy (Type and Name)
	/// </summary>
	public class TemplateExplorerAutomationIdConverter : IValueConverter
	{
		/// <summary>
		/// Shared instance so bindings can reference it with x:Static; the converter holds no
		/// state.
		/// </summary>
		public static readonly TemplateExplorerAutomationIdConverter Instance = new TemplateExplorerAutomationIdConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is TreeViewLeafItem leaf)
			{
				return BuildLeafKey(leaf);
			}
			else if (value is TreeViewNodeItem node)
			{
				return BuildNodeKey(node);
			}

			// Items that are neither leaf nor node all get the same ID, so such IDs are not
			// unique.
			return "Unknown";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static string BuildLeafKey(TreeViewLeafItem leaf)
		{
			if (leaf.Type == TreeViewLeafItemTypes.Control)
			{
				// For controls, use ControlType and ID (first 8 characters of ID, sanitized)
				ControlInfo? control = leaf.Control;
				if (control != null)
				{
					string typeKey = GetControlTypeKey(control);
					string controlKey = GetControlKey(control);
					if (!string.IsNullOrEmpty(controlKey))
					{
						// Example: "GaugeInfo" with ID "3f9a-12cd-77" gives "Gauge_3f9a_12c",
						// since the dash inside the first 8 characters becomes an underscore.
						return $"{typeKey}_{controlKey}";
					}

					// Controls without an ID share the bare type key, so two of the same type
					// collide.
					return typeKey;
				}
			}

			// For other leaf types (Screen, File, etc.), use Type and Name information
			return $"{leaf.Type}_{Sanitize(leaf.Name)}";
		}

		private static string BuildNodeKey(TreeViewNodeItem node)
		{
			// Template root nodes use a special key
			if (node.Type == TreeViewNodeItemTypes.Template)
			{
				return "Template";
			}

			// For other nodes, use Type and Name information
			return $"{node.Type}_{Sanitize(node.Name)}";
		}

		private static string GetControlTypeKey(ControlInfo control)
		{
			// Convert ControlType to a readable name (remove "Info" suffix)
			string typeName = control.ControlTypeName ?? string.Empty;
			if (typeName.EndsWith("Info", StringComparison.Ordinal))
			{
				// Only a trailing "Info" is removed, so "InfoPanel" keeps its name and "Info"
				// alone becomes empty, which Sanitize turns into "Unknown".
				typeName = typeName.Substring(0, typeName.Length - "Info".Length);
			}

			return Sanitize(typeName);
		}

		private static string GetControlKey(ControlInfo? control)
		{
			// Generate a unique key for each control instance
			 // Format: ControlType_ID (first 8 characters of ID, sanitized)
			string? controlId = control?.ID;
			if (string.IsNullOrWhiteSpace(controlId))
			{
				// If no ID available, return empty (will just use ControlType)
				return string.Empty;
			}

			 // Use first 8 characters of ID to keep it readable
			 string shortId = controlId.Length > 8 ? controlId.Substring(0, 8) : controlId;

			// Sanitize the ID part
			return Sanitize(shortId);
		}

		private static string Sanitize(string? name)
		{
			// Sanitize the name: only 
			// - letters (a-z, A-Z)
			// - digits (0-9)
			// - the underscore character "_"
			if (string.IsNullOrWhiteSpace(name))
			{
				// Null, empty and whitespace names all map to this one key.
				return "Unknown";
			}

			// Replace invalid characters with underscore
			return Regex.Replace(name, @"[^a-zA-Z0-9_]", "_");
		}
	}
}
