using System.Windows.Media.Animation;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Interpolates a value from the start to the end value using a <a href="https://en.wikipedia.org/wiki/Quintic_function">quintic</a> formula.
    /// <para>See <a href="http://referencesource.microsoft.com/#PresentationFramework/src/Framework/System/Windows/Media/Animation/QuinticEase.cs"/>.</para>
    /// </summary>
    internal class QuinticEaseFunction : EaseFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuinticEaseFunction"/> class.
        /// </summary>
        /// <param name="easingMode">Easing mode.</param>
        public QuinticEaseFunction(EasingMode easingMode)
        {
            EasingFunction = new QuinticEase { EasingMode = easingMode };
        }
    }
}
