using System.Windows.Media.Animation;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents an easing function which is using the CubicEase of WPF.
    /// </summary>
    internal class CubicEaseFunction : EaseFunction
    {
        /// <summary>
        /// Creates a new instance of an easing function.
        /// </summary>
        /// <param name="easingMode">Depends on the provided EasingMode a different curve will result.</param>
        public CubicEaseFunction(EasingMode easingMode)
        {
            // Only the easing mode is configurable; the cubic curve itself is fixed by WPF.
            EasingFunction = new CubicEase { EasingMode = easingMode };
        }
    }
}
