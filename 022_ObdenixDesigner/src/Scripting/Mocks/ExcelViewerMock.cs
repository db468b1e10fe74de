namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Exposes only the members inherited from FrameworkElementMock.
/// </summary>
internal class ExcelViewerMock : FrameworkElementMock
{
}
