namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Constructor takes the easing mode and keeps nothing.
/// </summary>
internal class CubicEaseFunctionMock : EaseFunctionMock
{
    public CubicEaseFunctionMock(EasingModeMock easingMode)
    { }
}
