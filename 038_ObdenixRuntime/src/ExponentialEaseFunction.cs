using System.Windows.Media.Animation;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents an easing function which is using the ExponentialEase of WPF.
    /// </summary>
    internal class ExponentialEaseFunction : EaseFunction
    {
        /// <summary>
        /// Creates a new instance of an easing function.
        /// </summary>
        /// <param name="easingMode">Depends on the provided EasingMode a different curve will result.</param>
        /// <remarks>Sets a default exponent of 5.</remarks>
        public ExponentialEaseFunction(EasingMode easingMode)
        {
            // An exponent of 5 gives a steeper curve than the default exponent of the WPF
            // ExponentialEase.
            EasingFunction = new ExponentialEase { EasingMode = easingMode, Exponent = 5 };
        }

        /// <summary>
        /// Creates a new instance of an easing function.
        /// </summary>
        /// <param name="easingMode">Depends on the provided EasingMode a different curve will result.</param>
        /// <param name="exponent">The exponent for the easing function.</param>
        public ExponentialEaseFunction(EasingMode easingMode, double exponent)
        {
            // The exponent is passed to WPF as given, without any range check.
            EasingFunction = new ExponentialEase { EasingMode = easingMode, Exponent = exponent };
        }
    }
}
