namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Only the shape matters to scripts; the name passed in is not kept.
/// </summary>
internal class FontFamilyMock
{
    public FontFamilyMock(string familyName)
    { }

    public static FontFamilyMock XamlAutoFontFamily { get; }

    public string Source { get; }
}
