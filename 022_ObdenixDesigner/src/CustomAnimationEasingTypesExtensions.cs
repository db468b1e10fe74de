using System.Windows.Media.Animation;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for the <see cref="CustomAnimationEasingTypes"/>  enumeration.
    /// </summary>
    internal static class CustomAnimationEasingTypesExtensions
    {
        /// <summary>
        /// Converts a given <see cref="CustomAnimationEasingTypes"/> to an instance of <see cref="EasingFunctionBase"/>.
        /// </summary>
        /// <param name="value">The easing type which should be converted.</param>
        /// <returns>An instance of <see cref="EasingFunctionBase"/> representing this easing type.</returns>
        public static EasingFunctionBase ToEasingFunction(this CustomAnimationEasingTypes value)
        {
            // Any value outside the listed cases yields null rather than throwing, so callers must
            // handle a missing easing function. Each call creates a new instance, so callers never
            // share one easing object.
            return value switch
            {
                CustomAnimationEasingTypes.Cubic => new CubicEase(),
                CustomAnimationEasingTypes.Back => new BackEase(),
                CustomAnimationEasingTypes.Bounce => new BounceEase(),
                CustomAnimationEasingTypes.Elastic => new ElasticEase(),
                CustomAnimationEasingTypes.Circle => new CircleEase(),
                CustomAnimationEasingTypes.Quadratic => new QuadraticEase(),
                CustomAnimationEasingTypes.Quartic => new QuarticEase(),
                CustomAnimationEasingTypes.Quintic => new QuinticEase(),
                CustomAnimationEasingTypes.Sine => new SineEase(),
                _ => null
            };
        }
    }
}
