using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="ThicknessInfo"/>.
/// </summary>
internal static class ThicknessInfoExtensions
{
	public static Thickness ToThickness(this ThicknessInfo value)
	{
		// A null value maps to a zero thickness on every side.
		if (value == null)
		{
			return default(Thickness);
		}
		return new Thickness(value.Left, value.Top, value.Right, value.Bottom);
	}
}
