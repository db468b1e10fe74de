/*
 * Pairs a style's key name with its parsed WPF Style and the XAML text it came from.
 */
using System.Windows;

namespace Obdenix.Runtime
{
	internal class ScreenStyle
	{
		public ScreenStyle(string name, Style style, string xaml)
		{
			Name = name;
			Style = style;
			Xaml = xaml;
		}

		public string Name { get; set; }

		public Style Style { get; set; }

		public string Xaml { get; set; }
	}
}
