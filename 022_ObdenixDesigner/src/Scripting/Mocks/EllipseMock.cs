using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

internal class EllipseMock : ShapeMock
{
    /// <summary>
    /// BorderThickness, Background and BorderBrush are hidden; scripts use StrokeThickness, Fill
    /// and Stroke for an ellipse.
    /// </summary>
    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public double BorderThickness { get; set; }

    [MockDisplay("Loc _General_BorderSize")]
    public double StrokeThickness { get; set; }

    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public SolidColorBrushMock Background { get; set; } = new();

    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public SolidColorBrushMock BorderBrush { get; set; } = new();

    [MockDisplay("Loc _General_BackgroundColor")]
    public SolidColorBrushMock Fill { get; set; } = new();

    [MockDisplay("Loc _General_BorderColor")]
    public SolidColorBrushMock Stroke { get; set; } = new();
}
