/*
 * Easing function mock built from an easing mode, which it does not store.
 */
namespace Obdenix.Designer.Scripting.Mocks
{
    internal class CircleEaseFunctionMock : EaseFunctionMock
    {
        public CircleEaseFunctionMock(EasingModeMock easingMode)
        { }
    }
}
