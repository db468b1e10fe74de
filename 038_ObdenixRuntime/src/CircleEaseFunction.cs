using System.Windows.Media.Animation;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents an easing function which is using the CircleEase of WPF.
    /// </summary>
    internal class CircleEaseFunction : EaseFunction
    {
        /// <summary>
        /// Creates a new instance of an easing function.
        /// </summary>
        public CircleEaseFunction(EasingMode easingMode)
        {
            // The curve shape comes from WPF; only the easing mode is chosen here.
            EasingFunction = new CircleEase { EasingMode = easingMode };
        }
    }
}
