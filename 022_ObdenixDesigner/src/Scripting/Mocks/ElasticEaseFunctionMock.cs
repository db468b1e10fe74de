namespace Obdenix.Designer.Scripting.Mocks;

/// <summary>
/// Three constructors mirror the optional oscillations and springiness arguments.
/// </summary>
internal class ElasticEaseFunctionMock : EaseFunctionMock
{
    public ElasticEaseFunctionMock(EasingModeMock easingMode)
    {
    }

    public ElasticEaseFunctionMock(EasingModeMock easingMode, int oscillations)
    {
    }

    public ElasticEaseFunctionMock(EasingModeMock easingMode, int oscillations, double springiness)
    {
    }
}
