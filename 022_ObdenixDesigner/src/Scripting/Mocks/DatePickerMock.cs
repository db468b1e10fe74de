using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

internal class DatePickerMock : FrameworkElementMock
{
    /// <summary>
    /// Value, MinDate and MaxDate have no initializer and start null, while both brushes start as
    /// new instances.
    /// </summary>
    [MockDisplay("Loc _General_Value")]
    public string Value { get; set; }

    [MockDisplay("Loc _General_BorderColor")]
    public SolidColorBrushMock BorderBrush { get; set; } = new();

    [MockDisplay("Loc _General_BackgroundColor")]
    public SolidColorBrushMock Background { get; set; } = new();

    [MockDisplay("Loc _General_MinimumDate")]
    public string MinDate { get; set; }

    [MockDisplay("Loc _General_MaximumDate")]
    public string MaxDate { get; set; }
}
