namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Common base so any ease function mock can be passed where an easing is expected.
/// </summary>
internal abstract class EaseFunctionMock
{
}
