using System.Windows.Media.Animation;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents an easing function which is using the ElasticEase of WPF.
    /// </summary>
    internal class ElasticEaseFunction : EaseFunction
    {
        /// <summary>
        /// This shared instance uses EaseOut with 2 oscillations and springiness 4, which differs
        /// from the constructor defaults of 3 and 3.
        /// </summary>
        public static ElasticEaseFunction Default { get; } = new ElasticEaseFunction(EasingMode.EaseOut, oscillations: 2, springiness: 4.0);


        /// <summary>
        /// Creates a new instance of an easing function with the default amount of oscillations (3) and the default springiness (3).
        /// </summary>
        /// <param name="easingMode">Depends on the provided EasingMode a different curve will result.</param>
        public ElasticEaseFunction(EasingMode easingMode)
        {
            // Springiness is given as an integer literal, which converts to a double.
            EasingFunction = new ElasticEase
            {
                EasingMode = easingMode,
                Oscillations = 3,
                Springiness = 3
            };
        }

        /// <summary>
        /// Creates an instance of an easing function and specifies the amount of oscillations.
        /// </summary>
        /// <param name="easingMode">Depends on the provided EasingMode a different curve will result.</param>
        /// <param name="oscillations">The number of times the animation should go to and fro the target value.</param>
        public ElasticEaseFunction(EasingMode easingMode, int oscillations)
        {
            // Springiness stays at 3 when only the oscillations are given.
            EasingFunction = new ElasticEase
            {
                EasingMode = easingMode,
                Oscillations = oscillations,
                Springiness = 3
            };
        }

        /// <summary>
        /// Creates a new instance of an easing function and specifies the amount of oscillations and springiness.
        /// </summary>
        /// <param name="easingMode">Depends on the provided EasingMode a different curve will result.</param>
        /// <param name="oscillations">The number of times the animation should go to and fro the target value.</param>
        /// <param name="springiness">How springy the animation is. A lower number means more springiness.</param>
        public ElasticEaseFunction(EasingMode easingMode, int oscillations, double springiness)
        {
            // WPF treats lower springiness values as more springy.
            EasingFunction = new ElasticEase
            {
                EasingMode = easingMode,
                Oscillations = oscillations,
                Springiness = springiness
            };
        }
    }
}
