/*
 * Maps the designer's vertical text-box alignment onto WPF VerticalAlignment.
 */
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="TextBoxInfoVAlign"/>.
/// </summary>
internal static class TextBoxInfoVAlignExtensions
{
	public static VerticalAlignment ToVerticalAlignment(this TextBoxInfoVAlign textBoxInfoVAlign)
	{
		switch (textBoxInfoVAlign)
		{
			case TextBoxInfoVAlign.Top:
				return VerticalAlignment.Top;
			case TextBoxInfoVAlign.Center:
				return VerticalAlignment.Center;
			case TextBoxInfoVAlign.Bottom:
				return VerticalAlignment.Bottom;
			// Any member other than Top, Center and Bottom becomes Stretch.
			default:
				return VerticalAlignment.Stretch;
		}
	}
}
