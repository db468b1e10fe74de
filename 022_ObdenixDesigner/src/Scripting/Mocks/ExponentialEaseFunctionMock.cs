namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Optional exponent mirrors the second constructor form.
/// </summary>
internal class ExponentialEaseFunctionMock : EaseFunctionMock
{
    public ExponentialEaseFunctionMock(EasingModeMock easingMode)
    {
    }

    public ExponentialEaseFunctionMock(EasingModeMock easingMode, double exponent)
    {
    }
}
