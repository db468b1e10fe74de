/*
 * Gives scripts a brush table with one read-only member per property of WPF's Colors, each backed
 * by BrushesDescriptor. It also provides static helpers that build a brush mock from a color
 * string and turn a brush into text.
 */
using Obdenix.Designer.Scripting.Mocks;
using MoonSharp.Interpreter.Interop;
using System.Reflection;
using System.Windows.Media;

namespace Obdenix.Designer.Scripting;

internal class BrushesUserData : ComplexElementUserData<SolidColorBrushMock>
{
	public BrushesUserData() : base(new SolidColorBrushMock())
	{
		foreach (PropertyInfo runtimeProperty in typeof(Colors).GetRuntimeProperties())
		{
			AddMember(runtimeProperty.Name, new BrushesDescriptor(runtimeProperty.Name));
		}
	}

	[MoonSharpVisible(true)]
	public static SolidColorBrushMock FromHex(string color)
	{
		// ColorConverter parses the string into a WPF Color, which accepts hex forms such as
		// "#FF0000" as well as named colors.
		return new SolidColorBrushMock(ColorMock.FromColor((System.Windows.Media.Color)ColorConverter.ConvertFromString(color)));
	}

    [MoonSharpVisible(true)]
    public static string? ToString(Brush brush)
    {
        // A null brush yields null instead of throwing.
        return brush?.ToString();
    }
}
