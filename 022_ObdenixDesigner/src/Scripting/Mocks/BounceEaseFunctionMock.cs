/*
 * Easing function mock with three constructor overloads, which add a bounce count and then
 * bounciness to the easing mode; none stores its arguments.
 */
namespace Obdenix.Designer.Scripting.Mocks
{
    internal class BounceEaseFunctionMock : EaseFunctionMock
    {
        public BounceEaseFunctionMock(EasingModeMock easingMode)
        { }

        public BounceEaseFunctionMock(EasingModeMock easingMode, int bounces)
        { }

        public BounceEaseFunctionMock(EasingModeMock easingMode, int bounces, double bounciness)
        { }
    }
}
