/*
 * Maps an easing enum value to a new WPF easing function with that function's default settings,
 * giving a fresh instance on each call. Any value without a case, Linear among them, yields null,
 * and WPF animations treat a null easing function as linear interpolation.
 */
using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    internal static class CustomAnimationEasingTypesExtensions
    {
        public static EasingFunctionBase ToEasingFunction(this CustomAnimationEasingTypes value)
        {
            switch (value)
            {
                case CustomAnimationEasingTypes.Cubic: return new CubicEase();
                case CustomAnimationEasingTypes.Back: return new BackEase();
                case CustomAnimationEasingTypes.Bounce: return new BounceEase();
                case CustomAnimationEasingTypes.Elastic: return new ElasticEase();
                case CustomAnimationEasingTypes.Circle: return new CircleEase();
                case CustomAnimationEasingTypes.Quadratic: return new QuadraticEase();
                case CustomAnimationEasingTypes.Quartic: return new QuarticEase();
                case CustomAnimationEasingTypes.Quintic: return new QuinticEase();
                case CustomAnimationEasingTypes.Sine: return new SineEase();
            }

            return null;
        }
    }
}
