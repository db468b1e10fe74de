using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

internal class DataRowColumnMock
{
    /// <summary>
    /// With no setter or initializer, Name stays null.
    /// </summary>
    [MockDisplay("Loc _General_Name")]
    public string Name { get; }

    [MockDisplay("Loc DataRowColumnMock_CellControl")]
    public BorderMock CellControl { get; } = new BorderMock();

    [MockDisplay("Loc DataRowColumnMock_ImageControl")]
    public ImageMock ImageControl { get; } = new ImageMock();

    [MockDisplay("Loc DataRowColumnMock_TextControl")]
    public TextBlockMock TextControl { get; } = new TextBlockMock();
}
