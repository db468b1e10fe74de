/*
 * Easing function mock that takes an easing mode and an optional amplitude; neither constructor
 * keeps its arguments.
 */
namespace Obdenix.Designer.Scripting.Mocks
{
    internal class BackEaseFunctionMock : EaseFunctionMock
    {
        public BackEaseFunctionMock(EasingModeMock easingMode)
        { }

        public BackEaseFunctionMock(EasingModeMock easingMode, double amplitude)
        { }
    }
}
